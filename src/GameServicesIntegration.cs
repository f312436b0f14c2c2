using UnityEngine;

namespace net.priririx.words
{
    /// <summary>
    /// Opens the platform's leaderboard and achievements screens.
    /// </summary>
    public class GameServicesIntegration : MonoBehaviour
    {
        private static GameServicesIntegration instance;

        public static GameServicesIntegration Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<GameServicesIntegration>();
                }
                return instance;
            }
        }

        public static bool IsNull
        {
            get { return instance == null; }
        }

        public void ShowRating()
        {
            Social.ShowLeaderboardUI();
        }

        public void ShowAchievements()
        {
            Social.ShowAchievementsUI();
        }
    }
}
