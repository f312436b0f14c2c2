namespace net.priririx.words
{
    /// <summary>
    /// Coin packs; each buy button passes its product id. Price labels are UIIAPPriceValue.
    /// </summary>
    public class UIShopMoney : UIPopup
    {
        /// <summary>
        /// The step changes while UIController switches the process, so UITutorial sees the new
        /// step when it handles the same change after it.
        /// </summary>
        public override void OnStartShowPopup()
        {
            if (ResourceManager.Instance.StepTutorial == TutorialStep.Energy_1)
            {
                ResourceManager.Instance.StepTutorial = TutorialStep.ShopMoney;
            }
        }

        public override void OnStartHidePopup()
        {
            if (ResourceManager.Instance.StepTutorial == TutorialStep.ShopMoney)
            {
                ResourceManager.Instance.StepTutorial = TutorialStep.Energy_2;
            }
        }

        public void ClickBuyProduct(string productId)
        {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            InAppManager.Instance.BuyProductID(productId);
        }
    }
}
