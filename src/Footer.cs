/*
 * Handles taps on the footer bar and loads the scene named by the tapped object. FooterNotwork set
 * to 1 turns the whole handler off. While a boss battle is suspended, every button first asks for
 * confirmation and resets the suspend flag on yes. The gacha button checks the card count with the
 * server before opening GachaMenu.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class Footer : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if(1 != PlayerPrefs.GetInt("FooterNotwork")) {
			if (Input.GetMouseButtonDown(0)) {  
				// Converts the click to world space with the main camera; the Vector2 conversion
				// drops z.
				Vector2 pos = Camera.main.ScreenToWorldPoint( Input.mousePosition);
				
				// OverlapPoint only gates the handler. The destination is taken from the name of
				// the collider returned by the raycast.
				Collider2D col = Physics2D.OverlapPoint(pos);
				
				if( col ) {
					RaycastHit2D hit = Physics2D.Raycast( pos ,  -Vector2.up );
					
					if (hit) {
						switch (hit.collider.gameObject.name) {
						case "top" :
							// Each case follows this pattern: a positive suspend value asks first,
							// declining leaves the scene unchanged, and accepting resets the value
							// to 0 before leaving.
							if (PlayerPrefs.GetInt("BOSS_BATTLE_SUSPEND_DATA") > 0)
							{
								DialogManager.Instance.ShowSelectDialog("ボス戦を中断しますか？\n\n現在、ボスクエスト中です。\n中断すると" +
								                                        "ボスの体力は\n回復します。" , delegate(bool result) {
									if (result == true)
									{
										PlayerPrefs.SetInt("BOSS_BATTLE_SUSPEND_DATA", 0);
										Application.LoadLevel("MyPage");
									}
								});
							}
							else
							{
								Application.LoadLevel("MyPage");
							}
							
							break;
						case "gacha" :
							if (PlayerPrefs.GetInt("BOSS_BATTLE_SUSPEND_DATA") > 0)
							{
								DialogManager.Instance.ShowSelectDialog("ボス戦を中断しますか？\n\n現在、ボスクエスト中です。\n中断すると" +
								                                        "ボスの体力は\n回復します。" , delegate(bool result) {
									if (result == true)
									{
										PlayerPrefs.SetInt("BOSS_BATTLE_SUSPEND_DATA", 0);
										ConnectDialog.Instance.ShowDialog();
										HttpApi.Instance.getTUserCardCount(ImplOnCardCountCheck);
									}
								});
							}
							else
							{
								ConnectDialog.Instance.ShowDialog();
								// Gacha is not opened directly; ImplOnCardCountCheck decides once
								// the count arrives.
								HttpApi.Instance.getTUserCardCount(ImplOnCardCountCheck);
							}
							
							break;
						case "card":
							if (PlayerPrefs.GetInt("BOSS_BATTLE_SUSPEND_DATA") > 0)
							{
								DialogManager.Instance.ShowSelectDialog("ボス戦を中断しますか？\n\n現在、ボスクエスト中です。\n中断すると" +
								                                        "ボスの体力は\n回復します。" , delegate(bool result) {
									if (result == true)
									{
										PlayerPrefs.SetInt("BOSS_BATTLE_SUSPEND_DATA", 0);
										Application.LoadLevel("CardAndTreasure");
									}
								});
							}
							else
							{
								Application.LoadLevel("CardAndTreasure");
							}
							
							break;
						case "friend":
							if (PlayerPrefs.GetInt("BOSS_BATTLE_SUSPEND_DATA") > 0)
							{
								DialogManager.Instance.ShowSelectDialog("ボス戦を中断しますか？\n\n現在、ボスクエスト中です。\n中断すると" +
								                                        "ボスの体力は\n回復します。" , delegate(bool result) {
									if (result == true)
									{
										PlayerPrefs.SetInt("BOSS_BATTLE_SUSPEND_DATA", 0);
										Application.LoadLevel("Friend");
									}
								});
							}
							else
							{
								Application.LoadLevel("Friend");
							}
							
							break;
						case "shop" :
							if (PlayerPrefs.GetInt("BOSS_BATTLE_SUSPEND_DATA") > 0)
							{
								DialogManager.Instance.ShowSelectDialog("ボス戦を中断しますか？\n\n現在、ボスクエスト中です。\n中断すると" +
								                                        "ボスの体力は\n回復します。" , delegate(bool result) {
									if (result == true)
									{
										PlayerPrefs.SetInt("BOSS_BATTLE_SUSPEND_DATA", 0);
										Application.LoadLevel("Shop");
									}
								});
							}
							else
							{
								Application.LoadLevel("Shop");
							}
							
							break;
						case "other" :
							if (PlayerPrefs.GetInt("BOSS_BATTLE_SUSPEND_DATA") > 0)
							{
								DialogManager.Instance.ShowSelectDialog("ボス戦を中断しますか？\n\n現在、ボスクエスト中です。\n中断すると" +
								                                        "ボスの体力は\n回復します。" , delegate(bool result) {
									if (result == true)
									{
										PlayerPrefs.SetInt("BOSS_BATTLE_SUSPEND_DATA", 0);
										Application.LoadLevel("Other");
									}
								});
							}
							else
							{
								Application.LoadLevel("Other");
							}
							
							break;
						}
					}
				}
			}
		}
	}
			
	/// <summary>
	/// Compares the server's card count with the stored maximum, which PlayerPrefs keeps as a
	/// string.
	/// </summary>
	private void ImplOnCardCountCheck(string text) 
	{
		ConnectDialog.Instance.CloseDialog();
		
		Dictionary<string, System.Object> obj = Json.Deserialize(text) as Dictionary<string, System.Object>;
		
		// MiniJSON returns whole numbers as long, hence the cast.
		long cardCount = (long) obj["data"];
		
		int maxCardCount = System.Int32.Parse(PlayerPrefs.GetString("muser_max_card_count"));
		
		// Entry needs a strictly lower count. Example: maximum 100 with 100 cards shows the
		// dialog.
		if(maxCardCount > cardCount)  {
			Application.LoadLevel("GachaMenu");
		} else {
			DialogManager.Instance.SetLabel("Yes","No","閉じる");
			// Whatever the answer, the callback opens CardBox.
			DialogManager.Instance.ShowSubmitDialog("カードの所持数が、最大数を超えています。\nカード枚数を最大数以下にしてください。" , delegate(bool result) {
				Application.LoadLevel("CardBox");
			});
		}
	}
}
