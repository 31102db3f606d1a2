// Stand-in for the Soomla store (billing): the catalogue types that Tosei describes, the store it is
// given to, and the store's events. No purchase is ever made here: every purchase is refused unpaid.
using System;
using System.Collections.Generic;

namespace Soomla.Store
{
	public interface IStoreAssets
	{
		int GetVersion();
		VirtualCurrency[] GetCurrencies();
		VirtualGood[] GetGoods();
		VirtualCurrencyPack[] GetCurrencyPacks();
		VirtualCategory[] GetCategories();
	}

	public abstract class PurchaseType { }

	public class PurchaseWithMarket : PurchaseType
	{
		public string productId;
		public double price;
		public PurchaseWithMarket(string productId, double price) { this.productId = productId; this.price = price; }
	}

	public class VirtualItem
	{
		public string Name, Description, ItemId;
		public VirtualItem(string name, string description, string itemId) { Name = name; Description = description; ItemId = itemId; }
	}

	public class VirtualCurrency : VirtualItem
	{
		public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId) { }
	}

	public class PurchasableVirtualItem : VirtualItem
	{
		public PurchaseType PurchaseType;
		public PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId) { PurchaseType = purchaseType; }
	}

	public class VirtualCurrencyPack : PurchasableVirtualItem
	{
		public int CurrencyAmount;
		public string CurrencyItemId;
		public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType)
		{
			CurrencyAmount = currencyAmount;
			CurrencyItemId = currencyItemId;
		}
	}

	public class VirtualGood : VirtualItem
	{
		public VirtualGood(string name, string description, string itemId) : base(name, description, itemId) { }
	}

	public class VirtualCategory { }

	// The store holds the catalogue it is given.
	public static class SoomlaStore
	{
		internal static IStoreAssets assets;
		public static bool Initialize(IStoreAssets storeAssets) { assets = storeAssets; return true; }
	}

	// A purchase of a pack of the catalogue is never paid: the store reports it cancelled.
	public static class StoreInventory
	{
		public static void BuyItem(string itemId)
		{
			VirtualCurrencyPack pack = Array.Find(SoomlaStore.assets.GetCurrencyPacks(), p => p.ItemId == itemId);
			if (pack == null) throw new ArgumentException("no item with id " + itemId);
			StoreEvents.OnMarketPurchaseCancelled(pack);
		}
	}

	// The store's events; a paid purchase is reported through OnMarketPurchase (only a test calls it).
	public static class StoreEvents
	{
		public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase = delegate { };
		public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled = delegate { };
	}
}
