/*
 * Shows the first-day offer's countdown and starts its purchase through InAppManager. While it is
 * enabled, the popup listens to the offer's timer and purchase events, and it unsubscribes on
 * disable so a hidden popup does not react to them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace net.priririx.words
{
    /// <summary>
    /// First-day offer: the time left and a buy button; it closes itself when the purchase
    /// reports success.
    /// </summary>
    public class UIFirstDaySpecialOfferPopup : UIPopup
    {
        [SerializeField] private UIController uiController;
        [SerializeField] private FirstDaySpecialOffer firstDayOffer;
        [SerializeField] private Text timeText;

        private void OnEnable()
        {
            firstDayOffer.OnBuyFirstDayOffer += FirstDayOffer_OnBuyFirstDayOffer;
            firstDayOffer.OnFirstDayOfferTimer += FirstDayOffer_OnFirstDayOfferTimer;
            // Fills the label at once instead of waiting for the first timer event.
            FirstDayOffer_OnFirstDayOfferTimer(firstDayOffer.GetFirstDaySpecialOfferDiffTime());
        }

        private void OnDisable()
        {
            firstDayOffer.OnBuyFirstDayOffer -= FirstDayOffer_OnBuyFirstDayOffer;
            firstDayOffer.OnFirstDayOfferTimer -= FirstDayOffer_OnFirstDayOfferTimer;
        }

        private void FirstDayOffer_OnFirstDayOfferTimer(double diffTime)
        {
            // Time left is the lifetime minus the elapsed time, clamped at zero, so once the
            // elapsed time passes the lifetime the label shows zero rather than a negative time.
            double left = System.Math.Max(0, FirstDaySpecialOffer.FirstDaySpecialOfferLifetime - diffTime);
            timeText.text = Helpers.FormatTimeWithHours(left);
        }

        private void FirstDayOffer_OnBuyFirstDayOffer(bool isSuccess)
        {
            // A failed purchase leaves the popup open so the player can try again.
            if (isSuccess) ClickClosePopup();
        }

        public void ClickBuyOffer()
        {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            // This only starts the purchase; the result arrives later through OnBuyFirstDayOffer.
            InAppManager.Instance.BuyProductID(InAppManager.FIRST_DAY_OFFER);
        }

        public void ClickClosePopup()
        {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            uiController.AnimHidePopupToTop(this);
        }
    }
}
