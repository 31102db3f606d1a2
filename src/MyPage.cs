/*
 * Drives the home screen. On load it checks for maintenance and the app version, fills the status
 * labels, and then runs a chain of server callbacks: user info, login bonus, recent notices,
 * invitation count, the joined event quest, and friends' event boss requests. Each callback starts
 * the next request before handling its own reply. Notices pile up in gotRecently and help requests
 * in eventBossMessage; only one of each is on screen at a time, and the close handlers pop the
 * next one. Menu clicks share the clicked flag, so only the first tap navigates, and the gacha
 * click first checks the owned card count against the user's limit.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class MyPage : MonoBehaviour {

	/// <summary>
	/// Notice panel, found in Start while still active and then hidden until a callback fills it.
	/// Its activeSelf tells later callbacks whether a notice is already on screen.
	/// </summary>
	GameObject message;
	/// <summary>
	/// Panel for friends' event boss help requests. It is opened only when the notice panel is not
	/// in use.
	/// </summary>
	GameObject battleMessage;
	GameObject scrollView;

	/// <summary>
	/// Queue of notice rows, each a dictionary with an MInformation entry holding title, contents
	/// and optionally created. Index 0 is the next one ClickClose shows.
	/// </summary>
	IList gotRecently;
	/// <summary>
	/// Queue of friend event rows not seen on the previous visit. ClickClose and ClickClose2 pop
	/// one per click.
	/// </summary>
	IList eventBossMessage;
	/// <summary>
	/// Set by the first menu navigation and never cleared in this class, so later taps in this
	/// scene do nothing.
	/// </summary>
	bool clicked;
	/// <summary>
	/// Id of the last boss help request put on screen. ClickFollow sends it to isEventJoinable.
	/// </summary>
	string current_event_id;

	void Awake() {

		// Footer is loaded additively, so its objects join this scene instead of replacing it.
		Application.LoadLevelAdditive("Footer");

		// カード・アイテム預かり画面から返ってきた時のために消す
		Destroy(CardAndTreasure.flag);

		Sound.Instance.startMainSound();

		// On the normal path the connect dialog stays up across both the parameter and user
		// requests until userInfoGet closes it.
		ConnectDialog.Instance.ShowDialog();

		// Everything else on this screen starts from this reply, through parameterGet.
		HttpApi.Instance.getParameter(parameterGet);
	}

	/// <summary>
	/// Loads Maintenance when MAINTENANCE is 1, or on Android loads Update when the installed
	/// versionCode is below ANDROID_VERSION_CODE. Otherwise it requests the user record, and it
	/// does so too when the reply has no data.
	/// </summary>
	void parameterGet(string callback) {
		var data = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;

		if (data != null) {
			var dic = data ["data"] as IDictionary;
			if (dic != null) {
				//メンテナンスチェック
				if (int.Parse (dic ["MAINTENANCE"].ToString ()) == 1) {
					Application.LoadLevel ("Maintenance");
					return;
				}


				
				//バージョンチェック
				if(SystemInfo.operatingSystem.Contains("Android")){
					int version = int.Parse (dic ["ANDROID_VERSION_CODE"].ToString ());
					// Reads the installed versionCode from the Android PackageManager through JNI.
					// Example: server 12 and installed 11 saves ANDROID_URL and loads Update;
					// installed 12 continues.
					AndroidJavaClass cls = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
					AndroidJavaObject context = cls.GetStatic<AndroidJavaObject>("currentActivity").Call<AndroidJavaObject>("getApplicationContext");
					AndroidJavaObject pmanager = context.Call<AndroidJavaObject>("getPackageManager");
					AndroidJavaObject info = pmanager.Call<AndroidJavaObject>("getPackageInfo", context.Call<string>("getPackageName"), pmanager.GetStatic<int>("GET_ACTIVITIES"));
					int installedVersion = info.Get<int>("versionCode");
					if (installedVersion < version) {
						PlayerPrefs.SetString("ANDROID_URL",dic ["ANDROID_URL"].ToString() );
						Application.LoadLevel ("Update");
						return;
					}



				}
			}
		}

		HttpApi.Instance.getMUser(userInfoGet);
	}

	// Use this for initialization
	void Start() {
		// GameObject.Find only finds active objects, so both panels are looked up here before
		// being deactivated below.
		message = GameObject.Find("Message");
		battleMessage = GameObject.Find("EventBossMessage");

		scrollView = message.transform.FindChild("MessageScrollView").gameObject;

		message.SetActive(false);
		battleMessage.SetActive(false);

		gotRecently = new List<IDictionary>();
		eventBossMessage = new List<IDictionary>();
	}

	// Update is called once per frame
	void Update() {

		// Refreshes the HP label every fifth frame from saved values; for example, NOW_HP "80" and
		// muser_hp "120" give "80 / 120".
		if (Time.frameCount % 5 == 0) {
			GameObject.Find ("hp").GetComponent<UILabel> ().text = PlayerPrefs.GetString ("NOW_HP") + " / " + PlayerPrefs.GetString ("muser_hp");
		}
	}

	public void QuestClick() {
		// The first tap pushes this menu's line object sideways with a physics force. NextDisplay
		// then loads the scene half a second later, so the motion is visible.
		if(!clicked) {
            GameObject obj = GameObject.Find("quest_line");
            Rigidbody2D rigidbody = obj.GetComponent<Rigidbody2D>();
            rigidbody.AddForce(new Vector2(150, 0));
            StartCoroutine(NextDisplay("Quest"));
        }
        clicked = true;
	}

	public void BattleClick() {
		if(!clicked) {
            GameObject obj = GameObject.Find("battle_line");
            Rigidbody2D rigidbody = obj.GetComponent<Rigidbody2D>();
            rigidbody.AddForce(new Vector2(150, 0));
			StartCoroutine(NextDisplay("Battle"));
		}
		clicked = true;
	}
	
	public void StrongClick() {
		if(!clicked) {
		    // DontDestroyOnLoad keeps the flag object alive across the scene load. Awake destroys
		    // it when this screen loads again.
		    CardAndTreasure.flag = new GameObject("CallCardAndTreasureFlag");
			DontDestroyOnLoad(CardAndTreasure.flag);
			GameObject obj = GameObject.Find("strong_line");
			Rigidbody2D rigidbody = obj.GetComponent<Rigidbody2D>();
			rigidbody.AddForce(new Vector2(150, 0));
			// Tells the upgrade screen which scene to return to.
			PlayerPrefs.SetString("CardUpgradeBoxBackScene", "MyPage");
			StartCoroutine(NextDisplay("CardUpgradeBox"));
		}
		clicked = true;
	}
	
	public void EvolutionClick() {
		if(!clicked) {
		    CardAndTreasure.flag = new GameObject("CallCardAndTreasureFlag");
			DontDestroyOnLoad(CardAndTreasure.flag);
			GameObject obj = GameObject.Find("evolution_line");
			Rigidbody2D rigidbody = obj.GetComponent<Rigidbody2D>();
			rigidbody.AddForce(new Vector2(150, 0));
			PlayerPrefs.SetString("CardEvolutionBoxBackScene", "MyPage");
			StartCoroutine(NextDisplay("CardEvolutionBox"));
		}
		clicked = true;
	}
	
	public void GachaClick() {
		// Navigation waits for the card count reply; ImplOnCardCountCheck decides whether
		// GachaMenu opens.
		ConnectDialog.Instance.ShowDialog();
		HttpApi.Instance.getTUserCardCount(ImplOnCardCountCheck);
	}

	IEnumerator NextDisplay(string scene) {
		// Runs as a coroutine started by the click handlers, so the wait does not block frames.
		yield return new WaitForSeconds(0.5f);
		if ("Battle".Equals(scene)) {
			Application.LoadLevel(scene);
		}	else {
			Application.LoadLevel(scene);
		}	
	}

	/// <summary>
	/// Closes the connect dialog, starts the login bonus check, then fills the status labels.
	/// Level, coin, HP and kaifuku come from PlayerPrefs, while attack and defence come from the
	/// MUser record in this reply.
	/// </summary>
	void userInfoGet(string callback) {

		ConnectDialog.Instance.CloseDialog();

		//ログボ判定
		HttpApi.Instance.Loginbonus_Check(ImplOnCheckBonus);

        var data = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if(data != null) {
			var dic = data["data"] as IDictionary;
			if(dic != null) {
				IDictionary user = (IDictionary)dic["MUser"];
				GameObject.Find("Level").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_level");
                GameObject.Find("coin").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_coin");
                GameObject.Find("attack").GetComponent<UILabel>().text = user["a_cost"].ToString();
                GameObject.Find("defence").GetComponent<UILabel>().text = user["d_cost"].ToString();
				GameObject.Find("hp").GetComponent<UILabel>().text = PlayerPrefs.GetString("NOW_HP") + " / " + PlayerPrefs.GetString("muser_hp");
                GameObject.Find("kaifuku").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_tousei_count");

				IDictionary mCard = (IDictionary)dic["MCard"];
                // The leader sprite is replaced only when the reply names a card id.
                if (mCard != null && mCard["id"] != null) {
                    UI2DSprite sprite = GameObject.Find("leader").GetComponent<UI2DSprite>();
                    sprite.sprite2D = CardData.getAlphaSprite(mCard["id"].ToString());
                }
				
				IDictionary mUserLevel = (IDictionary)dic["MUserLevel"];
				if (mUserLevel != null) {
					//次のレベルアップ必要経験値
					PlayerPrefs.SetInt("NEXT_LEVEL_EXP", int.Parse(mUserLevel["max_exp"].ToString()));
				}
			}

		}
	}

	/// <summary>
	/// Handles the login bonus reply. The recent-notices request goes out before the empty-reply
	/// return, so the chain continues even when there is no bonus.
	/// </summary>
	void ImplOnCheckBonus(string text) {

		// Stays empty when no notice has been seen yet, and is passed to GetRecently as is.
		string createdDate = string.Empty;
		if( ! string.IsNullOrEmpty(MInformation.GetCreated())) {
			//すでに見たお知らせのCreated
			createdDate = MInformation.GetCreated();
		}
		HttpApi.Instance.GetRecently(ImplOnGotRecently, createdDate);
		MUser user = MUser.createLoadData();

		int coin = 0;
		int tousei = 0;

		if(string.IsNullOrEmpty(text)) {
			return;
		}

		var data = MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;
		if(data != null) {
			var dic = data["data"] as IList;
			// Each bonus row is a card, a tousei amount or a coin amount, tested in that order by
			// which MLoginbonusItem field is non-empty.
			if(dic != null && dic.Count > 0) {
				message.SetActive(true);

				UILabel bodyLabel = scrollView.transform.FindChild("Text").GetComponent<UILabel>();
				bodyLabel.text = string.Empty;

				foreach(IDictionary row in dic) {
					//カード取得
					IDictionary received = (IDictionary)row["MLoginbonusItem"];
					if(!string.IsNullOrEmpty((string)received["m_card_id"])) {
						IDictionary card = (IDictionary)row["MCard"];
						//カード画像を落として
						CardDownload cardDownload = GameObject.Find("CardDownload").GetComponent<CardDownload>();
						// A reserv of "1" selects downloadCard; any other value selects
						// downloadCardForMaterial. Card lines are added to the body one per row.
						if(card["reserv"].ToString() == "1") {
							cardDownload.downloadCard(card["id"].ToString(), card["image"].ToString());
						} else {
							cardDownload.downloadCardForMaterial(card["id"].ToString(), card["image"].ToString());
						}
						bodyLabel.text = bodyLabel.text + (string)card["name"] + " 入手\n";
					} else if(!string.IsNullOrEmpty((string)received["tousei_flg"])) {
						if((string)received["tousei_flg"] == "1") {
							tousei = tousei + int.Parse((string)received["num"]);
						} else if((string)received["tousei_flg"] == "2") {
							tousei = tousei + int.Parse((string)received["num"]);
						}
					} else if(!string.IsNullOrEmpty((string)received["coin_flg"])) {
						coin = coin + int.Parse((string)received["num"]);
					}
				}

				// Totals are written once, after the loop. Example: coin rows of 100 and 50 give a
				// single line with 150.
				if(tousei > 0) {
					bodyLabel.text += "刀精：" + tousei + "個\u3000入手\n";
				}
				if(coin > 0) {
					bodyLabel.text += "コイン：" + coin + "\u3000入手\n";
				}

				// The bonus totals are added to the stored MUser values and saved; for example,
				// saved coin "1000" plus 150 becomes "1150". int.Parse needs the stored fields to
				// be numeric strings.
				tousei = tousei + int.Parse(user.tousei_count);
				coin = coin + int.Parse(user.coin);
				user.tousei_count = tousei.ToString();
				user.coin = coin.ToString();

				MUser.SaveMUser(user);

				message.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Handles recent notices. It requests the invitation count first, so the chain goes on
	/// whatever this reply holds.
	/// </summary>
	void ImplOnGotRecently(string text) {
        Debug.Log(text);
		string information = string.Empty;
		int information_count = 0;

		//紹介人数を確認する
		HttpApi.Instance.GetShotaiIdCount(ImplOnGotShotaiIdCount);

		var data = MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;
		if(data != null) {
			var dic = data["data"] as IList;
			if(dic != null && dic.Count > 0) {
				// Every row is queued and its id collected for the information pref. Example: ids
				// 3 and 5 give "3,5,", which is trimmed below to "3,5".
				foreach(IDictionary row in dic) {
					//確認済にするためのリストを作る
					IDictionary mInformation = (IDictionary)row["MInformation"];
					information = information + (string)mInformation["id"] + ",";
					information_count++;
					gotRecently.Add(row);
				}
				// This is reached only with at least one row, so there is always a trailing comma
				// to drop.
				information = information.Substring(0, information.Length - 1);

				// When the login bonus already occupies the panel, every row waits in the queue
				// for ClickClose. Otherwise the first row is shown at once.
				if(message.activeSelf) {
					//表示していた
					message.SetActive(true);
				} else {
					message.SetActive(true);
					UILabel bodyLabel = scrollView.transform.FindChild("Text").GetComponent<UILabel>();
					UILabel headerLabel = message.transform.FindChild("Header").GetComponent<UILabel>();

					// Shows only the first row and drops it from the front of the queue, where it
					// was added above.
					foreach(IDictionary row in dic) {
						IDictionary mInformation = (IDictionary)row["MInformation"];
						headerLabel.text = (string)mInformation["title"];
						bodyLabel.text = (string)mInformation["contents"];
						//最後にみたお知らせを保存
						if(!string.IsNullOrEmpty((string)mInformation["created"])) {
							// Records this notice's created value, which ImplOnCheckBonus passes
							// to GetRecently on the next visit.
							MInformation.SaveCreated((string)mInformation["created"]);	
						}
						gotRecently.RemoveAt(0);
						break;
					}
				}

				PlayerPrefs.SetString("information", information);
				PlayerPrefs.SetInt("information_count", information_count);
				PlayerPrefs.Save();
			}
		}
	}

	/// <summary>
	/// Chooses the next request first. With an EVENT_ACTIVE id it checks that event quest, whose
	/// callback then requests friend events; without one it requests friend events directly. Either
	/// way, ImplOnHelpFriendEventBoss runs.
	/// </summary>
	public void ImplOnGotShotaiIdCount(string text) {

		if (! string.IsNullOrEmpty(PlayerPrefs.GetString("EVENT_ACTIVE", string.Empty))) {
			//レコードがあったら
			HttpApi.Instance.getEventQuest(ImplOnEndedEventQuest, PlayerPrefs.GetString("EVENT_ACTIVE", string.Empty));
		} else {
			HttpApi.Instance.getFriendEventList(ImplOnHelpFriendEventBoss);
		}

		var data = MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;
		if(data != null) {
			// data must be a JSON integer, which MiniJSON returns as long.
			long shotaiIdCount = (long)data["data"];
			long remainder = (long)data["data"];

			MUser user = MUser.createLoadData();

			//ガチャ無料チケットの増え具合
			if (MInformation.GetShotaiIdCount() != shotaiIdCount && ! user.gacha_service.Equals("0")) {
				// A notice is added only when the count differs from the saved value and
				// gacha_service is not "0". Example: saved 2 and server 5 give a remainder of 3,
				// used twice in the text, and 5 is saved.
				remainder = remainder - MInformation.GetShotaiIdCount();

				//お知らせに表示
				var mInformation= new Dictionary<string, object>();
				var row = new Dictionary<string, object>();
				mInformation.Add("title", "お知らせ");
				mInformation.Add("contents", new StringBuilder().Append("ユーザーを\n").Append(remainder).Append("人招待しました。\n\nレアガチャ無料サービスを\n").Append(remainder).Append("回追加します。").ToString());
				row.Add("MInformation", mInformation);
				gotRecently.Add(row);
				MInformation.SaveShotaiIdCount((int)shotaiIdCount);

				// Same show-or-queue rule as ImplOnGotRecently: the notice is shown now only when
				// the panel is free.
				if(message.activeSelf) {
					//表示していた
					message.SetActive(true);
				} else {
					message.SetActive(true);
					UILabel bodyLabel = scrollView.transform.FindChild("Text").GetComponent<UILabel>();
					UILabel headerLabel = message.transform.FindChild("Header").GetComponent<UILabel>();

					headerLabel.text = (string)mInformation["title"];
					bodyLabel.text = (string)mInformation["contents"];
					
					gotRecently.RemoveAt(0);
				}
			}
		}
	}

	/**
	 * 自分が参加しているイベントクエストのＨＰを確認
	 * 　-> 助っ人依頼
	 * 　-> 討伐結果通知
	 */
	public void ImplOnHelpFriendEventBoss(string text) {

		// event_quest holds the ids seen on the last visit as a comma list with a trailing comma.
		// Split leaves an empty last entry, which is skipped below.
		string joined_event_quest = PlayerPrefs.GetString("event_quest");
		string eventQuestIds = string.Empty;
		//参加イベントのリスト
		string[] splitedEvent = joined_event_quest.Split(',');

		int setEventQuestNum = 0;

		//表示カウンタとリストをクリアしておく
		PlayerPrefs.SetInt("event_quest_count", setEventQuestNum);
		PlayerPrefs.SetString("event_quest", string.Empty);

		var data = MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;
		if(data != null) {
			var dic = data["data"] as IList;
			if(dic != null && dic.Count > 0) {

				// Only events absent from the previous list are queued as help requests. Example:
				// previous "7,9," with reply ids 7 and 12 queues only 12, and the list saved below
				// is "7,12," with a count of 2.
				foreach(IDictionary row in dic) {
					bool alreadyIn = false;
					IDictionary tEventQuest = (IDictionary)row["TEventQuest"];
					//参加済みイベントを除く
					foreach (string id in splitedEvent) {
						if ( string.IsNullOrEmpty(id)) {
							continue;
						}
						if(id.Equals((string)tEventQuest["id"])){
							alreadyIn = true;
							break;
						}

					}
					if(! alreadyIn) {
						eventBossMessage.Add(row);
					}
				}

				foreach(IDictionary row in dic) {
					IDictionary tEventQuest = (IDictionary)row["TEventQuest"];
					setEventQuestNum++;
					eventQuestIds = eventQuestIds + (string)tEventQuest["id"] + ",";
				}

				PlayerPrefs.SetInt("event_quest_count", setEventQuestNum);
				PlayerPrefs.SetString("event_quest", eventQuestIds);

				// The boss panel opens only when neither panel is on screen; otherwise queued
				// requests wait for ClickClose or ClickClose2.
				if(! message.activeSelf) {
					if (battleMessage.activeSelf) {
						//表示中だったら何もしない
						battleMessage.SetActive(true);
					} else {

						if(eventBossMessage != null && eventBossMessage.Count > 0) {
							battleMessage.SetActive(true);
							UILabel bodyLabel = battleMessage.transform.FindChild("MessageScrollView").gameObject.transform.FindChild("Text").GetComponent<UILabel>();

							// Shows the first queued request, remembers its id for ClickFollow and
							// removes it. The break right after RemoveAt ends the foreach before
							// it would step over the changed list.
							foreach(IDictionary row in eventBossMessage) {
								IDictionary tEventQuest = (IDictionary)row["TEventQuest"];
								IDictionary mEventQuest = (IDictionary)row["MEventQuest"];
								IDictionary mBoss = (IDictionary)mEventQuest["MBoss"];
								current_event_id = (string)tEventQuest["id"];

								IDictionary otherUser = (IDictionary)row["MUser"];
								bodyLabel.text = otherUser["nickname"] + "さんからイベントボス戦への助太刀の要請が来ています。\nイベントボスは強力なので、何人かで協力して倒すことをお勧めします。戦闘の功績により、あなたへも報償の分け前があります。\n助太刀に参加する場合には「クエスト」メニューからプレイ可能な「ステージ一覧」を選んでいただき、「イベントボス出現中」のサインの下の「ボスと闘う」ボタンを選択して、ご参戦ください。" ;
								eventBossMessage.RemoveAt(0);
								break;
							}


						} 
					}
				}
			}
		}
		// Saved here so the cleared or rebuilt event list persists even when the reply had no
		// rows.
		PlayerPrefs.Save ();
	}

	/**
	 * 自分が参加したイベントクエストのボスが倒されていたか
	 * 
	 */

	void ImplOnEndedEventQuest(string callback) {
		// Friend events are requested before this reply is handled, which keeps the chain going.
		HttpApi.Instance.getFriendEventList(ImplOnHelpFriendEventBoss);

		var data = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if(data != null) {
			var dic = data["data"] as IDictionary;
			if(dic != null) {

				IDictionary tEventQuest = (IDictionary)dic["TEventQuest"];
				IDictionary mEventQuest = (IDictionary)dic["MEventQuest"];
				IDictionary mBoss = mEventQuest != null ? (IDictionary)mEventQuest["MBoss"] : null;


				//ユーザーへの通知
				if(tEventQuest != null && PlayerPrefs.GetInt("event_quest_flag",0) == 0) {


					// Runs only while event_quest_flag is 0. The flag is set to 1 once the result
					// notice is queued, and afterEventCheck resets it to 0 when a new event is
					// joined.
					DateTime joinTime = DateTime.Parse(tEventQuest["created"].ToString());
					DateTime serverTime = DateTime.Parse(tEventQuest["server_time"].ToString());
					DateTime nowTime = DateTime.Now;
					bool isJoin = bool.Parse(tEventQuest["is_join"].ToString());

					//常にクエストHP画面でレンダリングしてるから、現時刻更新できない。必要。
					TimeSpan limitTime = new TimeSpan(1, 0, 0);
					TimeSpan leftTime = serverTime - joinTime;
					leftTime = limitTime - leftTime;
					
					//HPが0なら、決着メッセージ表示
					if(int.Parse(tEventQuest["hp"].ToString()) <= 0) {
						// Either hp at 0 or below, or the time-out branch below, queues the same
						// result notice. Setting the flag makes it appear only once.
						PlayerPrefs.SetInt("event_quest_flag",1);

						var mInformation= new Dictionary<string, object>();
						var row = new Dictionary<string, object>();
						mInformation.Add("title", "イベントボス戦決着のお知らせ");
						mInformation.Add("contents", "参加していたイベントボス戦に決着がつきました。\n結果と報奨については、「クエスト」メニューからご確認できます。");
						row.Add("MInformation", mInformation);
						gotRecently.Add(row);
						
						if(message.activeSelf) {
							//表示していた
							message.SetActive(true);
						} else {
							message.SetActive(true);
							UILabel bodyLabel = scrollView.transform.FindChild("Text").GetComponent<UILabel>();
							UILabel headerLabel = message.transform.FindChild("Header").GetComponent<UILabel>();
							
							headerLabel.text = (string)mInformation["title"];
							bodyLabel.text = (string)mInformation["contents"];
							
							gotRecently.RemoveAt(0);
						}
					} else if(leftTime.TotalSeconds <= 0){

						PlayerPrefs.SetInt("event_quest_flag",1);

						var mInformation= new Dictionary<string, object>();
						var row = new Dictionary<string, object>();
						mInformation.Add("title", "イベントボス戦決着のお知らせ");
						mInformation.Add("contents", "参加していたイベントボス戦に決着がつきました。\n結果と報奨については、「クエスト」メニューからご確認できます。");
						row.Add("MInformation", mInformation);
						gotRecently.Add(row);
						
						if(message.activeSelf) {
							//表示していた
							message.SetActive(true);
						} else {
							message.SetActive(true);
							UILabel bodyLabel = scrollView.transform.FindChild("Text").GetComponent<UILabel>();
							UILabel headerLabel = message.transform.FindChild("Header").GetComponent<UILabel>();
							
							headerLabel.text = (string)mInformation["title"];
							bodyLabel.text = (string)mInformation["contents"];
							
							gotRecently.RemoveAt(0);
						}
					}
				}
			}
		}
	}

	
	/// <summary>
	/// Close button of the notice panel. While notices are queued it shows the next one in the same
	/// panel. Once the queue is empty it clears information, hides the panel, and opens the boss
	/// panel with the first request if any are waiting.
	/// </summary>
	public void ClickClose(GameObject obj) {
		
		// These labels are refreshed from PlayerPrefs on every close, not only at load.
		GameObject.Find("coin").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_coin");
        GameObject.Find("kaifuku").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_tousei_count");
		
		if(gotRecently != null && gotRecently.Count > 0) {
			string information = PlayerPrefs.GetString("information");
			GameObject scroll = message.transform.FindChild("MessageScrollView").gameObject;
			UILabel bodyLabel = scroll.transform.FindChild("Text").GetComponent<UILabel>();
			UILabel headerLabel = message.transform.FindChild("Header").GetComponent<UILabel>();
			foreach(IDictionary row in gotRecently) {
				IDictionary mInformation = (IDictionary)row["MInformation"];
				if(mInformation != null) {
					PlayerPrefs.SetString("information", information);
					
					headerLabel.text = (string)mInformation["title"];
					bodyLabel.text = (string)mInformation["contents"];
					
					//最後にみたお知らせを保存
					if(!string.IsNullOrEmpty((string)mInformation["created"])) {
						MInformation.SaveCreated((string)mInformation["created"]);	
					}
				}
				
				// RemoveAt runs on the first row even when that row has no MInformation. The break
				// then stops the foreach before it touches the changed list.
				gotRecently.RemoveAt(0);
				break;
			}

			// The panel is switched off and back on, which leaves it shown with the new text.
			obj.SetActive(false);
			obj.SetActive(true);
		} else {
			PlayerPrefs.SetString("information", string.Empty);

			obj.SetActive(false);
			if(eventBossMessage != null && eventBossMessage.Count > 0) {
				UILabel bodyLabel = battleMessage.transform.FindChild("MessageScrollView").gameObject.transform.FindChild("Text").GetComponent<UILabel>();

				foreach(IDictionary row in eventBossMessage) {
					IDictionary tEventQuest = (IDictionary)row["TEventQuest"];
					IDictionary mEventQuest = (IDictionary)row["MEventQuest"];
					IDictionary mBoss = (IDictionary)mEventQuest["MBoss"];
					current_event_id = (string)tEventQuest["id"];

					IDictionary otherUser = (IDictionary)row["MUser"];
					bodyLabel.text = otherUser["nickname"] + "さんからイベントボス戦への助太刀の要請が来ています。\nイベントボスは強力なので、何人かで協力して倒すことをお勧めします。戦闘の功績により、あなたへも報償の分け前があります。\n助太刀に参加する場合には「クエスト」メニューからプレイ可能な「ステージ一覧」を選んでいただき、「イベントボス出現中」のサインの下の「ボスと闘う」ボタンを選択して、ご参戦ください。" ;
					eventBossMessage.RemoveAt(0);
					break;
				}

				// Same off-and-on switch for the boss panel, after its text is set.
				battleMessage.SetActive(false);
				battleMessage.SetActive(true);

			}
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Close button of the boss panel. It shows the next queued request and keeps the panel open,
	/// or hides the panel when none remain.
	/// </summary>
	public void ClickClose2(GameObject obj) {
		if(eventBossMessage != null && eventBossMessage.Count > 0) {
			UILabel bodyLabel = battleMessage.transform.FindChild("MessageScrollView").gameObject.transform.FindChild("Text").GetComponent<UILabel>();

			foreach(IDictionary row in eventBossMessage) {
				IDictionary tEventQuest = (IDictionary)row["TEventQuest"];
				IDictionary mEventQuest = (IDictionary)row["MEventQuest"];
				IDictionary mBoss = (IDictionary)mEventQuest["MBoss"];
				current_event_id = (string)tEventQuest["id"];

				IDictionary otherUser = (IDictionary)row["MUser"];
				bodyLabel.text = otherUser["nickname"] + "さんからイベントボス戦への助太刀の要請が来ています。\nイベントボスは強力なので、何人かで協力して倒すことをお勧めします。戦闘の功績により、あなたへも報償の分け前があります。\n助太刀に参加する場合には「クエスト」メニューからプレイ可能な「ステージ一覧」を選んでいただき、「イベントボス出現中」のサインの下の「ボスと闘う」ボタンを選択して、ご参戦ください。" ;
				eventBossMessage.RemoveAt(0);
				break;
			}

			obj.SetActive(false);
			obj.SetActive(true);
			
		} else {
			
			obj.SetActive(false);
		}

	}

	/// <summary>
	/// Only one event can be active. With EVENT_ACTIVE set, a dialog appears and closing it loads
	/// Quest; otherwise the server is asked whether current_event_id can be joined.
	/// </summary>
	public void ClickFollow() {
		if(PlayerPrefs.GetString("EVENT_ACTIVE") != string.Empty) {
			DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
			DialogManager.Instance.ShowSubmitDialog("現在、他のイベントクエスト参加中の為、参加できません。", dialogResult => {
				Application.LoadLevel ("Quest");
				return;
			});
		} else {
			ConnectDialog.Instance.ShowDialog();
			HttpApi.Instance.isEventJoinable(afterEventCheck, current_event_id);
		}
	}
	
	/// <summary>
	/// On a true Result, the event becomes EVENT_ACTIVE and event_quest_flag resets to 0 so
	/// ImplOnEndedEventQuest can report its end later; then EventBossAppear loads. A reply without
	/// a data dictionary shows a failure dialog.
	/// </summary>
	public void afterEventCheck(string callback){
		ConnectDialog.Instance.CloseDialog();
		var data = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if(data != null) {
			var dic = data["data"] as IDictionary;
			if(dic == null) {
				DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
				DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。", dialogResult => {return;});
				return;
			}
			//参加可能なら
			if( bool.Parse(dic["Result"].ToString()) ) {
				//イベント設定して、
				PlayerPrefs.SetString("EVENT_ACTIVE", current_event_id);
				//ＵＩ表示フラグを落として
				PlayerPrefs.SetInt("event_quest_flag", 0);
				PlayerPrefs.Save();
				//参加画面へ
				Application.LoadLevel ("EventBossAppear");
			} else {
				//参加不能なら
				DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
				DialogManager.Instance.ShowSubmitDialog("このイベントクエストは既に参加人数が制限を超えている為、参加できません。", dialogResult => {return;});
			}
		}
		
	}


	/// <summary>
	/// Gacha opens only while the owned count is below muser_max_card_count. Example: with a limit
	/// of 100, 99 cards proceed; at 100 cards a dialog sends the player to CardBox.
	/// </summary>
	void ImplOnCardCountCheck(string text) {
		
		ConnectDialog.Instance.CloseDialog();
		
		
		var data = MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;
		// A missing reply, or a data value that is not a JSON integer, shows a failure dialog
		// instead.
		if(data == null || !(data["data"] is long)) {
			DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
			DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。", dialogResult => {return;});
			return;
		}
		long cardCount = (long)data["data"];
		
		int maxCardCount = int.Parse(PlayerPrefs.GetString("muser_max_card_count"));
		
		if( maxCardCount > cardCount) {
			// Uses the same clicked guard and line push as the other menu clicks.
			if(!clicked) {
				GameObject obj = GameObject.Find("gacha_line");
				Rigidbody2D rigidbody = obj.GetComponent<Rigidbody2D>();
				rigidbody.AddForce(new Vector2(150, 0));
				StartCoroutine(NextDisplay("GachaMenu"));
			}
			clicked = true;
		} else {
			DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
			DialogManager.Instance.ShowSubmitDialog("カードの所持数が、最大数を超えています。\nカード枚数を最大数以下にしてください。", dialogResult => { 
				Application.LoadLevel("CardBox");
				return;
			});
		}
		
	}
}
