/*
 * Builds the scrollable stage list for the quest whose id is stored in PlayerPrefs, and sends the
 * player on to a stage, boss or event-boss scene. Awake requests the event quest first when one is
 * flagged active; eventInfoGet then always chains into the stage-list request, so an event boss
 * node ends up above the regular nodes. The field y is a shared vertical cursor that every
 * node-building step moves downward. Update advances a server-clock copy for the event countdown,
 * and the try handlers check HP before loading a scene or offering a refill through afterStamina.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using MiniJSON;

public class StageList : MonoBehaviour {

	/// <summary>
	/// Read once in Awake and passed to every stage-list request.
	/// </summary>
	string quest_id;
	/// <summary>
	/// Boss HP cost, taken from the last MQuest row that stageInfoGet reads; tryBossButtonClick
	/// shows it and tryBossButtonClick2 checks against it.
	/// </summary>
	int consumehp_forBoss;
	GameObject scrollView;
	/// <summary>
	/// created and server_time come from the event response; the event window is one hour after
	/// created, measured on the server clock.
	/// </summary>
	DateTime created;
	DateTime server_time;
	/// <summary>
	/// Local wall-clock time of the last tick; Update adds the time elapsed since then to
	/// server_time, so the countdown runs without further requests.
	/// </summary>
	DateTime local_start_time;
	/// <summary>
	/// Time left in the event window, recomputed by timeLabelDisp; a negative value means the
	/// window has closed.
	/// </summary>
	TimeSpan enable_timespan;
	UILabel timeLabel;
	/// <summary>
	/// True while the countdown runs; battleButtonClick uses it to choose between the appear and
	/// result scenes.
	/// </summary>
	bool timerStart;
	/// <summary>
	/// Vertical placement cursor, starting at 0; each added node moves it down (event boss 3, boss
	/// 2, stage 4), and the back button goes at its final value.
	/// </summary>
	float y;

	void Awake (){
		// The footer scene is loaded additively, so the objects userInfoSet looks up by name must
		// exist after this call.
		Application.LoadLevelAdditive("Footer");
		quest_id = PlayerPrefs.GetString("PlayQuestId");
		scrollView = GameObject.Find("ScrollViewwithBoss");

		userInfoSet();

        Sound.Instance.startMainSound();

		// The connect dialog stays open across the chained requests and is closed at the end of
		// stageInfoGet.
		ConnectDialog.Instance.ShowDialog ();

		// With an event flagged, the stage list is fetched only after eventInfoGet finishes, which
		// keeps the event node placed first at y = 0.
		if(PlayerPrefs.GetString("EVENT_ACTIVE") != string.Empty){
			HttpApi.Instance.getEventQuest(new HttpApi.connectCallback(eventInfoGet),PlayerPrefs.GetString("EVENT_ACTIVE"));
		}else{
			HttpApi.Instance.getStageList(new HttpApi.connectCallback(stageInfoGet),quest_id);
		}
	}

	void Start () {
	}

	void Update () {
		// Moves server_time forward by the real time elapsed since the previous frame; for
		// example, 0.02 s between frames adds 0.02 s to it.
		if (timerStart) {
			DateTime now = DateTime.Now;
			TimeSpan time_diff = now - local_start_time;
			
			local_start_time = now;
			server_time = server_time + time_diff;
			timeLabelDisp();
		}

		// Refreshes the HP label every fifth frame, because afterStamina and other scenes change
		// NOW_HP in PlayerPrefs without touching this label.
		if(Time.frameCount % 5 == 0) {
			GameObject.Find("hp").GetComponent<UILabel>().text = PlayerPrefs.GetString("NOW_HP") + " / " + PlayerPrefs.GetString("muser_hp");
		}
	}

	/// <summary>
	/// Copies the cached user stats from PlayerPrefs into the header labels, matched by GameObject
	/// name.
	/// </summary>
	void userInfoSet(){
		GameObject.Find("Level").GetComponent<UILabel>().text = PlayerPrefs.GetString ("muser_level");
		GameObject.Find("coin").GetComponent<UILabel>().text = PlayerPrefs.GetString ("muser_coin");
		GameObject.Find("attack").GetComponent<UILabel>().text = PlayerPrefs.GetString ("muser_a_cost");
		GameObject.Find("defence").GetComponent<UILabel>().text = PlayerPrefs.GetString ("muser_d_cost");
		GameObject.Find("hp").GetComponent<UILabel>().text = PlayerPrefs.GetString ("NOW_HP") + " / " + PlayerPrefs.GetString ("muser_hp");
		GameObject.Find("kaifuku").GetComponent<UILabel>().text = PlayerPrefs.GetString ("muser_tousei_count");
	}
	
	/// <summary>
	/// Handles the event-quest response; the boss node is shown if the player has joined or the
	/// window is still open, and otherwise the event flag is cleared.
	/// </summary>
	void eventInfoGet (string callback){
		var json = Json.Deserialize (callback) as Dictionary<string, object>;
		if(json != null){
			var data = json["data"] as IDictionary;
			if(data != null){
				var teventQuest = (IDictionary)data["TEventQuest"];
				if(teventQuest != null){
					created = DateTime.Parse(teventQuest["created"].ToString());
					server_time = DateTime.Parse(teventQuest["server_time"].ToString());
					local_start_time = DateTime.Now;
					bool is_join = bool.Parse(teventQuest["is_join"].ToString());
					
					TimeSpan onehour = new TimeSpan(1,0,0);
					// Remaining = one hour minus the time since creation; created 10:00 and server
					// 10:20 give 40 minutes, while server 11:05 gives −5 minutes.
					enable_timespan = server_time - created;
					enable_timespan = onehour - enable_timespan;
					
					if(is_join || enable_timespan.TotalSeconds >= 0 ){
						
						GameObject bossNode = (GameObject)Resources.Load("Images/Quest/EventBossNode", typeof(GameObject));
						GameObject boss = NGUITools.AddChild(scrollView, bossNode);
						boss.transform.position = new Vector2(0,y);
						y -= 3;

						// The event node's button is bound by method name to battleButtonClick.
						EventDelegate ed = new EventDelegate (this, "battleButtonClick");
						UIButton tryButton = boss.transform.Find("tryButton").GetComponent<UIButton>();
						tryButton.onClick.Add(ed);

						timeLabel = boss.transform.Find("timeLabel").GetComponent<UILabel>();
						timeLabelDisp();
						// Starts the per-frame countdown in Update.
						timerStart = true;

					}else{
						//イベント消す
						PlayerPrefs.SetString("EVENT_ACTIVE",string.Empty);
					}
				}
			}
		}

		// Runs whether or not the event response parsed, so the stage list is always requested
		// after the event step.
		ConnectDialog.Instance.ShowDialog ();
		HttpApi.Instance.getStageList(new HttpApi.connectCallback(stageInfoGet),quest_id);
	}

	/// <summary>
	/// Builds the boss node, one node per MStage row, and the back button from the stage-list
	/// response, then closes the connect dialog.
	/// </summary>
	void stageInfoGet (string callback){
		var json = Json.Deserialize(callback) as Dictionary<string, object>;
		if (json != null) {
			var data = json["data"] as IList;
			
			List<string> userItemIds = new List<string>();
			string QuestGetExp = string.Empty;
			string QuestConsumeHp = string.Empty;
			string QuestNum = string.Empty;
			string QuestBossName = string.Empty;

			// First pass: each row's MQuest overwrites the quest-level values, so the last row
			// read wins; a row whose TUserQuest is_clear is "1" ends the whole loop before its
			// MStage is examined.
			foreach(IDictionary item in data){
				var MQuest = (IDictionary)item["MQuest"];
				if(MQuest != null){
					QuestGetExp = MQuest["get_exp"].ToString();
					QuestConsumeHp = MQuest["consume_hp"].ToString();
					QuestNum = MQuest["quest_num"].ToString();
					consumehp_forBoss = int.Parse(MQuest["boss_battle_consume_hp"].ToString());
					QuestBossName = QuestNum + "-LASTSTAGE " + MQuest["boss_title"].ToString();
				}
				var TUserQuest = (IDictionary)item["TUserQuest"];
				if(TUserQuest != null){
					if(TUserQuest["is_clear"] != null && TUserQuest["is_clear"].ToString() == "1"){
						break;
					}
				}
				var MStage = (IDictionary)item["MStage"];
				if(MStage != null){
					// A boss node is added only for a stage-5 row whose own TUserStage is cleared
					// and that comes before any cleared-quest row.
					if(int.Parse(MStage["stage_num"].ToString()) == 5){
						var TUserStage = (IDictionary)item["TUserStage"];
						if(TUserStage != null){
							if(TUserStage["is_clear"] != null && TUserStage["is_clear"].ToString() == "1"){
								
								GameObject bossNode = (GameObject)Resources.Load("Images/Quest/BossNode", typeof(GameObject));
								GameObject boss = NGUITools.AddChild(scrollView, bossNode);
								UILabel bossText = boss.transform.Find("StageName").GetComponent<UILabel>();
								bossText.text = QuestBossName;
								boss.transform.position = new Vector2(0,y);
								y -= 2;

								EventDelegate ed = new EventDelegate (this, "tryBossButtonClick");
								UIButton tryButton = boss.transform.Find("tryButton").GetComponent<UIButton>();
								tryButton.onClick.Add(ed);
							}
						}
					}
				}
			}

			CardDownload cd = GameObject.Find ("CardDownload").GetComponent<CardDownload> ();

			// Second pass: userItemIds grows as rows are read, so each row's items are matched
			// only against ids from this row and earlier rows.
			foreach(IDictionary item in data){
				var MStage = (IDictionary)item["MStage"];
				var TUserStage = (IDictionary)item["TUserStage"];

				IList TStageItems = (IList)item["TStageItem"];
				var TUserStageItem = (IDictionary)item["TUserStageItem"];

				if(TUserStageItem != null){
					userItemIds.Add(TUserStageItem["t_stage_item_id"].ToString());
				}
				
				// Rows without MStage add no node but still contribute their owned item id above.
				if(MStage != null){
					GameObject stageNode = (GameObject)Resources.Load("Images/Quest/StageNode", typeof(GameObject));
					GameObject stage = NGUITools.AddChild(scrollView, stageNode);
					stage.transform.position = new Vector2(0,y);
					y -= 4;

					// StageNode keeps these values on the node so tryButtonClick can read them
					// back from the clicked object.
					stage.GetComponent<StageNode>().id = "" + MStage["id"];
					stage.GetComponent<StageNode>().quest_id = "" + MStage["m_quest_id"];
					stage.GetComponent<StageNode>().background_id = int.Parse(MStage["m_background_id"].ToString());
					stage.GetComponent<StageNode>().stage_num = int.Parse(MStage["stage_num"].ToString());

					UILabel getExpText = stage.transform.Find("getexp").GetComponent<UILabel>();
					// The exp and HP texts come from the quest-level values of the first pass, so
					// every stage node shows the same figures.
					getExpText.text = "獲得経験値:" + QuestGetExp;
					
					UILabel getHpText = stage.transform.Find("consumehp").GetComponent<UILabel>();
					getHpText.text = "消費体力:" + QuestConsumeHp;
					stage.GetComponent<StageNode>().consumehp = int.Parse (QuestConsumeHp);

					UILabel stageText = stage.transform.Find("StageName").GetComponent<UILabel>();
					stageText.text = QuestNum + "-" + MStage["stage_num"].ToString() + " " + MStage["name"].ToString();

					// Progress is zako_get_count / zako_count, forced to full on clear; 3 of 10
					// gives a slider value of 0.3.
					if(TUserStage != null){
						float zako_count = float.Parse(MStage["zako_count"].ToString());
						float zako_get_count = 0;

						if(TUserStage["zako_get_count"] != null){
							zako_get_count = float.Parse(TUserStage["zako_get_count"].ToString());
						}

						if(TUserStage["is_clear"] != null && TUserStage["is_clear"].ToString() == "1"){
							zako_get_count = zako_count;
						}

						stage.transform.Find("ProgressBar").GetComponent<UISlider>().value = zako_get_count / zako_count;
					}

					EventDelegate ed = new EventDelegate (this, "tryButtonClick");
					// Passes the node itself as the delegate argument, which tryButtonClick
					// receives as its Object parameter.
					ed.parameters[0].obj = stage;
					
					UIButton tryButton = stage.transform.Find("tryButton").GetComponent<UIButton>();
					tryButton.onClick.Add(ed);

					UI2DSprite item1 = stage.transform.Find("item1").GetComponent<UI2DSprite>();
					UI2DSprite item2 = stage.transform.Find("item2").GetComponent<UI2DSprite>();
					UI2DSprite item3 = stage.transform.Find("item3").GetComponent<UI2DSprite>();
					UI2DSprite item4 = stage.transform.Find("item4").GetComponent<UI2DSprite>();
					UI2DSprite item1bg = stage.transform.Find("item1bg").GetComponent<UI2DSprite>();
					UI2DSprite item2bg = stage.transform.Find("item2bg").GetComponent<UI2DSprite>();
					UI2DSprite item3bg = stage.transform.Find("item3bg").GetComponent<UI2DSprite>();
					UI2DSprite item4bg = stage.transform.Find("item4bg").GetComponent<UI2DSprite>();
					
					// Each stage item's num selects a slot from 1 to 4; any other num leaves tItem
					// null, and the item is skipped.
					foreach(IDictionary item1item in TStageItems){
						string tmpItemId = item1item["id"].ToString();
						int tmpNum = int.Parse(item1item["num"].ToString());

						UI2DSprite tItem = null;
						UI2DSprite tItemBg = null;
						UILabel tItemCoin = null;

						switch(tmpNum){
						case 1 :
							tItem = item1;
							tItemBg = item1bg;
							tItemCoin = item1.transform.Find("CoinLabel1").GetComponent<UILabel>();
							break;
						case 2 :
							tItem = item2;
							tItemBg = item2bg;
							tItemCoin = item2.transform.Find("CoinLabel2").GetComponent<UILabel>();
							
							break;
						case 3 :
							tItem = item3;
							tItemBg = item3bg;
							tItemCoin = item3.transform.Find("CoinLabel3").GetComponent<UILabel>();
							break;
						case 4 :
							tItem = item4;
							tItemBg = item4bg;
							tItemCoin = item4.transform.Find("CoinLabel4").GetComponent<UILabel>();
							break;
						}

						if(tItem != null){
							// Starts a card image download only when the item has a card id,
							// PlayerPrefs has no 1 stored under MCard plus that id, and MCard data
							// is present; reserv "1" picks downloadCard, anything else picks the
							// material variant.
							if(item1item["m_card_id"] != null &&
							   PlayerPrefs.GetInt("MCard"+ item1item["m_card_id"].ToString()) != 1 &&
							   item1item.Contains("MCard")){
								var mcard = (IDictionary)item1item["MCard"];
								if(mcard["reserv"].ToString() == "1"){
									cd.downloadCard(item1item["m_card_id"].ToString(),mcard["image"].ToString());
								}else{
									cd.downloadCardForMaterial(item1item["m_card_id"].ToString(),mcard["image"].ToString());
								}
							}
							// Sprites are set only for items the player owns; the checks run in
							// order treasure, card, coin, so a later matching field replaces an
							// earlier sprite.
							if(userItemIds.Contains(tmpItemId)){
								if(item1item["treasure_series_id"] != null){
									tItem.sprite2D = TreasureData.getThumbSprite(item1item["treasure_series_id"].ToString(),int.Parse(PlayerPrefs.GetString("muser_zokusei")),int.Parse(item1item["treasure_num"].ToString()));
									tItemBg.sprite2D = TreasureData.getBgSprite(int.Parse(PlayerPrefs.GetString("muser_zokusei")),int.Parse(item1item["treasure_num"].ToString()));
								}
								if(item1item["m_card_id"] != null){
									tItem.sprite2D = CardData.getThumbSprite(item1item["m_card_id"].ToString());
								}
								if(item1item["coin"] != null){
									tItem.sprite2D = Resources.Load<Sprite>("Images/Quest/205");
									if(tItemCoin != null){
										tItemCoin.text = item1item["coin"].ToString();
									}
								}
							}
						}
					}
				}
			}

			// The back button is placed at the final cursor, below every node added above.
			GameObject footerBack = NGUITools.AddChild(scrollView, Resources.Load<GameObject>("Images/Quest/backButton"));
			footerBack.transform.position = new Vector2(0,y);
			
			UIButton backButton = footerBack.transform.Find("backButton").GetComponent<UIButton>();
			EventDelegate backClick = new EventDelegate(this,"backButtonClick");
			backButton.onClick.Add(backClick);

			ConnectDialog.Instance.CloseDialog();
		}
	}

	/// <summary>
	/// Checks HP for the clicked stage node; with enough HP it stores the stage number and
	/// background in PlayerPrefs for the Stage scene and loads it.
	/// </summary>
	public void tryButtonClick(UnityEngine.Object id){
		GameObject stage = (GameObject) id;
		int stage_num = stage.GetComponent<StageNode>().stage_num;
		int background_id = stage.GetComponent<StageNode>().background_id;
		int stageConsumehp = stage.GetComponent<StageNode>().consumehp;
		int now_hp = int.Parse(PlayerPrefs.GetString("NOW_HP"));
		int max_hp = int.Parse(PlayerPrefs.GetString("muser_hp"));

		//最大体力より必要な体力が多い場合
		if(max_hp < stageConsumehp){
			DialogManager.Instance.SetLabel("Yes","No","閉じる");
			DialogManager.Instance.ShowSubmitDialog("現在の体力では、このクエストをプレイできません。", (bool result) => {
			});
			return;
		}

		//消費する体力が持ち合わせの体力より高い時
		if(stageConsumehp > now_hp){
			int touseiCount = int.Parse(PlayerPrefs.GetString("muser_tousei_count"));
			DialogManager.Instance.SetLabel("はい","いいえ","OK");
			DialogManager.Instance.ShowSelectDialog("体力が不足しています。\n\n刀精を1個使って\n体力を全回復しますか？", (bool result) => {
				if(result){
					// With no items left, the second dialog moves to Shop or MyPage; declining the
					// refill also goes to MyPage.
					if(touseiCount > 0){
						ConnectDialog.Instance.ShowDialog();
						HttpApi.Instance.updateTouseiCount(new HttpApi.connectCallback(afterStamina),touseiCount -1);
					}else{
						DialogManager.Instance.ShowSelectDialog("刀精が不足しています。\n\nショップへ移動しますか？", (bool result2) => {
							if(result2){
								Application.LoadLevel("Shop");
							}else{
								Application.LoadLevel("MyPage");
							}
						});
					}
				}else{
					Application.LoadLevel("MyPage");
				}
			});
			return;
		}
        
		PlayerPrefs.SetInt("PlayStageNum",stage_num);
		PlayerPrefs.SetInt("PlayStageBackground",background_id);
		Application.LoadLevel("Stage");
	}

	/// <summary>
	/// Asks for confirmation showing the boss HP cost; only a yes runs the checks in
	/// tryBossButtonClick2.
	/// </summary>
	public void tryBossButtonClick(){
		DialogManager.Instance.SetLabel("はい","いいえ","OK");
		DialogManager.Instance.ShowSelectDialog("ボスに挑戦しますか？\n\n消費体力:" + consumehp_forBoss, (bool result) => {
			if(result){
				tryBossButtonClick2();
			}
		});
	}
	/// <summary>
	/// Same HP checks as tryButtonClick, using consumehp_forBoss, and then loads BossAppear.
	/// </summary>
	private void tryBossButtonClick2(){
		int now_hp = int.Parse(PlayerPrefs.GetString("NOW_HP"));
		int max_hp = int.Parse(PlayerPrefs.GetString("muser_hp"));
		//最大体力より必要な体力が多い場合
		if(max_hp < consumehp_forBoss){
			DialogManager.Instance.SetLabel("Yes","No","閉じる");
			DialogManager.Instance.ShowSubmitDialog("最大体力が不足しています。\n\n獲得したステータスを\n体力に割り振りましょう。", (bool result) => {
			});
			return;
		}
		//消費する体力が持ち合わせの体力より高い時
		if(consumehp_forBoss > now_hp){
			int touseiCount = int.Parse(PlayerPrefs.GetString("muser_tousei_count"));
			DialogManager.Instance.SetLabel("はい","いいえ","OK");
			DialogManager.Instance.ShowSelectDialog("体力が不足しています。\n\n刀精を1個使って\n体力を全回復しますか？", (bool result) => {
				if(result){
					if(touseiCount > 0){
						HttpApi.Instance.updateTouseiCount(new HttpApi.connectCallback(afterStamina),touseiCount -1);
					}else{
						DialogManager.Instance.ShowSelectDialog("刀精が不足しています。\n\nショップへ移動しますか？", (bool result2) => {
							if(result2){
								Application.LoadLevel("Shop");
							}else{
								Application.LoadLevel("MyPage");
							}
						});
					}
				}else{
					Application.LoadLevel("MyPage");
				}
			});
			return;
		}

		Application.LoadLevel("BossAppear");
	}
	
	public void backButtonClick(){
		PlayerPrefs.SetInt("FROM_STAGE_LIST",1);
		Application.LoadLevel("Quest");
	}

	
	/// <summary>
	/// On success, stores the server's new item count and sets NOW_HP to maximum HP locally; the
	/// player must tap the stage again to start it.
	/// </summary>
	void afterStamina(string response){
		ConnectDialog.Instance.CloseDialog();
		var json = Json.Deserialize(response) as Dictionary<string, object>;
		if (json != null && json["error"] == null) {
			var data = json["data"] as IDictionary;
			var mUser = (IDictionary)data["MUser"];
			
			PlayerPrefs.SetString("muser_tousei_count",mUser["tousei_count"].ToString());
			GameObject.Find("kaifuku").GetComponent<UILabel>().text = PlayerPrefs.GetString ("muser_tousei_count");
			
			int tmpHpMax = int.Parse(PlayerPrefs.GetString("muser_hp"));
			PlayerPrefs.SetString("NOW_HP", tmpHpMax.ToString());

			DialogManager.Instance.SetLabel("Yes","No","閉じる");
			DialogManager.Instance.ShowSubmitDialog("体力を回復しました。", (bool result) => {
			});
		}
	}

	/// <summary>
	/// Recomputes the remaining time from the advanced server_time and shows it as mm:ss; once it
	/// is negative, it shows zeros and stops the timer.
	/// </summary>
	private void timeLabelDisp(){
		TimeSpan onehour = new TimeSpan(1,0,0);
		enable_timespan = server_time - created;
		enable_timespan = onehour - enable_timespan;
		
		if(enable_timespan.TotalSeconds >= 0){
			timeLabel.text = "残り時間 " + timeformat(enable_timespan.Minutes) + ":" + timeformat(enable_timespan.Seconds);
		}else{
			timeLabel.text = "残り時間 00:00";
			timerStart = false;
		}
	}

	/// <summary>
	/// Keeps the last two characters of "0" + i: 7 becomes "07" and 42 becomes "42".
	/// </summary>
	private string timeformat(int i){
		string s = "0" + i;
		return s.Substring(s.Length -2 , 2);
	}

	/// <summary>
	/// The scene depends only on whether the countdown is still running.
	/// </summary>
	public void battleButtonClick(){
		if(timerStart){
			Application.LoadLevel("EventBossAppear");
		}else{
			Application.LoadLevel("EventBossResult");
		}
	}
}
