/*
 * Shows the six treasure slots of the series chosen in TreasureBox, together with that series'
 * reward card. From here the player can open a slot or claim the card. Awake reads the trap result
 * that TreasureDetail left in keepSelectTreasureNode, then destroys that holder. Start makes a
 * fresh holder and calls ShowTreasure, which fills the labels from TreasureBox.keepTreasureNode,
 * writes the trap count back into its stored JSON and fills each slot. ClickGetCard starts a
 * chain: a card-count check, then the exchange request, then a move to GachaAnimation.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class TreasureBoxNext : MonoBehaviour
{
	/// <summary>
	/// Carries the chosen slot's JSON to TreasureDetail. When TreasureDetail reloads this scene
	/// after a trap, it carries the updated JSON back into Awake.
	/// </summary>
	public static TreasureNode keepSelectTreasureNode;

	/// <summary>
	/// Id and trap count of the treasure returned from TreasureDetail. Both stay null on a first
	/// visit, so the trap sync in ShowTreasure matches nothing.
	/// </summary>
	string treasureId;
	string trapNum;
	
	void Awake() {
		if( keepSelectTreasureNode != null ){
			TreasureNode tn = keepSelectTreasureNode;
			
			Dictionary<string, object> deserializedData = Json.Deserialize(tn.GetComponent<TreasureNode>().mDetailText) as Dictionary<string, object>;
			
			if( deserializedData != null ){
				IDictionary userTreasure =(IDictionary)deserializedData["TUserTreasure"];

				if( userTreasure["id"] != null ){
					treasureId = userTreasure["id"].ToString();
					trapNum = userTreasure["trap_num"].ToString();
				}
			}
		}

		// The holder is read above before it is destroyed here, and Start then replaces it. Awake
		// must therefore read it first, or the trap result would be lost.
		if( keepSelectTreasureNode != null ) Destroy( keepSelectTreasureNode.gameObject );
		Application.LoadLevelAdditive("Footer");
		Sound.Instance.startMainSound();
    }

	// Use this for initialization
	void Start ()
	{
		GameObject obj = new GameObject ("TreasureNode");
		keepSelectTreasureNode = obj.AddComponent<TreasureNode> ();
		DontDestroyOnLoad (keepSelectTreasureNode);
		ShowTreasure();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void ShowTreasure(){
		//所持数があるものに対し、数を足していく
		int num = 1;
		TreasureNode tn = TreasureBox.keepTreasureNode;
		
		Dictionary<string, object> deserializedData = Json.Deserialize(tn.mDetailText) as Dictionary<string, object>;
		
		//詳細データがない場合
		if( deserializedData == null ){
			Application.LoadLevel("UserBattleSelectTreasure");
			return;
		}
		
		IList resultList = deserializedData["data"] as IList;

		
		CardDownload cardDl = GameObject.Find("CardDownload").GetComponent<CardDownload>();
		cardDl.downloadCard( tn.mCardId, tn.mCharaImg );
		UILabel lblSeries = GameObject.Find("Series").GetComponent<UILabel>();
		lblSeries.text = tn.mSeriesName;
		UILabel lblCharaName = GameObject.Find("CharaName").GetComponent<UILabel>();
		UILabel lblZokusei = GameObject.Find("Zokusei").GetComponent<UILabel>();
		UILabel lblLevel = GameObject.Find("Level").GetComponent<UILabel>();
		UILabel lblAttackArts = GameObject.Find("AttackArts").GetComponent<UILabel>();
		UILabel lblDefenceArts = GameObject.Find("DefenceArts").GetComponent<UILabel>();
		UILabel lblAttack = GameObject.Find("Attack").GetComponent<UILabel>();
		UILabel lblDefence = GameObject.Find("Defence").GetComponent<UILabel>();
		UILabel lblAttackCost = GameObject.Find("AttackCost").GetComponent<UILabel>();
		UILabel lblDefenceCost = GameObject.Find("DefenceCost").GetComponent<UILabel>();
		UILabel lblDetail = GameObject.Find("TextDetail").GetComponent<UILabel>();
		lblCharaName.text = tn.mCardName;
		lblDetail.text = tn.comment;
		
		UI2DSprite charaImg = GameObject.Find("CharaImg").GetComponent<UI2DSprite>();
		charaImg.sprite2D = CardData.getSpriteForNormalSprite (tn.mCardId);

		UI2DSprite lblCharaNameBg = GameObject.Find("CharaNameBG").GetComponent<UI2DSprite>();

		// zokusei 1, 2 and 3 each set the label and a matching name background. Any other value
		// leaves both as the scene has them.
		if( tn.zokusei.Equals("1") ){
			lblZokusei.text = "雪";
			lblCharaNameBg.sprite2D = Resources.Load<Sprite>("Images/CardDetail/katananameBG_s");
		}else if( tn.zokusei.Equals("2") ){
			lblZokusei.text = "月";
			lblCharaNameBg.sprite2D = Resources.Load<Sprite>("Images/CardDetail/katananameBG_m");
		}else if( tn.zokusei.Equals("3") ){
			lblZokusei.text = "花"; 
			lblCharaNameBg.sprite2D = Resources.Load<Sprite>("Images/CardDetail/katananameBG_f");
		}
		
		// Card stats are shown only when rare is 1; otherwise every stat label is blanked.
		if( tn.rare.Equals("1") ){
			lblLevel.text = tn.level;
			lblAttackArts.text = tn.attackArts;
			lblDefenceArts.text = tn.defenceArts;
			lblAttack.text = tn.attack;
			lblDefence.text = tn.defence;
			lblAttackCost.text = tn.attackCost;
			lblDefenceCost.text = tn.defenceCost;
		}else{
			lblLevel.text =string.Empty;
			lblAttackArts.text =string.Empty;
			lblDefenceArts.text =string.Empty;
			lblAttack.text =string.Empty;
			lblDefence.text =string.Empty;
			lblAttackCost.text =string.Empty;
			lblDefenceCost.text =string.Empty;
		}
		
		foreach (IDictionary deserializedDictionary2 in resultList) {
		
			IDictionary treasure = (IDictionary)deserializedDictionary2["MTreasure"];
			IDictionary userTreasure = (IDictionary)deserializedDictionary2["TUserTreasure"];

			// Finds the entry for the treasure just trapped whose trap_num differs and writes the
			// new count into it. The whole reply is then reserialized into
			// TreasureBox.keepTreasureNode.mDetailText, so later visits in this flow keep the
			// change.
			if( userTreasure["id"] != null && userTreasure["id"].ToString().Equals( treasureId ) && !userTreasure["trap_num"].ToString().Equals( trapNum ) ){

				userTreasure["trap_num"] = trapNum;

				tn.mDetailText = Json.Serialize(deserializedData);
				break;
			}
		}
		
		foreach (IDictionary deserializedDictionary2 in resultList) {
			
			IDictionary treasure = (IDictionary)deserializedDictionary2["MTreasure"];
			IDictionary userTreasure = (IDictionary)deserializedDictionary2["TUserTreasure"];
				
			// The slot index is zokusei, plus 3 when num is 2. For example, zokusei 1 with num 2
			// gives Treasure4, and zokusei 3 with num 1 gives Treasure3. So zokusei 1 to 3 with
			// num 1 or 2 fill slots 1 to 6.
			int orderNumber = 0;
				
			if(((string)treasure["num"]).Equals("2")){
				orderNumber += 3;
			}
			orderNumber += int.Parse( (string) treasure["zokusei"] );
			
			GameObject itemObj = GameObject.Find("Treasure"+orderNumber);
			// Each slot keeps its own entry as JSON with MTreasure and TUserTreasure keys, the
			// shape TreasureDetail parses.
			itemObj.GetComponent<TreasureNode> ().mDetailText = Json.Serialize (deserializedDictionary2);
			
			UI2DSprite thumb = itemObj.GetComponent<UI2DSprite>();
			
			int cnt = 0;
			// A num that does not parse leaves cnt at 0, so the hatena object with the same index
			// stays active.
			int.TryParse( (string)userTreasure["num"], out cnt);

			thumb.sprite2D = TreasureData.getThumbSprite( (string)treasure["m_series_id"], int.Parse( (string)treasure["zokusei"] ), int.Parse( (string)treasure["num"] ) );
			if( cnt > 0 ) {
				GameObject.Find( "hatena" + orderNumber ).SetActive( false );
				
				num++;
			}
		}

		UIButton btnOtakara = GameObject.Find("OtakaraButton").AddComponent<UIButton>();
		// num begins at 1 and gains one per slot with a positive count. The button therefore stays
		// active only when six or more slots are owned; for example, six owned gives num 7.
		if (num <= 6) {
			btnOtakara.gameObject.SetActive( false );
		}
	}
	
	//お宝の詳細へ
	public void ClickTreasureDetail(GameObject obj) {
		// A slot with an empty mDetailText ignores the click. Otherwise its JSON goes to
		// TreasureDetail through the holder that Start made.
		if(obj.GetComponent<TreasureNode>().mDetailText.Length > 0){
			keepSelectTreasureNode.mDetailText = obj.GetComponent<TreasureNode>().mDetailText;
			Application.LoadLevel("TreasureDetail");
		}
	}
    //お宝一覧へ
	public void ClickBack() {
		if(keepSelectTreasureNode != null) Destroy(keepSelectTreasureNode.gameObject);
		// Returns to the screen the flow came from: the battle treasure choice when its flag is
		// set (TreasureBox's Awake clears it), else the series list.
		if(UserBattleSelectTreasure.flag != null){
			Application.LoadLevel("UserBattleSelectTreasure");
		}else{
			Application.LoadLevel("TreasureBox");
		}
	}

	/// <summary>
	/// The exchange runs in order: ImplOnCardCountCheck checks the count, then TreasureChangeCard
	/// sends the request and ImplOnGetCard handles the reply.
	/// </summary>
	public void ClickGetCard() {
		ConnectDialog.Instance.ShowDialog ();
		HttpApi.Instance.getTUserCardCount (new HttpApi.connectCallback (ImplOnCardCountCheck));
	}

	private void ImplOnGetCard( string text ){
		ConnectDialog.Instance.CloseDialog ();
		
		Dictionary<string ,object> deserializedData = Json.Deserialize(text) as Dictionary<string, object>;
		if( deserializedData != null ){
			IDictionary result = deserializedData["data"] as IDictionary;

			// A non-empty data object means success. The new CardNode is filled from
			// TreasureBox.keepTreasureNode with an empty tUserCardId, and GachaMenu.keepCardNode
			// keeps it alive for GachaAnimation.
			if (result.Count > 0) {
							GameObject obj = new GameObject ();
							GachaMenu.keepCardNode = obj.AddComponent<CardNode> ();
							DontDestroyOnLoad (GachaMenu.keepCardNode);

							GachaMenu.keepCardNode.tUserCardId = string.Empty;
							GachaMenu.keepCardNode.mCardId = TreasureBox.keepTreasureNode.GetComponent<TreasureNode> ().mCardId;
							GachaMenu.keepCardNode.cardName = TreasureBox.keepTreasureNode.GetComponent<TreasureNode> ().mCardName;
							GachaMenu.keepCardNode.image = TreasureBox.keepTreasureNode.GetComponent<TreasureNode> ().mCharaImg;
							GachaMenu.keepCardNode.zokusei = TreasureBox.keepTreasureNode.GetComponent<TreasureNode> ().zokusei;
							GachaMenu.keepCardNode.shinka = TreasureBox.keepTreasureNode.GetComponent<TreasureNode> ().shinka;
							GachaMenu.keepCardNode.level = TreasureBox.keepTreasureNode.GetComponent<TreasureNode> ().level;
							GachaMenu.keepCardNode.rare = TreasureBox.keepTreasureNode.GetComponent<TreasureNode> ().rare;
							GachaMenu.keepCardNode.comment = TreasureBox.keepTreasureNode.GetComponent<TreasureNode> ().comment;
							
							Application.LoadLevel ("GachaAnimation");
							return;
			}
		}
		
		//処理失敗
		DialogManager.Instance.SetLabel("Yes", "No", "閉じる" );
		DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。\nもう一度お試しください。", (bool result) => {
			return;
		});
		
	}
	
	private void ImplOnCardCountCheck( string text ){
		ConnectDialog.Instance.CloseDialog ();
		
		Dictionary<string ,object> deserializedData = Json.Deserialize(text) as Dictionary<string, object>;
		// A reply that does not parse, or any non-null error value, shows the failure dialog and
		// ends the chain.
		if( deserializedData == null || deserializedData["error"] != null ){
			DialogManager.Instance.SetLabel("Yes", "No", "閉じる" );
			DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。\nもう一度お試しください。", (bool result) => {
				return;
			});
			return;
		}

		// A reply without error carries the count as a number in data.
		long cnt = (long) deserializedData["data"];
		MUser user = MUser.createLoadData ();
		int maxCnt = int.Parse (user.max_card_count);

		// For example, max_card_count 100 with a count of 100 goes on to the exchange. A count of
		// 101 shows the over-limit dialog, whose button loads CardBox.
		if (maxCnt >= cnt) {
						ConnectDialog.Instance.ShowDialog ();
						HttpApi.Instance.TreasureChangeCard (new HttpApi.connectCallback (ImplOnGetCard), TreasureBox.keepTreasureNode.mSeriesId, user.id, TreasureBox.keepTreasureNode.mCardId);

		} else {
			DialogManager.Instance.SetLabel("Yes", "No", "閉じる" );
			DialogManager.Instance.ShowSubmitDialog("カードの所持数が、最大数を超えています。\nカード枚数を最大数以下にしてください。", (bool result) => {
				Application.LoadLevel("CardBox");
				return;
			});
		}
	}
}
