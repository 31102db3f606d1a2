/*
 * Shows the player's approved friends as a grid of rows so that one friend's card can be picked as
 * a helper for the boss battle. Awake opens the connect dialog and starts the friend request, and
 * its callback getFriendList builds one row per entry from the FriendUser, MCard and TUserCard
 * records, copying card id, attack and defence onto the row's FriendNode. Clicking a row's OK
 * button hands that row to okButtonClick, which stores the card values in PlayerPrefs and then
 * loads the battle scene. With no friends, the player chooses between starting without help or
 * going back.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class FriendListForBattle : MonoBehaviour
{

	void Awake(){
		Application.LoadLevelAdditive ("Footer");
		Sound.Instance.startMainSound ();
		ConnectDialog.Instance.ShowDialog ();
		// getFriendList runs only when the request returns, and it is the step that closes the
		// connect dialog opened just above.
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
		// A failed parse or anything but a list under "data" skips row building and leaves
		// isFriend false, so the no-friends dialog below appears.
		if (dict != null && dict ["data"] is IList) {
			var friends = dict ["data"] as IList;

			foreach (IDictionary friend in friends) {
				isFriend = true;
				IDictionary fFriendUser = (IDictionary)friend["FriendUser"];
				IDictionary fMCard = (IDictionary)friend["MCard"];
				IDictionary fTUserCard = (IDictionary)friend["TUserCard"];

				GameObject fn = Resources.Load<GameObject>("Images/Friend/FriendNodeForBattle");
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

				// NGUI binds okButtonClick by name, and its first parameter is set to this row, so
				// each button passes back its own row and not the last one built.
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
			DialogManager.Instance.SetLabel("はい","いいえ","OK");
			DialogManager.Instance.ShowSelectDialog("フレンドはいません。バトルを開始しますか？",delegate(bool result){
				if(result){
					Application.LoadLevel("BossBattle");
				}else{
					Application.LoadLevel("BossAppear");
				}
			});
		}
		
		
	}


	public void okButtonClick(UnityEngine.Object id){
		GameObject fn = (GameObject)id;
		string cardId = fn.GetComponent<FriendNode>().cardId;
		int attack = fn.GetComponent<FriendNode>().attack;
		int deffence = fn.GetComponent<FriendNode>().deffence;
		// The chosen card's id, attack and defence are written under these keys before the scene
		// changes, since the loaded scene gets no other argument from here.
		PlayerPrefs.SetString("BossBattleFriendCardId", cardId);
		PlayerPrefs.SetInt("BossBattleFriendCardAttack", attack);
		PlayerPrefs.SetInt("BossBattleFriendCardDeffence", deffence);
		Application.LoadLevel ("BossBattle");
	}



	public void onBackClick()
	{
		Application.LoadLevel ("BossAppear");
	}

	
}
