// Stand-in for Unity IAP (UnityEngine.Purchasing): a store offering every product added, answering on
// the next frame and declining every payment, unless a test sets StandardPurchasingModule.PaidForTests.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable, NonConsumable
    }

    public enum PurchaseProcessingResult
    {
        Complete, Pending
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable, NoProductsAvailable
    }

    public enum PurchaseFailureReason
    {
        ProductUnavailable, PaymentDeclined
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule Shared = new StandardPurchasingModule();

        /// <summary>Test-only switch (false by default, set by nothing in the game or host): when true,
        /// payments go through and ProcessPurchase is called with the product, now holding a receipt.</summary>
        public static bool PaidForTests { get; set; }

        public static StandardPurchasingModule Instance() => Shared;
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> Products = new List<Product>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.RemoveAll(p => p.definition.id == id);
            Products.Add(new Product { definition = new ProductDefinition { id = id, storeSpecificId = id } });
            return this;
        }
    }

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
        void InitiatePurchase(string productId);
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; } = "$0.99";
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public bool availableToPurchase => true;
        public string receipt { get; internal set; }
        public bool hasReceipt => receipt != null;
    }

    public class ProductCollection
    {
        public Product[] all { get; internal set; }

        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id || p.definition.storeSpecificId == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store { Listener = listener, products = new ProductCollection { all = builder.Products.ToArray() } };
            UnityPlayer.NextFrame(() =>
            {
                Debug.Log("[IAP] store ready with " + store.products.all.Length + " products");
                listener.OnInitialized(store, store);
            });
        }
    }

    internal class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        internal IStoreListener Listener;

        public ProductCollection products { get; internal set; }

        public void InitiatePurchase(string productId) => InitiatePurchase(products.WithID(productId));

        public void InitiatePurchase(Product product)
        {
            UnityPlayer.NextFrame(() =>
            {
                if (product == null || products.WithID(product.definition.id) != product)
                {
                    Debug.Log("[IAP] purchase failed: product unavailable");
                    Listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                }
                else if (StandardPurchasingModule.PaidForTests)
                {
                    product.receipt = "test-receipt:" + product.definition.id + ":" + Guid.NewGuid().ToString("N");
                    Debug.Log("[IAP] purchase of '" + product.definition.id + "' paid (test)");
                    Listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                }
                else
                {
                    Debug.Log("[IAP] purchase of '" + product.definition.id + "' failed: payment declined");
                    Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
            });
        }

        public T GetExtension<T>() where T : IStoreExtension => this is T extension ? extension : default(T);

        public void RestoreTransactions(Action<bool> callback)
        {
            UnityPlayer.NextFrame(() =>
            {
                Debug.Log("[IAP] restore finished: nothing to restore");
                callback?.Invoke(true);
            });
        }
    }
}
