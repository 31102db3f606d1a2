/*
 * Runs the card-and-treasure menu scene. Awake destroys the marker object left by an earlier
 * visit, adds the Footer scene, starts the main sound and fills the status labels from saved
 * PlayerPrefs values, and Start then creates a fresh persistent marker. Most buttons only load
 * another scene. Deck editing first asks the server how many cards the user owns and opens
 * DeckEdit only when that count fits the saved maximum.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class CardAndTreasure : MonoBehaviour {
	public static GameObject flag;

	void Awake() 
	{
		DestroyObject(flag);

		Application.LoadLevelAdditive("Footer");

		Sound.Instance.startMainSound ();

		this.userInfoSet ();
	}
	
	// Use this for initialization
	void Start () 
	{
		flag = new GameObject("CallCardAndTreasureFlag");
		DontDestroyOnLoad(flag);
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void ClickDeckEdit()
	{
		ConnectDialog.Instance.ShowDialog();
		HttpApi.Instance.getTUserCardCount(new HttpApi.connectCallback(this.ImplOnCardCountCheck));
	}
	
	public void ClickCardBox()
	{
		Application.LoadLevel("CardBox");
	}

	public void ClickCardUpGread()
	{
		PlayerPrefs.SetString("CardUpgradeBoxBackScene","CardAndTreasure");
		Application.LoadLevel("CardUpgradeBox");
	}
	
	public void ClickCardEvolution()
	{
		PlayerPrefs.SetString("CardEvolutionBoxBackScene","CardAndTreasure");
		Application.LoadLevel("CardEvolutionBox");
	}
	
	public void ClickCardDispose()
	{
		Application.LoadLevel("CardDisposeBox");
	}
	
	public void ClickTreasureBox()
	{
		Application.LoadLevel("TreasureBox");
	}

	private void ImplOnCardCountCheck(string text)
	{
		ConnectDialog.Instance.CloseDialog();

		// データ取得結果を辞書として読み込む
		Dictionary<string, object> jsonObj = Json.Deserialize(text) as Dictionary<string, object>;
		// カード所持枚数
		long maxOwnCardCount = (long)jsonObj["data"];


		// The saved maximum is stored as a string. Owning exactly the maximum still opens
		// DeckEdit: 100 owned with a maximum of 100 passes, while 101 shows the dialog, whose
		// callback opens CardBox whatever the answer.
		int maxCardCount = int.Parse( PlayerPrefs.GetString("muser_max_card_count") );
		
		if (maxCardCount >= maxOwnCardCount)
		{
			Application.LoadLevel("DeckEdit");
		}else
		{
			DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
			DialogManager.Instance.ShowSubmitDialog("カードの所持数が、最大数を超えています。\nカード枚数を最大数以下にしてください。",
			                                        (result) => {
				Application.LoadLevel("CardBox");
			});
		}

	}

	private void userInfoSet()
	{	
		// These label objects must exist in the scene when Awake runs. HP reads as current over
		// maximum, e.g. "30 / 50".
		GameObject.Find ("Level").GetComponent<UILabel>().text = PlayerPrefs.GetString ("muser_level");
		GameObject.Find ("coin").GetComponent<UILabel>().text = PlayerPrefs.GetString ("muser_coin");
		GameObject.Find ("attack").GetComponent<UILabel>().text = PlayerPrefs.GetString ("muser_a_cost");
		GameObject.Find ("defence").GetComponent<UILabel>().text = PlayerPrefs.GetString ("muser_d_cost");
		GameObject.Find ("hp").GetComponent<UILabel>().text = PlayerPrefs.GetString ("NOW_HP") + " / " +PlayerPrefs.GetString ("muser_hp");
		GameObject.Find ("kaifuku").GetComponent<UILabel>().text = PlayerPrefs.GetString ("muser_tousei_count");
	}
}
