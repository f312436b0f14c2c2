/*
 * Every public method here passes a fixed event name and its values to Track, which writes them as
 * one log line. For example, FinishGame(12, 340, 3) logs "Analytics FinishGame: 12, 340, 3".
 */
using UnityEngine;

namespace net.priririx.words
{
    /// <summary>
    /// The game's analytics events, written to the log.
    /// </summary>
    public static class Analytics
    {
        /// <summary>
        /// The values are joined with ", " in the order the caller gave them. Each public method
        /// passes at least one value, so a line never ends with an empty list.
        /// </summary>
        private static void Track(string eventName, params object[] values)
        {
            Debug.Log("Analytics " + eventName + ": " + string.Join(", ", values));
        }

        public static void StartGame(int wordId) { Track("StartGame", wordId); }
        public static void GameOver(int wordId) { Track("GameOver", wordId); }
        public static void FinishGame(int wordId, int score, int stars) { Track("FinishGame", wordId, score, stars); }
        public static void OpenNewWord(int count) { Track("OpenNewWord", count); }
        public static void AddTotalMoney(int amount, string place, string item) { Track("AddTotalMoney", amount, place, item); }
        public static void RemoveTotalMoney(int amount, string place, string item) { Track("RemoveTotalMoney", amount, place, item); }
        public static void AddBooster(int amount, string place, string item) { Track("AddBooster", amount, place, item); }
        public static void RemoveBooster(int amount, string place, string item) { Track("RemoveBooster", amount, place, item); }
    }
}
