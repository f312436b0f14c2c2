// Plain ads stand-in for Unity Ads (UnityEngine.Advertisements), not the real service: a rewarded
// ad is ready and finishes as soon as it is shown, unless a test itself sets Advertisement.Ready
// to false (then it is not ready and showing answers Failed).
namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Finished }

    public class ShowOptions
    {
        public System.Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>Tests only: false makes the ad not ready; true again at each Engine.Reset.</summary>
        public static bool Ready = true;

        static Advertisement()
        {
            Engine.OnReset += () => Ready = true;
        }

        public static bool IsReady(string placementId)
        {
            return Ready;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Debug.Log("Ads stand-in: " + (Ready ? "showed " : "not ready, failed ") + placementId);
            if (showOptions != null && showOptions.resultCallback != null)
            {
                showOptions.resultCallback(Ready ? ShowResult.Finished : ShowResult.Failed);
            }
        }
    }
}
