/*
 * Shows the detail panel for the attribute chosen in ZokuseiSetting, read from the name of
 * ZokuseiSetting.zokuseiKeep. Deciding runs three chained requests: RegistZokusei, then
 * login_update, then a first gacha. Each callback closes the connect dialog, and the next step
 * reopens it. ImplOnLogin sets selectGacha before requesting the gacha, and ImplOnGotGacha reads
 * it to choose the scene. The drawn card is stored in GachaMenu.keepCardNode, which is kept across
 * scene loads, before an animation scene loads.
 */
using UnityEngine;
using MiniJSON;

using System;
using System.Collections;
using System.Collections.Generic;

public class ZokuseiConform : MonoBehaviour {
  /// <summary>
  /// Found by name in Start. Exactly one panel is shown, or the scene returns to selection.
  /// </summary>
  private GameObject setsuDetail;
  private GameObject getsuDetail;
  private GameObject kaDetail;
  /// <summary>
  /// Set to a new GameObject kept across scene loads once login_update succeeds.
  /// </summary>
  public static GameObject flg;
  /// <summary>
  /// Written in ImplOnLogin just before the gacha request and read back in ImplOnGotGacha.
  /// </summary>
  private int selectGacha;
  
  // Use this for initialization
  
  void Start () {
    setsuDetail = GameObject.Find("SetsuDetails");
    getsuDetail = GameObject.Find("GetsuDetails");
    kaDetail = GameObject.Find("KaDetails");
    // All panels start hidden, so only the matching one shows below.
    setsuDetail.SetActive(false);
    getsuDetail.SetActive(false);
    kaDetail.SetActive(false);
    if (ZokuseiSetting.zokuseiKeep.name.Equals("setsu")) {
      setsuDetail.SetActive(true);
    }else if (ZokuseiSetting.zokuseiKeep.name.Equals("getsu")) {
      getsuDetail.SetActive(true);
    }else if (ZokuseiSetting.zokuseiKeep.name.Equals("ka")) {
      kaDetail.SetActive(true);
    }else{
      // Any name other than the three known ones sends the player back to choose again.
      Application.LoadLevel("ZokuseiSetting");
    }
  }
  
  // Update is called once per frame
  void Update () {
  }
  
  public void ClickBack() {
    Application.LoadLevel("ZokuseiSetting");
  }
  
  public void ClickDecision(){
     MUser _muser = MUser.createLoadData();
     if (ZokuseiSetting.zokuseiKeep.name.Equals("setsu")) {
      // "setsu" maps to "1", "getsu" to "2" and "ka" to "3". Any other name sends the loaded
      // zokusei unchanged.
      _muser.zokusei = "1";
    }else if (ZokuseiSetting.zokuseiKeep.name.Equals("getsu")) {
      _muser.zokusei = "2";
    }else if (ZokuseiSetting.zokuseiKeep.name.Equals("ka")) {
      _muser.zokusei = "3";
    }
    ConnectDialog.Instance.ShowDialog();
    HttpApi.Instance.RegistZokusei( _muser , new HttpApi.connectCallback( ImplOnDecision ) );
  }
  
   void ImplOnDecision( string text ){
    ConnectDialog.Instance.CloseDialog();
    // Reloads the saved record so the change below lands on the latest local data.
    MUser _muser = MUser.createLoadData();
    if( text != null && text.Length > 0 ){
    Debug.Log(text);
      Dictionary<string, object> ht = Json.Deserialize( text ) as Dictionary<string, object>;
      object err = (Dictionary<string, object>)ht["error"];
      
      if( err == null ){
	Dictionary<string, object> data = (Dictionary<string, object>)ht["data"];
	Dictionary<string, object> resMUser = (Dictionary<string, object>)data["MUser"];
	// Only zokusei is taken from this reply. login_update then supplies the full record.
	_muser.zokusei = (string)resMUser["zokusei"];
	MUser.SaveMUser(_muser);
	
	ConnectDialog.Instance.ShowDialog();
	HttpApi.Instance.login_update( new HttpApi.connectCallback( ImplOnLogin ) );
	
     }else{
	DialogManager.Instance.SetLabel("OK","CANCEL","閉じる");
	DialogManager.Instance.ShowSubmitDialog("エラーが発生しました、初めからやり直してください",
	  (result) => {
	    Application.LoadLevel("ZokuseiSetting");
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
  
  void ImplOnLogin( string text ){
    ConnectDialog.Instance.CloseDialog();
    MUser _muser = MUser.createLoadData();
    if( text != null && text.Length > 0 ){
    Debug.Log(text);
      Dictionary<string, object> ht = Json.Deserialize( text ) as Dictionary<string, object>;
      object err = (Dictionary<string, object>)ht["error"];
      
      if( err == null ){
	// A fresh persistent object is created on each successful login reply.
	flg = new GameObject();
	DontDestroyOnLoad(flg);
	Dictionary<string, object> data = (Dictionary<string, object>)ht["data"];
	Dictionary<string, object> resMUser = (Dictionary<string, object>)data["MUser"];
	// SetParams merges the server's MUser values into the loaded record before saving.
	_muser = MUser.SetParams( _muser , resMUser );
	
	MUser.SaveMUser(_muser);
	
	ConnectDialog.Instance.ShowDialog();
	// gacha_service "0" picks the first normal gacha. Otherwise its number is passed to the rare
	// gacha: for example "2" calls TryFirstRareGacha with 2, and ImplOnGotGacha later saves "1".
	if( _muser.gacha_service.Equals("0") ){
	  selectGacha = GachaMenu.GACHA_TYPE_FIRST_NORMAL;
	  HttpApi.Instance.TryFirstGacha( new HttpApi.connectCallback( ImplOnGotGacha ) );
	}else{
	  selectGacha = GachaMenu.GACHA_TYPE_RARE;
	  HttpApi.Instance.TryFirstRareGacha( new HttpApi.connectCallback( ImplOnGotGacha ) , int.Parse(_muser.gacha_service) );	  
	}
	// The choice holder is destroyed once the gacha request is sent; the remaining callbacks never
	// read it.
	DestroyObject(ZokuseiSetting.zokuseiKeep);
     }else{
	DialogManager.Instance.SetLabel("OK","CANCEL","閉じる");
	DialogManager.Instance.ShowSubmitDialog("エラーが発生しました、初めからやり直してください",
	  (result) => {
	    Application.LoadLevel("ZokuseiSetting");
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
  
  void ImplOnGotGacha( string text ){
    ConnectDialog.Instance.CloseDialog();
    Dictionary<string, object> ht = Json.Deserialize( text ) as Dictionary<string, object>;
      
    if( ht != null ){
      
      // If "data" is missing or not an object, nothing further happens; the dialog has already
      // closed.
      IDictionary data = ht["data"] as IDictionary;
      
      if( data != null ){
	GameObject cardNodeObj = new GameObject();
	GachaMenu.keepCardNode = cardNodeObj.AddComponent<CardNode>();
	
	DontDestroyOnLoad( GachaMenu.keepCardNode );
	
	IDictionary TUserCard = (IDictionary) data[ "TUserCard" ];
	
	IDictionary MCard = (IDictionary) data[ "MCard" ];
	
	// Concatenating with "" turns numbers into strings and null into "".
	GachaMenu.keepCardNode.tUserCardId = ""+TUserCard["id"];
	GachaMenu.keepCardNode.mCardId = ""+MCard["id"];
	GachaMenu.keepCardNode.cardName = ""+MCard["name"];
	GachaMenu.keepCardNode.image = ""+MCard["image"];
	GachaMenu.keepCardNode.zokusei = ""+MCard["zokusei"];
	GachaMenu.keepCardNode.level = ""+TUserCard["level"];
	GachaMenu.keepCardNode.shinka = ""+MCard["shinka"];
	GachaMenu.keepCardNode.rare = ""+MCard["reserv"];
	GachaMenu.keepCardNode.attackArts = ""+MCard["a_hissatu"];
	GachaMenu.keepCardNode.defenceArts = ""+MCard["d_hissatu"];
	GachaMenu.keepCardNode.attack = ""+TUserCard["attack"];
	GachaMenu.keepCardNode.defence = ""+TUserCard["defence"];
	GachaMenu.keepCardNode.attackCost = ""+TUserCard["a_cost"];
	GachaMenu.keepCardNode.defenceCost = ""+TUserCard["d_cost"];
	GachaMenu.keepCardNode.mCharaCardId = ""+MCard["char_id"];
	GachaMenu.keepCardNode.comment = ""+MCard["comment"];
	
	// Only the string "1" counts as true for the leader and favorite flags.
	GachaMenu.keepCardNode.isLeader = (TUserCard["is_leader"].ToString() == "1");
	GachaMenu.keepCardNode.isFavorite = (TUserCard["is_favorite"].ToString() == "1");
	
	CardDownload _down = GameObject.Find("CardDownload").GetComponent<CardDownload>();
	// reserv "1" uses downloadCard. Any other value uses downloadCardForMaterial.
	if( MCard["reserv"].ToString() == "1" ){
	  _down.downloadCard( GachaMenu.keepCardNode.mCardId , GachaMenu.keepCardNode.image );	
	}else{
	  _down.downloadCardForMaterial( GachaMenu.keepCardNode.mCardId , GachaMenu.keepCardNode.image  );
	}
	
	MUser _muser = MUser.createLoadData();
	// Read from the record SetParams saved in ImplOnLogin; a non-numeric value makes int.Parse
	// throw.
	int curGachaCounter = int.Parse( _muser.gacha_service );
	switch( selectGacha ){
	case GachaMenu.GACHA_TYPE_FIRST_NORMAL:
	  Application.LoadLevel( "FirstNormalGachaAnimation" );
	  break;
	// The normal and friend cases load no scene, so the player stays here.
	case GachaMenu.GACHA_TYPE_NORMAL:
	  break;
	case GachaMenu.GACHA_TYPE_FRIEND:
	  break;
	case GachaMenu.GACHA_TYPE_RARE:
	  // Uses up one free rare draw and saves it, for example "2" becomes "1", before the animation
	  // loads.
	  curGachaCounter --;
	  
	  _muser.gacha_service = curGachaCounter.ToString();
	  MUser.SaveMUser( _muser );
	  
	  Application.LoadLevel( "RareGachaAnimation" );
	  break;
	}
      }      
      
    }else{
      // Shown only when the reply is not a JSON object.
      DialogManager.Instance.SetLabel("Yes","No","閉じる");
      DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。",
	(result) => {}
      );
    }
  }
}
