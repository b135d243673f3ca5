// Stand-in for Unity IAP (UnityEngine.Purchasing): a local store that lists the configured
// products and answers every purchase as unpaid, unless a test allowed that purchase first
// (UnityPurchasing.AllowNextPurchase). A product is listed at the price of the store's catalogue, in
// US dollars (UnityPurchasing.SetCatalogPrice, as the start and the tests set up the store), or else
// at 0 USD.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending,
	}

	public enum PurchaseFailureReason
	{
		ProductUnavailable,
		PaymentDeclined,
		DuplicateTransaction,
	}

	public enum InitializationFailureReason
	{
		NoProductsAvailable,
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController aController, IExtensionProvider aExtensions);
		void OnInitializeFailed(InitializationFailureReason aError);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs aArgs);
		void OnPurchaseFailed(Product aProduct, PurchaseFailureReason aReason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string aProductId);
	}

	public interface IExtensionProvider
	{
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public ProductType type { get; private set; }

		internal ProductDefinition(string aId, ProductType aType)
		{
			id = aId;
			type = aType;
		}
	}

	public class ProductMetadata
	{
		public decimal localizedPrice { get; private set; }
		public string isoCurrencyCode { get; private set; }

		public string localizedPriceString
		{
			get { return "$" + localizedPrice.ToString("0.00", CultureInfo.InvariantCulture); }
		}

		internal ProductMetadata(decimal aPrice, string aCurrencyCode)
		{
			localizedPrice = aPrice;
			isoCurrencyCode = aCurrencyCode;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public string transactionID { get; internal set; }

		internal Product(ProductDefinition aDefinition, decimal aPrice)
		{
			definition = aDefinition;
			metadata = new ProductMetadata(aPrice, "USD");
		}
	}

	public class ProductCollection
	{
		public Product[] all { get; private set; }

		internal ProductCollection(Product[] aProducts)
		{
			all = aProducts;
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product aProduct)
		{
			purchasedProduct = aProduct;
		}
	}

	public class StandardPurchasingModule
	{
		private static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance()
		{
			return s_Instance;
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> m_Products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule aModule)
		{
			return new ConfigurationBuilder();
		}

		// Adds a product to the configuration; a product added twice is kept once.
		public ConfigurationBuilder AddProduct(string aId, ProductType aType)
		{
			if (!m_Products.Any(p => p.id == aId))
			{
				m_Products.Add(new ProductDefinition(aId, aType));
			}
			return this;
		}
	}

	public static class UnityPurchasing
	{
		private class Extensions : IExtensionProvider
		{
		}

		private class StoreController : IStoreController
		{
			private readonly IStoreListener m_Listener;

			public ProductCollection products { get; private set; }

			public StoreController(IStoreListener aListener, ProductCollection aProducts)
			{
				m_Listener = aListener;
				products = aProducts;
			}

			public void InitiatePurchase(string aProductId)
			{
				Product product = products.all.FirstOrDefault(p => p.definition.id == aProductId);
				if (product == null)
				{
					m_Listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
					return;
				}
				if (product.definition.type == ProductType.NonConsumable && s_Owned.Contains(aProductId))
				{
					m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.DuplicateTransaction);
					return;
				}
				if (!s_Allowed.Remove(aProductId))
				{
					m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				product.transactionID = Guid.NewGuid().ToString("N");
				if (product.definition.type == ProductType.NonConsumable)
				{
					s_Owned.Add(aProductId);
				}
				s_Paid[product.transactionID] = aProductId;
				m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
			}
		}

		private static readonly Dictionary<string, decimal> s_Catalog = new Dictionary<string, decimal>();
		private static readonly List<string> s_Allowed = new List<string>();
		private static readonly HashSet<string> s_Owned = new HashSet<string>();
		private static readonly Dictionary<string, string> s_Paid = new Dictionary<string, string>();

		// Lists the configured products and tells the listener that the store is ready.
		public static void Initialize(IStoreListener aListener, ConfigurationBuilder aBuilder)
		{
			if (aBuilder.m_Products.Count == 0)
			{
				aListener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			Product[] products = aBuilder.m_Products.Select(d => new Product(d, s_Catalog.GetValueOrDefault(d.id))).ToArray();
			aListener.OnInitialized(new StoreController(aListener, new ProductCollection(products)), new Extensions());
		}

		// The store keeps no log of the transactions it has processed.
		public static void ClearTransactionLog()
		{
		}

		// Whether the store took payment for this product in this transaction: what the game's
		// transaction server asks the store about a receipt.
		internal static bool IsPaid(string aTransactionId, string aProductId)
		{
			string productId;
			return aTransactionId != null && s_Paid.TryGetValue(aTransactionId, out productId) && productId == aProductId;
		}

		// Sets the price, in US dollars, at which the store lists a product.
		public static void SetCatalogPrice(string aProductId, decimal aPrice)
		{
			s_Catalog[aProductId] = aPrice;
		}

		// For tests only: lets the next purchase of aProductId go through as paid.
		public static void AllowNextPurchase(string aProductId)
		{
			s_Allowed.Add(aProductId);
		}
	}
}
