/*
 * Holds a large popup's title, message, yes, no and close buttons, and button labels as public
 * fields for other code to fill in and wire up.
 */
namespace net.priririx.words
{
    using UnityEngine;
    using UnityEngine.UI;

    public class UIBigPopupWindow : UIPopup
    {
        [SerializeField] public Text TitleLabel = default;
        [SerializeField] public Text MessageLabel = default;

        [SerializeField] public Button YesButton = default;
        [SerializeField] public Text YesButtonLabel = default;

        [SerializeField] public Button NoButton = default;
        [SerializeField] public Text NoButtonLabel = default;

        [SerializeField] public Button CloseButton = default;
    }
}
