// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service: the products the game adds
// load with a price (their own, or their type's), and every purchase answers unpaid
// (OnPurchaseFailed); nothing is ever granted.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }

    public enum InitializationFailureReason { PurchasingUnavailable }

    public enum PurchaseFailureReason { PaymentDeclined }

    public enum PurchaseProcessingResult { Complete }

    public interface IPurchasingModule {}

    public interface IExtensionProvider {}

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    // Store-specific ids of a product: id, store names.
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores) ids[store] = id;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return ids.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal string ForStore(string store, string fallback) { return ids.TryGetValue(store, out string id) ? id : fallback; }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }

        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; private set; }

        public ProductMetadata(string localizedPriceString) { this.localizedPriceString = localizedPriceString; }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        /// <summary>
        /// These are fixed values in this stub: every product is purchasable and none has a receipt
        /// or transaction id, where Unity IAP takes them from the store.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public bool hasReceipt { get { return false; } }
        public string receipt { get { return null; } }
        public string transactionID { get { return null; } }

        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }
    }

    public class ProductCollection
    {
        public Product[] all { get; private set; }

        internal ProductCollection(Product[] all) { this.all = all; }

        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        /// <summary>
        /// The modules are ignored in this stub, whereas in Unity IAP they choose the store
        /// backends that the builder configures.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // Only the GooglePlay id is kept as the store-specific id, falling back to the product
            // id, on every platform; Unity IAP picks the id for the store in use.
            products.Add(new ProductDefinition(id, storeIDs.ForStore(GooglePlay.Name, id), type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        // Driver hook (not Unity's): the localized price each product type loads with.
        public static readonly Dictionary<ProductType, string> prices = new Dictionary<ProductType, string>
        {
            { ProductType.Consumable, "0,99 €" },
            { ProductType.NonConsumable, "4,99 €" },
        };

        // Driver hook (not Unity's): the localized price of a product that has its own, by id; the
        // special offer costs less than the same package at its normal price.
        public static readonly Dictionary<string, string> productPrices = new Dictionary<string, string>
        {
            { "gempackage_5r14j15v21c_s", "0,49 €" },
        };

        private class Controller : IStoreController
        {
            public IStoreListener listener;
            public ProductCollection products { get; set; }

            public void InitiatePurchase(Product product)
            {
                Engine.RunLater(0f, () => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
            }
        }

        private class Extensions : IExtensionProvider {}

        // The store answers in a later frame, on the main thread.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Product[] products = builder.products.Select(d => new Product(d, new ProductMetadata(productPrices.TryGetValue(d.id, out string price) ? price : prices[d.type]))).ToArray();
            var controller = new Controller { listener = listener, products = new ProductCollection(products) };
            Engine.RunLater(0f, () => listener.OnInitialized(controller, new Extensions()));
        }
    }
}
