using System;
using SignIn;
using net.priririx.words.WWWRequest;

namespace net.priririx.words
{
    /// <summary>
    /// VK sign-in; the progress is kept on the game's server under the VK id.
    /// </summary>
    public class VkController : SocialController<VkStandIn>
    {
        protected override string PrefsKey { get { return "VK"; } }

        protected override VkProfile CreateProfile(string id)
        {
            return new VkProfile { VkId = id };
        }

        protected override void SetInfo(VkProfile playerProfile)
        {
            SocialNetworkManager.Instance.Requester.SetInfoByVk(playerProfile, null);
        }

        protected override void GetInfo(string id, Action<DataRequest> callback)
        {
            SocialNetworkManager.Instance.Requester.GetInfoByVk(id, callback);
        }
    }
}
