using UnityEngine;

namespace net.priririx.words
{
    /// <summary>
    /// The one-time bonus money pack: granted once when its purchase is paid.
    /// </summary>
    public class BonusMoneyOffer : MonoBehaviour
    {
        private const string IS_BUY_BONUS_MONEY_OFFER = "IS_BUY_BONUS_MONEY_OFFER";

        [SerializeField] private int money = 2000;

        public event _SimpleDelegate<bool> OnBuyBonusMoneyOffer;

        public bool IsAlreadyBuyBonusMoneyOffer
        {
            get { return PlayerPrefs.GetInt(IS_BUY_BONUS_MONEY_OFFER, 0) == 1; }
        }

        public void Buy()
        {
            if (!IsAlreadyBuyBonusMoneyOffer)
            {
                ResourceManager.Instance.TotalMoney += money;
                Analytics.AddTotalMoney(money, "money_pack", "money");
                PlayerPrefs.SetInt(IS_BUY_BONUS_MONEY_OFFER, 1);
                OnBuyBonusMoneyOffer?.Invoke(true);
            }
        }

        /// <summary>
        /// Tells the offer's listeners that its purchase was not paid.
        /// </summary>
        public void FailBuy()
        {
            OnBuyBonusMoneyOffer?.Invoke(false);
        }
    }
}
