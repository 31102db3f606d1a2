/*
 * Searches for another player by nickname and sends them a friend request. Awake caches the forms
 * and result widgets, hides the result form and writes the player's own nickname into the id
 * label. searchButtonClick sends the typed text to the server, userInfoGet fills the result card,
 * keeps the found user's id on the FriendNode and swaps the forms, and okButtonClick sends the
 * request for that id. requestAfter then either returns to the search form or loads the Friend
 * scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class FriendIDSearch : MonoBehaviour {

    private UIButton searchButton;
    private UIInput inputId;
    private GameObject SearchResultForm;
    private GameObject SearchForm;
    private UILabel nickname;
    private UILabel level;
    private UILabel logindate;
    private UILabel id;
    private UI2DSprite thumb;
    private FriendNode node;

    void Awake() {
        Application.LoadLevelAdditive("Footer");
        SearchForm = GameObject.Find("SearchForm");
        SearchResultForm = GameObject.Find("SearchResultForm");
        nickname = GameObject.Find("nickname").GetComponent<UILabel>();
        level = GameObject.Find("level").GetComponent<UILabel>();
        logindate = GameObject.Find("logindate").GetComponent<UILabel>();
        thumb = GameObject.Find("thumb").GetComponent<UI2DSprite>();
        node = GameObject.Find("SearchResult").GetComponent<FriendNode>(); 
        // GameObject.Find skips inactive objects, so any lookup of an object under this form has
        // to come before this line.
        SearchResultForm.SetActive(false);

        id = GameObject.Find("id").GetComponent<UILabel>();
        // This label holds the player's own nickname, and searchButtonClick compares the input
        // against it to block a search for oneself.
        id.text = PlayerPrefs.GetString("muser_nickname");

        inputId = GameObject.Find("InputPref").GetComponent<UIInput>();

		Sound.Instance.startMainSound ();
    }

	void Start () {

	}
	
	void Update () {
		
	}

    public void searchButtonClick() {
        // Empty input does nothing, and the self check is an exact, case-sensitive string
        // comparison.
        if(inputId.value.Length > 0){
            if(id.text == inputId.value){
		        DialogManager.Instance.SetLabel("Yes","No","閉じる");
                DialogManager.Instance.ShowSubmitDialog("自分自身です。",(result)=>{
                });
                return;
            }
		    ConnectDialog.Instance.ShowDialog();
            HttpApi.Instance.getUserbyNickname(userInfoGet,inputId.value);
        }
    }

	/// <summary>
	/// A null response shows nothing. A reply whose data is not a dictionary is reported as a user
	/// that does not exist.
	/// </summary>
	void userInfoGet(string callback){
		ConnectDialog.Instance.CloseDialog();
		var response = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if(response != null) {
			var data = response["data"] as IDictionary;
			if(data != null){
				var mUser = (IDictionary)data["MUser"];	
				var mCard = (IDictionary)data["MCard"];	

        		nickname.text = "ニックネーム:"+mUser["nickname"];
				logindate.text = "最終ログイン日時:" + mUser["login_date"];
				level.text = "Lv:"+mUser["level"];
				// okButtonClick later reads this id from the node.
				node.friendId = "" + mUser["id"];
				thumb.sprite2D = CardData.getThumbSprite(mCard["id"].ToString());

				SearchForm.SetActive(false);
				SearchResultForm.SetActive(true);
			}else{
				DialogManager.Instance.SetLabel("Yes","No","閉じる");
		        DialogManager.Instance.ShowSubmitDialog("存在しないユーザです。",(result)=>{
		        });
			}
        }
	}

    /// <summary>
    /// Returns to the search form without clearing the input or the old result labels.
    /// </summary>
    public void backButtonClick(){
        SearchForm.SetActive(true);
        SearchResultForm.SetActive(false);
    }

    public void backfirstButtonClick(){
        Application.LoadLevel("Friend");
    }

    public void okButtonClick(){
        ConnectDialog.Instance.ShowDialog();
        // Sends the player's own muser_id with the id that userInfoGet stored.
        HttpApi.Instance.requestTFriend(requestAfter,PlayerPrefs.GetString("muser_id"),node.friendId);
    }

	private void requestAfter(string callback){
		ConnectDialog.Instance.CloseDialog();
		var response = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if(response != null) {
			// Any non-null error is reported as already being friends or having a pending request,
			// and the dialog's close returns to the search form.
			if(response["error"] != null ){
		        DialogManager.Instance.SetLabel("Yes","No","閉じる");
                DialogManager.Instance.ShowSubmitDialog("既にフレンドまたは申請中です。",(result)=>{
                    SearchForm.SetActive(true);
                    SearchResultForm.SetActive(false);
                });
            }else{
                DialogManager.Instance.SetLabel("Yes","No","閉じる");
                DialogManager.Instance.ShowSubmitDialog("フレンド申請を行いました。",(result)=>{
			        Application.LoadLevel("Friend");
                });
            }
        }
    }
}
