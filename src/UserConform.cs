/*
 * Asks the player to confirm the saved nickname, then registers the user through
 * HttpApi.RegistMUser. On success it copies the server's MUser fields into the local record, saves
 * it, stores HP in PlayerPrefs and loads "UserRegisted". A server error shows a dialog that
 * returns to "UserRegist". A null or empty reply only shows a retry message. Start must have
 * loaded userData before ClickOk sends it.
 */
using UnityEngine;
using MiniJSON;

using System;
using System.Collections.Generic;

public class UserConform : MonoBehaviour {
  // Use this for initialization
  MUser userData;
  /// <summary>
  /// Loads the record that UserRegist saved, so the nickname shown is the one typed or generated
  /// there.
  /// </summary>
  void Start () {
    userData = MUser.createLoadData();
    UILabel _l = GameObject.Find("NavThumMsg1").GetComponent(typeof(UILabel)) as UILabel;
    _l.text = String.Format("お館様のお名前は\n{0}\nで良いですか？\nよろしければOKを押して\nください。",userData.nickname);
  }
  
  // Update is called once per frame
  void Update () {
  }
  
  public void ClickOk(){
    // The blocking dialog stays open until the callback closes it, whatever the reply.
    ConnectDialog.Instance.ShowDialog();
    HttpApi.Instance.RegistMUser( userData , new HttpApi.connectCallback( ImplOnRegistMUser ) );
  }
  
  public void ImplOnRegistMUser( string text ){
    ConnectDialog.Instance.CloseDialog();
    // A null or empty reply is treated as a connection failure rather than a server error.
    if( text != null && text.Length > 0 ){
      Dictionary<string, object> ht = Json.Deserialize( text ) as Dictionary<string, object>;
      // An "error" key with a null value means success; a missing key would throw here. A reply
      // that is not a JSON object counts as an error.
      object err = ht != null ? (Dictionary<string, object>)ht["error"] : (object)text;
      
      if( err == null ){
	Dictionary<string, object> data = (Dictionary<string, object>)ht["data"];
	Dictionary<string, object> resMUser = (Dictionary<string, object>)data["MUser"];
	
	// The (string) casts throw if the server sends these values as non-strings. The fields below
	// go through ToString, which accepts both numbers and strings.
	userData.id = (string)resMUser["id"];
	userData.hikitugi = (string)resMUser["hikitugi"];
	userData.shoutai_user_id = (string)resMUser["shoutai_user_id"];
	userData.nickname = (string)resMUser["nickname"];
	userData.level = resMUser["level"].ToString();
	userData.exp = resMUser["exp"].ToString();
	userData.coin = resMUser["coin"].ToString();
	userData.a_cost = resMUser["a_cost"].ToString();
	userData.d_cost = resMUser["d_cost"].ToString();
	userData.hp = resMUser["hp"].ToString();
	userData.max_card_count = resMUser["max_card_count"].ToString();
	userData.max_friend_count = resMUser["max_friend_count"].ToString();
	userData.tousei_count = resMUser["tousei_count"].ToString();
	userData.kaihuku = resMUser["kaifuku"].ToString();
	userData.gacha_service = resMUser["gacha_service"].ToString();
	
	MUser.SaveMUser(userData);
	
	// HP is also kept under its own PlayerPrefs key, separate from the saved MUser record.
	PlayerPrefs.SetString("NOW_HP",userData.hp);
	
	Application.LoadLevel("UserRegisted");
      }else{
	DialogManager.Instance.SetLabel("OK","CANCEL","閉じる");
	DialogManager.Instance.ShowSubmitDialog("エラーが発生しました、初めからやり直してください",
	  (result) => {
	    // The dialog result is ignored, so any button restarts registration.
	    Application.LoadLevel("UserRegist");
	  }
	);
	Debug.Log("FATAL ERROR");
      }      
    }else{
      DialogManager.Instance.SetLabel("OK","CANCEL","閉じる");
      DialogManager.Instance.ShowSubmitDialog("通信に失敗しました、もう一度やり直してください",
	(result) => {}
      );
      Debug.Log("CONNECTION ERROR");      
    }
  }

  public void ClickBack(){
    Application.LoadLevel("UserRegist");
  }
}
