using UnityEngine;

namespace net.priririx.words
{
    /// <summary>
    /// Sits on a tile's collider object: a tile that rises or rests into the top border ends the
    /// game; a dragged one does not.
    /// </summary>
    public class ColliderLetter : MonoBehaviour
    {
        [SerializeField] private RenderLetterElement letter;

        public RenderLetterElement Letter
        {
            get { return letter; }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.tag == GameField.TAG_GAME_BORDER_TOP
                && ResourceManager.Instance.Process == GameProcess.Active
                && letter.Motion != null
                && letter.Motion.tag != GameField.TAG_DRAG_LETTER)
            {
                letter.GameOver();
            }
        }
    }
}
