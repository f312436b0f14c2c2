using UnityEngine;

namespace net.priririx.words
{
    /// <summary>
    /// Base of the popups that UIController slides in and out by their inner window.
    /// </summary>
    public class UIPopup : MonoBehaviour
    {
        [SerializeField] private RectTransform innerRectTr;

        public RectTransform InnerRectTr
        {
            get { return innerRectTr; }
        }

        public GameObject GO
        {
            get { return gameObject; }
        }

        public virtual void OnStartShowPopup()
        {
        }

        public virtual void OnEndShowPopup()
        {
        }

        public virtual void OnStartHidePopup()
        {
        }

        public virtual void OnEndHidePopup()
        {
        }
    }
}
