/*
 * Runs the bonus-money special offer popup: while enabled it listens for the offer's purchase
 * result and pulses the sale image and buy button with endless yoyo scale tweens. The buy button
 * starts an in-app purchase by product id, and a successful purchase closes the popup the same way
 * as the close button. On disable it stops listening and kills both tweens.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace net.priririx.words
{
    public class UIBonusMoneySpecialOfferPopup : UIPopup
    {
        [SerializeField] private UIController uiController;
        [SerializeField] private Image saleImage;
        [SerializeField] private RectTransform btnBuyRectTr;

        private void OnEnable()
        {
            ResourceManager.Instance.BonusMoneyOffer.OnBuyBonusMoneyOffer += SpecialOffer_OnBuyBonusMoneyOffer;

            //Init Sale Image Pulse
            saleImage.rectTransform.DOScale(new Vector3(1.07f, 1.07f, 1.07f), 1).SetLoops(-1, LoopType.Yoyo);
            btnBuyRectTr.DOScale(new Vector3(1.03f, 1.03f, 1.03f), 0.5f).SetLoops(-1, LoopType.Yoyo);
        }

        private void OnDisable()
        {
            if (!ResourceManager.IsNull) ResourceManager.Instance.BonusMoneyOffer.OnBuyBonusMoneyOffer -= SpecialOffer_OnBuyBonusMoneyOffer;
            //Clear All Tweens
            if (saleImage != null)
            {
                // Kill with false stops the looping tween where it is instead of completing it, so
                // the scale is reset by hand to let the next enable start from rest.
                DOTween.Kill(saleImage.transform, false);
                saleImage.rectTransform.localScale = Vector3.one;
            }

            if(btnBuyRectTr != null)
            {
                DOTween.Kill(btnBuyRectTr.transform, false);
                btnBuyRectTr.localScale = Vector3.one;
            }
        }

        private void SpecialOffer_OnBuyBonusMoneyOffer(bool isSuccess)
        {
            // A failed purchase leaves the popup open.
            if(isSuccess) ClickClosePopup();
        }

        public void ClickBuyOffer()
        {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            InAppManager.Instance.BuyProductID("bonus_money_offer");
        }

        public void ClickClosePopup()
        {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            uiController.AnimHidePopupToTop(this);
        }
    }
}
