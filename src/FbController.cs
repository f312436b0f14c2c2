/*
 * Fits Facebook into the shared social controller: it sets the prefs key, builds the profile type
 * and sends saves and loads to the Facebook calls of the scene's server requester.
 */
using System;
using SignIn;
using net.priririx.words;
using net.priririx.words.WWWRequest;

namespace net.priririx.socialnetwork.FB
{
    /// <summary>
    /// Facebook sign-in; the progress is kept on the game's server under the Facebook id.
    /// </summary>
    public class FbController : SocialController<FacebookStandIn>
    {
        protected override string PrefsKey { get { return "FB"; } }

        protected override VkProfile CreateProfile(string id)
        {
            // FbId stores the id in the inherited VkId, so code built on VkProfile still finds it.
            return new FbProfile { FbId = id };
        }

        protected override void SetInfo(VkProfile playerProfile)
        {
            // A plain VkProfile here throws InvalidCastException; no callback is passed, so
            // nothing waits on the answer.
            SocialNetworkManager.Instance.Requester.SetInfoByFb((FbProfile)playerProfile, null);
        }

        protected override void GetInfo(string id, Action<DataRequest> callback)
        {
            SocialNetworkManager.Instance.Requester.GetInfoByFb(id, callback);
        }
    }
}
