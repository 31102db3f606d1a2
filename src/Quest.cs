/*
 * Quest selection scene: on wake it adds the Footer, plays the main track, fills the status
 * labels, shows the connecting dialog and asks the server for the quest list. The reply arrives in
 * stageInfoGet, which closes the dialog and builds one QuestNode row per quest under ScrollView.
 * Each row's try button passes that row back to tryButtonClick, which stores the quest id and
 * number in PlayerPrefs and loads StageList.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class Quest : MonoBehaviour {

	void Awake () {
		Application.LoadLevelAdditive("Footer");
		Sound.Instance.startMainSound();
		userInfoSet();
		ConnectDialog.Instance.ShowDialog();
		HttpApi.Instance.getQuestList(stageInfoGet);
	}
	
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// Refreshes the HP label every fifth frame so a changed NOW_HP shows without a lookup on
		// every frame.
		if(Time.frameCount % 5 == 0){
			GameObject.Find("hp").GetComponent<UILabel>().text = PlayerPrefs.GetString("NOW_HP") + " / " + PlayerPrefs.GetString("muser_hp");
		}
	}
	
	/// <summary>
	/// プレイヤーステータス反映
	/// </summary>
	private void userInfoSet(){
		GameObject.Find("Level").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_level");
		GameObject.Find("coin").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_coin");
		GameObject.Find("attack").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_a_cost");
		GameObject.Find("defence").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_d_cost");
		GameObject.Find("hp").GetComponent<UILabel>().text = PlayerPrefs.GetString("NOW_HP") + " / " + PlayerPrefs.GetString("muser_hp");
		GameObject.Find("kaifuku").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_tousei_count");
	}
	
	/// <summary>
	/// ステージ一覧取得
	/// </summary>
	/// <param name="callback">Callback.</param>
	private void stageInfoGet(string callback) {
		ConnectDialog.Instance.CloseDialog();
		// When the reply is not a JSON object, results is null and no rows are built, but
		// FROM_STAGE_LIST is still reset to 0.
		var results = Json.Deserialize (callback) as Dictionary<string, object>;
		if (results != null) {
			
			IList data = results ["data"] as IList;
			
			GameObject go = GameObject.Find("ScrollView");
			UIGrid uiGrid = go.GetComponent<UIGrid>();
			
			foreach (IDictionary dic in data) {
				
				IDictionary quest = (IDictionary)dic ["MQuest"];
				
				// The id and number are written onto the loaded prefab before NGUITools.AddChild
				// clones it, so each clone carries the current quest's values.
				GameObject nodePrefab = Resources.Load<GameObject>("Images/Quest/QuestNode");
				nodePrefab.GetComponent<QuestNode>().quest_id = quest["id"].ToString();
				nodePrefab.GetComponent<QuestNode>().quest_num = int.Parse(quest ["quest_num"].ToString());
				GameObject node = NGUITools.AddChild(go, nodePrefab);
				
				node.transform.Find("questName").GetComponent<UILabel>().text = quest["quest_num"].ToString() + "：" + quest["name"].ToString();
				//ボタン押下のコールバック設定
				EventDelegate tryButton = new EventDelegate(this, "tryButtonClick");
				// The delegate's single parameter is bound to this row, so the click handler
				// receives the row and reads its QuestNode.
				EventDelegate.Parameter tryButtonParameter = tryButton.parameters[0];
				tryButtonParameter.obj = node;
				UIButton button = node.transform.Find("tryButton").GetComponent<UIButton>();
				button.onClick.Add(tryButton);
			}
			uiGrid.Reposition();
		}
		PlayerPrefs.SetInt ("FROM_STAGE_LIST", 0);
	}

	/// <summary>
	///　選択したクエストに遷移
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void tryButtonClick(Object id) {

		GameObject go = (GameObject)id;
		string questId = go.GetComponent<QuestNode>().quest_id;
		int questNum = go.GetComponent<QuestNode>().quest_num;
		PlayerPrefs.SetString ("PlayQuestId", questId);
		PlayerPrefs.SetInt("PlayQuestNum", questNum);
		Application.LoadLevel ("StageList");
	}
}
