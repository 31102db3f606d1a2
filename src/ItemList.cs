using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Soomla.Store;

/// <summary>
/// 刀精ショップ: hands the Tosei catalogue to the store, buys the pack picked by its product id and
/// credits a paid pack on the server (woman packs to their own count).
/// </summary>
public class ItemList : MonoBehaviour {

	void Awake () {
		Application.LoadLevelAdditive("Footer");
		Sound.Instance.startMainSound();
	}

	void Start () {
		// Plain assignment replaces any handler set before, so only this screen receives purchase
		// results.
		StoreEvents.OnMarketPurchase = onMarketPurchase;
		StoreEvents.OnMarketPurchaseCancelled = onMarketPurchaseCancelled;
		SoomlaStore.Initialize(new Tosei());
	}

	public void buyClick(string productId) {
		StoreInventory.BuyItem(productId);
	}

	public void backClick() {
		//ボス戦を中断して来たならボス戦に戻る
		if(PlayerPrefs.GetInt("BOSS_BATTLE_SUSPEND_DATA") > 0) {
			Application.LoadLevel("BossBattle");
		} else {
			Application.LoadLevel("Shop");
		}
	}

	private void onMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra) {
		// Every purchasable item in the catalogue must be a currency pack, or this cast throws.
		int count = ((VirtualCurrencyPack)pvi).CurrencyAmount;
		ConnectDialog.Instance.ShowDialog();
		// Ids starting with tosei_woman go to the separate woman count. All other packs go to the
		// ordinary count.
		if(pvi.ItemId.StartsWith("tosei_woman")) {
			HttpApi.Instance.updateTouseiWomanCountWithPurchaseInfo(afterPurchase, count, 1);
		} else {
			HttpApi.Instance.updateTouseiCountWithPurchaseInfo(afterPurchase, count, 1);
		}
	}

	private void onMarketPurchaseCancelled(PurchasableVirtualItem pvi) {
		DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
		DialogManager.Instance.ShowSubmitDialog("購入できませんでした。", (result) => {
		});
	}

	private void afterPurchase(string callback) {
		ConnectDialog.Instance.CloseDialog();
		var results = Json.Deserialize (callback) as Dictionary<string, object>;
		DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
		// The reply must contain an "error" key, even if it is null. A reply without it throws
		// here.
		if (results != null && results["error"] == null) {
			IDictionary data = results ["data"] as IDictionary;
			IDictionary tempMUser = (IDictionary)data ["MUser"];
			// The local count is overwritten with the server's total, not incremented.
			PlayerPrefs.SetString("muser_tousei_count",tempMUser["tousei_count"].ToString());
			DialogManager.Instance.ShowSubmitDialog("刀精を購入しました。", (result) => {
			});
		} else {
			DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。", (result) => {
			});
		}
	}
}
