// Stand-in for the Soomla store (billing): the catalogue types that Tosei describes. No purchase is
// ever made here; every purchase is unpaid.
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
		public string name, description, itemId;
		public VirtualItem(string name, string description, string itemId) { this.name = name; this.description = description; this.itemId = itemId; }
	}

	public class VirtualCurrency : VirtualItem
	{
		public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId) { }
	}

	public class VirtualCurrencyPack : VirtualItem
	{
		public int currencyAmount;
		public string currencyItemId;
		public PurchaseType purchaseType;
		public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
			: base(name, description, itemId)
		{
			this.currencyAmount = currencyAmount;
			this.currencyItemId = currencyItemId;
			this.purchaseType = purchaseType;
		}
	}

	public class VirtualGood : VirtualItem
	{
		public VirtualGood(string name, string description, string itemId) : base(name, description, itemId) { }
	}

	public class VirtualCategory { }
}
