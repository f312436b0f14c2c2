using net.priririx.socialnetwork.FB;
using net.priririx.words.WWWRequest;
using UnityEngine;

namespace net.priririx.words
{
    /// <summary>
    /// Holds the Facebook and VK controllers and the server requester; after each full save it sends
    /// the progress of every signed-in network to the game's server.
    /// </summary>
    public class SocialNetworkManager : SceneSingleton<SocialNetworkManager>
    {
        [SerializeField] private FbController fbController;
        [SerializeField] private VkController vkController;
        [SerializeField] private Requester requester;

        public ISocialNetwork FbController { get { return fbController; } }
        public ISocialNetwork VkController { get { return vkController; } }
        public Requester Requester { get { return requester; } }

        private void Start()
        {
            ResourceManager.Instance.OnSaveAllData += ResourceManager_OnSaveAllData;
        }

        private void OnDestroy()
        {
            if (!ResourceManager.IsNull)
            {
                ResourceManager.Instance.OnSaveAllData -= ResourceManager_OnSaveAllData;
            }
        }

        private void ResourceManager_OnSaveAllData(bool value)
        {
            fbController.PutInfo();
            vkController.PutInfo();
        }
    }
}
