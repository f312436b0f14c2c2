using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace net.priririx.words
{
    /// <summary>
    /// In-app purchases through Unity IAP: the scene's products, their store prices, and the
    /// grant of a paid purchase.
    /// </summary>
    public class InAppManager : SceneSingleton<InAppManager>, IStoreListener
    {
        public const string BONUS_MONEY_OFFER = "bonus_money_offer";
        public const string FIRST_DAY_OFFER = "first_day_offer";

        [Serializable]
        public class InAppProduct
        {
            public string id;
            public ProductType type;
            /// <summary>
            /// Coins a paid coin pack adds; the two offers grant their own.
            /// </summary>
            public int coins;
        }

        [SerializeField] private InAppProduct[] products;
        [SerializeField] private FirstDaySpecialOffer firstDaySpecialOffer;

        private IStoreController storeController;

        private void Awake()
        {
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (InAppProduct p in products)
            {
                builder.AddProduct(p.id, p.type);
            }
            UnityPurchasing.Initialize(this, builder);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            storeController = controller;
        }

        /// <summary>
        /// The store's data of the product, or null before the store is ready or for an unknown id.
        /// </summary>
        public ProductMetadata GetMetadataByProductId(string id)
        {
            Product product = storeController == null ? null : storeController.products.WithID(id);
            return product == null ? null : product.metadata;
        }

        public void BuyProductID(string id)
        {
            Product product = storeController == null ? null : storeController.products.WithID(id);
            if (product != null && product.availableToPurchase)
            {
                storeController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("InAppManager: cannot buy " + id);
                FailBuy(id);
            }
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            string id = e.purchasedProduct.definition.id;
            if (id == BONUS_MONEY_OFFER)
            {
                ResourceManager.Instance.BonusMoneyOffer.Buy();
            }
            else if (id == FIRST_DAY_OFFER)
            {
                firstDaySpecialOffer.Buy();
            }
            else
            {
                int coins = Array.Find(products, p => p.id == id).coins;
                ResourceManager.Instance.TotalMoney += coins;
                Analytics.AddTotalMoney(coins, "money_pack", "money");
            }
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            FailBuy(product.definition.id);
        }

        /// <summary>
        /// Only the bonus offer has a failure event; coin packs and the first-day offer stay silent.
        /// </summary>
        private void FailBuy(string id)
        {
            if (id == BONUS_MONEY_OFFER)
            {
                ResourceManager.Instance.BonusMoneyOffer.FailBuy();
            }
        }
    }
}
