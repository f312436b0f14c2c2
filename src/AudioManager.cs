using UnityEngine;

namespace net.priririx.words
{
    /// <summary>
    /// Plays the game's sound effects, one clip for each SoundEffects value.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClip[] soundEffects;

        public void PlaySoundEffect(SoundEffects effect)
        {
            audioSource.PlayOneShot(soundEffects[(int)effect]);
        }
    }
}
