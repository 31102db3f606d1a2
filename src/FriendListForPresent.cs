/*
 * Lists approved friends as rows so that a treasure the player holds can be sent to one of them.
 * The listing path matches the battle helper list: the friend request's callback builds one row
 * per friend and wires its OK button to okButtonClick with the row as argument. okButtonClick
 * reads the treasure's master id from the detail JSON of the node kept in
 * TreasureBoxNext.keepSelectTreasureNode and sends the present request with the friend id and the
 * player's own muser_id. treasurePresentCallBack then reports the outcome and returns to the
 * treasure box. With no friends, closing the dialog returns to the treasure detail screen.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class FriendListForPresent : MonoBehaviour
{

	void Awake(){
		ConnectDialog.Instance.ShowDialog ();
		Application.LoadLevelAdditive ("Footer");
		Sound.Instance.startMainSound ();
		HttpApi.Instance.getTFriendGetApproval (getFriendList);

	}




	// Update is called once per frame
	void Update ()
	{
		
	}




	void getFriendList(string callback){
		
		ConnectDialog.Instance.CloseDialog ();

		GameObject sv = GameObject.Find("Scroll View");

		Dictionary<string,object> dict = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		bool isFriend = false;
		// A parse failure or non-list data counts as no friends, so the dialog below sends the
		// player back to TreasureDetail.
		if (dict != null && dict ["data"] is IList) {
			var friends = dict ["data"] as IList;

			foreach (IDictionary friend in friends) {
				isFriend = true;
				IDictionary fFriendUser = (IDictionary)friend["FriendUser"];
				IDictionary fMCard = (IDictionary)friend["MCard"];
				IDictionary fTUserCard = (IDictionary)friend["TUserCard"];

				GameObject fn = Resources.Load<GameObject>("Images/Friend/FriendNodeForPresent");
				GameObject fnGO = NGUITools.AddChild(sv, fn); 
				fnGO.transform.Find("logindate").GetComponent<UILabel>().text = "最終ログイン日時:" + fFriendUser["login_date"];
				fnGO.transform.Find("level").GetComponent<UILabel>().text = "Lv:" + fFriendUser["level"];
				fnGO.transform.Find("attack").GetComponent<UILabel>().text = "攻撃力:" + fTUserCard["attack"];
				fnGO.transform.Find("deffence").GetComponent<UILabel>().text = "防御力:" + fTUserCard["defence"];
				fnGO.transform.Find("nickname").GetComponent<UILabel>().text = "ニックネーム:" + fFriendUser["nickname"];
				fnGO.GetComponent<FriendNode>().friendId = "" + fFriendUser["id"];
				fnGO.transform.Find("thumb").GetComponent<UI2DSprite>().sprite2D = CardData.getThumbSprite(fMCard["id"].ToString());
				{
					RectTransform rectTransform = fnGO.GetComponent<RectTransform>();
					rectTransform.localScale = new Vector3(256.5f, 256.5f, 256.5f);
				}
				fnGO.GetComponent<FriendNode>().cardId = "" + fMCard["id"];
				fnGO.GetComponent<FriendNode>().attack = int.Parse(fTUserCard["attack"].ToString());
				fnGO.GetComponent<FriendNode>().deffence = int.Parse(fTUserCard["defence"].ToString());
				
				EventDelegate btn = new EventDelegate (this, "okButtonClick");
				EventDelegate.Parameter param = btn.parameters[0];
				param.obj = fnGO;
				UIButton okButton = fnGO.transform.Find("okbutton").GetComponent<UIButton>();
				okButton.onClick.Add(btn);

			}
			UIGrid grid = sv.GetComponent<UIGrid>();
			grid.Reposition ();

		}
		if (!isFriend) {
			DialogManager.Instance.SetLabel("Yes","No","閉じる");
			// The result flag is ignored, and any close of this dialog loads TreasureDetail.
			DialogManager.Instance.ShowSubmitDialog("フレンドはいません。前画面に戻ります。",delegate(bool result){
				Application.LoadLevel("TreasureDetail");
			});
		}
		
		
	}


	public void okButtonClick(UnityEngine.Object id){
		GameObject fn = (GameObject)id;
		string friendId = fn.GetComponent<FriendNode>().friendId;
		TreasureNode treasureNode = TreasureBoxNext.keepSelectTreasureNode;
		// mDetailText must hold JSON with an MTreasure object whose id is a string; otherwise the
		// casts below throw before any request is sent.
		Dictionary<string,object> tdict = MiniJSON.Json.Deserialize (treasureNode.GetComponent<TreasureNode>().mDetailText) as Dictionary<string, object>;

		// とったときーのマスターの情報
		IDictionary tmasterTreasure  = (IDictionary)tdict["MTreasure"];

		// 通信中ダイアログを表示
		ConnectDialog.Instance.ShowDialog ();
		// サーバーに確認お願い。
		HttpApi.Instance.TreasurePleasant (treasurePresentCallBack, friendId,PlayerPrefs.GetString("muser_id"),(string)tmasterTreasure["id"]);
	}
	
	// プレゼント通信のコールバックメソッド
	void treasurePresentCallBack(string callback){	
		// ここに戻ってきたっていうことはさ、通信終わったんでしょ？
		ConnectDialog.Instance.CloseDialog ();
		
		// とってきた情報をデシリアライズして
		Dictionary<string,object> dict = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		// When the reply does not parse, no dialog is shown and the scene stays as it is, with the
		// connect dialog already closed.
		if (dict != null) {
			// data以下をdataに格納
			var data = dict ["data"] as IDictionary;
			// Success is judged only by "data" being an object, so a reply with any other data
			// shape gets the failure message; both outcomes return to TreasureBox.
			if(data != null){
				// プレゼントしました。
				DialogManager.Instance.SetLabel("Yes","No","閉じる");
				DialogManager.Instance.ShowSubmitDialog("プレゼントを贈りました。",delegate(bool result){
					Application.LoadLevel ("TreasureBox");
				});
			}else{
				// 失敗しました。
				DialogManager.Instance.SetLabel("Yes","No","閉じる");
				DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。",delegate(bool result){
					Application.LoadLevel ("TreasureBox");
				});
			}
		}
	}

	public void backButtonClick()
	{
		Application.LoadLevel ("TreasureDetail");
	}
}
