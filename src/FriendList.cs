/*
 * Runs a two-tab friends scene. One tab lists approved friends with delete buttons, and the other
 * lists incoming requests with approve and reject buttons. Awake hides the empty-state objects and
 * the request tab, then sends both list requests. getFriendList and getNotApprovalList build one
 * row per entry from a prefab and bind each row's buttons to a handler that receives the row
 * itself. The counts they keep drive the empty-state hints, the request badge and the tab
 * switches. Approving is gated by the friend limit in the same way as the Friend scene. Deleting a
 * friend reloads the scene, while rejecting a request updates the list in place.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class FriendList : MonoBehaviour {

    private UIButton friendTab;
	private UIButton notApprovalTab;
    private GameObject friendScrollView;
    private GameObject notApprovalScrollView;
    private GameObject emptyDisp;
  	private GameObject NaviSerif;
  	private GameObject NaviSerif2;
    /// <summary>
    /// Set by getFriendList when friend_count reaches the stored limit and cleared by
    /// updateMaxFriendCount; okButtonClick reads it.
    /// </summary>
    private bool isMaxFlg;
    /// <summary>
    /// Counts the rows built by the last getFriendList reply and stays 0 until then, so
    /// friendTabClick before that reply shows the no-friends hint.
    /// </summary>
    private int friend_count;
    /// <summary>
    /// Counts the pending request rows; approval_deleteAfter lowers it by one per rejection.
    /// </summary>
    private int not_friend_count;
    private bool isNotApprovalFirstView;
    private UILabel messageCountText;
    private GameObject NotApprovalCount;
    /// <summary>
    /// Holds 0 until parameterGet runs, which makes the expansion check in okButtonClick refuse any
    /// expansion until then.
    /// </summary>
    private int max_friend_num;

	void Awake() {
		Application.LoadLevelAdditive("Footer");
        emptyDisp = GameObject.Find("emptyDisp");
        NaviSerif = GameObject.Find("NaviSerif");
        NaviSerif2 = GameObject.Find("NaviSerif2");
        emptyDisp.SetActive(false);
        NaviSerif.SetActive(false);
        NaviSerif2.SetActive(false);
        NotApprovalCount = GameObject.Find("NotApprovalCount");
        messageCountText = NotApprovalCount.GetComponent<UILabel>();
        // Shown again only when getNotApprovalList finds at least one request.
        NotApprovalCount.SetActive(false);
		Sound.Instance.startMainSound ();

		// One connecting dialog covers three requests, both lists here and getParameter in Start,
		// and each of their reply handlers calls CloseDialog.
		ConnectDialog.Instance.ShowDialog();
        HttpApi.Instance.getTFriendGetApproval(getFriendList);
        HttpApi.Instance.getTFriendGetNotApproval(getNotApprovalList);

		friendTab = GameObject.Find("FriendTab").GetComponent<UIButton>(); 
		notApprovalTab = GameObject.Find("FriendNotApprovalTab").GetComponent<UIButton>(); 
		// The friend tab starts as the selected tab, so its button is disabled; the tab handlers
		// always flip both buttons as a pair.
		friendTab.isEnabled = false;
        friendScrollView = GameObject.Find("Scroll View");
        notApprovalScrollView = GameObject.Find("NotApprovalScrollView");
        // Both scroll views are found while they are still active and are kept in fields, because
        // Find cannot locate them once hidden.
        notApprovalScrollView.SetActive(false);
	}

	void Start () {
        HttpApi.Instance.getParameter(parameterGet);
	}
	
	void Update () {
	}

    private void parameterGet(string callback)
    {
        ConnectDialog.Instance.CloseDialog();
        var response = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
        if (response != null)
        {
            var data = response["data"] as IDictionary;
            if (data != null)
            {
                max_friend_num = int.Parse(data["FRIEND_MAX_NUM"].ToString());
            }
        }
    }

    /// <summary>
    /// Each row gets its labels and thumbnail from FriendUser and MCard, and its delbutton calls
    /// delButtonClick. After the loop the label shows count over limit, such as "12 / 20", isMaxFlg
    /// is raised when the count reaches the limit, and the no-friends hint appears when the count
    /// is zero.
    /// </summary>
    private void getFriendList(string callback){
        emptyDisp.SetActive(false);
		ConnectDialog.Instance.CloseDialog();
        friend_count = 0;
        // The scroll view is the one Awake found: the not-approved tab may have hidden it since,
        // and Find skips inactive objects, as this reply can arrive after a tab switch.
		var response = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		// A reply whose data is not a list builds no rows but still updates the label and hints
		// with a count of 0.
		if(response != null && response["data"] is IList) {
            var data = response["data"] as IList;
            foreach(IDictionary row in data){
                friend_count++;
                var FriendUser = (IDictionary)row["FriendUser"];	
                var mcard = (IDictionary)row["MCard"];	
                GameObject nodePrefab = Resources.Load<GameObject>("Images/Friend/Node");
				GameObject nodeObj = NGUITools.AddChild(friendScrollView, nodePrefab);
                nodeObj.transform.Find("logindate").GetComponent<UILabel>().text = "最終ログイン日時:"+FriendUser["login_date"];
                nodeObj.transform.Find("level").GetComponent<UILabel>().text = "Lv:"+FriendUser["level"];
                nodeObj.transform.Find("nickname").GetComponent<UILabel>().text = "ニックネーム:"+FriendUser["nickname"];
                nodeObj.GetComponent<FriendNode>().friendId = ""+FriendUser["id"];
                
                nodeObj.transform.Find("thumb").GetComponent<UI2DSprite>().sprite2D = CardData.getThumbSprite(mcard["id"].ToString());

                RectTransform nodeRect = nodeObj.GetComponent<RectTransform>();
                // Every row gets the same fixed scale of 256.5 on each axis after it is added.
                nodeRect.transform.localScale = new Vector3(256.5f,256.5f,256.5f);

        		EventDelegate onClick= new EventDelegate(this, "delButtonClick");
        		// parameters[0] is delButtonClick's Object argument, so the handler receives this
        		// row, reads its FriendNode id and can destroy it.
        		onClick.parameters[0].obj = nodeObj;
                UIButton myBt = nodeObj.transform.Find("delbutton").GetComponent<UIButton>();
        		myBt.onClick.Add(onClick);
            }

            UIGrid grid = friendScrollView.GetComponent<UIGrid>();
            // Runs once after the loop, so the grid lays out all new rows together.
            grid.Reposition();
         }
		
        UILabel friendCount = GameObject.Find("FriendCount").GetComponent<UILabel>();  
        friendCount.text = friend_count + " / " + PlayerPrefs.GetString("muser_max_friend_count");
        // int.Parse throws if the stored limit string is empty or not a number.
        if(friend_count >= int.Parse(PlayerPrefs.GetString("muser_max_friend_count"))){
            isMaxFlg = true;
        }
        
        if(friend_count == 0){
            emptyDisp.SetActive(true);
            NaviSerif.SetActive(true);
        }
        NaviSerif2.SetActive(false);
    }

	/// <summary>
	/// On Windows the row is destroyed and the delete sent at once, with no confirmation and no
	/// connecting dialog; on other systems a yes/no dialog comes first. Either way deleteAfter
	/// reloads the scene.
	/// </summary>
	public void delButtonClick(UnityEngine.Object id){
        GameObject targetIdObj = (GameObject)id;
        string user_id = targetIdObj.GetComponent<FriendNode>().friendId;
        if(SystemInfo.operatingSystem.Contains("Windows")){
            Destroy (targetIdObj);
            HttpApi.Instance.deleteTFriend (deleteAfter, PlayerPrefs.GetString ("muser_id"), user_id);
        }else{
            DialogManager.Instance.SetLabel("はい","いいえ","OK");
            DialogManager.Instance.ShowSelectDialog("フレンドを削除します。よろしいですか？",(bool result)=>{
                if(result){
                    Destroy (targetIdObj);
                    ConnectDialog.Instance.ShowDialog();
                    HttpApi.Instance.deleteTFriend (deleteAfter, PlayerPrefs.GetString ("muser_id"), user_id);
                }
            });
        }
    }

    /// <summary>
    /// The reply content is not read. Reloading FriendList rebuilds both lists from the server.
    /// </summary>
    private void deleteAfter(string callback){
		ConnectDialog.Instance.CloseDialog();
        UIGrid grid = friendScrollView.GetComponent<UIGrid>();
        grid.Reposition();
		Application.LoadLevel("FriendList");
    }
    
    /// <summary>
    /// The hints for this tab depend only on friend_count; the request hint is always hidden here.
    /// </summary>
    public void friendTabClick(){
        if(friend_count == 0){
            emptyDisp.SetActive(true);
            NaviSerif.SetActive(true);
            NaviSerif2.SetActive(false);
        }else{
            emptyDisp.SetActive(false);
            NaviSerif.SetActive(false);
            NaviSerif2.SetActive(false);
        }
		friendScrollView.SetActive(true);
		notApprovalScrollView.SetActive(false);
		friendTab.isEnabled = false;
		notApprovalTab.isEnabled = true;
	}

	/// <summary>
	/// Mirrors friendTabClick, using not_friend_count and the request hint instead.
	/// </summary>
	public void notApprovalTabClick(){
        if(not_friend_count == 0){
            emptyDisp.SetActive(true);
            NaviSerif.SetActive(false);
            NaviSerif2.SetActive(true);
        }else{
            emptyDisp.SetActive(false);
            NaviSerif.SetActive(false);
            NaviSerif2.SetActive(false);
        }
		friendScrollView.SetActive(false);
		notApprovalScrollView.SetActive(true);
		friendTab.isEnabled = true;
		notApprovalTab.isEnabled = false;
	}

    /// <summary>
    /// Rows come from the NotApprovalNode prefab, with okbutton bound to okButtonClick and ngbutton
    /// to ngButtonClick, and both receive the row as their argument.
    /// </summary>
    private void getNotApprovalList(string callback){
		ConnectDialog.Instance.CloseDialog();
		var response = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if(response != null && response["data"] is IList) {
            var data = response["data"] as IList;
            // The count is reset only when the reply holds a list; any other reply leaves the
            // previous value.
            not_friend_count = 0;
            foreach(IDictionary row in data){
                not_friend_count++;
                var muser = (IDictionary)row["MUser"];	
                var mcard = (IDictionary)row["MCard"];	
                GameObject nodePrefab = Resources.Load<GameObject>("Images/Friend/NotApprovalNode");
				GameObject nodeObj = NGUITools.AddChild(notApprovalScrollView, nodePrefab);
                nodeObj.transform.Find("logindate").GetComponent<UILabel>().text = "最終ログイン日時:"+muser["login_date"];
                nodeObj.transform.Find("level").GetComponent<UILabel>().text = "Lv:"+muser["level"];
                nodeObj.transform.Find("nickname").GetComponent<UILabel>().text = "ニックネーム:"+muser["nickname"];
                nodeObj.GetComponent<FriendNode>().friendId = ""+muser["id"];
                
                nodeObj.transform.Find("thumb").GetComponent<UI2DSprite>().sprite2D = CardData.getThumbSprite(mcard["id"].ToString());

                RectTransform nodeRect = nodeObj.GetComponent<RectTransform>();
                nodeRect.transform.localScale = new Vector3(256.5f,256.5f,256.5f);

        		EventDelegate onClick= new EventDelegate(this, "okButtonClick");
        		onClick.parameters[0].obj = nodeObj;
                UIButton okbutton = nodeObj.transform.Find("okbutton").GetComponent<UIButton>();
        		okbutton.onClick.Add(onClick);
				
        		EventDelegate onClick2= new EventDelegate(this, "ngButtonClick");
        		onClick2.parameters[0].obj = nodeObj;
                UIButton ngbutton = nodeObj.transform.Find("ngbutton").GetComponent<UIButton>();
        		ngbutton.onClick.Add(onClick2);
            }

            UIGrid grid = notApprovalScrollView.GetComponent<UIGrid>();
            grid.Reposition();
            
            isNotApprovalFirstView = true;
            
            // The empty-state hints depend on which tab is visible when this reply lands. On the
            // friend tab the no-friends hint follows emptyDisp; a later getFriendList sets both.
            if(not_friend_count == 0){
                if(notApprovalScrollView.activeSelf){
                    NaviSerif.SetActive(false);
                    NaviSerif2.SetActive(true);
                }else{
                    NaviSerif.SetActive(emptyDisp.activeSelf);
                    NaviSerif2.SetActive(false);
                }
            }else{
                // The badge shows the number of pending requests; with three rows it reads "3".
                messageCountText.text = not_friend_count.ToString();
                NotApprovalCount.SetActive(true);
                if(emptyDisp.activeSelf){
                    NaviSerif.SetActive(true);
                }else{
                    NaviSerif.SetActive(false);
                }
                NaviSerif2.SetActive(false);
            }

            
         }
    }
    
	/// <summary>
	/// While isMaxFlg is set, the row argument is ignored and the Friend scene's expansion flow
	/// runs: a limit of 20 shows 20 now and 25 after, and accepting only expands the limit, so the
	/// request stays pending until tapped again. Otherwise the row's user is approved, with no
	/// confirmation on Windows.
	/// </summary>
	public void okButtonClick(UnityEngine.Object id){
        if(isMaxFlg == true){
            int touseiCount = int.Parse(PlayerPrefs.GetString("muser_tousei_count"));
            int friend_num = int.Parse(PlayerPrefs.GetString("muser_max_friend_count"));
            if(max_friend_num <= friend_num){
                DialogManager.Instance.SetLabel("Yes","No","閉じる");
                DialogManager.Instance.ShowSubmitDialog("フレンド数が上限に達しています。これ以上フレンド上限数の拡張は行えません。",(result)=>{
                });
                return;
            }
            DialogManager.Instance.SetLabel("はい","いいえ","OK");
            DialogManager.Instance.ShowSelectDialog("フレンド数が上限に達しています。刀精を1個使って拡張しますか？現在:"+friend_num+" 拡張後:"+(friend_num+5),(bool result)=>{
                if(result){
                    if(touseiCount > 0){
                        ConnectDialog.Instance.ShowDialog();
                        HttpApi.Instance.updateMUserMaxFriendCount(updateMaxFriendCount);
                    }else{
				        Application.LoadLevel("Shop");
                    }
                }
            });
        }else{
            GameObject targetIdObj = (GameObject)id;
            string user_id = targetIdObj.GetComponent<FriendNode>().friendId;
            if(!SystemInfo.operatingSystem.Contains("Windows")){
                DialogManager.Instance.SetLabel("はい","いいえ","OK");
                DialogManager.Instance.ShowSelectDialog("フレンド申請を承認します。よろしいですか？",(bool result)=>{
                    if(result){
                        ConnectDialog.Instance.ShowDialog();
                        HttpApi.Instance.approvalTFriend (approval_After, PlayerPrefs.GetString ("muser_id"), user_id);
                    }
                });
            }else{
                ConnectDialog.Instance.ShowDialog();
                HttpApi.Instance.approvalTFriend (approval_After, PlayerPrefs.GetString ("muser_id"), user_id);
            }
        }

    }
    
    /// <summary>
    /// Any error is reported as the other user's friend list being full, and the request stays
    /// listed. On success the Friend scene loads, after a confirmation dialog except on Windows.
    /// </summary>
    private void approval_After(string callback){
		ConnectDialog.Instance.CloseDialog();
		var response = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if(response != null) {
			if(response["error"] != null ){
                DialogManager.Instance.SetLabel("Yes","No","閉じる");
                DialogManager.Instance.ShowSubmitDialog("相手のフレンド数が上限に達しています。",(result)=>{
                });
            }else if(!SystemInfo.operatingSystem.Contains("Windows")){
                DialogManager.Instance.SetLabel("Yes","No","閉じる");
                DialogManager.Instance.ShowSubmitDialog("フレンド申請の承認を行いました。",(result)=>{
			        Application.LoadLevel("Friend");
                });
            }else{
			    Application.LoadLevel("Friend");
            }
        }
    }

	/// <summary>
	/// Rejecting uses deleteTFriend, the same call that removes a friend, but the reply goes to
	/// approval_deleteAfter, which updates in place instead of reloading.
	/// </summary>
	public void ngButtonClick(UnityEngine.Object id){
        GameObject targetIdObj = (GameObject)id;
        string user_id = targetIdObj.GetComponent<FriendNode>().friendId;
        if(SystemInfo.operatingSystem.Contains("Windows")){
            Destroy (targetIdObj);
		    HttpApi.Instance.deleteTFriend (approval_deleteAfter, PlayerPrefs.GetString ("muser_id"), user_id);
        }else{
            DialogManager.Instance.SetLabel("はい","いいえ","OK");
            DialogManager.Instance.ShowSelectDialog("フレンド申請を拒否します。よろしいですか？",(bool result)=>{
                if(result){
                    Destroy (targetIdObj);
                    ConnectDialog.Instance.ShowDialog();
		            HttpApi.Instance.deleteTFriend (approval_deleteAfter, PlayerPrefs.GetString ("muser_id"), user_id);
                }
            });
        }
    }

    /// <summary>
    /// The reply is not inspected. With two pending requests, one rejection leaves the badge at
    /// "1"; a second one hides the badge and shows the empty state with the request hint.
    /// </summary>
    private void approval_deleteAfter(string callback){
        not_friend_count--;
        messageCountText.text = not_friend_count.ToString();
        if(not_friend_count == 0){
            NotApprovalCount.SetActive(false);
            emptyDisp.SetActive(true);
            NaviSerif2.SetActive(true);
        }
		ConnectDialog.Instance.CloseDialog();
        // Lays out the remaining rows again so the rejected row's slot is closed.
        UIGrid grid = notApprovalScrollView.GetComponent<UIGrid>();
        grid.Reposition();
    }

    /// <summary>
    /// The same as in the Friend scene: an error reply changes nothing, and a success stores the
    /// new limit and tousei count and clears isMaxFlg, but the pending request is not approved by
    /// this step.
    /// </summary>
    private void updateMaxFriendCount(string callback){
		ConnectDialog.Instance.CloseDialog();
		var response = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if(response != null) {
			if(response["error"] == null ){
                var data = response["data"] as IDictionary;
				var mUser = (IDictionary)data["MUser"];	
				PlayerPrefs.SetString("muser_max_friend_count",mUser["max_friend_count"].ToString());
				PlayerPrefs.SetString("muser_tousei_count",mUser["tousei_count"].ToString());
                isMaxFlg = false;
                DialogManager.Instance.SetLabel("Yes","No","閉じる");
                DialogManager.Instance.ShowSubmitDialog("フレンド上限数を拡張しました。",(result)=>{
                });
            }
        }
    }

    /// <summary>
    /// Returns to the Friend menu scene.
    /// </summary>
    public void backButtonClick(){
		Application.LoadLevel("Friend");
    }
}
