// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that knows the products it is given, prices each at $0.01 as Unity's fake store does, and answers every purchase with an unpaid receipt unless a test has called PayNextPurchase.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public enum PurchaseProcessingResult { Complete, Pending }

    public interface IExtensionProvider { }

    public interface IPurchasingModule { }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public ProductType type { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();

        public Product WithID(string id)
        {
            return all.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            // The module argument is ignored.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition { id = id, type = type });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        static int paidPurchases;

        /// <summary>Test hook: the next purchase gets a paid receipt. Nothing in the game calls this.</summary>
        public static void PayNextPurchase()
        {
            paidPurchases++;
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StandInStore store = new StandInStore(listener);
            foreach (ProductDefinition definition in builder.products)
            {
                store.products.all.Add(new Product { definition = definition, metadata = new ProductMetadata { localizedPriceString = "$0.01", isoCurrencyCode = "USD" } });
            }
            // OnInitialized runs before Initialize returns, while Unity IAP reports initialization
            // later, after it reaches the store; one object serves as both controller and
            // extension provider.
            listener.OnInitialized(store, store);
        }

        class StandInStore : IStoreController, IExtensionProvider
        {
            readonly IStoreListener listener;
            internal readonly ProductCollection products = new ProductCollection();

            internal StandInStore(IStoreListener listener)
            {
                this.listener = listener;
            }

            ProductCollection IStoreController.products { get { return products; } }

            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                if (product == null)
                {
                    listener.OnPurchaseFailed(new Product { definition = new ProductDefinition { id = productId } }, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                bool paid = paidPurchases > 0;
                if (paid) paidPurchases--;
                product.transactionID = Guid.NewGuid().ToString("N");
                product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + (paid ? "paid" : "unpaid") + "\"}";
                // The returned PurchaseProcessingResult is ignored. In Unity IAP, a Pending result
                // leaves the transaction open and delivers it again until ConfirmPendingPurchase;
                // here nothing is delivered again, and ProcessPurchase runs before
                // InitiatePurchase returns.
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            }

            public void ConfirmPendingPurchase(Product product)
            {
                product.receipt = null;
            }
        }
    }
}
