/*
 * Registration scene. Start creates a blank MUser and asks the server for a generated name, which
 * fills the input box. ClickOk checks the length, saves the nickname and asks ValidateCheck
 * whether the name is free. If it is, an optional invite ID is checked with the same call, read
 * the other way round. Only then does the flow move to "UserConform".
 */
using UnityEngine;
using MiniJSON;

using System.Collections.Generic;

public class UserRegist : MonoBehaviour {
  MUser userData;
  void Start () {
    // Starts from a fresh record. The nickname is set only when OK passes the length check.
    userData = MUser.createNew();
    HttpApi.Instance.AutoCreateUserId( new HttpApi.connectCallback( ImplOnAutoCreatedUserId ) );
  }
  
  void Update () {
  }
  
  public void ClickOk(){
    UIInput _i = GameObject.Find("InputUserId").GetComponent(typeof(UIInput)) as UIInput;
    
    // Counts UTF-16 chars: "abcdef" passes, while a five-character name gets only the dialog.
    if( _i.value.Length >= 6 ){
      
      ConnectDialog.Instance.ShowDialog();
      userData.nickname = _i.value;
      // Saved before the server check, so a name rejected as a duplicate still stays in the local
      // record.
      MUser.SaveMUser( userData );
      HttpApi.Instance.ValidateCheck( _i.value , new HttpApi.connectCallback( ImplOnValidateCheck ) );
      
    }else{
      
      DialogManager.Instance.SetLabel("Yes","No","閉じる");
      DialogManager.Instance.ShowSubmitDialog("名前は6文字以上入力してください",
	(result) => {}	
      );
      Debug.Log("LENGTH");
      
    }
  }
  
  public void ImplOnAutoCreatedUserId( string text ){
    Debug.Log(text);
    Dictionary<string, object> res = Json.Deserialize( text ) as Dictionary<string, object>;
    // A reply that isn't a JSON object leaves the input box and label untouched.
    if( res != null ){
      UIInput _i = GameObject.Find("InputUserId").GetComponent<UIInput>();
      UILabel _l = GameObject.Find("LabelAutoCreate").GetComponent<UILabel>();
      
      _i.value = (string)res["data"];
      _l.text = "※上のお名前は自動生成したものです。お館様がご自分でお名前を決める場合には、上のボックス内に上書きをお願いします。";      
    }
  }
  
  public void ImplOnValidateCheck( string text ){
    ConnectDialog.Instance.CloseDialog();
    Dictionary<string, object> res = Json.Deserialize( text ) as Dictionary<string, object>;
    if( res != null ){
      // Here data true means the name is unused. A false value, or any error, counts as a
      // duplicate.
      if( res["error"] == null && (bool)res["data"] ){
	UIInput _in = GameObject.Find("InputInviteId").GetComponent(typeof(UIInput)) as UIInput;
	
	// The invite ID is saved even when empty or too short.
	userData.shoutai_user_id = _in.value;
	MUser.SaveMUser( userData );
	// An empty invite field skips the second check and goes straight to confirmation.
	if( _in.value.Length > 0 ){
	  
	  if( _in.value.Length >= 6 ){
	    ConnectDialog.Instance.ShowDialog();
	    // Reuses ValidateCheck on the invite ID. ImplOnInviteCheck treats false as "this ID
	    // exists".
	    HttpApi.Instance.ValidateCheck( _in.value , new HttpApi.connectCallback( ImplOnInviteCheck ) );
	  }else{
	    DialogManager.Instance.SetLabel("Yes","No","閉じる");
	    DialogManager.Instance.ShowSubmitDialog("招待IDは6文字以上入力してください",
	      (result) => {}	
	    );
	    Debug.Log("LENGTH");
	  }
	  
	}else{
	  Application.LoadLevel("UserConform");
	}
	
      }else{
	DialogManager.Instance.SetLabel("Yes","No","閉じる");
	DialogManager.Instance.ShowSubmitDialog("ユーザーIDが重複しております。\n別のユーザーIDをご入力ください。",
	  (result) => {}
	);
	Debug.Log("DUPLICATE");
      }      
    }
  }
  
  public void ImplOnInviteCheck( string text ){
    ConnectDialog.Instance.CloseDialog();
    Dictionary<string, object> res = Json.Deserialize( text ) as Dictionary<string, object>;
    if( res != null ){
      // False from ValidateCheck means the ID is taken, which here means the invited user was
      // found.
      if( res["error"] == null && ((bool)res["data"] == false) ){
	Application.LoadLevel("UserConform");
      }else{
	DialogManager.Instance.SetLabel("Yes","No","閉じる");
	DialogManager.Instance.ShowSubmitDialog("招待IDに指定されたユーザーIDは見つかりませんでした。",
	  (result) => {}
	);
	Debug.Log("NOTFOUND");
      }      
    }
  }
  
  public void ClickDataTransfer(){
    Application.LoadLevel("DataTransfer");          
  }
}
