/*
 * Shows one treasure slot chosen in TreasureBoxNext and lets the player set a trap on it, or go to
 * the targeting or gift screens. ShowDetail reads the slot's JSON from
 * TreasureBoxNext.keepSelectTreasureNode and the series name from TreasureBox.keepTreasureNode,
 * then hides actions the player cannot take. A successful trap request raises trap_num in that
 * JSON, spends one tousei from the saved user and reloads TreasureBoxNext, which carries the new
 * count into the series list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class TreasureDetail : MonoBehaviour
{
	/// <summary>
	/// Set by ShowDetail only when the slot is owned. The trap button is hidden otherwise, so
	/// ClickSetTrap is reached with an id.
	/// </summary>
	string treasureId;
	
	void Awake() {
		Application.LoadLevelAdditive("Footer");
		Sound.Instance.startMainSound();
    }
    
	// Use this for initialization
	void Start () {
		ShowDetail();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void ShowDetail(){
		
		MUser user = MUser.createLoadData ();
		TreasureNode tn = TreasureBoxNext.keepSelectTreasureNode;

		// Reads the single-entry JSON that TreasureBoxNext.ClickTreasureDetail stored, with its
		// TUserTreasure and MTreasure objects.
		Dictionary<string, object> deserializedData = Json.Deserialize(tn.GetComponent<TreasureNode>().mDetailText) as Dictionary<string, object>;
		
		IDictionary userTreasure =(IDictionary)deserializedData["TUserTreasure"];
		IDictionary masterTreasure =(IDictionary)deserializedData["MTreasure"];
		
		UILabel lblSeries = GameObject.Find("Series").GetComponent<UILabel>();
		UILabel lblStockTreasure = GameObject.Find("StockTreasure").GetComponent<UILabel>();
		UILabel lblStockKey = GameObject.Find("StockKey").GetComponent<UILabel>();
		UILabel lblTrap = GameObject.Find("SetTrap").GetComponent<UILabel>();
		
		UI2DSprite imgFrame = GameObject.Find("thumb").GetComponent<UI2DSprite>();
		UI2DSprite imgLock = GameObject.Find ("thumb2").GetComponent<UI2DSprite>();
		
		lblStockKey.gameObject.SetActive(true);
		lblTrap.gameObject.SetActive(true);

		lblSeries.text = TreasureBox.keepTreasureNode.GetComponent<TreasureNode>().mSeriesName;
		lblSeries.text = lblSeries.text + " " + masterTreasure["name"];
		int cnt = 0;
		int trapCnt = 0;
		int.TryParse ((string)userTreasure["num"], out cnt);
		int.TryParse ((string)userTreasure["trap_num"], out trapCnt);
		lblStockTreasure.text = "所持数:" + cnt;
		lblStockKey.text = "刀精:"+user.tousei_count;
		lblTrap.text = "仕掛けた罠:"+trapCnt;

		GameObject pushGift = GameObject.Find("ButtonGift");
		// With nothing owned, the key and trap labels and the gift button are hidden.
		if(cnt <= 0 ){
			lblStockKey.gameObject.SetActive(false);
			lblTrap.gameObject.SetActive(false);
			pushGift.SetActive( false );
		}


		GameObject pushTrap = GameObject.Find("ButtonSetTrap");
		// The trap button also needs at least one tousei. For example, owning 2 with tousei_count
		// 0 still hides it.
		if((cnt <= 0) || (int.Parse(user.tousei_count.ToString()) <= 0)){
			pushTrap.SetActive(false);
		}

		imgFrame.sprite2D = TreasureData.getThumbSprite( (string)masterTreasure["m_series_id"], int.Parse( (string)masterTreasure["zokusei"] ), int.Parse( (string)masterTreasure["num"] ) );
		// The lock overlay starts opaque and becomes transparent once the slot is owned.
		imgLock.alpha = 100f;
		
		if( cnt > 0 ){
			imgLock.alpha = 0;
			treasureId = userTreasure["id"].ToString();
		}
	}

	/*
	ボタン処理
	*/
	//ターゲティングしよう
	public void ClickTargetting() {
		Application.LoadLevel("UserBattleSelectUser");
	}
	//お宝プレゼントしよう
	public void ClickGift() {
		Application.LoadLevel("FriendListForPresent");
	}
	
	//罠仕掛けよう
	public void ClickSetTrap() {
		// On a system whose name contains Windows, the trap is requested at once. Elsewhere a
		// confirmation dialog quoting the key and trap labels comes first, and only a yes answer
		// sends the request.
		if (SystemInfo.operatingSystem.Contains ("Windows")) {
			ConnectDialog.Instance.ShowDialog ();
			HttpApi.Instance.TreasureSetATrap (new HttpApi.connectCallback (ImplOnSetTrap), treasureId);
		} else {

			UILabel lblStockKey = GameObject.Find("StockKey").GetComponent<UILabel>();
			UILabel lblTrap = GameObject.Find("SetTrap").GetComponent<UILabel>();
		DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる" );
		DialogManager.Instance.ShowSelectDialog("刀精を１つ使用して罠をしかけますか？。" + "\n\n" + lblStockKey.text+ "\n\n" + "刀精" + lblTrap.text, (bool result) => {
						if (result) {
								ConnectDialog.Instance.ShowDialog ();
								HttpApi.Instance.TreasureSetATrap (new HttpApi.connectCallback (ImplOnSetTrap), treasureId);
						}
						return;
				});
		}		
	}

	private void ImplOnSetTrap( string text ){
		ConnectDialog.Instance.CloseDialog ();
		
		Dictionary<string ,object> deserializedData = Json.Deserialize(text) as Dictionary<string, object>;

		if( deserializedData != null ){
			IDictionary result = (IDictionary)deserializedData["data"];
			
			TreasureNode tn = TreasureBoxNext.keepSelectTreasureNode;

			Dictionary<string, object> deserializedDataSelect = Json.Deserialize(tn.GetComponent<TreasureNode>().mDetailText) as Dictionary<string, object>;

			IDictionary deserializedDictionary = (IDictionary)deserializedDataSelect["TUserTreasure"];

			// Raises trap_num in the stored slot JSON by one, so 2 becomes 3. A value that does
			// not parse counts as 0 and becomes 1.
			int cnt = 0;
			int.TryParse((string)deserializedDictionary["trap_num"], out cnt);
			deserializedDictionary["trap_num"] = (cnt+1).ToString();

			DialogManager.Instance.SetLabel("Yes", "No", "閉じる" );
			DialogManager.Instance.ShowSubmitDialog("罠をしかけました。", (bool result2) => {
				if (result2) {
				}
				return;
			});

			// The local user record loses one tousei and is saved. The updated JSON then goes back
			// to keepSelectTreasureNode, so TreasureBoxNext.Awake reads the new trap count on
			// reload.
			MUser user = MUser.createLoadData ();
			user.tousei_count = (int.Parse (user.tousei_count.ToString()) - 1).ToString();
			MUser.SaveMUser (user);
			TreasureBoxNext.keepSelectTreasureNode.mDetailText = Json.Serialize(deserializedDataSelect);
			Application.LoadLevel("TreasureBoxNext");
			return;
		}
		
		//処理失敗
		DialogManager.Instance.SetLabel("Yes", "No", "閉じる" );
		DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。もう一度お試しください。", (bool result) => {
			return;
		});
		
	}
	
	//戻る
	public void ClickBack() {
		Application.LoadLevel("TreasureBoxNext");
	}
	
}
