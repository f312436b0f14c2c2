using UnityEngine;

namespace net.priririx.words
{
    /// <summary>
    /// Opens the platform's leaderboard and achievements screens.
    /// </summary>
    public class GameServicesIntegration : SceneSingleton<GameServicesIntegration>
    {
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
