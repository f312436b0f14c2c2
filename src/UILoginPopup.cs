/*
 * While enabled, this popup subscribes to the Facebook controller's login and
 * authorization-failure events, and it unsubscribes when disabled. Both handlers have empty
 * bodies.
 */
using UnityEngine;
using net.priririx.Extension;
using net.priririx.socialnetwork.FB;

namespace net.priririx.words
{
    public class UILoginPopup : UIPopup
    {
        #region UNITY_METHODS

        private void OnEnable()
        {
            SocialNetworkManager.Instance.FbController.OnLoginGame += Facebook_OnLoginGame;
            SocialNetworkManager.Instance.FbController.OnAuthorizationFailed += Facebook_OnAuthorizationFailed;
        }

        private void OnDisable()
        {
            // Instance is not touched when SocialNetworkManager.IsNull reports true, so the
            // unsubscription is skipped then.
            if (!SocialNetworkManager.IsNull)
            {
                SocialNetworkManager.Instance.FbController.OnLoginGame -= Facebook_OnLoginGame;
                SocialNetworkManager.Instance.FbController.OnAuthorizationFailed -= Facebook_OnAuthorizationFailed;
            }
        }

        #endregion

        #region PUBLIC_METHODS

        private void Facebook_OnLoginGame()
        {
        }

        private void Facebook_OnAuthorizationFailed(int code)
        {
        }


        #endregion
    }


}
