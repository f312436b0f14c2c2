/*
 * Fills one friend row with a name and an invite button, shown only for friends not yet in the
 * game, and runs the invite through a shared yes/no popup. Confirming subscribes the row to the
 * network's invite-complete event and sends the row itself as data, so the handler can pick out
 * its own answer. The popup and the SetFriendValues data must be set before a click.
 */
using System;
using net.priririx.Lang;
using net.priririx.words.WWWRequest;
using UnityEngine;
using UnityEngine.UI;

namespace net.priririx.words
{
    /// <summary>
    /// One row of the friend lists: the friend's name and, for a friend not in the game yet, an
    /// invite button that asks through the popup window first.
    /// </summary>
    public class UIVkUserValue : MonoBehaviour
    {
        [SerializeField] private Text nameText;
        [SerializeField] private Button inviteButton;

        private VkProfile profile;
        private ISocialNetwork controller;
        private UISmallPopupWindow popupWindow;

        public void SetFriendValues(VkProfile friendProfile, bool isInGame, ISocialNetwork socialNetwork)
        {
            profile = friendProfile;
            controller = socialNetwork;
            // Trim drops the joining space when a name part is missing: "Ann" and "" give "Ann".
            nameText.text = (profile.FirstName + " " + profile.LastName).Trim();
            inviteButton.gameObject.SetActive(!isInGame);
            // Clearing first keeps a reused row from calling ClickInvite twice per click.
            inviteButton.onClick.RemoveAllListeners();
            inviteButton.onClick.AddListener(ClickInvite);
        }

        public void SetGUIPopupWindowInstance(UISmallPopupWindow popup)
        {
            popupWindow = popup;
        }

        public void ClickInvite()
        {
            popupWindow.MessageLabel.text = LanguageManager.Instance.GetText("Social", "InviteFriend") + " " + nameText.text;
            popupWindow.OneButtonPopupWindowDeactivate();
            // The popup is shared between rows, so another row's old listeners must go before this
            // row's are added.
            popupWindow.YesButton.onClick.RemoveAllListeners();
            popupWindow.YesButton.onClick.AddListener(() =>
            {
                popupWindow.gameObject.SetActive(false);
                controller.OnInviteFriendComplete += Controller_OnInviteFriendComplete;
                controller.InviteFriend(Convert.ToInt64(profile.VkId), new object[] { this });
            });
            popupWindow.NoButton.onClick.RemoveAllListeners();
            popupWindow.NoButton.onClick.AddListener(() => popupWindow.gameObject.SetActive(false));
            popupWindow.gameObject.SetActive(true);
        }

        /// <summary>
        /// An invited friend's button hides.
        /// </summary>
        private void Controller_OnInviteFriendComplete(object[] data)
        {
            if (data != null && data.Length > 0 && data[0] == (object)this)
            {
                controller.OnInviteFriendComplete -= Controller_OnInviteFriendComplete;
                inviteButton.gameObject.SetActive(false);
            }
        }
    }
}
