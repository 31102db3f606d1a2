/*
 * Shows the win or loss screen after an event boss battle and pays out the clear rewards. Awake
 * looks up the result panels and hides them, then requests the boss state for the saved event id
 * and deck. infoGet checks the boss's HP and takes the lose path or the win path. The win path
 * makes a second request, and afterQuestClear shows up to three rewards and adds coin and tousei
 * counts locally. nextClick goes to EventBossEnd after a win, otherwise to StageList.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using System.Collections.Generic;

public class EventBossResult : MonoBehaviour {
	/// <summary>
	/// Three reward slots, filled in order by afterQuestClear.
	/// </summary>
	private GameObject[] itemList = new GameObject[3];
	private GameObject resultMessage;
	private GameObject resultWin;
	private GameObject resultLose;
	private GameObject emptyObj;
	
	private string event_id;
	private string m_event_quest_id;
	private int deck_num;
	/// <summary>
	/// Set only on the win path; nextClick uses it to pick the next scene.
	/// </summary>
	private bool isWin;
	
	void Awake(){
		resultMessage = GameObject.Find("ResultMessage");
		resultWin = GameObject.Find("ResultWin");
		resultLose = GameObject.Find("ResultLose");
		// GameObject.Find returns only active objects, so every lookup is done before its object
		// is deactivated.
		resultWin.SetActive(false);
		resultLose.SetActive(false);
		resultMessage.SetActive(false);
		event_id = PlayerPrefs.GetString("EVENT_ACTIVE");

		deck_num = PlayerPrefs.GetInt("BossBattleDeck");

		itemList[0] = GameObject.Find("item1");
		itemList[1] = GameObject.Find("item2");
		itemList[2] = GameObject.Find("item3");
		
		emptyObj = GameObject.Find("emptyDisp");
		emptyObj.SetActive(false);
		
		//焦点ビュー
		Application.LoadLevelAdditive("Footer");
		
		//BGM
		Sound.Instance.startMainSound();
		
		//通信中ダイアログ
		ConnectDialog.Instance.ShowDialog();
		
		//最新情報を取得する
		HttpApi.Instance.getInfoBeforeEventBossBattle(infoGet, event_id, deck_num);
	}

	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Reads MEventQuest and TEventQuest from "data". The quest id is stored for the clear-bonus
	/// request, and nothing is shown when either part is missing.
	/// </summary>
	private void infoGet(string callback){
		ConnectDialog.Instance.CloseDialog();
		var obj = Json.Deserialize(callback) as Dictionary<string, object>;
		if (obj != null) {
			var _data = obj["data"] as IDictionary;
			if (_data != null) {
				var MEventQuest = (IDictionary) _data["MEventQuest"];
				var TEventQuest = (IDictionary) _data["TEventQuest"];
				if (MEventQuest != null ) {
					//敵の名称
					var MBoss = (IDictionary) MEventQuest["MBoss"];
					m_event_quest_id = MEventQuest["id"].ToString();
					
					if (TEventQuest != null ) {
						//敵の現在HPを調べる
						int hp = int.Parse(TEventQuest["hp"].ToString());
						// Any HP above 0 means the boss survived; 0 or below counts as defeated.
						if (hp > 0){
							resultLoseDisp();
						}else{
							GameObject.Find("bossLabel").GetComponent< UILabel >().text = MBoss["name"].ToString() + "を倒した！";
							isWin = true;
							resultWinDisp();
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// EVENT_ACTIVE stays set on a win so EventBossEnd can read the event id. The losing path
	/// clears it instead.
	/// </summary>
	private void resultWinDisp(){
		resultWin.SetActive(true);
		resultMessage.SetActive(true);
		ConnectDialog.Instance.ShowDialog();
		HttpApi.Instance.getEventQuestClearBonus(afterQuestClear, m_event_quest_id, event_id);
	}
	private void resultLoseDisp(){
		PlayerPrefs.SetString("EVENT_ACTIVE", string.Empty);
		resultLose.SetActive(true);
		resultMessage.SetActive(true);
		emptyObj.SetActive(true);
	}
	/// <summary>
	/// Fills the reward slots from the bonus response. Each list node carries a "TEventBossItem"
	/// and, for cards, an "MCard".
	/// </summary>
	private void afterQuestClear(string callback) {
		ConnectDialog.Instance.CloseDialog();
		
		var obj = Json.Deserialize(callback) as Dictionary<string, object>;
		if (obj != null) {
			var bossItemTable = obj["data"] as System.Collections.IList;
			int i = 0;
			foreach(System.Collections.IDictionary node in bossItemTable) {
				var TEventBossItem = (System.Collections.IDictionary) node["TEventBossItem"];
				// The four reward checks are independent. If one entry has several keys, the later
				// sprite replaces the earlier one, while the coin and tousei additions both apply.
				if (TEventBossItem["treasure_series_id"] != null){
					//宝物画像表示
					itemList[i].GetComponent<SpriteRenderer>().sprite = TreasureData.getThumbSpriteForNormalSprite(TEventBossItem["treasure_series_id"].ToString() , int.Parse (PlayerPrefs.GetString ("muser_zokusei")), int.Parse (TEventBossItem["treasure_num"].ToString()));
				}
				if (TEventBossItem["m_card_id"] != null){
					//カード配布
					itemList[i].GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(  TEventBossItem["m_card_id"].ToString() );
					var MCard = (IDictionary)node["MCard"];
					CardDownload cardDownload = GameObject.Find("CardDownload").GetComponent<CardDownload>();
					//非表示カードチェック
					if(MCard["reserv"].ToString() == "1"){
						cardDownload.downloadCard(MCard["id"].ToString(), MCard["image"].ToString());
					} else {
						cardDownload.downloadCardForMaterial(MCard["id"].ToString(), MCard["image"].ToString());
					}
				}
				if (TEventBossItem["coin"] != null){
					//コイン配布
					itemList[i].GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Images/Quest/205");
					// Balances are kept as strings: parse, add, write back. Example: stored "120"
					// plus 30 becomes "150". They are persisted by the Save in nextClick.
					int coin = int.Parse(PlayerPrefs.GetString("muser_coin"));
					coin += int.Parse(TEventBossItem["coin"].ToString());
					PlayerPrefs.SetString("muser_coin", coin.ToString());
				}
				if (TEventBossItem["tousei_count"] != null){
					//刀精配布
					itemList[i].GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Images/Quest/toseiboy192");
					int tousei_count = int.Parse(PlayerPrefs.GetString("muser_tousei_count"));
					tousei_count += int.Parse(TEventBossItem["tousei_count"].ToString());
					PlayerPrefs.SetString("muser_tousei_count", tousei_count.ToString());
				}
				i++;
				// Only three slots exist, so entries after the third are neither shown nor
				// credited.
				if (i >= 3){
					//3件が限界
					break;
				}
			}
		}
	}
	
	public void nextClick(){
		// The event quest flag is reset and PlayerPrefs saved before any scene change.
		PlayerPrefs.SetInt("event_quest_flag", 0);
		PlayerPrefs.Save();
		if (isWin){
			//イベント勝利
			Application.LoadLevel("EventBossEnd");
		}else{
			//勝負が負けた
			Application.LoadLevel("StageList");
		}
	}
}
