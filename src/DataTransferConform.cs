/*
 * Confirms an account takeover in the scene loaded after DataTransfer succeeds. Awake reads the
 * static DataTransfer.node, which must have survived the scene load, and requests the card list
 * for its id; the callback passes each card to the CardDownload object in the scene. ClickOK
 * copies node into a new MUser, saves it and moves to MyPage, while ClickBack discards node and
 * returns to registration.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class DataTransferConform : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		
		DataTransferNode node = DataTransfer.node;

		ConnectDialog.Instance.ShowDialog();
		HttpApi.Instance.GetTCardList( afterGetTCardList ,  node.id, null, null ); 


	}

	private void afterGetTCardList( string callback )
	{
		Debug.Log ( callback );
		
		var dict = Json.Deserialize(callback) as Dictionary<string, object>;
		
		// Only a JSON list under "data" is walked; any other shape skips straight to closing the
		// dialog.
		if( dict != null && dict["data"] is IList ){
			//カード、プロト情報取得
			var data = dict["data"] as IList;
			foreach( IDictionary d in data){
				// Entries carrying "MUser" are the user record and are skipped; every other entry
				// must hold an "MCard" object.
				if( d.Contains("MUser") ){
				 
				}else{
					var MCard = (IDictionary)d["MCard"];					
					CardDownload cardDownload = GameObject.Find("CardDownload").GetComponent<CardDownload>();
					// A reserv of "1" goes through downloadCard; any other value goes through
					// downloadCardForMaterial.
					if( MCard ["reserv"].ToString() == "1" ){
						cardDownload.downloadCard(MCard ["id"].ToString(), MCard ["image"].ToString() );						
					}else{
						cardDownload.downloadCardForMaterial(MCard ["id"].ToString(), MCard ["image"].ToString() );	
					}

				}

			}
		}

		ConnectDialog.Instance.CloseDialog();
	}

	// Update is called once per frame
	void Update () {
	
	}

	public void ClickOK()
	{
		DataTransferNode node = DataTransfer.node;

		// createNew starts every property as an empty string, and each one is then overwritten
		// from node.
		MUser user = MUser.createNew();
			user.id = node.id;
			user.nickname = node.nickname;
			user.hikitugi = node.hikitugi;
			user.zokusei = node.zokusei;
			user.level = node.level;
			user.exp = node.exp;
			user.coin = node.coin;
			user.a_cost = node.a_cost;
			user.d_cost = node.d_cost;
			user.hp = node.hp;
			user.max_card_count = node.max_card_count;
			user.tousei_count = node.tousei_count;
			user.item = node.item;
			user.trap = node.trap;
			user.kaihuku = node.kaihuku;
			user.battle_his = node.battle_his;
			user.login_his = node.login_his;
			user.max_friend_count = node.max_friend_count;
			user.age = node.age;
			user.login_count = node.login_count;
			user.max_card_count = node.max_card_count;
			user.login_continue_count = node.login_continue_count;
			user.shoutai_user_id = node.shoutai_user_id;
			user.uuid = node.uuid;
			user.dev_token = node.dev_token;
			user.os = node.os;
			user.gacha_service = node.gacha_service;
		
		MUser.SaveMUser( user );
		// hp is also stored under NOW_HP, separately from the muser_hp key that SaveMUser writes.
		PlayerPrefs.SetString ( "NOW_HP", user.hp );
		if (DataTransfer.node != null) Destroy (DataTransfer.node.gameObject);
		Application.LoadLevel ("MyPage");
	}

	public void ClickBack()
	{
		if (DataTransfer.node != null) Destroy (DataTransfer.node.gameObject);
		Application.LoadLevel("UserRegist");
	}
}
