// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that initialises with the configured products and answers unpaid (every purchase fails) unless a test sets UnityPurchasing.TestPurchasesSucceed; only the members the code calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
    public interface IStoreExtension { }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, Subscription }
    public enum PurchaseProcessingResult { Pending }
    public enum PurchaseFailureReason { PaymentDeclined, UserCancelled, DuplicateTransaction }
    public enum InitializationFailureReason { PurchasingUnavailable }
    public enum Result { True, False }

    public static class AppleAppStore { public const string Name = "AppleAppStore"; }
    public static class GooglePlay { public const string Name = "GooglePlay"; }
    public static class AmazonApps { public const string Name = "AmazonAppStore"; }
    public static class MacAppStore { public const string Name = "MacAppStore"; }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        Dictionary<string, string> GetIntroductoryPriceDictionary();
        void RestoreTransactions(Action<bool> callback);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    // Store-specific ids of a product: { "id", storeName } entries.
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly List<KeyValuePair<string, string>> ids = new List<KeyValuePair<string, string>>();
        public void Add(string id, params string[] stores) { foreach (string s in stores) ids.Add(new KeyValuePair<string, string>(s, id)); }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => ids.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule module) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type) => AddProduct(id, type, null);
        /// <summary>
        /// storeIDs is ignored: the store-specific id is always the plain id, whatever stores the
        /// IDs map it to.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            definitions.Add(new ProductDefinition(id, id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public readonly string id, storeSpecificId;
        public readonly ProductType type;
        public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
    }

    /// <summary>
    /// Nothing fills these fields in this stub, so prices stay zero and the strings empty, whereas
    /// a real store supplies localized prices once it has initialised.
    /// </summary>
    public class ProductMetadata
    {
        public decimal localizedPrice;
        public string localizedPriceString = "", isoCurrencyCode = "";
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public bool availableToPurchase { get; internal set; } = true;
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public static class UnityPurchasing
    {
        // Set only by a test: purchases then succeed with a receipt of the stand-in store instead of failing.
        public static bool TestPurchasesSucceed;
        public const string TestStoreName = "StandInStore";

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInStore(listener);
            foreach (ProductDefinition d in builder.definitions)
                store.products.all.Add(new Product { definition = d });
            Later(() => listener.OnInitialized(store, store));
        }

        // Unity IAP answers on a later frame: post to the engine loop's context when there is one.
        internal static void Later(Action action)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            if (context != null) context.Post(_ => action(), null);
            else action();
        }

        class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener listener;
            public ProductCollection products { get; } = new ProductCollection();
            public StandInStore(IStoreListener listener) { this.listener = listener; }

            public void InitiatePurchase(Product product)
            {
                if (!TestPurchasesSucceed)
                {
                    Later(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                    return;
                }
                product.transactionID = Guid.NewGuid().ToString("N");
                product.receipt = new JObject { ["Store"] = TestStoreName, ["TransactionID"] = product.transactionID, ["Payload"] = product.definition.storeSpecificId }.ToString(Formatting.None);
                Later(() => listener.ProcessPurchase(new PurchaseEventArgs(product)));
            }

            // A confirmed consumable is used up; a subscription keeps its receipt.
            public void ConfirmPendingPurchase(Product product)
            {
                if (product.definition.type == ProductType.Consumable) product.receipt = product.transactionID = null;
            }

            public T GetExtension<T>() where T : IStoreExtension => (T)(object)this;
            public Dictionary<string, string> GetIntroductoryPriceDictionary() => new Dictionary<string, string>();
            /// <summary>
            /// Always reports success and replays no earlier purchase to ProcessPurchase, unlike a
            /// real restore.
            /// </summary>
            public void RestoreTransactions(Action<bool> callback) => Later(() => callback(true));
        }
    }

    public class SubscriptionInfo
    {
        public Result isFreeTrial() => Result.False;
    }

    public class SubscriptionManager
    {
        /// <summary>
        /// Both arguments are ignored, and isFreeTrial always answers False.
        /// </summary>
        public SubscriptionManager(Product product, string introJson) { }
        public SubscriptionInfo getSubscriptionInfo() => new SubscriptionInfo();
    }

    // Decodes JSON into Dictionary<string, object>, List<object>, string, long, double, bool or null; null for invalid text.
    public static class MiniJson
    {
        public static object JsonDecode(string json)
        {
            if (json == null) return null;
            try { return ToObject(JToken.ReadFrom(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })); }
            catch (JsonException) { return null; }
        }

        static object ToObject(JToken t) => t switch
        {
            JObject o => o.Properties().ToDictionary(p => p.Name, p => ToObject(p.Value)),
            JArray a => a.Select(ToObject).ToList(),
            JValue v => v.Value,
            _ => null,
        };
    }
}
