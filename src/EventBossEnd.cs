/*
 * Shows the ranking screen after an event boss is beaten. Awake reads the active event id, opens
 * the footer scene and the connecting dialog, and asks the server for the quest result.
 * eventInfoGet makes two passes over the returned rows. The first pass sets the boss label and
 * builds reward captions per rank. The second pass adds one result node per row under "Scroll
 * View", copying those captions into each node, so the first pass must finish before the second.
 * clickQuestList leaves for the quest scene.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using System.Collections.Generic;

public class EventBossEnd : MonoBehaviour {
	/// <summary>
	/// Reward captions for ranks 1 to 3, one field per slot number 1 to 3. eventInfoGet fills a
	/// field only when an entry with that rank and num arrives; otherwise it stays null.
	/// </summary>
	private string item1_1;
	private string item1_2;
	private string item1_3;
	
	private string item2_1;
	private string item2_2;
	private string item2_3;
	
	private string item3_1;
	private string item3_2;
	private string item3_3;

	/// <summary>
	/// Rank "4" carries only two slots, and these captions go to every row ranked 4 or lower.
	/// </summary>
	private string item4_1;
	private string item4_2;

	private string event_id;
	
	void Awake(){
		// The id is copied here before the key is cleared at the end of Awake, so the request
		// below still gets it.
		event_id = PlayerPrefs.GetString("EVENT_ACTIVE");
		
		//焦点ビュー
		Application.LoadLevelAdditive("Footer");

		//通信中ダイアログ
		ConnectDialog.Instance.ShowDialog();

		//最新情報を取得する
		HttpApi.Instance.getEventQuestResult(eventInfoGet, event_id);

		//ミュージック再生
		Sound.Instance.startMainSound();
		
		// Clears the marker that EventBossResult leaves set after a win; the request above already
		// holds its own copy of the id.
		PlayerPrefs.SetString("EVENT_ACTIVE", string.Empty);
	}
	/// <summary>
	/// Handles the result response, whose "data" is a list of rows holding damage, user and quest
	/// data. Nothing is drawn when the JSON is not an object or "data" is not a list.
	/// </summary>
	private void eventInfoGet (string callback) {
		
		ConnectDialog.Instance.CloseDialog();
		
		var obj = Json.Deserialize(callback) as Dictionary<string, object>;
		if (obj != null) {
			var damageTable = obj["data"] as System.Collections.IList;
			if ( damageTable != null) {
				// Only the first row that has a "TEventQuest" entry supplies the boss name and the
				// reward table; the break below ends the loop there.
				foreach(System.Collections.IDictionary node in damageTable) {
					var TEventQuest = (System.Collections.IDictionary) node["TEventQuest"];
					if ( TEventQuest != null ) {
						var MEventQuest = (System.Collections.IDictionary) TEventQuest["MEventQuest"];
						if ( MEventQuest != null ) {
							var MBoss = (System.Collections.IDictionary) MEventQuest["MBoss"];
							GameObject.Find("bossLabel").GetComponent< UILabel >().text = MBoss["name"].ToString() + "を倒した！";
							//ランキング報酬を確認
							System.Collections.IList TEventBossItemTable = (System.Collections.IList) MEventQuest["TEventBossItem"];
							foreach( System.Collections.IDictionary TEventBossItem in TEventBossItemTable){
								// rank and num are compared as strings. Entries with other values,
								// or with num outside the slots for that rank, are ignored.
								if (TEventBossItem["rank"] != null && TEventBossItem["rank"].ToString() == "1"){
									//1位
									if (TEventBossItem["num"].ToString() == "1"){
										item1_1 = getString(TEventBossItem) + "　獲得";
									}else if (TEventBossItem["num"].ToString() == "2"){
										item1_2 = getString(TEventBossItem) + "　獲得";
									}else if (TEventBossItem["num"].ToString() == "3"){
										item1_3 = getString(TEventBossItem) + "　獲得";
									}
								}else if (TEventBossItem["rank"] != null && TEventBossItem["rank"].ToString() == "2"){
									//2位
									if (TEventBossItem["num"].ToString() == "1"){
										item2_1 = getString(TEventBossItem)  + "　獲得";
									}else if (TEventBossItem["num"].ToString() == "2"){
										item2_2 = getString(TEventBossItem)  + "　獲得";
									}else if (TEventBossItem["num"].ToString() == "3"){
										item2_3 = getString(TEventBossItem) + "　獲得";
									}
								}else if (TEventBossItem["rank"] != null && TEventBossItem["rank"].ToString() == "3"){
									//3位
									if (TEventBossItem["num"].ToString() == "1"){
										item3_1 = getString(TEventBossItem) + "　獲得";
									}else if (TEventBossItem["num"].ToString() == "2"){
										item3_2 = getString(TEventBossItem) + "　獲得";
									}else if (TEventBossItem["num"].ToString() == "3"){
										item3_3 = getString(TEventBossItem) + "　獲得";
									}
								}else if (TEventBossItem["rank"] != null && TEventBossItem["rank"].ToString() == "4"){
									//4位以下
									if (TEventBossItem["num"].ToString() == "1"){
										item4_1 = getString(TEventBossItem) + "　獲得";
									}else if (TEventBossItem["num"].ToString() == "2"){
										item4_2 = getString(TEventBossItem) + "　獲得";
									}
								}
							}
						}
						// Sits inside the TEventQuest check, so rows without that entry are
						// skipped rather than ending the search.
						break;
					}
				}
				GameObject t = GameObject.Find("Scroll View");
				// sort is the row's position; rank is the displayed place. A row keeps the
				// previous rank only when its damage equals the previous row's. Example: damages
				// 900, 900, 400 give ranks 1, 1, 3.
				int sort = 0;
				int rank = 1;
				// Starts at 0, so a first row with 0 damage keeps rank 1, the same as its
				// position.
				int totalDamage = 0;
				foreach(System.Collections.IDictionary node in damageTable) {
					sort ++;
					System.Collections.IDictionary TEventQuestDamage = (System.Collections.IDictionary) node["TEventQuestDamage"];
					System.Collections.IDictionary MUser = (System.Collections.IDictionary) node["MUser"];
					//同じ順位
					if (totalDamage != int.Parse(TEventQuestDamage["damage"].ToString())) {
						rank = sort;
					}
					totalDamage = int.Parse(TEventQuestDamage["damage"].ToString());
					GameObject a = Resources.Load<GameObject>("Images/Quest/EventBossResultNode");
					GameObject obj2 = NGUITools.AddChild(t, a);
					obj2.transform.Find("label1").GetComponent<UILabel>().text = rank + "位";
					obj2.transform.Find("username").GetComponent<UILabel>().text = "ユーザ名:" + MUser["nickname"].ToString() + "  " + TEventQuestDamage["damage"].ToString() + "ダメージ";
					// Ranks above 3 fall into the last branch, which sets only two labels and
					// leaves the prefab's "item3" text as it is.
					if (rank == 1){
						//1位
						obj2.transform.Find("item1").GetComponent<UILabel>().text = item1_1;
						obj2.transform.Find("item2").GetComponent<UILabel>().text = item1_2;
						obj2.transform.Find("item3").GetComponent<UILabel>().text = item1_3;
					}else if (rank == 2){
						//2位
						obj2.transform.Find("item1").GetComponent<UILabel>().text = item2_1;
						obj2.transform.Find("item2").GetComponent<UILabel>().text = item2_2;
						obj2.transform.Find("item3").GetComponent<UILabel>().text = item2_3;
					}else if (rank == 3){
						//3位
						obj2.transform.Find("item1").GetComponent<UILabel>().text = item3_1;
						obj2.transform.Find("item2").GetComponent<UILabel>().text = item3_2;
						obj2.transform.Find("item3").GetComponent<UILabel>().text = item3_3;
					}else{
						//4位以下
						obj2.transform.Find("item1").GetComponent<UILabel>().text = item4_1;
						obj2.transform.Find("item2").GetComponent<UILabel>().text = item4_2;
					}
				}
				//再構成
				UIGrid grid = t.GetComponent<UIGrid>();
				grid.Reposition();
			}
		} 
	}
	//フレンドクエスト一覧
	public void clickQuestList(){
		Application.LoadLevel("Quest");
	}
	/// <summary>
	/// Builds the caption for one reward entry. A card id wins over coin, and coin wins over
	/// tousei_count; the card name comes from the nested MCard. Returns an empty string when none
	/// of these keys is set.
	/// </summary>
	private string getString(System.Collections.IDictionary dic){
		string val = string.Empty;
		if (dic["m_card_id"] != null){
			//カード配布
			System.Collections.IDictionary MCard = (System.Collections.IDictionary) dic["MCard"];
			val = MCard["name"].ToString();
		}else if (dic["coin"] != null){
			//コイン配布
			val = "コイン" + dic["coin"].ToString() + "枚";
		}else if (dic["tousei_count"] != null){
			//刀精配布
			val = "刀精" + dic["tousei_count"].ToString() + "個";
		}
		return val;
	}
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
