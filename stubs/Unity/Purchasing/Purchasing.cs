// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that initializes with the products the
// builder names and answers every purchase unpaid (OnPurchaseFailed, PaymentDeclined) on a later
// frame. Only a test's own call to StandInStore.PayNext makes the following purchase(s) pay: the
// product then carries a receipt in Unity's unified form whose Payload holds json and signature.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IExtensionProvider { }
	public interface IPurchasingModule { }

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product, string payload);
		void InitiatePurchase(string productId);
		void ConfirmPendingPurchase(Product product);
	}

	public class ProductDefinition
	{
		public string id { get; internal set; }
		public string storeSpecificId { get; internal set; }
		public ProductType type { get; internal set; }
	}

	public class ProductMetadata
	{
		public decimal localizedPrice { get; internal set; }
		public string localizedPriceString { get; internal set; }
		public string localizedTitle { get; internal set; }
		public string localizedDescription { get; internal set; }
		public string isoCurrencyCode { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase { get; internal set; }
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
	}

	public class ProductCollection
	{
		internal readonly List<Product> list = new List<Product>();
		public Product[] all { get { return list.ToArray(); } }
		public Product WithID(string id) { return list.FirstOrDefault(x => x.definition.id == id); }
		public Product WithStoreSpecificID(string id) { return list.FirstOrDefault(x => x.definition.storeSpecificId == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }
		internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			if (products.All(x => x.id != id))
				products.Add(new ProductDefinition { id = id, storeSpecificId = id, type = type });
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new StandInStore(listener);
			foreach (var d in builder.products)
			{
				// Every product gets the same fixed metadata ($0.99, USD, title and description
				// equal to its id), whereas Unity IAP fills these from the store's catalogue.
				store.products.list.Add(new Product
				{
					definition = d,
					availableToPurchase = true,
					metadata = new ProductMetadata { localizedPrice = 0.99m, localizedPriceString = "$0.99", localizedTitle = d.id, localizedDescription = d.id, isoCurrencyCode = "USD" }
				});
			}
			// Initialization always succeeds here, even with no products; Unity IAP calls
			// OnInitializeFailed when the store is unavailable or offers none of them.
			SdkLater.Next(() => listener.OnInitialized(store, store));
		}
	}

	/// <summary>The stand-in store. A test calls PayNext to have the next purchase(s) paid.</summary>
	public class StandInStore : IStoreController, IExtensionProvider
	{
		/// <summary>Key the stand-in store signs its receipts' json with (the server stand-in checks it).</summary>
		public const string SigningKey = "stand-in store";
		static int paid, transactions;
		readonly IStoreListener listener;
		readonly ProductCollection collection = new ProductCollection();

		internal StandInStore(IStoreListener listener) { this.listener = listener; }

		/// <summary>For tests only: the next `count` purchases are paid instead of declined.</summary>
		public static void PayNext(int count = 1) { paid = count; }

		/// <summary>For tests only: purchases are declined again.</summary>
		public static void Reset() { paid = 0; }

		public ProductCollection products { get { return collection; } }

		public void InitiatePurchase(string productId) { InitiatePurchase(collection.WithID(productId), ""); }

		public void InitiatePurchase(Product product, string payload)
		{
			Debug.Log("[StandInStore] InitiatePurchase " + (product == null ? "null" : product.definition.id));
			if (product == null || paid <= 0)
			{
				SdkLater.Next(() => listener.OnPurchaseFailed(product, product == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PaymentDeclined));
				return;
			}
			paid--;
			var id = "standin." + DateTime.UtcNow.Ticks + "." + (++transactions);
			var json = MiniJson.JsonEncode(new Dictionary<string, object> {
				{ "orderId", id }, { "productId", product.definition.storeSpecificId },
				{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "developerPayload", payload ?? "" } });
			var inner = MiniJson.JsonEncode(new Dictionary<string, object> { { "json", json }, { "signature", Sign(json) } });
			product.transactionID = id;
			product.receipt = MiniJson.JsonEncode(new Dictionary<string, object> { { "Store", "StandInStore" }, { "TransactionID", id }, { "Payload", inner } });
			SdkLater.Next(() =>
			{
				// A Pending answer leaves the receipt set until ConfirmPendingPurchase; unlike
				// Unity IAP, an unconfirmed purchase is never delivered again on a later
				// initialization.
				if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
					ConfirmPendingPurchase(product);
			});
		}

		public void ConfirmPendingPurchase(Product product)
		{
			if (product != null)
				product.receipt = null;
		}

		/// <summary>Hex HMAC-SHA256 of the receipt json under SigningKey.</summary>
		public static string Sign(string json)
		{
			using (var h = new HMACSHA256(Encoding.UTF8.GetBytes(SigningKey)))
				return Convert.ToHexString(h.ComputeHash(Encoding.UTF8.GetBytes(json))).ToLowerInvariant();
		}
	}
}
