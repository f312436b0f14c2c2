using UnityEngine;

namespace net.priririx.Extension
{
    /// <summary>
    /// Asks the player to rate the game by opening its store page.
    /// </summary>
    public static class RateUs
    {
        public const string StoreUrl = "https://play.google.com/store/apps/details?id=net.priririx.abcat";

        public static void ShowMessage()
        {
            Application.OpenURL(StoreUrl);
        }
    }
}
