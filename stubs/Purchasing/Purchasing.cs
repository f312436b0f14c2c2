// Plain billing stand-in for Unity IAP (UnityEngine.Purchasing), not the real store: products
// with a price string, initialisation that succeeds at once, and purchases that answer unpaid
// (PaymentDeclined) unless a test itself sets StandInStore.PayNextPurchase.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }

    public enum PurchaseProcessingResult { Complete }

    public enum PurchaseFailureReason { PaymentDeclined }

    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id) { this.id = id; }
        public string id { get; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string price) { localizedPriceString = price; }
        public string localizedPriceString { get; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        /// <summary>
        /// This is always true here. In Unity IAP it reflects what the store reports for the
        /// product.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
    }

    public class ProductCollection
    {
        internal readonly Dictionary<string, Product> byId = new Dictionary<string, Product>();

        public Product WithID(string id)
        {
            Product p;
            return id != null && byId.TryGetValue(id, out p) ? p : null;
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
        public Product purchasedProduct { get; }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            // The ProductType is dropped, so consumable and non-consumable products behave alike
            // here. Unity IAP registers the type with the store.
            definitions.Add(new ProductDefinition(id));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInStore(listener);
            foreach (var d in builder.definitions)
            {
                store.products.byId[d.id] = new Product { definition = d, metadata = new ProductMetadata(StandInStore.Prices[d.id]) };
            }
            // The extensions argument is null here. Unity IAP passes an extension provider.
            listener.OnInitialized(store, null);
        }
    }

    /// <summary>
    /// The stand-in store. Host API: Prices (id -> price string, set by the host for each product)
    /// and PayNextPurchase (tests only: the next purchase is paid, then it is false again).
    /// </summary>
    public class StandInStore : IStoreController
    {
        public static readonly Dictionary<string, string> Prices = new Dictionary<string, string>();
        public static bool PayNextPurchase;

        private readonly IStoreListener listener;

        static StandInStore()
        {
            Engine.OnReset += () => PayNextPurchase = false;
        }

        internal StandInStore(IStoreListener listener)
        {
            this.listener = listener;
            products = new ProductCollection();
        }

        public ProductCollection products { get; }

        public void InitiatePurchase(Product product)
        {
            bool paid = PayNextPurchase;
            PayNextPurchase = false;
            Debug.Log("Billing stand-in: " + product.definition.id + (paid ? " paid" : " not paid"));
            if (paid)
            {
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
            else
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }
    }
}
