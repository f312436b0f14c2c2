/*
 * Opens on either a reward view or a countdown, depending on whether the Gift component reports a
 * gift ready. A ready gift is generated at once, and its result arrives through OnGetGift, which
 * fills and reveals the reward panel. The handlers are attached before GenerationGift is called,
 * so a result raised during that call still reaches this popup, and they are removed on disable.
 */
using UnityEngine;
using UnityEngine.UI;
using net.priririx.Lang;

namespace net.priririx.words
{
    /// <summary>
    /// Daily gift: takes the gift when it is ready and shows the reward, else the time left.
    /// </summary>
    public class UIGiftPopup : UIPopup
    {
        [SerializeField] private UIController uiController;
        [SerializeField] private Gift gift;
        [SerializeField] private GameObject rewardPanel;
        [SerializeField] private Text amountText;
        [SerializeField] private Text rewardText;
        [SerializeField] private GameObject timerPanel;
        [SerializeField] private Text timeText;

        private void OnEnable()
        {
            gift.OnGetGift += Gift_OnGetGift;
            gift.OnChangeGiftTimer += Gift_OnChangeGiftTimer;

            // Both panels start hidden, and the reward panel appears only once OnGetGift fires.
            rewardPanel.SetActive(false);
            timerPanel.SetActive(false);
            if (gift.IsGiftAvailable)
            {
                gift.GenerationGift();
                if (ResourceManager.Instance.StepTutorial == TutorialStep.Gift)
                {
                    ResourceManager.Instance.StepTutorial = TutorialStep.GiftPopup;
                }
            }
            else
            {
                timerPanel.SetActive(true);
                // Fills the timer label at once rather than waiting for the next timer event.
                Gift_OnChangeGiftTimer();
            }
        }

        private void OnDisable()
        {
            gift.OnGetGift -= Gift_OnGetGift;
            gift.OnChangeGiftTimer -= Gift_OnChangeGiftTimer;
        }

        private void Gift_OnGetGift(GiftElement g)
        {
            // Any gift type other than the two boosters uses the money text key.
            string key = "GiftMoney";
            if (g.type == GiftType.FreezeTimeBooster) key = "GiftFreeze";
            else if (g.type == GiftType.CastTopLetterBooster) key = "GiftTopLetter";

            amountText.text = g.v.ToString();
            // The amount is passed as the format argument of the localized UI text for the chosen
            // key.
            rewardText.text = string.Format(LanguageManager.Instance.GetText("UI", key), g.v);
            rewardPanel.SetActive(true);
        }

        private void Gift_OnChangeGiftTimer()
        {
            timeText.text = gift.CurrTimeFormat;
        }

        public void ClickClosePopup()
        {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            if (ResourceManager.Instance.StepTutorial == TutorialStep.GiftPopup)
            {
                // Closing the popup during the GiftPopup step moves the tutorial on to the
                // double-money step.
                ResourceManager.Instance.StepTutorial = TutorialStep.PrepareDoubleMoney;
            }
            uiController.AnimHidePopupToTop(this);
        }
    }
}
