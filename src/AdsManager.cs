using System;
using UnityEngine;
using net.priririx.words;
using UnityEngine.Advertisements;

namespace net.priririx.ads
{
    /// <summary>
    /// Rewarded video ads through Unity Ads.
    /// </summary>
    public class AdsManager : SceneSingleton<AdsManager>
    {
        [SerializeField] private string rewardedPlacementId = "rewardedVideo";

        public bool IsLoadedRewardedVideoAd
        {
            get { return Advertisement.IsReady(rewardedPlacementId); }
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
