using UnityEngine;

namespace net.priririx.words
{
    /// <summary>
    /// A booster the player holds a saved count of; it opens once enough words have a score.
    /// </summary>
    public class Booster : MonoBehaviour
    {
        [SerializeField] private string saveKey;
        [SerializeField] private int countWordsToOpen;

        public int Count
        {
            get { return PlayerPrefs.GetInt(saveKey, 0); }
            set { PlayerPrefs.SetInt(saveKey, value); }
        }

        public bool IsOpen()
        {
            return ResourceManager.Instance.LevelManager.GetCountAllOpenWords() >= countWordsToOpen;
        }
    }
}
