using System;
using UnityEngine;
using UnityEngine.Advertisements;

namespace net.priririx.ads
{
    /// <summary>
    /// Rewarded video ads through Unity Ads.
    /// </summary>
    public class AdsManager : MonoBehaviour
    {
        private static AdsManager instance;

        public static AdsManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<AdsManager>();
                }
                return instance;
            }
        }

        public static bool IsNull
        {
            get { return instance == null; }
        }

        [SerializeField] private string rewardedPlacementId = "rewardedVideo";

        public bool IsLoadedRewardedVideoAd
        {
            get { return Advertisement.IsReady(rewardedPlacementId); }
        }

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Shows the rewarded ad; the callback gets true only when it was watched to the end.
        /// </summary>
        public void ShowRewardedVideoAd(Action<bool> callback)
        {
            Advertisement.Show(rewardedPlacementId, new ShowOptions
            {
                resultCallback = result => callback(result == ShowResult.Finished)
            });
        }
    }
}
