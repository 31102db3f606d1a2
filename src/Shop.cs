/*
 * Shop scene that spends the stored tousei count (muser_tousei_count) on a full HP refill, five
 * more card box slots or a friend limit expansion, and links to the item list. On Start it fetches
 * the server limits CARD_BOX_MAX_NUM and FRIEND_MAX_NUM into fields that the expansion handlers
 * compare against. Each spend shows a confirm dialog (skipped for stamina when the OS string
 * contains Windows), then calls HttpApi with a callback that closes the connecting dialog and
 * writes the new values to PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class Shop : MonoBehaviour {
	/// <summary>
	/// Both limits stay 0 until parameterGet succeeds, so an expansion tapped before then finds any
	/// stored maximum of 0 or more already at the limit.
	/// </summary>
	private int max_card_num;
	private int max_friend_num;
	
	void Awake () {
		Application.LoadLevelAdditive("Footer");
		Sound.Instance.startMainSound();
		userInfoSet();
	}

	void Start () {
		ConnectDialog.Instance.ShowDialog();
		HttpApi.Instance.getParameter(parameterGet);
	}

	void Update () {

	}

	private void parameterGet(string callback) {
		ConnectDialog.Instance.CloseDialog();
		var results = Json.Deserialize (callback) as Dictionary<string, object>;
		if(results != null) {
			IDictionary data = results ["data"] as IDictionary;
			if (data != null) {
				max_card_num = int.Parse (data ["CARD_BOX_MAX_NUM"].ToString ());
				max_friend_num = int.Parse (data ["FRIEND_MAX_NUM"].ToString ());
			}
		}

	}

	public void shopClick() {
		// An empty stored age sends the player to AgeConfirm first; any stored age goes straight
		// to ItemList.
		string age = PlayerPrefs.GetString("muser_age");
		if(age != string.Empty){
			Application.LoadLevel("ItemList");
		}else{
			Application.LoadLevel("AgeConfirm");
		}
	}

	public void staminaClick() {
		// int.Parse throws when the stored count is empty or not numeric, before any dialog opens.
		int touseiCount = int.Parse(PlayerPrefs.GetString("muser_tousei_count"));
		// Off Windows the player confirms first; on Windows the request is sent at once when the
		// count is positive, and nothing happens at zero.
		if(!SystemInfo.operatingSystem.Contains("Windows"))
		{
			DialogManager.Instance.SetLabel("はい", "いいえ", "OK");
			DialogManager.Instance.ShowSelectDialog("刀精を1個使って体力を回復しますか？",
			                                 (result) => {
				if(result) {
					if(touseiCount > 0) {
						ConnectDialog.Instance.ShowDialog();
						// The request carries the count already reduced by one, so 3 is sent as 2;
						// the stored value is replaced only from the server reply.
						HttpApi.Instance.updateTouseiCount(afterStamina, touseiCount - 1);
					} else {
						DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
						DialogManager.Instance.ShowSelectDialog("刀精が足りません。\nショップに行きますか？",
                              (result2) => {
							if(result2) {
								shopClick();
							}
						});
					}
				}
			});
		} else {
			if(touseiCount > 0) {
				ConnectDialog.Instance.ShowDialog();
				HttpApi.Instance.updateTouseiCount(afterStamina, touseiCount - 1);
			}
		}
	}
	
	private void afterStamina(string callback) {
		ConnectDialog.Instance.CloseDialog();
		var results = Json.Deserialize (callback) as Dictionary<string, object>;
		// A reply counts as success only when it parses and has a null error entry; HP is then set
		// to the full muser_hp, and reloading Shop redraws the labels through Awake.
		if (results != null && results["error"] == null) {
			IDictionary data = results ["data"] as IDictionary;
			IDictionary tempMUser = (IDictionary)data ["MUser"];
			PlayerPrefs.SetString("muser_tousei_count",tempMUser["tousei_count"].ToString());
			int newHp = int.Parse(PlayerPrefs.GetString("muser_hp"));
			PlayerPrefs.SetString("NOW_HP", newHp.ToString());
	      		if(!SystemInfo.operatingSystem.Contains("Windows"))
			{
				DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
				DialogManager.Instance.ShowSubmitDialog("体力を回復しました。",
			  	(result) => {
			     	Application.LoadLevel("Shop");
				});
			}else{
				Application.LoadLevel("Shop");
			}
		} else {
			DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
			DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。\nもう一度お試しください。", (result) => {
			});
		}
	}
	
	public void cardClick() {
        int tosei_count = int.Parse(PlayerPrefs.GetString("muser_tousei_count"));
		int max_count = int.Parse(PlayerPrefs.GetString ("muser_max_card_count"));
		// With a server maximum of 100, a stored 100 shows the limit dialog, while a stored 95
		// allows one step of five.
		if (this.max_card_num <= max_count) {
			DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
			DialogManager.Instance.ShowSubmitDialog("これ以上カードBOXの拡張は行えません。", (result) => {
				return;
			});
			return;
		}
        DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
        DialogManager.Instance.ShowSelectDialog("刀精を１つ使用してカードBOXを5個拡張できます。\n\n"
                                                +"現在:最大" + max_count + "\n\n"
                                                +"刀精" + tosei_count,
                               (result) => {
            if(result) {
                if( tosei_count > 0) {
                    MUser user = MUser.createLoadData();
                    ConnectDialog.Instance.ShowDialog();
					// Sends the user id, the new maximum and the reduced count, so a maximum of 40
					// and a count of 3 are sent as 45 and 2.
					HttpApi.Instance.MaxCardCountUpdate(ImplOnExtend, user.id, max_count + 5, tosei_count - 1);
                } else {
                    DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                    DialogManager.Instance.ShowSelectDialog("刀精が足りません。\nショップに行きますか？",
                                   (result2) => {
                        if(result2) {
                            shopClick();
                        }
                    });
                }
            }
        });
    }

	private void ImplOnExtend(string text)
	{
		ConnectDialog.Instance.CloseDialog();
		
		var results = Json.Deserialize(text) as Dictionary<string, object>;
		if(results != null) {
			IDictionary data = results ["data"] as IDictionary;
			// A non-empty data object is treated as success; the local copy is then updated with
			// the same plus five and minus one arithmetic, not from the reply, and saved through
			// MUser.SaveMUser.
			if( data.Count != 0) {
				DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
				DialogManager.Instance.ShowSubmitDialog("カードBOXを拡張しました。",
			  	(result) => {

			   	});
				int tosei_count = int.Parse(PlayerPrefs.GetString("muser_tousei_count"));
				int max_count = int.Parse(PlayerPrefs.GetString ("muser_max_card_count"));
				MUser user = MUser.createLoadData ();
				user.max_card_count = (max_count + 5).ToString();
				user.tousei_count = (tosei_count - 1).ToString();
				MUser.SaveMUser(user);
			} else {
				DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
				DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。\nもう一度お試しください。",
				                                        (result) => {
				});
			}
		}
	}

	public void friendClick() {
		int touseiCount = int.Parse(PlayerPrefs.GetString("muser_tousei_count"));
		int tempMax = int.Parse(PlayerPrefs.GetString ("muser_max_friend_count"));
		if (this.max_friend_num <= tempMax) {
			DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
			DialogManager.Instance.ShowSubmitDialog("これ以上フレンド上限数の拡張は行えません。", (result) => {
				return;
			});
			return;
		}
		DialogManager.Instance.SetLabel("はい", "いいえ", "OK");
		// The prompt shows the current and expanded limits, such as 20 and 25, but the request
		// sends no values; the new maximum and count come back in the reply.
		DialogManager.Instance.ShowSelectDialog("刀精を1個使って拡張しますか？\n" +"現在:" + tempMax + " 拡張後:" + (tempMax + 5) ,
		   (result) => {
			if(result) {
				if(touseiCount > 0) {
					ConnectDialog.Instance.ShowDialog();
					HttpApi.Instance.updateMUserMaxFriendCount(updateMaxFriendCount);
				} else {
					DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
					DialogManager.Instance.ShowSelectDialog("刀精が足りません。\nショップに行きますか？",
															(result2) => {
						if(result2) {
							shopClick();
						}
					});
				}
			}
		});
	}
	
	private void updateMaxFriendCount(string callback) {
		ConnectDialog.Instance.CloseDialog();
		var results = Json.Deserialize (callback) as Dictionary<string, object>;
		// When the reply fails this check, only the connecting dialog closes; on success both
		// stored values are overwritten from the server's MUser.
		if (results != null && results["error"] == null) {
			IDictionary data = results ["data"] as IDictionary;
			IDictionary tempMUser = (IDictionary)data ["MUser"];
			PlayerPrefs.SetString("muser_max_friend_count",tempMUser["max_friend_count"].ToString());
			PlayerPrefs.SetString("muser_tousei_count",tempMUser["tousei_count"].ToString());
			DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
			DialogManager.Instance.ShowSubmitDialog("フレンド上限数を拡張しました。",
			 (result) => {
			});
		}
	}
	
	private void userInfoSet(){
		GameObject.Find("Level").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_level");
		GameObject.Find("coin").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_coin");
		GameObject.Find("attack").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_a_cost");
		GameObject.Find("defence").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_d_cost");
		GameObject.Find("hp").GetComponent<UILabel>().text = PlayerPrefs.GetString("NOW_HP") + " / " + PlayerPrefs.GetString("muser_hp");
		GameObject.Find("kaifuku").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_tousei_count");
	}
}
