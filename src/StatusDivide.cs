/*
 * Lets the player spend unspent level-up points on HP, attack and defence, then sends the split to
 * the server. Awake fills three popup lists with the values 0 up to the available points, and the
 * displayed label text of each popup is the working value that every handler parses. The popup
 * change handlers cut the other two values when a choice exceeds the total, the plus and minus
 * buttons adjust one value by one, and autoClick splits the points evenly. okClick sends the three
 * values, and statusDivideComplete saves the new stats and the remaining points before returning
 * to MyPage.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using System.Collections.Generic;

public class StatusDivide : MonoBehaviour {
	private UIPopupList HpPullDown;
	private UILabel hpPullDownCurrent;
	private UIPopupList attackPullDown;
	private UILabel attackPullDownCurrent;
	private UIPopupList deffencePullDown;
	private UILabel deffencePullDownCurrent;

	/// <summary>
	/// Points available in this scene, read from NEXT_LEVEL_UP_POINT; every total check compares
	/// against it.
	/// </summary>
	private int now_point;
	
	void Awake (){
        Sound.Instance.startMainSound();

        Application.LoadLevelAdditive("Footer");

		userInfoSet();

		HpPullDown = GameObject.Find("HpPullDown").GetComponent<UIPopupList>();
		attackPullDown = GameObject.Find("attackPullDown").GetComponent<UIPopupList>();
		deffencePullDown = GameObject.Find("deffencePullDown").GetComponent<UIPopupList>();
		
		now_point = PlayerPrefs.GetInt("NEXT_LEVEL_UP_POINT");
		// Gives options from 0 to now_point inclusive, so zero points still leaves the single
		// option "0".
		for(int i = 0; i <= now_point; i++){
			HpPullDown.items.Add(i.ToString());
			attackPullDown.items.Add(i.ToString());
			deffencePullDown.items.Add(i.ToString());
		}
		
		// These labels start at items[0], which is "0"; sumPoint and the handlers parse their text
		// as the current values.
		hpPullDownCurrent = GameObject.Find("HpPullDown").GetComponent<UILabel>();
		hpPullDownCurrent.text = HpPullDown.items[0];
		
		attackPullDownCurrent = GameObject.Find("attackPullDown").GetComponent<UILabel>();
		attackPullDownCurrent.text = attackPullDown.items[0];
		
		deffencePullDownCurrent = GameObject.Find("deffencePullDown").GetComponent<UILabel>();
		deffencePullDownCurrent.text = deffencePullDown.items[0];

		GameObject.Find("explain").GetComponent<UILabel>().text = "ステータスを" + now_point + "追加できます";

		UILabel hpLabel = GameObject.Find("hpLabel").GetComponent<UILabel>();
		hpLabel.text = hpLabel.text + "\n" + PlayerPrefs.GetString("muser_hp");

		UILabel attackLabel = GameObject.Find("attackLabel").GetComponent<UILabel>();
		attackLabel.text = attackLabel.text + "\n" + PlayerPrefs.GetString("muser_a_cost");

		UILabel deffenceLabel = GameObject.Find("deffenceLabel").GetComponent<UILabel>();
		deffenceLabel.text = deffenceLabel.text + "\n" + PlayerPrefs.GetString("muser_d_cost");
	}

	/// <summary>
	/// When the new HP value pushes the total over now_point, the excess is taken from defence
	/// first and then from attack; attack is lowered only if it covers the rest. Example: points
	/// 10, attack 3, defence 2, HP set to 8 gives an excess of 3, so defence becomes 0 and attack
	/// becomes 2.
	/// </summary>
	public void hpPullDownChange(){
		hpPullDownCurrent.text = HpPullDown.value.Trim();
		
		int sum = sumPoint() - now_point;
		if(sum > 0){
			int deff = int.Parse(deffencePullDownCurrent.text);
				if(deff >= sum){
					deffencePullDownCurrent.text = (deff - sum).ToString();
				}else{
					deffencePullDownCurrent.text = "0";
					sum = sum - deff;
					int attack = int.Parse(attackPullDownCurrent.text);
					if(attack > 0 && attack >= sum){
						attackPullDownCurrent.text = (attack - sum).ToString();
					}
				}
		}
	}
	/// <summary>
	/// Adds one only when one more point still fits within now_point.
	/// </summary>
	public void HpPlusOnChange(){
		if(now_point >= sumPoint() + 1){
			int pulldownIndex = int.Parse(hpPullDownCurrent.text);
			pulldownIndex = pulldownIndex + 1;
			if(pulldownIndex >= 0){
				hpPullDownCurrent.text = pulldownIndex + "";
			}
		}
	}
	public void HpMinusOnChange(){
		if(now_point >= sumPoint() - 1){
			int pulldownIndex = int.Parse(hpPullDownCurrent.text);
			pulldownIndex = pulldownIndex - 1;
			// The check keeps the value from going below zero.
			if(pulldownIndex >= 0){
				hpPullDownCurrent.text = pulldownIndex + "";
			}
		}
	}
	
	/// <summary>
	/// Same rebalancing as hpPullDownChange, taking from defence and then from HP.
	/// </summary>
	public void attackPullDownChange(){
		attackPullDownCurrent.text = attackPullDown.value.Trim();
		
		int sum = sumPoint() - now_point;
		if(sum > 0){
			int deff = int.Parse(deffencePullDownCurrent.text);
				if(deff >= sum){
					deffencePullDownCurrent.text = (deff - sum).ToString();
				}else{
					deffencePullDownCurrent.text = "0";
					sum = sum - deff;
					int hp = int.Parse(hpPullDownCurrent.text);
					if(hp > 0 && hp >= sum){
						hpPullDownCurrent.text = (hp - sum).ToString();
					}
				}
		}
	}
	public void AttackPlusOnChange(){
		if(now_point >= sumPoint() + 1){
			int pulldownIndex = int.Parse(attackPullDownCurrent.text);
			pulldownIndex = pulldownIndex + 1;
			if(pulldownIndex >= 0){
				attackPullDownCurrent.text = pulldownIndex + "";
			}
		}
	}
	public void AttackMinusOnChange(){
		if(now_point >= sumPoint() - 1){
			int pulldownIndex = int.Parse(attackPullDownCurrent.text);
			pulldownIndex = pulldownIndex -1;
			if(pulldownIndex >= 0){
				attackPullDownCurrent.text = pulldownIndex + "";
			}
		}
	}
	
	/// <summary>
	/// Takes the excess from attack first and then from HP.
	/// </summary>
	public void deffencePullDownChange(){
		deffencePullDownCurrent.text = deffencePullDown.value.Trim();
		
		int sum = sumPoint() - now_point;
		if(sum > 0){
			int attack = int.Parse(attackPullDownCurrent.text);
				if(attack >= sum){
					attackPullDownCurrent.text = (attack - sum).ToString();
				}else{
					attackPullDownCurrent.text = "0";
					sum = sum - attack;
					int hp = int.Parse(hpPullDownCurrent.text);
					if(hp > 0 && hp >= sum){
						hpPullDownCurrent.text = (hp - sum).ToString();
					}
				}
		}
	}
	public void DeffencePlusOnChange(){
		if(now_point >= sumPoint() + 1){
			int pulldownIndex = int.Parse(deffencePullDownCurrent.text);
			pulldownIndex = pulldownIndex + 1;
			if(pulldownIndex >= 0){
				deffencePullDownCurrent.text = pulldownIndex + "";
			}
		}
	}
	public void DeffenceMinusOnChange(){
		if(now_point >= sumPoint() - 1){
			int pulldownIndex = int.Parse(deffencePullDownCurrent.text);
			pulldownIndex = pulldownIndex - 1;
			if(pulldownIndex >= 0){
				deffencePullDownCurrent.text = pulldownIndex + "";
			}
		}
	}
	// Update is called once per frame
	void Update () {
		if(Time.frameCount % 5 == 0) {
			GameObject.Find("hp").GetComponent<UILabel>().text = PlayerPrefs.GetString("NOW_HP") + " / " + PlayerPrefs.GetString("muser_hp");
		}
	}
	

	void userInfoSet(){
		GameObject.Find("Level").GetComponent<UILabel>().text = PlayerPrefs.GetString ("muser_level");
		GameObject.Find("coin").GetComponent<UILabel>().text = PlayerPrefs.GetString ("muser_coin");
		GameObject.Find("attack").GetComponent<UILabel>().text = PlayerPrefs.GetString ("muser_a_cost");
		GameObject.Find("defence").GetComponent<UILabel>().text = PlayerPrefs.GetString ("muser_d_cost");
		GameObject.Find("hp").GetComponent<UILabel>().text = PlayerPrefs.GetString ("NOW_HP") + " / " + PlayerPrefs.GetString ("muser_hp");
		GameObject.Find("kaifuku").GetComponent<UILabel>().text = PlayerPrefs.GetString ("muser_tousei_count");
	}
	
	/// <summary>
	/// Splits now_point across the three stats, giving any remainder to HP first and then to
	/// attack; for example, 7 points gives HP 3, attack 2 and defence 2.
	/// </summary>
	public void autoClick(){

		int sa = now_point / 3;
		int amari = now_point - sa * 3;
		
		if(amari == 1){
			hpPullDownCurrent.text = (sa + 1).ToString();
			attackPullDownCurrent.text = sa.ToString();
			deffencePullDownCurrent.text = sa.ToString();
		}else if(amari == 2){
			hpPullDownCurrent.text = (sa + 1).ToString();
			attackPullDownCurrent.text = (sa + 1).ToString();
			deffencePullDownCurrent.text = sa.ToString();
		}else{
			hpPullDownCurrent.text = sa.ToString();
			attackPullDownCurrent.text = sa.ToString();
			deffencePullDownCurrent.text = sa.ToString();
		}
		
	}
	
	/// <summary>
	/// Sums the three label values; a label that is not an integer makes int.Parse throw.
	/// </summary>
	private int sumPoint(){
		int sum;
		int hp = int.Parse(hpPullDownCurrent.text);
		int attack = int.Parse(attackPullDownCurrent.text);
		int deffence = int.Parse(deffencePullDownCurrent.text);
		
		sum = hp + attack + deffence;
		
		return sum;
	}
	
	public void okClick(){
		int hp = int.Parse(hpPullDownCurrent.text);
		int attack = int.Parse(attackPullDownCurrent.text);
		int deffence = int.Parse(deffencePullDownCurrent.text);

		// Outside Windows the request goes out only after a confirmation dialog, while on Windows
		// it is sent at once; both paths send the same three values.
		if(!SystemInfo.operatingSystem.Contains("Windows")) {
			DialogManager.Instance.SetLabel("はい","いいえ","OK");
			DialogManager.Instance.ShowSelectDialog("ステータスを割り振ります。よろしいですか？", (bool result) => {
				if(result){
					ConnectDialog.Instance.ShowDialog();
					HttpApi.Instance.updateMUserStatusDivide(new HttpApi.connectCallback(statusDivideComplete), hp, attack, deffence);
				}
			});
		} else {
			ConnectDialog.Instance.ShowDialog();
			HttpApi.Instance.updateMUserStatusDivide(new HttpApi.connectCallback(statusDivideComplete), hp, attack, deffence);
		}

	}
	/// <summary>
	/// On success, stores the returned stats, deducts the spent points from now_point and saves the
	/// rest, then returns to MyPage; on error or an unparsable reply it shows a retry message and
	/// stays on this scene.
	/// </summary>
	private void statusDivideComplete(string callback){
		ConnectDialog.Instance.CloseDialog();
		var json = Json.Deserialize(callback) as Dictionary<string, object>;
		if (json != null && json["error"] == null) {
			var data = json["data"] as IDictionary;
			if(data != null){
				var status_up = (IDictionary)data["MUser"];
				PlayerPrefs.SetString("muser_hp",status_up["hp"].ToString());
				PlayerPrefs.SetString("muser_a_cost",status_up["a_cost"].ToString());
				PlayerPrefs.SetString("muser_d_cost",status_up["d_cost"].ToString());

				int hp = int.Parse(hpPullDownCurrent.text);
				int attack = int.Parse(attackPullDownCurrent.text);
				int deffence = int.Parse(deffencePullDownCurrent.text);
				
				// Example: 10 points with 4, 3 and 3 spent leaves 0 saved to NEXT_LEVEL_UP_POINT.
				now_point = now_point - (hp + attack + deffence);
				
				PlayerPrefs.SetInt("NEXT_LEVEL_UP_POINT",now_point);
				
				Application.LoadLevel("MyPage");
			}
		} else {
			DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
			DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。\nもう一度お試しください。", (bool result) => {
			});
		}
	}
}
