/*
 * On each enable, fills the rating rows with three bots chosen from the serialized list, one bot
 * per row. Each row gets the bot's avatar, its localized name from the "AI" table and a random
 * score for the current word. Row 0 gets the score for 3 stars and each following row gets one
 * star fewer.
 */
using DG.Tweening;
using net.priririx.Lang;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

namespace net.priririx.words
{
    public class UISmallRating : MonoBehaviour
    {
        [System.Serializable]
        public struct UIBotRateValue
        {
            [SerializeField] public Image avatar;
            [SerializeField] public Text name;
            [SerializeField] public Text score;
        }
        [SerializeField] private AIRate[] bots;
        [SerializeField] private UIBotRateValue[] uiBotRateValues;

        private ResourceManager _resourceManager { get { return ResourceManager.Instance; } }
        private LevelManager _levelManager { get { return ResourceManager.Instance.LevelManager; } }

        void OnEnable()
        {
            var rateBots = new AIRate[3];
            // Picks start at a random index and step by 2, wrapping past the end once. With 5 bots
            // and a start of 4, the picks are 4, 1 (6 - 5) and 3.
            var botIndex = Random.Range(0, bots.Length);
            for (var i = 0; i < 3; i++)
            {
                rateBots[i] = bots[botIndex];
                botIndex += 2;
                // With an even count the picks can repeat, for example 4 bots starting at 0 give
                // 0, 2, 0.
                if (botIndex >= bots.Length) botIndex = botIndex - bots.Length;
            }

            // rateBots holds exactly three entries, so uiBotRateValues must have no more than
            // three rows.
            for (var i = 0; i < uiBotRateValues.Length; i++)
            {
                uiBotRateValues[i].avatar.sprite = rateBots[i].avatar;
                uiBotRateValues[i].name.text = LanguageManager.Instance.GetText("AI", rateBots[i].name);
                // Row i asks for a score worth 3 - i stars, giving 3, 2 and 1 stars from top to
                // bottom.
                uiBotRateValues[i].score.text = _levelManager.CalculationRndScoreByStars(_levelManager.CurrentWord, 3-i).ToString();
            } 
        }
    }
}
