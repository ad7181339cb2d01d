/*
 * Connects the game to Unity IAP. It registers three consumable coin packs and one non-consumable
 * ad removal, and applies their rewards. Awake publishes the instance, and Start triggers
 * asynchronous store initialization, whose result arrives in OnInitialized or OnInitializeFailed.
 * A purchase runs from a Buy_ method through BuyProductID, which shows a waiting modal and starts
 * the purchase. The store then calls ProcessPurchase to credit, save and close modals, or
 * OnPurchaseFailed to show an error. Every failure path shows an error modal or logs to
 * Crashlytics.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using Fabric.Crashlytics;
using Assets.Scripts.Helpers;

namespace Assets.Scripts
{
    public class IAPManager : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Static, so a later instance of this component reuses a store that is already
        /// initialized. Only OnInitialized sets these fields, and both must be non-null for
        /// IsInitialized to pass.
        /// </summary>
        private static IStoreController m_StoreController;
        private static IExtensionProvider m_StoreExtensionProvider;

        /// <summary>
        /// ProcessPurchase matches incoming product IDs against these constants with ordinal
        /// comparison.
        /// </summary>
        public const string PRODUCT_1K_Coin = "cargomania.coins1k";
        public const string PRODUCT_5K_Coin = "cargomania.coins5k";
        public const string PRODUCT_10K_Coin = "cargomania.coins10k";
        public const string PRODUCT_REMOVEADS = "cargomania.removeads";

        public static IAPManager Instance { get; private set; }

        /// <summary>
        /// The most recent Awake wins; an earlier instance is replaced in Instance but not
        /// destroyed.
        /// </summary>
        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            // Skips initialization when an earlier instance already holds a static controller.
            if (m_StoreController == null) InitializePurchasing();
        }

        public void InitializePurchasing()
        {
            // IsInitialized stays false until the asynchronous OnInitialized callback arrives.
            if (IsInitialized()) return;

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            builder.AddProduct(PRODUCT_1K_Coin, ProductType.Consumable);
            builder.AddProduct(PRODUCT_5K_Coin, ProductType.Consumable);
            builder.AddProduct(PRODUCT_10K_Coin, ProductType.Consumable);
            // Consumables can be bought repeatedly and are credited on every ProcessPurchase. The
            // non-consumable is owned once and can come back through restore.
            builder.AddProduct(PRODUCT_REMOVEADS, ProductType.NonConsumable);
            UnityPurchasing.Initialize(this, builder);
        }

        private bool IsInitialized()
        {
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

        public void Buy_1K_COIN()
        {
            BuyProductID(PRODUCT_1K_Coin);
        }

        public void Buy_5K_COIN()
        {
            BuyProductID(PRODUCT_5K_Coin);
        }

        public void Buy_10K_COIN()
        {
            BuyProductID(PRODUCT_10K_Coin);
        }

        public void Buy_Remove_Ads()
        {
            BuyProductID(PRODUCT_REMOVEADS);
        }

        /// <summary>
        /// The waiting modal stays up until ProcessPurchase hides modals or OnPurchaseFailed shows
        /// an error modal.
        /// </summary>
        private void BuyProductID(string productId)
        {
            if (IsInitialized())
            {
                var product = m_StoreController.products.WithID(productId);
                // A product missing from the catalog, or not currently purchasable, is reported to
                // the user and to Crashlytics, and no purchase starts.
                if (product != null && product.availableToPurchase)
                {
                    UiManager.Instance.ShowModal(Modals.WAITING, null);
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    m_StoreController.InitiatePurchase(product);
                }
                else
                {
                    UiManager.Instance.ShowModal(Modals.ERROR,
                        "Not purchasing product, either is not found or is not available for purchase");
                    Crashlytics.RecordCustomException("IAP Error",
                        "BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase",
                        "IAPManager.cs L:153");
                }
            }
            else
            {
                UiManager.Instance.ShowModal(Modals.ERROR, "Products not initialized yet, please try again later.");
                Crashlytics.RecordCustomException("IAP Error", "BuyProductID FAIL. Not initialized.",
                    "IAPManager.cs L:163");
            }
        }

        public void RestorePurchases()
        {
            if (!IsInitialized())
            {
                UiManager.Instance.ShowModal(Modals.ERROR, "Products not initialized yet, please try again later.");
                Crashlytics.RecordCustomException("IAP Error", "RestorePurchases FAIL. Not initialized.",
                    "IAPManager.cs L:178");
                return;
            }

            // Restoring only runs on iPhone and macOS players, through the Apple extension. The
            // boolean result is shown in a modal, and any restored purchases are delivered again
            // through ProcessPurchase.
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                UiManager.Instance.ShowModal(Modals.WAITING, null);
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                apple.RestoreTransactions(result =>
                {
                    if (result)
                        UiManager.Instance.ShowModal(Modals.INFO, AppState.Translate.RestoreSucceed);
                    else
                        UiManager.Instance.ShowModal(Modals.ERROR, AppState.Translate.RestoreError);

                    Debug.Log("RestorePurchases continuing: " + result +
                              ". If no further messages, no purchases available to restore.");
                });
            }
            else
            {
                // On other platforms the user sees nothing; the attempt is only recorded in
                // Crashlytics.
                Crashlytics.RecordCustomException("IAP Error",
                    "RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform,
                    "IAPManager.cs L:213");
            }
        }

        /// <summary>
        /// Storing both objects makes IsInitialized true. Listeners are then given the controller
        /// through EventBus.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("OnInitialized: PASS");
            m_StoreController = controller;
            m_StoreExtensionProvider = extensions;
            EventBus.IAPManagerInitialized(m_StoreController);
        }

        /// <summary>
        /// The static fields stay null after a failure, so later buys and restores show the
        /// not-initialized error. A new instance's Start will attempt initialization again.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Crashlytics.RecordCustomException("IAP Error",
                "OnInitializeFailed InitializationFailureReason:" + error, "IAPManager.cs L:238");
        }

        /// <summary>
        /// Coin packs add 1000, 5000 or 10000 coins, save, raise CoinCountChanged and close modals.
        /// Ad removal disables ads, sets the persisted flag and saves. Every path, including an
        /// unrecognised ID, returns Complete, which tells the store the transaction is finished.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            if (string.Equals(args.purchasedProduct.definition.id, PRODUCT_1K_Coin, StringComparison.Ordinal))
            {
                AnalyticsEvent.ItemAcquired(AcquisitionType.Premium, "store", 1000f, "coin");
                // Saving before returning Complete keeps the credit on disk once the store treats
                // the transaction as done.
                AppState.GameData.CoinCount += 1000;
                GameDataManager.Instance.Save();
                EventBus.CoinCountChanged();
                UiManager.Instance.HideModals();
            }
            else if (string.Equals(args.purchasedProduct.definition.id, PRODUCT_5K_Coin, StringComparison.Ordinal))
            {
                AnalyticsEvent.ItemAcquired(AcquisitionType.Premium, "store", 5000f, "coin");
                AppState.GameData.CoinCount += 5000;
                GameDataManager.Instance.Save();
                EventBus.CoinCountChanged();
                UiManager.Instance.HideModals();
            }
            else if (string.Equals(args.purchasedProduct.definition.id, PRODUCT_10K_Coin, StringComparison.Ordinal))
            {
                AnalyticsEvent.ItemAcquired(AcquisitionType.Premium, "store", 10000f, "coin");
                AppState.GameData.CoinCount += 10000;
                GameDataManager.Instance.Save();
                EventBus.CoinCountChanged();
                UiManager.Instance.HideModals();
            }
            else if (string.Equals(args.purchasedProduct.definition.id, PRODUCT_REMOVEADS, StringComparison.Ordinal))
            {
                AnalyticsEvent.ItemAcquired(AcquisitionType.Premium, "store", 1f, "disable_ads");
                AdsManager.Instance().DisableAds();
                AppState.GameData.IsAdsDisabled = true;
                GameDataManager.Instance.Save();
                UiManager.Instance.HideModals();
            }
            else
            {
                UiManager.Instance.ShowModal(Modals.ERROR,
                    string.Format("Unrecognized product: \"{0}\"", args.purchasedProduct.definition.id));
                Crashlytics.RecordCustomException("IAP Error",
                    string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'",
                        args.purchasedProduct.definition.id), "IAPManager.cs L:290");
            }

            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// The localised payment error is formatted with the failure reason. Crashlytics receives
        /// the store-specific product ID.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            UiManager.Instance.ShowModal(Modals.ERROR, string.Format(AppState.Translate.PaymentError, failureReason));
            Crashlytics.RecordCustomException("IAP Error",
                string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
                    product.definition.storeSpecificId, failureReason), "IAPManager.cs L:310");
        }
    }
}
