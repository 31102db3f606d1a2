/*
 * Runs the friend menu scene. On load it shows the connecting dialog, asks the server for the
 * approved-friend count and for the parameter table, adds the Footer scene and fills the header
 * labels from PlayerPrefs. getFriendCount raises isMaxFlg once the count reaches the stored
 * muser_max_friend_count, and parameterGet stores FRIEND_MAX_NUM in max_friend_num. Both search
 * buttons share one gate: while isMaxFlg is set they offer to raise the limit instead of opening a
 * search scene, and updateMaxFriendCount writes the new values back and clears the flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Friend : MonoBehaviour {

    /// <summary>
    /// Set to true only by getFriendCount and cleared only by a successful updateMaxFriendCount, so
    /// a click before the count reply arrives goes straight to a search scene.
    /// </summary>
    private bool isMaxFlg = false;
    /// <summary>
    /// Holds 0 until parameterGet runs, so while isMaxFlg is set the check max_friend_num &lt;=
    /// friend_num is true for any nonnegative limit and the no-more-expansion dialog is shown.
    /// </summary>
    private int max_friend_num;

    void Awake() {
        ConnectDialog.Instance.ShowDialog();
        // The reply goes to getFriendCount, which decides isMaxFlg.
        HttpApi.Instance.getTFriendGetApprovalCount(getFriendCount);
        Application.LoadLevelAdditive("Footer");
        Sound.Instance.startMainSound ();
        // Runs synchronously, so the header shows whatever PlayerPrefs held before any reply from
        // this scene.
        userInfoSet();
    }

    // Use this for initialization
    void Start () {
        ConnectDialog.Instance.ShowDialog();
         HttpApi.Instance.getParameter(parameterGet);
    }
    
    // Update is called once per frame
    void Update () {
        
    }

    private void parameterGet(string callback)
    {
        ConnectDialog.Instance.CloseDialog();
        // A null response or a missing data object leaves max_friend_num unchanged.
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
    
    public void listClick(){
        Application.LoadLevel("FriendList");
    }

    /// <summary>
    /// Worked example: with muser_max_friend_count "20" and max_friend_num 50, the dialog shows 20
    /// now and 25 after; choosing yes sends the update when the tousei count is above 0, otherwise
    /// loads Shop. With max_friend_num 20, only the close dialog appears.
    /// </summary>
    public void friendIdSeachClick(){
        if(isMaxFlg == true){
            // int.Parse throws a FormatException if either stored string is empty or not a number.
            int touseiCount = int.Parse(PlayerPrefs.GetString("muser_tousei_count"));
            int friend_num = int.Parse(PlayerPrefs.GetString("muser_max_friend_count"));
            if(max_friend_num <= friend_num){
                DialogManager.Instance.SetLabel("Yes","No","閉じる");
                DialogManager.Instance.ShowSubmitDialog("フレンド数が上限に達しています。これ以上フレンド上限数の拡張は行えません。",(result)=>{
                });
                return;
            }
            DialogManager.Instance.SetLabel("はい","いいえ","OK");
            // The +5 is only display text; the real new limit comes from the server reply read in
            // updateMaxFriendCount.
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
            Application.LoadLevel("FriendIDSearch");
        }
    }

    /// <summary>
    /// Same gate as friendIdSeachClick; the only difference is the scene loaded when under the
    /// limit.
    /// </summary>
    public void friendRandomSeachClick(){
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
		    Application.LoadLevel("FriendRandomSearch");
        }
    }

    /// <summary>
    /// The data field is a single count, not a list, and is parsed from its string form.
    /// </summary>
    void getFriendCount(string callback){
		ConnectDialog.Instance.CloseDialog();
		var response = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if(response != null) {
			if(response["data"] != null ){
                int friendCount = int.Parse(response["data"].ToString());
                // With a stored limit of "20", a count of 20 sets the flag and 19 leaves it as it
                // was.
                if(friendCount >= int.Parse(PlayerPrefs.GetString("muser_max_friend_count"))){
                    isMaxFlg = true;
                }
			}
		}
    }

    /// <summary>
    /// An error reply changes nothing and shows no dialog. On success the new limit and tousei
    /// count are copied into PlayerPrefs, so later checks here and in other scenes read them.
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
	/// Each named object must exist in the loaded scene, since GetComponent is called on the Find
	/// result directly. The hp label reads current over maximum, such as "80 / 120".
	/// </summary>
	private void userInfoSet(){
		UILabel levelLabel = GameObject.Find("Level").GetComponent<UILabel>();
		UILabel coinLabel = GameObject.Find("coin").GetComponent<UILabel>();
		UILabel aCostLabel = GameObject.Find("attack").GetComponent<UILabel>();
		UILabel dCostLabel = GameObject.Find("defence").GetComponent<UILabel>();
		UILabel hpLabel = GameObject.Find("hp").GetComponent<UILabel>();
		UILabel kaifukuLabel = GameObject.Find("kaifuku").GetComponent<UILabel>();
		
		levelLabel.text = PlayerPrefs.GetString("muser_level");
		coinLabel.text = PlayerPrefs.GetString("muser_coin");
		aCostLabel.text = PlayerPrefs.GetString("muser_a_cost");
		dCostLabel.text = PlayerPrefs.GetString("muser_d_cost");
		hpLabel.text = PlayerPrefs.GetString("NOW_HP")+" / "+PlayerPrefs.GetString("muser_hp");
		kaifukuLabel.text = PlayerPrefs.GetString("muser_tousei_count");
	}
}
