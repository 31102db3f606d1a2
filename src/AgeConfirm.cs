/*
 * Age-bracket screen: on wake it loads the Footer scene additively and starts the main sound. Each
 * age button shows the connect dialog and sends 15, 19 or 20 to the server. afterAgeUpdate closes
 * the dialog, stores the returned MUser age under muser_age and loads ItemList, or stays on this
 * screen after a failed reply. backClick goes to Shop, first asking to abandon a suspended boss
 * battle if one is recorded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AgeConfirm : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		Application.LoadLevelAdditive("Footer");
		Sound.Instance.startMainSound();
	}
	
	void Start () {
	}
	void Update () {
		
	}
	
	public void under15Click(){
		ConnectDialog.Instance.ShowDialog();
		HttpApi.Instance.updateAge(new HttpApi.connectCallback(afterAgeUpdate), 15);
	}
	public void under19Click(){
		ConnectDialog.Instance.ShowDialog();
		HttpApi.Instance.updateAge(new HttpApi.connectCallback(afterAgeUpdate), 19);
	}
	public void over20Click(){
		ConnectDialog.Instance.ShowDialog();
		HttpApi.Instance.updateAge(new HttpApi.connectCallback(afterAgeUpdate), 20);
	}
	private void afterAgeUpdate(string callback){
		ConnectDialog.Instance.CloseDialog();
		Dictionary<string, object> dict = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		// Success needs a parsed reply whose error value is null; the age is read from
		// data.MUser.age.
		if(dict != null && dict["error"] == null){
			IDictionary res = dict["data"] as IDictionary;
			IDictionary muserdic    = (IDictionary)res["MUser"];
			PlayerPrefs.SetString("muser_age",muserdic["age"].ToString());
			Application.LoadLevel("ItemList");
		}

	}
	public void backClick(){
		
		//ボス討伐中ならリジュームするかどうか確認をとる
		if(PlayerPrefs.GetInt("BOSS_BATTLE_SUSPEND_DATA")>0){
			DialogManager.Instance.ShowSelectDialog("ボス戦を中断しますか？\n\n"+
			                                        "現在、ボスクエスト中です。\n"+
			                                        "中断するとボスの体力は\n"+
			                                        "回復します。", delegate(bool result) {
				if(result==true){
					PlayerPrefs.SetInt("BOSS_BATTLE_SUSPEND_DATA",0);
					Application.LoadLevel("Shop");
				}
			});
		}else{
			Application.LoadLevel("Shop");
		}
	}
}
