/*
 * String constants naming a leaderboard and achievement IDs; being const, their values are copied
 * into calling code at compile time, so changing one needs callers rebuilt.
 */
namespace net.priririx.words {
	public static class GameServiceIds {
		public const string LeaderboardBestScores	= "LEADERBOARD_BEST_SCORES_ID";
		public const string AchievementFirstWord	= "ACHIEVEMENT_FIRST_WORD_ID";
		public const string AchievementDeepDive		= "ACHIEVEMENT_DEEP_DIVE_ID";
		public const string AchievementRussianFlavor	= "ACHIEVEMENT_RUSSIAN_FLAVOR_ID";
		public const string AchievementLike			= "ACHIEVEMENT_LIKE_ID";
		public const string AchievementAbcat		= "ACHIEVEMENT_ABCAT_ID";
	}
}
