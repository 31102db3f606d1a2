/*
 * Handles a screen where a player enters a user ID and password to take over an existing account.
 * Start creates a DataTransferNode on a new GameObject and publishes it through the static node
 * field. The Click handlers slide the form fields to make room for help panels. ClickDataTransfer
 * sends the credentials through HttpApi, and the response handler copies the returned MUser fields
 * into node before loading the DataTransferConform scene, which reads node back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class DataTransfer : MonoBehaviour {

	/// <summary>
	/// Static so the next scene can read it after a scene load; each Start replaces it, so the
	/// latest instance of this screen owns it.
	/// </summary>
	public static DataTransferNode node;

	public GameObject userId;
	public GameObject password;

	public GameObject buttons;

	public GameObject textDetail;

	// Use this for initialization
	void Start () {
		// Empty host object; it is made persistent only after a successful response, so otherwise
		// it goes away with this scene.
		GameObject obj = new GameObject();
		node = obj.AddComponent<DataTransferNode>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}


	/// <summary>
	/// Opens the user-ID help panel obj and moves password and buttons down by 800 local units to
	/// make room. ClickInfoUserId moves them back by the same 800, so the two must alternate: two
	/// opens without a close leave both 1600 units lower.
	/// </summary>
	public void ClickUserId(GameObject obj)
	{
		obj.SetActive( true );

		Vector3 v = password.transform.localPosition;
		v.y -= 800;
		password.transform.localPosition = v;
		// Deactivating then reactivating makes components on the moved object receive OnDisable
		// and OnEnable after the position change.
		password.SetActive( false );
		password.SetActive( true );

		v = buttons.transform.localPosition;
		v.y -= 800;
		buttons.transform.localPosition = v;
		buttons.SetActive( false );
		buttons.SetActive( true );

	}//ClickUserId	
	
	public void ClickInfoUserId(GameObject obj)
	{
		obj.SetActive( false ) ;

		Vector3 v = password.transform.localPosition;
		v.y += 800;
		password.transform.localPosition = v;
		password.SetActive( false );
		password.SetActive( true );

		v = buttons.transform.localPosition;
		v.y += 800;
		buttons.transform.localPosition = v;
		buttons.SetActive( false );
		buttons.SetActive( true );
	}//ClickInfoUserId

	
	/// <summary>
	/// Same pattern for the password help panel, but only buttons moves, and by 600 units, which
	/// ClickInfoPassword undoes.
	/// </summary>
	public void ClickPassword(GameObject obj)
	{
		obj.SetActive( true );

		Vector3 v = buttons.transform.localPosition;
		v.y -= 600;
		buttons.transform.localPosition = v;
		buttons.SetActive( false );
		buttons.SetActive( true );
	}//ClickPassword
	
	public void ClickInfoPassword(GameObject obj)
	{
		obj.SetActive( false );

		Vector3 v = buttons.transform.localPosition;
		v.y += 600;
		buttons.transform.localPosition = v;
		buttons.SetActive( false );
		buttons.SetActive( true );
	}//ClickInfoPassword

	/// <summary>
	/// nickname and password are objects carrying a UIInput, and their current text is sent. The
	/// connecting dialog shown here is closed by ImplOnReceiveHikitugiData.
	/// </summary>
	public void ClickDataTransfer( GameObject nickname, GameObject password )
	{

		Debug.Log (nickname.GetComponent<UIInput>().value );

		ConnectDialog.Instance.ShowDialog();

		HttpApi.Instance.HikitugiRegist( ImplOnReceiveHikitugiData, nickname.GetComponent<UIInput>().value,  password.GetComponent<UIInput>().value  );
		
		
	}//ClickDataTransfer
	
	private void ImplOnReceiveHikitugiData (string text) {
		
		
		ConnectDialog.Instance.CloseDialog();
		
		            // Text that is not a JSON object gives null, and the screen is left unchanged
		            // apart from the closed dialog.
		            var dict = Json.Deserialize(text) as Dictionary<string, object>; 
		if( dict != null ){
			// A "data" value that is not an object counts as a failed login and shows the error
			// message in textDetail. The key itself must be present, since the Dictionary indexer
			// throws on a missing key.
			var data = dict["data"] as IDictionary;
			if (data != null) {
				var muser = (IDictionary) data ["MUser"];
		
				
				// Each value is cast to string, so the server must send these fields as JSON
				// strings; a number parsed by MiniJSON as a long would throw InvalidCastException.
				node.id = (string)muser ["id"];
				node.nickname = (string)muser ["nickname"];
				node.hikitugi = (string)muser ["hikitugi"];
				node.zokusei = (string)muser ["zokusei"];
				node.level = (string)muser ["level"];
				node.exp = (string)muser ["exp"];
				node.coin = (string)muser ["coin"];
				node.a_cost = (string)muser ["a_cost"];
				node.d_cost = (string)muser ["d_cost"];
				node.hp = (string)muser ["hp"];
				node.max_card_count = (string)muser ["max_card_count"];
				node.tousei_count = (string)muser ["tousei_count"];
				node.item = (string)muser ["item"];
				node.trap = (string)muser ["trap"];
				node.kaihuku = (string)muser ["kaifuku"];
				node.battle_his = (string)muser ["battle_his"];
				node.login_his = (string)muser ["login_his"];
				node.max_friend_count = (string)muser ["max_friend_count"];
				node.age = (string)muser ["age"];
				node.login_count = (string)muser ["login_count"];
				node.max_card_count = (string)muser ["max_card_count"];
				node.login_continue_count = (string)muser ["login_continue_count"];
				node.shoutai_user_id = (string)muser ["shoutai_user_id"];
				node.uuid = (string)muser ["uuid"];
				node.dev_token = (string)muser ["dev_token"];
				node.os = (string)muser ["os"];
				node.gacha_service = (string)muser ["gacha_service"];

				//次にレベル上がる時に必要な経験値
				if( muser ["next_level_up_point"] != null ){
					// ToString followed by int.Parse accepts the value whether it arrives as a
					// JSON number or as a numeric string.
					PlayerPrefs.SetInt("NEXT_LEVEL_UP_POINT",int.Parse( muser ["next_level_up_point"].ToString() ) );
				}

				// Keeps node's GameObject alive across the scene load so that DataTransferConform
				// can still read it through DataTransfer.node.
				DontDestroyOnLoad (node);
				Application.LoadLevel ("DataTransferConform");
			}
			else{
				textDetail.GetComponent<UILabel>().text = "ユーザーIDまたはパスワードが\n違っています。";
			}
		}

	}//ImplOnReceiveHikitugiData

	public void ClickBack()
	{
		// Removes only the DataTransferNode component, not its host object, before returning to
		// the registration scene.
		Destroy( node );

		Application.LoadLevel("UserRegist");
	}

}
