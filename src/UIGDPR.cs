using UnityEngine;

namespace net.priririx.words
{
    /// <summary>
    /// Consent panel, shown by UIController until ACCEPT_GDPR is set.
    /// </summary>
    public class UIGDPR : MonoBehaviour
    {
        public void ClickAccept()
        {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            PlayerPrefs.SetInt("ACCEPT_GDPR", 1);
            PlayerPrefs.Save();
            gameObject.SetActive(false);
        }
    }
}
