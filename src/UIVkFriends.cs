/*
 * Shows two paged lists of VK friends, one of friends not yet in the game and one of friends
 * already playing, each under its own tab. Pages are requested from the VkController, 20 at a
 * time. Each reply creates one templateVkFriends copy per profile under the first child of its
 * panel, stores the reported total and moves that list's offset forward by the page length.
 * Scrolling to the bottom of a list asks for its next page while the total exceeds the offset and
 * no request for that list is pending.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using net.priririx.words.WWWRequest;

namespace net.priririx.words
{
    public class UIVkFriends : MonoBehaviour
    {
        [SerializeField]
        private GameObject NotGameFriendsPanel;

        [SerializeField]
        private GameObject InGameFriendsPanel;

        [SerializeField]
        private Button NotGameFriendsButton;

        [SerializeField]
        private Button InGameFriendsButton;

        [SerializeField]
        private Color32 activeButtonColor;

        [SerializeField]
        private Color32 deactiveButtonColor;

        [SerializeField]
        private UISmallPopupWindow popupWindow;

        [SerializeField]
        private UIVkUserValue templateVkFriends;

        [SerializeField]
        private GameObject NotGameLoadingPanel;

        [SerializeField]
        private GameObject InGameLoadingPanel;

        /// <summary>
        /// Offsets count the rows already requested, and they grow by the full page length even
        /// when a reply holds fewer profiles. For example, after two replies the offset is 40; with
        /// a total of 35, the check 35 &gt; 40 fails and paging stops.
        /// </summary>
        private int inviteFriendListOffset = 0;
        private int inviteFriendListLength = 20;
        private int inGameFriendListOffset = 0;
        private int inGameFriendListLength = 20;
        private bool isLoading = false;
        private bool isInGameLoading = false;
        /// <summary>
        /// Totals start at 0, so scrolling requests nothing until the first reply has stored a
        /// total.
        /// </summary>
        private int inviteFriendsCount = 0;
        private int alreadyInGameFriendsCount = 0;

        private void OnEnable()
        {
			SocialNetworkManager.Instance.VkController.OnInviteListFriendsComplete += Vk_OnInviteListFriendsComplete;
            SocialNetworkManager.Instance.VkController.OnAlreadyInGameListFriendsComplete += Vk_OnAlreadyInGameListFriendsComplete;

            // Each list has its own loading flag, which only its own reply clears.
            if (inviteFriendListOffset == 0) {
                NotGameLoadingPanel.SetActive(true);
                SocialNetworkManager.Instance.VkController.GetFriendList(false, inviteFriendListLength, inviteFriendListOffset);                
                isLoading = true;
            }

            // Offsets stay 0 until a reply arrives, so enabling again before the first reply sends
            // the first-page request again.
            if (inGameFriendListOffset == 0) {
                InGameLoadingPanel.SetActive(true);
                SocialNetworkManager.Instance.VkController.GetFriendList(true, inGameFriendListLength, inGameFriendListOffset);                
                isInGameLoading = true;
            }
        }

        private void OnDisable()
        {
            if (!SocialNetworkManager.IsNull)
            {
				SocialNetworkManager.Instance.VkController.OnInviteListFriendsComplete -= Vk_OnInviteListFriendsComplete;
                SocialNetworkManager.Instance.VkController.OnAlreadyInGameListFriendsComplete -= Vk_OnAlreadyInGameListFriendsComplete;
            }
        }

        /// <summary>
        /// The chosen tab's button gets activeButtonColor as its background and deactiveButtonColor
        /// for its label, the Text on child 0. The other button gets the reverse.
        /// </summary>
        public void ClickOnInGameFriendsButton()
        {
            NotGameFriendsPanel.SetActive(false);
            InGameFriendsPanel.SetActive(true);
            InGameFriendsButton.GetComponent<Image>().color = activeButtonColor;
            InGameFriendsButton.transform.GetChild(0).GetComponent<Text>().color = deactiveButtonColor;
            NotGameFriendsButton.GetComponent<Image>().color = deactiveButtonColor;
            NotGameFriendsButton.transform.GetChild(0).GetComponent<Text>().color = activeButtonColor;
        }

        public void ClickOnNotGameFriendsButton()
        {
            NotGameFriendsPanel.SetActive(true);
            InGameFriendsPanel.SetActive(false);
            InGameFriendsButton.GetComponent<Image>().color = deactiveButtonColor;
            InGameFriendsButton.transform.GetChild(0).GetComponent<Text>().color = activeButtonColor;
            NotGameFriendsButton.GetComponent<Image>().color = activeButtonColor;
            NotGameFriendsButton.transform.GetChild(0).GetComponent<Text>().color = deactiveButtonColor;
        }

        /// <summary>
        /// If this receives a ScrollRect's normalized position, a y of 0 is the bottom edge, so
        /// reaching the bottom triggers the next page.
        /// </summary>
        public void OnNotGameGridValueChanges(Vector2 pos)
        {
            if ((pos.y <= 0) && (inviteFriendsCount > inviteFriendListOffset) && !isLoading)
            {
                NotGameLoadingPanel.SetActive(true);
                SocialNetworkManager.Instance.VkController.GetFriendList(false, inviteFriendListLength, inviteFriendListOffset);
                isLoading = true;
                Debug.Log("Send request GetInviteVkUserFriends");
            }
        }
        public void OnAlreadyGameGridValueChanges(Vector2 pos)
        {
            if ((pos.y <= 0) && (alreadyInGameFriendsCount > inGameFriendListOffset) && !isInGameLoading)
            {
                InGameLoadingPanel.SetActive(true);
                SocialNetworkManager.Instance.VkController.GetFriendList(true, inGameFriendListLength, inGameFriendListOffset);
                isInGameLoading = true;
                Debug.Log("Send request GetAlreadyGameVkUserFriends");
            }
        }

        private void Vk_OnInviteListFriendsComplete(object data, int count)
        {
            // The payload is cast directly to List<VkProfile>, so a payload of any other type
            // throws InvalidCastException.
            List<VkProfile> friendsList = (List<VkProfile>)data;
            inviteFriendsCount = count;
            NotGameLoadingPanel.SetActive(false);
            foreach (VkProfile friend in friendsList)
            {
                GameObject newObject = Instantiate(templateVkFriends.gameObject);
                newObject.transform.SetParent(NotGameFriendsPanel.transform.GetChild(0), false);
                UIVkUserValue userValue = newObject.GetComponent<UIVkUserValue>();
                userValue.SetFriendValues(friend, false, SocialNetworkManager.Instance.VkController);
				userValue.SetGUIPopupWindowInstance(popupWindow);
			}
            // The offset moves forward and the loading flag clears only after all rows are added,
            // which allows the next scroll request.
            inviteFriendListOffset += inviteFriendListLength;
            isLoading = false;
        }

        /// <summary>
        /// Mirrors the invite handler for the in-game list. It passes true to SetFriendValues and
        /// uses that list's own panel, total, offset and flag.
        /// </summary>
        private void Vk_OnAlreadyInGameListFriendsComplete(object data, int count)
        {
            List<VkProfile> friendsList = (List<VkProfile>)data;
            alreadyInGameFriendsCount = count;
            InGameLoadingPanel.SetActive(false);
            foreach (VkProfile friend in friendsList)
            {
                GameObject newObject = Instantiate(templateVkFriends.gameObject);
                newObject.transform.SetParent(InGameFriendsPanel.transform.GetChild(0), false);
                UIVkUserValue userValue = newObject.GetComponent<UIVkUserValue>();
                userValue.SetFriendValues(friend, true, SocialNetworkManager.Instance.VkController);
				userValue.SetGUIPopupWindowInstance(popupWindow);
			}
            inGameFriendListOffset += inGameFriendListLength;
            isInGameLoading = false;
        }
    }
}
