/*
 * Declares the store catalogue handed to the Soomla store: one virtual currency with item id
 * currency_tosei and ten currency packs. Each pack credits a fixed amount of that currency when
 * bought through the platform market. Each pack's product id serves both as its item id and as its
 * market product id, and every pack lists a price of 0.99. No virtual goods or categories are
 * defined, so GetGoods and GetCategories return empty arrays.
 */
using Soomla.Store;

public class Tosei : IStoreAssets
{
	/// <summary>
	/// Every pack below credits this currency, so the id must match the one given to
	/// TOSEI_CURRENCY.
	/// </summary>
	public const string TOSEI_CURRENCY_ITEM_ID = "currency_tosei";
	
	public const string TOSEI_1_PRODUCT_ID		= "tosei1";
	public const string TOSEI_6_PRODUCT_ID		= "tosei6";
	public const string TOSEI_12_PRODUCT_ID	= "tosei12";
	public const string TOSEI_30_PRODUCT_ID	= "tosei30";
	public const string TOSEI_60_PRODUCT_ID	= "tosei60";
	public const string TOSEI_85_PRODUCT_ID	= "tosei85";
	public const string TOSEI_WOMAN_2_PRODUCT_ID	= "tosei_woman2";
	public const string TOSEI_WOMAN_12_PRODUCT_ID	= "tosei_woman12";
	public const string TOSEI_WOMAN_24_PRODUCT_ID	= "tosei_woman24";
	public const string TOSEI_WOMAN_60_PRODUCT_ID	= "tosei_woman60";

	public static VirtualCurrency TOSEI_CURRENCY = new VirtualCurrency(
		"Tosei","",TOSEI_CURRENCY_ITEM_ID
		);

	/// <summary>
	/// Arguments in order: name, empty description, item id, amount of currency credited (1 here),
	/// currency item id, then the market purchase with its product id and price.
	/// </summary>
	public static VirtualCurrencyPack TOSEI_1_PACK = new VirtualCurrencyPack( "1Tosei", "", TOSEI_1_PRODUCT_ID , 1, TOSEI_CURRENCY_ITEM_ID, new PurchaseWithMarket(TOSEI_1_PRODUCT_ID, 0.99));
	public static VirtualCurrencyPack TOSEI_6_PACK = new VirtualCurrencyPack( "6Tosei", "", TOSEI_6_PRODUCT_ID , 6, TOSEI_CURRENCY_ITEM_ID, new PurchaseWithMarket(TOSEI_6_PRODUCT_ID, 0.99));
	public static VirtualCurrencyPack TOSEI_12_PACK = new VirtualCurrencyPack( "12Tosei", "", TOSEI_12_PRODUCT_ID , 12, TOSEI_CURRENCY_ITEM_ID, new PurchaseWithMarket(TOSEI_12_PRODUCT_ID, 0.99));
	public static VirtualCurrencyPack TOSEI_30_PACK = new VirtualCurrencyPack( "30Tosei", "", TOSEI_30_PRODUCT_ID , 30, TOSEI_CURRENCY_ITEM_ID, new PurchaseWithMarket(TOSEI_30_PRODUCT_ID, 0.99));
	public static VirtualCurrencyPack TOSEI_60_PACK = new VirtualCurrencyPack( "60Tosei", "", TOSEI_60_PRODUCT_ID , 60, TOSEI_CURRENCY_ITEM_ID, new PurchaseWithMarket(TOSEI_60_PRODUCT_ID, 0.99));
	public static VirtualCurrencyPack TOSEI_85_PACK = new VirtualCurrencyPack( "85Tosei", "", TOSEI_85_PRODUCT_ID , 85, TOSEI_CURRENCY_ITEM_ID, new PurchaseWithMarket(TOSEI_85_PRODUCT_ID, 0.99));
	public static VirtualCurrencyPack TOSEI_WOMAN_2_PACK = new VirtualCurrencyPack( "2ToseiWoman", "", TOSEI_WOMAN_2_PRODUCT_ID , 2, TOSEI_CURRENCY_ITEM_ID, new PurchaseWithMarket(TOSEI_WOMAN_2_PRODUCT_ID, 0.99));
	public static VirtualCurrencyPack TOSEI_WOMAN_12_PACK = new VirtualCurrencyPack( "12ToseiWoman", "", TOSEI_WOMAN_12_PRODUCT_ID , 12, TOSEI_CURRENCY_ITEM_ID, new PurchaseWithMarket(TOSEI_WOMAN_12_PRODUCT_ID, 0.99));
	public static VirtualCurrencyPack TOSEI_WOMAN_24_PACK = new VirtualCurrencyPack( "24ToseiWoman", "", TOSEI_WOMAN_24_PRODUCT_ID , 24, TOSEI_CURRENCY_ITEM_ID, new PurchaseWithMarket(TOSEI_WOMAN_24_PRODUCT_ID, 0.99));
	public static VirtualCurrencyPack TOSEI_WOMAN_60_PACK = new VirtualCurrencyPack( "60ToseiWoman", "", TOSEI_WOMAN_60_PRODUCT_ID , 60, TOSEI_CURRENCY_ITEM_ID, new PurchaseWithMarket(TOSEI_WOMAN_60_PRODUCT_ID, 0.99));

	/// <summary>
	/// Version number of this asset set, reported to the store library together with the lists
	/// below.
	/// </summary>
	public int GetVersion()
	{
		return 2;
	}
	
	public VirtualCurrency[] GetCurrencies ()
	{
		return new VirtualCurrency[] { 
			TOSEI_CURRENCY,
		};
	}
	
	public VirtualGood[] GetGoods ()
	{
		return new VirtualGood[] { 
			
		};
	}
	
	
	/// <summary>
	/// Only packs listed here are offered, so a newly declared pack field must also be added to
	/// this array.
	/// </summary>
	public VirtualCurrencyPack[] GetCurrencyPacks ()
	{
		return new VirtualCurrencyPack[] { 
			TOSEI_1_PACK, TOSEI_6_PACK, TOSEI_12_PACK, TOSEI_30_PACK, TOSEI_60_PACK, TOSEI_85_PACK, TOSEI_WOMAN_2_PACK, TOSEI_WOMAN_12_PACK, TOSEI_WOMAN_24_PACK, TOSEI_WOMAN_60_PACK
		};
	}
	
	
	public VirtualCategory[] GetCategories ()
	{
		return new VirtualCategory[] { 
			
		};
	}
}
