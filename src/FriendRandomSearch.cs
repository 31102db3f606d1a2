/*
 * Shows a random list of users who can be sent a friend request, with one detail panel shared by
 * all rows. Awake starts the search and caches the detail panel's labels and FriendNode before
 * hiding it. getFriendList fills the scroll view, and detailButtonClick copies a row's values into
 * the panel and swaps it in for the list. okButtonClick then sends the request for the friend id
 * held on the panel's node. backButtonClick and the request dialogs switch between panel and list
 * or leave for the Friend scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FriendRandomSearch : MonoBehaviour
{
	GameObject SearchResultForm;
	GameObject FriendRandomScrollView;
	UILabel nickname;
	UILabel level;
	UILabel logindate;
	UILabel id;
	UI2DSprite resultThumb;
	FriendNode node;
	GameObject emptyDisp;
	void Awake(){
		// GameObject.Find only returns active objects, so each lookup must come before its object
		// is deactivated; the detail panel is hidden last, after its children are cached.
		emptyDisp = GameObject.Find("emptyDisp");
		emptyDisp.SetActive(false);

		Application.LoadLevelAdditive ("Footer");
		Sound.Instance.startMainSound ();
		ConnectDialog.Instance.ShowDialog ();
		HttpApi.Instance.findMUserRandom (getFriendList);

		FriendRandomScrollView = GameObject.Find ("FriendRandomScrollView");
		SearchResultForm = GameObject.Find ("SearchResultForm");
		nickname = GameObject.Find ("nickname").GetComponent<UILabel>();
		level = GameObject.Find ("level").GetComponent<UILabel>();
		logindate = GameObject.Find ("logindate").GetComponent<UILabel>();
		node = GameObject.Find ("SearchResult").GetComponent<FriendNode>();
		resultThumb = GameObject.Find ("resultThumb").GetComponent<UI2DSprite>();
		SearchResultForm.SetActive (false);

	}




	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}




	void getFriendList(string callback){
		
		ConnectDialog.Instance.CloseDialog ();

		Dictionary<string,object> dict = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		int cnt = 0;
		if (dict != null && dict ["data"] is IList) {
			var friends = dict ["data"] as IList;

			foreach (IDictionary friend in friends) {
				IDictionary fMUser = (IDictionary)friend["MUser"];
				IDictionary fMCard = (IDictionary)friend["MCard"];
				// Users whose card id is null are skipped and not counted, which also keeps
				// ToString below from running on a null id.
				if(fMCard["id"] == null){
					continue;
				}
				cnt = cnt + 1;
				GameObject fn = Resources.Load<GameObject>("Images/Friend/RandomSearchNode");
				GameObject fnGO = NGUITools.AddChild(FriendRandomScrollView, fn);  

				fnGO.transform.Find("logindate").GetComponent<UILabel>().text = "最終ログイン日時:" + fMUser["login_date"];
				fnGO.transform.Find("level").GetComponent<UILabel>().text = "Lv:" + fMUser["level"];
				fnGO.transform.Find("nickname").GetComponent<UILabel>().text = "ニックネーム:" + fMUser["nickname"];
				fnGO.GetComponent<FriendNode>().friendId = "" + fMUser["id"];
				fnGO.GetComponent<FriendNode>().nickname = "" + fMUser["nickname"];
				fnGO.GetComponent<FriendNode>().level = "" + fMUser["level"];
				fnGO.GetComponent<FriendNode>().logindate = "" + fMUser["login_date"];
				fnGO.GetComponent<FriendNode>().cardId = "" + fMCard["id"];
				fnGO.transform.Find("thumb").GetComponent<UI2DSprite>().sprite2D = CardData.getThumbSprite(fMCard["id"].ToString());
				{
					RectTransform rectTransform = fnGO.GetComponent<RectTransform>();
					rectTransform.localScale = new Vector3(256.5f, 256.5f, 256.5f);
				}

				EventDelegate btn = new EventDelegate (this, "detailButtonClick");
				EventDelegate.Parameter param = btn.parameters[0];
				param.obj = fnGO;
				UIButton okButton = fnGO.transform.Find("okbutton").GetComponent<UIButton>();
				okButton.onClick.Add(btn);
				
			}
			UIGrid grid = FriendRandomScrollView.GetComponent<UIGrid>();
			grid.Reposition ();

		}
		// cnt counts only rows actually built, so a failed parse, a missing list or a list made
		// only of skipped users all show the empty message.
		if (cnt == 0) {
			emptyDisp.SetActive(true);
		}
		
		
	}
	/// <summary>
	/// The panel shows values copied onto the row's FriendNode in getFriendList, with no new
	/// request; node.friendId set here is what okButtonClick later sends.
	/// </summary>
	public void detailButtonClick(UnityEngine.Object id){
		GameObject fn = (GameObject)id;
		nickname.text = "ニックネーム:" + fn.GetComponent<FriendNode>().nickname;
		logindate.text = "最終ログイン日時:" + fn.GetComponent<FriendNode>().logindate;
		level.text = "Lv:" + fn.GetComponent<FriendNode>().level;
		node.friendId = "" + fn.GetComponent<FriendNode>().friendId;
		resultThumb.sprite2D = CardData.getThumbSprite(fn.GetComponent<FriendNode>().cardId);
		SearchResultForm.SetActive (true);
		FriendRandomScrollView.SetActive (false);
	}



	public void backButtonClick()
	{
		// Find returns null for an inactive object, so this tests whether the detail panel is
		// shown: if it is, go back to the list, otherwise leave the scene.
		if(GameObject.Find("SearchResultForm") != null){
			FriendRandomScrollView.SetActive (true);
			SearchResultForm.SetActive (false);
		}else {
			Application.LoadLevel ("Friend");	
		}
	}

	public void okButtonClick()
	{
		ConnectDialog.Instance.ShowDialog ();
		// Sends the player's own muser_id with the friend id last copied into the panel's node by
		// detailButtonClick.
		HttpApi.Instance.requestTFriend (requestAfter, PlayerPrefs.GetString("muser_id"),node.friendId);
	}
	void requestAfter(string callback){
		ConnectDialog.Instance.CloseDialog ();
		Dictionary<string,object> dict = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		// When the reply does not parse, no dialog appears and the panel stays open.
		if (dict != null) {
			// Any non-null "error" is reported as already friends or already requested, and
			// closing the dialog brings the list back.
			if(dict["error"] != null){
				DialogManager.Instance.SetLabel("Yes","No","閉じる");
				DialogManager.Instance.ShowSubmitDialog("既にフレンドまたは申請中です。",delegate(bool result){
					FriendRandomScrollView.SetActive (true);
					SearchResultForm.SetActive (false);
				});
			}else{
				DialogManager.Instance.SetLabel("Yes","No","閉じる");
				DialogManager.Instance.ShowSubmitDialog("フレンド申請を行いました。",delegate(bool result){
					Application.LoadLevel ("Friend");	
				});
			}
		}
	}
}
