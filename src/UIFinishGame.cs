/*
 * Fills the finish popup from GameField each time it opens, and lets a rewarded ad add the round's
 * coins a second time. The stars come from LevelManager.CalculationStars for the current word and
 * score, and the double button's active state is the only guard against paying twice.
 */
using UnityEngine;
using UnityEngine.UI;
using net.priririx.ads;

namespace net.priririx.words
{
    /// <summary>
    /// Result popup: score, stars and the coins earned, which a rewarded ad can double once.
    /// </summary>
    public class UIFinishGame : UIPopup
    {
        [SerializeField] private GameField gameField;
        [SerializeField] private Text scoreText;
        [SerializeField] private Text moneyText;
        [SerializeField] private Image[] starImages;
        [SerializeField] private Sprite activeSprite;
        [SerializeField] private Sprite noActiveSprite;
        [SerializeField] private Button doubleMoneyBtn;

        private void OnEnable()
        {
            int score = gameField.GameScore;
            scoreText.text = score.ToString();
            // Shows the single payout; a successful double rewrites it to twice this value.
            moneyText.text = gameField.MoneyAfterFinishGame.ToString();

            int star = ResourceManager.Instance.LevelManager.CalculationStars(ResourceManager.Instance.LevelManager.CurrentWord, score);
            for (int i = 0; i < starImages.Length; i++)
            {
                // Stars fill from the left: with star 2 and three images, indexes 0 and 1 get
                // activeSprite and index 2 gets noActiveSprite.
                starImages[i].sprite = (i + 1) <= star ? activeSprite : noActiveSprite;
            }

            // Re-enabled on each opening, so every finished round gets one chance to double.
            doubleMoneyBtn.gameObject.SetActive(true);
        }

        public void ClickDoubleMoney()
        {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            // The tutorial step advances at the click, before the ad result is known.
            if (ResourceManager.Instance.StepTutorial == TutorialStep.DoubleMoney)
            {
                ResourceManager.Instance.StepTutorial = TutorialStep.RockBunch;
            }

            AdsManager.Instance.ShowRewardedVideoAd((bool result) =>
            {
                // The button is hidden on success, so the money is added again only once.
                if (result && doubleMoneyBtn.gameObject.activeSelf)
                {
                    // The same MoneyAfterFinishGame is added a second time, which is what doubles
                    // the shown amount.
                    int money = gameField.MoneyAfterFinishGame;
                    ResourceManager.Instance.TotalMoney += money;
                    Analytics.AddTotalMoney(money, "double_money", "money");
                    moneyText.text = (money * 2).ToString();
                    doubleMoneyBtn.gameObject.SetActive(false);
                }
            });
        }
    }
}
