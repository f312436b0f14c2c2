/*
 * Switches a popup between a Yes/No layout and a single-confirm layout by activating or
 * deactivating the button GameObjects.
 */
using UnityEngine;
using UnityEngine.UI;

namespace net.priririx.words
{
    public class UISmallPopupWindow : MonoBehaviour
    {
        [SerializeField] public Text MessageLabel = default;
        [SerializeField] public Button YesButton = default;
        [SerializeField] public Button NoButton = default;
        [SerializeField] public Button OneYesButton = default;

        // Use this for initialization
        void Start()
        {

        }

        /// <summary>
        /// Leaves only OneYesButton visible, so the popup offers a single choice.
        /// </summary>
        public void OneButtonPopupWindowActivate()
        {
            YesButton.gameObject.SetActive(false);
            NoButton.gameObject.SetActive(false);
            OneYesButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// Exact inverse of the activate call, so either call can be repeated safely and the last
        /// one decides the layout.
        /// </summary>
        public void OneButtonPopupWindowDeactivate()
        {
            YesButton.gameObject.SetActive(true);
            NoButton.gameObject.SetActive(true);
            OneYesButton.gameObject.SetActive(false);
        }

        public void TwoButtonPopupWindowActivate()
        {
            
        }

        public void TwoButtonPopupWindowDeactivate()
        {
            
        }
    }
}
