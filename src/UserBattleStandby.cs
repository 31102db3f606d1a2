/*
 * Builds the standby screen shown before a user battle. On start it requests the player's deck
 * list and fills a numbered deck pull-down. It then shows the player's leader, deck cards and
 * summed cost, attack and defence beside the opponent's details and the chosen treasure. The
 * opponent and treasure are read from static nodes set by the user-select and treasure screens.
 * The deck choice travels through the pull-down label, whose leading digit picks the entry in
 * decks; ClickBattleStart serializes that entry, or the leader alone, into the static
 * playerBattleNode, which survives the load of the simulation scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ユーザ対戦_スタンバイ
/// </summary>
public class UserBattleStandby : MonoBehaviour {
	/// <summary>
	/// Empty object that Start recreates and the next Awake destroys; it outlives a scene load only
	/// when ImplOnCardCountCheck marks it before deck editing.
	/// </summary>
	public static GameObject flag;

	/// <summary>
	/// Carries the chosen deck or leader data and its sums into the simulation scene; because it is
	/// DontDestroyOnLoad, the next Awake of this screen must destroy it before Start makes a fresh
	/// one.
	/// </summary>
	public static UserBattleNode playerBattleNode;
	
	/// <summary>
	/// The answer's list. Its deck entries are kept in decks, in pull-down order, because
	/// ClickDeckChange and ClickBattleStart index them by the number prefixed to each item.
	/// </summary>
	private System.Collections.IList data;
	private System.Collections.IList decks = new System.Collections.ArrayList();
	/// <summary>
	/// The whole data entry that holds the leader card; ClickBattleStart serializes it as is when
	/// no deck is listed.
	/// </summary>
	private System.Collections.IDictionary leaderEntry;
	/// <summary>
	/// The leader card record and its card master stay set for the screen's life, and the leader's
	/// values are added into every deck sum.
	/// </summary>
	private System.Collections.IDictionary tUserLeaderCard;
	private System.Collections.IDictionary mLeaderCard;

	/// <summary>
	/// The player-side node in the scene; its UserBattleNode receives the shown cards and sums,
	/// separately from the static playerBattleNode.
	/// </summary>
	private GameObject cardNode;

	void Awake(){
		// Awake runs before Start, so the flag and battle node left from an earlier visit are
		// removed before their replacements are created.
		Destroy(flag);
		if (playerBattleNode != null) Destroy(playerBattleNode.gameObject);

		Application.LoadLevelAdditive("Footer");

		cardNode = GameObject.Find("BattleUserPlayerSideNode"); 
	}
	
	// Use this for initialization
	void Start () {
		flag = new GameObject();
		GameObject go = new GameObject("PlayerBattleNode");
		playerBattleNode = go.AddComponent<UserBattleNode>();
		DontDestroyOnLoad(playerBattleNode);
		// The connect dialog stays up until ImplOnLoadDeck closes it.
		ConnectDialog.Instance.ShowDialog();
		HttpApi.Instance.GetTUserDeckListWithLeader(ImplOnLoadDeck, "1");//デッキをとってきます
	}
	
	// Update is called once per frame
	void Update () {
	}
	/// <summary>
	/// デッキ一覧を受け取り、自分側と相手側の情報を画面に表示
	/// </summary>
	public void ImplOnLoadDeck(string text) {
		// Any exception while parsing or filling the UI, such as a missing key or card object,
		// ends in the error dialog that returns to UserBattleSelectUser.
		try{
			Sound.Instance.standbyBattleSound();
	        ConnectDialog.Instance.CloseDialog();
	        
	        var result = MiniJSON.Json.Deserialize(text) as Dictionary<string, System.Object>;
	        // A response that is not a JSON object is dropped quietly: the dialog is already
	        // closed and nothing is drawn.
	        if (result != null) {
		        int i = 1;
	        	GameObject DeckPullDown = GameObject.Find("DeckPullDown");			//デッキプルダウン
	        	UIPopupList uipl = DeckPullDown.GetComponent<UIPopupList>();
		        // data is either a list holding the leader and the decks, or a single leader-only
		        // object that the else branch handles; the as cast picks the branch.
		        data = result["data"] as System.Collections.IList;
				if(data != null){
					foreach (System.Collections.IDictionary datum in data) {
		        		// Entries are told apart by their keys: MUser entries are skipped, the
		        		// entry with TUserCard is the leader, and any other entry is taken as a
		        		// deck.
		        		if (datum.Contains("MUser")) {
		        			continue;
		        		} else if (datum.Contains("TUserCard")) {
		                    leaderEntry = datum;
		                    tUserLeaderCard = datum["TUserCard"] as System.Collections.IDictionary;         //ユーザーリーダーカード
		        			mLeaderCard = datum["MCard"] as System.Collections.IDictionary;

		        		} else {
			                System.Collections.IDictionary tUserDeck = datum["TUserDeck"] as System.Collections.IDictionary;    //ユーザーデッキ                
			                // An unnamed deck gets a name built from type and num: type "1" with
			                // num "2" gives 攻撃デッキ2, and any other type, e.g. "2" with num "3",
			                // gives 防御デッキ3.
			                string deck = string.IsNullOrEmpty((string)tUserDeck["name"]) ? (((string)tUserDeck["type"] == "1" ? "攻撃" : "防御") + "デッキ" + (string)tUserDeck["num"]) : (string)tUserDeck["name"];
			                // Items are numbered from 1 in arrival order, e.g. 1:攻撃デッキ2, and decks
			                // receives the entry at the same position, so the label number minus
			                // one stays the decks index.
			                uipl.items.Add(i + ":" + deck);
			                decks.Add(datum);

			                // A deck lacking any of TUserCard1 to TUserCard4 throws on the MCard
			                // lookup and ends in the catch block.
			                System.Collections.IDictionary tUserCard1 = datum["TUserCard1"] as System.Collections.IDictionary;  //ユーザーカード①
							System.Collections.IDictionary mCard1 = tUserCard1["MCard"] as System.Collections.IDictionary;  //カードマスタ

							System.Collections.IDictionary tUserCard2 = datum["TUserCard2"] as System.Collections.IDictionary;  //ユーザーカード②
							System.Collections.IDictionary mCard2 = tUserCard2["MCard"] as System.Collections.IDictionary;  //カードマスタ

							System.Collections.IDictionary tUserCard3 = datum["TUserCard3"] as System.Collections.IDictionary;  //ユーザーカード③
							System.Collections.IDictionary mCard3 = tUserCard3["MCard"] as System.Collections.IDictionary;  //カードマスタ

							System.Collections.IDictionary tUserCard4 = datum["TUserCard4"] as System.Collections.IDictionary;  //ユーザーカード④
							System.Collections.IDictionary mCard4 = tUserCard4["MCard"] as System.Collections.IDictionary;  //カードマスタ
			                i++;

			        	}
		        	}

					// The leader thumbnail is drawn after the loop because the leader entry may
					// appear at any position in the list.
					UI2DSprite thumb = cardNode.transform.FindChild("thumb").GetComponent<UI2DSprite>();
	        		if (mLeaderCard != null) {
						thumb.sprite2D = CardData.getThumbSprite((string) mLeaderCard["id"]);
	        		}

		        	UILabel uilabel = DeckPullDown.GetComponent<UILabel>();

	        		// Putting the first item in the label and calling ClickDeckChange fills the
	        		// player side as if the user had picked it; with no item, only the leader's
	        		// stats are shown.
	        		if (uipl.items.Count > 0) {
		        		uilabel.text = uipl.items[0];
		        		ClickDeckChange();
		        	} else {
		        		onlyLeaderCard();
		        	}

	        		// The opponent and treasure panels depend only on static nodes from other
	        		// screens, so both branches fill them after the player side.
	        		SetEnemyDetail();
					SetTreasure();

	        	} else {
	        		// In a leader-only response, data is one object holding TUserCard, so there is
	        		// no deck to choose and the change button is hidden.
	        		leaderEntry = result["data"] as System.Collections.IDictionary;
	        		tUserLeaderCard = leaderEntry["TUserCard"] as System.Collections.IDictionary;         //ユーザーリーダーカード
	        		mLeaderCard = tUserLeaderCard["MCard"] as System.Collections.IDictionary;

					UI2DSprite thumb = cardNode.transform.FindChild("thumb").GetComponent<UI2DSprite>();
	        		if (mLeaderCard != null) {
						thumb.sprite2D = CardData.getThumbSprite((string) mLeaderCard["id"]);
	        		}
	        		
	        		//デッキ変更ボタンを非表示
	        		GameObject btnDeckChange = GameObject.Find("ButtonSelectDeck");
	                btnDeckChange.SetActive(false);

	        		onlyLeaderCard();
					SetEnemyDetail();
					SetTreasure();
	        	}
	        }
		} catch (System.Exception) {
	        // The callback ignores the dialog's answer, so closing the dialog returns to the user
	        // selection screen.
	        DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
			DialogManager.Instance.ShowSubmitDialog("予期せぬエラーが発生しました。前画面へ戻ります。", (result) => {
				Application.LoadLevel("UserBattleSelectUser");
			});
		}
	}

	
	/// <summary>
	/// Reads the deck picked in the pull-down and sums its four cards with the leader. It stores
	/// the cards and sums on the player-side UserBattleNode and redraws the player panel.
	/// ImplOnLoadDeck calls it for the first deck, and SelectDeck calls it after a choice.
	/// </summary>
	public void ClickDeckChange() {
		GameObject DeckPullDown = GameObject.Find("DeckPullDown");				//デッキプルダウン
		UIPopupList uiPopupList = DeckPullDown.GetComponent<UIPopupList>();		//uiポップリスト
		// With no deck to map the label to, a notice is shown and the panel is left as it is.
		if(uiPopupList.items.Count<=0){
			DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
	        DialogManager.Instance.ShowSubmitDialog("変更するデッキがありません。",(result) => {});
			return ;
		}
		//プルダウンメニューで選択した番号を取得する
		UILabel uiLabel = DeckPullDown.GetComponent<UILabel>();							//ラベルコンポーネントを入れる
		// Only the first character is parsed: the label 2:防御デッキ1 gives 2, which selects decks[1].
		int index = int.Parse(uiLabel.text.Substring(0, 1));							//選択したテキスト番号

		// The label number minus one is the deck's position in decks.
		System.Collections.IDictionary datum = decks[index - 1] as System.Collections.IDictionary;	//プルダウンで選んだデッキ情報
		System.Collections.IDictionary tUserCard1 = datum["TUserCard1"] as System.Collections.IDictionary;  //ユーザーカード①
		System.Collections.IDictionary mCard1 = tUserCard1["MCard"] as System.Collections.IDictionary;  //カードマスタ

		System.Collections.IDictionary tUserCard2 = datum["TUserCard2"] as System.Collections.IDictionary;  //ユーザーカード②
		System.Collections.IDictionary mCard2 = tUserCard2["MCard"] as System.Collections.IDictionary;  	//カードマスタ

		System.Collections.IDictionary tUserCard3 = datum["TUserCard3"] as System.Collections.IDictionary;  //ユーザーカード③
		System.Collections.IDictionary mCard3 = tUserCard3["MCard"] as System.Collections.IDictionary;  	//カードマスタ

		System.Collections.IDictionary tUserCard4 = datum["TUserCard4"] as System.Collections.IDictionary;  //ユーザーカード④
		System.Collections.IDictionary mCard4 = tUserCard4["MCard"] as System.Collections.IDictionary;  	//カードマスタ
		MUser mUser = MUser.createLoadData();
		
		//プルダウンで選んだ物に合わせて数値代入　数値を変数に格納する
		int a;
		// Each stat is the sum of the four deck cards plus the leader card; a missing or
		// non-numeric value parses to 0 and adds nothing. Example: costs 3, 2, 4 and 1 with leader
		// 5 give sumCost 15.
		int sumCost = 0;
		int sumAttack = 0;
		int sumDefence = 0;
		int.TryParse((string)tUserCard1["d_cost"],out a);
		sumCost += a;
		int.TryParse((string)tUserCard2["d_cost"],out a);
		sumCost += a;
		int.TryParse((string)tUserCard3["d_cost"],out a);
		sumCost += a;
		int.TryParse((string)tUserCard4["d_cost"],out a);
		sumCost += a;
		int.TryParse((string)tUserLeaderCard["d_cost"],out a);
		sumCost += a;
		int.TryParse((string)tUserCard1["attack"],out a);
		sumAttack += a;
		int.TryParse((string)tUserCard2["attack"],out a);
		sumAttack += a;
		int.TryParse((string)tUserCard3["attack"],out a);
		sumAttack += a;
		int.TryParse((string)tUserCard4["attack"],out a);
		sumAttack += a;
		int.TryParse((string)tUserLeaderCard["attack"],out a);
		sumAttack += a;
		int.TryParse((string)tUserCard1["defence"],out a);
		sumDefence += a;
		int.TryParse((string)tUserCard2["defence"],out a);
		sumDefence += a;
		int.TryParse((string)tUserCard3["defence"],out a);
		sumDefence += a;
		int.TryParse((string)tUserCard4["defence"],out a);
		sumDefence += a;
		int.TryParse((string)tUserLeaderCard["defence"],out a);
		sumDefence += a;
		
		// ubn is the scene's player-side node, not the static playerBattleNode; ClickBattleStart
		// computes the sums again for that one.
		UserBattleNode ubn = cardNode.GetComponent<UserBattleNode>();
		UILabel exp = cardNode.transform.FindChild("exp").GetComponent<UILabel>();		//自分の経験値
		UILabel cost = cardNode.transform.FindChild("cost").GetComponent<UILabel>();	//自分のコスト
		UILabel level = cardNode.transform.FindChild("level").GetComponent<UILabel>();	//自分のレベル
		UILabel attack = cardNode.transform.FindChild("attack").GetComponent<UILabel>();	//自分の攻撃力
		UILabel defence = cardNode.transform.FindChild("defence").GetComponent<UILabel>();	//自分の防御力
		UILabel nickname = cardNode.transform.FindChild("nickname").GetComponent<UILabel>();	//自分の名前
		UI2DSprite zokuseiIconSprite = cardNode.transform.FindChild("attribute").GetComponent<UI2DSprite>();	//属性アイコン

		// tUserDeck stored here is what ImplOnCardCountCheck reads the deck num from before
		// opening the editor.
		ubn.tUserDeck = datum["TUserDeck"] as System.Collections.IDictionary;
		ubn.tUserCard1 = datum["TUserCard1"] as System.Collections.IDictionary;;
		ubn.mCard1 = tUserCard1["MCard"] as System.Collections.IDictionary;;
		ubn.tUserCard2 = datum["TUserCard2"] as System.Collections.IDictionary;;
		ubn.mCard2 = tUserCard2["MCard"] as System.Collections.IDictionary;;
		ubn.tUserCard3 = datum["TUserCard3"] as System.Collections.IDictionary;;
		ubn.mCard3 = tUserCard3["MCard"] as System.Collections.IDictionary;;
		ubn.tUserCard4 = datum["TUserCard4"] as System.Collections.IDictionary;;
		ubn.mCard4 = tUserCard4["MCard"] as System.Collections.IDictionary;;
		// tUserLeaderCard here is read from the deck entry's TUserLeaderCard key, while
		// mLeaderCard below comes from the screen's leader entry.
		ubn.tUserLeaderCard = datum["TUserLeaderCard"] as System.Collections.IDictionary;;
		ubn.mLeaderCard = tUserLeaderCard["MCard"] as System.Collections.IDictionary;
		ubn.sumCost = sumCost;
		ubn.sumAttack = sumAttack;
		ubn.sumDefence = sumDefence;
		
		//自分側のデッキ画面を更新
		UI2DSprite mytreasurethumb1 = cardNode.transform.FindChild("TreasureThumb1").GetComponent<UI2DSprite>();
		UI2DSprite mytreasurethumb2 = cardNode.transform.FindChild("TreasureThumb2").GetComponent<UI2DSprite>();
		UI2DSprite mytreasurethumb3 = cardNode.transform.FindChild("TreasureThumb3").GetComponent<UI2DSprite>();
		UI2DSprite mytreasurethumb4 = cardNode.transform.FindChild("TreasureThumb4").GetComponent<UI2DSprite>();
		UI2DSprite mytreasurethumb5 = cardNode.transform.FindChild("TreasureThumb5").GetComponent<UI2DSprite>();

		if (mLeaderCard != null) {
			mytreasurethumb1.sprite2D = CardData.getThumbSprite((string) mLeaderCard["id"]);
		} else {
			mytreasurethumb1.sprite2D = null;
		}

		if (mCard1 != null) {
			mytreasurethumb2.sprite2D = CardData.getThumbSprite((string) mCard1["id"]);
		} else {
			mytreasurethumb2.sprite2D = null;
		}

		if (mCard2 != null) {
			mytreasurethumb3.sprite2D = CardData.getThumbSprite((string) mCard2["id"]);
		} else {
			mytreasurethumb3.sprite2D = null;
		}

		if (mCard3 != null) {
			mytreasurethumb4.sprite2D = CardData.getThumbSprite((string) mCard3["id"]);
		} else {
			mytreasurethumb4.sprite2D = null;
		}

		if (mCard4 != null) {
			mytreasurethumb5.sprite2D = CardData.getThumbSprite((string) mCard4["id"]);
		} else {
			mytreasurethumb5.sprite2D = null;
		}

		// Experience, level and name come from MUser.createLoadData, not from the deck response.
		exp.text = "経験値:" + mUser.exp;
		cost.text = "コスト:" + sumCost;
		level.text = "Lv:" + mUser.level;
		attack.text = "攻撃力:" + sumAttack;
		defence.text = "防御力:" + sumDefence;
		nickname.text = "名前：" + mUser.nickname;
		
		//属性アイコン
		if(mLeaderCard["zokusei"].Equals("1")){
			zokuseiIconSprite.sprite2D = Resources.Load<Sprite>("Images/UserBattle/iconyuki");
		}else if(mLeaderCard["zokusei"].Equals("2")){
			zokuseiIconSprite.sprite2D = Resources.Load<Sprite>("Images/UserBattle/icontuki");
		}else if(mLeaderCard["zokusei"].Equals("3")){
			zokuseiIconSprite.sprite2D = Resources.Load<Sprite>("Images/UserBattle/iconhana");
		}
	}


	/// <summary>
	/// Leader-only counterpart of ClickDeckChange: the sums are the leader's own values and only
	/// slot 1 is redrawn, so TreasureThumb2 to 5 keep whatever they showed.
	/// </summary>
	private void  onlyLeaderCard(){
		MUser mUser = MUser.createLoadData();
		int a;
		int sumCost = 0;
		int sumAttack = 0;
		int sumDefence = 0;
		// TryParse leaves 0 for a missing or non-numeric value, so d_cost "4" gives sumCost 4 and
		// an absent attack adds 0.
		int.TryParse((string)tUserLeaderCard["d_cost"], out a);
		sumCost += a;
		int.TryParse((string)tUserLeaderCard["attack"], out a);
		sumAttack += a;
		int.TryParse((string)tUserLeaderCard["defence"], out a);
		sumDefence += a;
		
		UserBattleNode ubn = cardNode.GetComponent<UserBattleNode>();
		UILabel exp = cardNode.transform.FindChild("exp").GetComponent<UILabel>();		//自分の経験値
		UILabel cost = cardNode.transform.FindChild("cost").GetComponent<UILabel>();	//自分のコスト
		UILabel level = cardNode.transform.FindChild("level").GetComponent<UILabel>();	//自分のレベル
		UILabel attack = cardNode.transform.FindChild("attack").GetComponent<UILabel>();	//自分の攻撃力
		UILabel defence = cardNode.transform.FindChild("defence").GetComponent<UILabel>();	//自分の防御力
		UILabel nickname = cardNode.transform.FindChild("nickname").GetComponent<UILabel>();	//自分の名前
		UI2DSprite zokuseiIconSprite = cardNode.transform.FindChild("attribute").GetComponent<UI2DSprite>();	//属性アイコン
        ubn.tUserLeaderCard = tUserLeaderCard;
        ubn.mLeaderCard = mLeaderCard;
		ubn.sumCost = sumCost;
		ubn.sumAttack = sumAttack;
		ubn.sumDefence = sumDefence;

		UI2DSprite myleaderthumb = cardNode.transform.FindChild("TreasureThumb1").GetComponent<UI2DSprite>();
		if (mLeaderCard != null) {
			myleaderthumb.sprite2D = CardData.getThumbSprite((string) mLeaderCard["id"]);
		} else {
			myleaderthumb.sprite2D = null;
		}

		exp.text = "経験値:" + mUser.exp;
		cost.text = "コスト:" + sumCost;
		level.text = "Lv:" + mUser.level;
		attack.text = "攻撃力:" + sumAttack;
		defence.text = "防御力:" + sumDefence;
		nickname.text = "名前：" + mUser.nickname;
		
		//属性アイコン
		if(mLeaderCard["zokusei"].Equals("1")){
			zokuseiIconSprite.sprite2D = Resources.Load<Sprite>("Images/UserBattle/iconyuki");
		}else if(mLeaderCard["zokusei"].Equals("2")){
			zokuseiIconSprite.sprite2D = Resources.Load<Sprite>("Images/UserBattle/icontuki");
		}else if(mLeaderCard["zokusei"].Equals("3")){
			zokuseiIconSprite.sprite2D = Resources.Load<Sprite>("Images/UserBattle/iconhana");
		}
	}



	/// <summary>
	/// デッキプルダウン選択時のデッキ変更ボタン用処理
	/// </summary>
	public void SelectDeck() {
		GameObject DeckPullDown = GameObject.Find("DeckPullDown");			//デッキプルダウン
		UILabel uiLabel = DeckPullDown.GetComponent<UILabel>();				//uiラベル
		UIPopupList uiPopupList = DeckPullDown.GetComponent<UIPopupList>();	//uiポップリスト
		uiPopupList.value.Trim();
		// ClickDeckChange and ClickBattleStart read the deck number from this label, so the chosen
		// item must be copied into it first; Trim removes surrounding spaces so the digit stays
		// the first character.
		uiLabel.text = uiPopupList.value.Trim();							//ラベルのテキストをプルダウンで選んだ値に
		ClickDeckChange();
	}
	
	public void ClickDeckEdit() {

        // The card count is checked before deck editing; ImplOnCardCountCheck closes this dialog
        // and decides where to go.
        ConnectDialog.Instance.ShowDialog();
	    HttpApi.Instance.getTUserCardCount(ImplOnCardCountCheck);
	}
	/// <summary>
	/// 選択したデッキ情報を保存してシミュレーション画面へ遷移
	/// </summary>
	public void ClickBattleStart() {

		// At least 100 coins are needed; with 99, the notice is shown and nothing is stored or
		// loaded.
		MUser mUser = MUser.createLoadData();		//muserのコインの数チェック
		int userCoin = int.Parse(mUser.coin);
		if(userCoin < 100) {
			DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
	        DialogManager.Instance.ShowSubmitDialog("コインが足りません", (result) => {return;});
	        return;
	    }

		GameObject DeckPullDown = GameObject.Find("DeckPullDown");			//デッキプルダウン
		UIPopupList uiPopupList = null;
		// If the pull-down object or its popup list is missing, the call goes to the leader-only
		// branch.
		if(DeckPullDown != null){
			uiPopupList = DeckPullDown.GetComponent<UIPopupList>();			//uiポップリスト
		}

		if(uiPopupList != null && uiPopupList.items.Count > 0) {
			UILabel uiLabel = DeckPullDown.GetComponent<UILabel>();				//ラベルコンポーネントを入れる
			// Same mapping as ClickDeckChange: the leading digit minus one indexes decks.
			int index = int.Parse(uiLabel.text.Substring(0, 1));				//選択したテキスト番号
			System.Collections.IDictionary datum = decks[index - 1] as System.Collections.IDictionary;	//プルダウンで選んだデッキ情報
			
			//ここからステータス更新する値
			System.Collections.IDictionary tUserCard1 = datum["TUserCard1"] as System.Collections.IDictionary;
			System.Collections.IDictionary tUserCard2 = datum["TUserCard2"] as System.Collections.IDictionary;
			System.Collections.IDictionary tUserCard3 = datum["TUserCard3"] as System.Collections.IDictionary;
			System.Collections.IDictionary tUserCard4 = datum["TUserCard4"] as System.Collections.IDictionary;
			
			//プルダウンで選んだ物に合わせて数値代入　数値を変数に格納する
			int a;
			// The sums are computed again for the static playerBattleNode, using the same rule as
			// ClickDeckChange.
			int sumCost = 0;
			int sumAttack =0;
			int sumDefence = 0;
			int.TryParse((string)tUserCard1["d_cost"], out a);
			sumCost += a;
			int.TryParse((string)tUserCard2["d_cost"], out a);
			sumCost += a;
			int.TryParse((string)tUserCard3["d_cost"], out a);
			sumCost += a;
			int.TryParse((string)tUserCard4["d_cost"], out a);
			sumCost += a;
			int.TryParse((string)tUserLeaderCard["d_cost"], out a);
			sumCost += a;
			int.TryParse((string)tUserCard1["attack"], out a);
			sumAttack += a;
			int.TryParse((string)tUserCard2["attack"], out a);
			sumAttack += a;
			int.TryParse((string)tUserCard3["attack"], out a);
			sumAttack += a;
			int.TryParse((string)tUserCard4["attack"], out a);
			sumAttack += a;
			int.TryParse((string)tUserLeaderCard["attack"], out a);
			sumAttack += a;
			int.TryParse((string)tUserCard1["defence"], out a);
			sumDefence += a;
			int.TryParse((string)tUserCard2["defence"], out a);
			sumDefence += a;
			int.TryParse((string)tUserCard3["defence"], out a);
			sumDefence += a;
			int.TryParse((string)tUserCard4["defence"], out a);
			sumDefence += a;
			int.TryParse((string)tUserLeaderCard["defence"], out a);
			sumDefence += a;
			// The leader record is added to the deck entry under TUserCard so mDetail carries the
			// deck and leader together; IDictionary.Add throws if the key exists, and deck entries
			// arrive without it because ImplOnLoadDeck routes any entry with TUserCard to the
			// leader.
			datum.Add ("TUserCard", tUserLeaderCard);  //リーダーカードをデータにぶちこむ
			playerBattleNode.mDetail = MiniJSON.Json.Serialize (datum);
			playerBattleNode.sumCost = sumCost;
			playerBattleNode.sumAttack = sumAttack;
			playerBattleNode.sumDefence = sumDefence;

		} else{
			int sumCost = 0;
			int sumAttack = 0;
			int sumDefence = 0;
			int a;
			int.TryParse((string)tUserLeaderCard["d_cost"], out a);
			sumCost += a;
			int.TryParse((string)tUserLeaderCard["attack"], out a);
			sumAttack += a;
			int.TryParse((string)tUserLeaderCard["defence"], out a);
			sumDefence += a;

			// In a leader-only start, mDetail is the leader entry as received and the sums are the
			// leader's own values.
			playerBattleNode.mDetail = MiniJSON.Json.Serialize (leaderEntry);
			playerBattleNode.sumCost = sumCost; 
			playerBattleNode.sumAttack = sumAttack; 
			playerBattleNode.sumDefence = sumDefence;
		}
		
		Application.LoadLevel("UserBattleSimulation");
	}
	public void ClickReselectTreasure() {
		Application.LoadLevel("TreasureBoxNext");
	}
	public void ClickResearch() {
		Application.LoadLevel("UserBattleSelectUser");
	}
	/// <summary>
	/// Fills the opponent panel from UserBattleSelectUser.keepUserBattleNode: its mDetail JSON
	/// gives MUser and the cards, and its sums are copied as they are. The opponent's defence is
	/// always shown as ???.
	/// </summary>
	private void SetEnemyDetail() {
		GameObject enemyCardNode = GameObject.Find("BattleUserEnemySideNode");
		UserBattleNode ubn = enemyCardNode.GetComponent<UserBattleNode>();

		UI2DSprite leaderthumb = enemyCardNode.transform.FindChild("thumb").GetComponent<UI2DSprite>();
		UILabel exp = enemyCardNode.transform.FindChild("exp").GetComponent<UILabel>();			//相手の経験値
		UILabel cost = enemyCardNode.transform.FindChild("cost").GetComponent<UILabel>();		//相手のコスト
		UILabel level = enemyCardNode.transform.FindChild("level").GetComponent<UILabel>();		//相手のレベル
		UILabel attack = enemyCardNode.transform.FindChild("attack").GetComponent<UILabel>();	//相手の攻撃力
		UILabel defence = enemyCardNode.transform.FindChild("defence").GetComponent<UILabel>();	//相手の防御力
		UILabel nickname = enemyCardNode.transform.FindChild("nickname").GetComponent<UILabel>();			//相手の名前
		UI2DSprite zokuseiIconSprite = enemyCardNode.transform.FindChild("attribute").GetComponent<UI2DSprite>();	//属性アイコン

		System.Collections.IDictionary result = MiniJSON.Json.Deserialize(UserBattleSelectUser.keepUserBattleNode.mDetail) as System.Collections.IDictionary;

		System.Collections.IDictionary mUser = result["MUser"] as System.Collections.IDictionary;
		System.Collections.IDictionary tUserLeaderCard,  mLeaderCard;
		// A TUserCard key marks a leader-only opponent; otherwise the entry is a deck with four
		// cards and a TUserLeaderCard, and the deck fields are copied onto the enemy-side node.
		if(result.Contains ("TUserCard")){
	        tUserLeaderCard = result ["TUserCard"] as System.Collections.IDictionary;			//ユーザーリーダーカード
	        mLeaderCard = tUserLeaderCard["MCard"] as System.Collections.IDictionary;
		} else {
			System.Collections.IDictionary tUserDeck = result ["TUserDeck"] as System.Collections.IDictionary; //ユーザーデッキ
			System.Collections.IDictionary tUserCard1 = result ["TUserCard1"] as System.Collections.IDictionary; //ユーザーカード①
			System.Collections.IDictionary mCard1 = tUserCard1 ["MCard"] as System.Collections.IDictionary; //カードマスタ
			System.Collections.IDictionary tUserCard2 = result ["TUserCard2"] as System.Collections.IDictionary; //ユーザーカード②
			System.Collections.IDictionary mCard2 = tUserCard2 ["MCard"] as System.Collections.IDictionary; //カードマスタ
			System.Collections.IDictionary tUserCard3 = result ["TUserCard3"] as System.Collections.IDictionary; //ユーザーカード③
			System.Collections.IDictionary mCard3 = tUserCard3 ["MCard"] as System.Collections.IDictionary; //カードマスタ
			System.Collections.IDictionary tUserCard4 = result ["TUserCard4"] as System.Collections.IDictionary; //ユーザーカード④
			System.Collections.IDictionary mCard4 = tUserCard4 ["MCard"] as System.Collections.IDictionary; //カードマスタ
			 tUserLeaderCard = result["TUserLeaderCard"] as System.Collections.IDictionary;			//ユーザーリーダーカード
	        mLeaderCard = tUserLeaderCard["MCard"] as System.Collections.IDictionary;
				ubn.tUserDeck = tUserDeck;
				ubn.tUserCard1 = tUserCard1;
				ubn.mCard1 = mCard1;
				ubn.tUserCard2 = tUserCard2;
				ubn.mCard2 = mCard2;
				ubn.tUserCard3 = tUserCard3;
				ubn.mCard3 = mCard3;
				ubn.tUserCard4 = tUserCard4;
				ubn.mCard4 = mCard4;
		}
        ubn.tUserLeaderCard = tUserLeaderCard;
        ubn.mLeaderCard = mLeaderCard;
		ubn.mUser = mUser;
		ubn.sumCost =UserBattleSelectUser.keepUserBattleNode.sumCost;
		ubn.sumAttack =UserBattleSelectUser.keepUserBattleNode.sumAttack;
		ubn.sumDefence =UserBattleSelectUser.keepUserBattleNode.sumDefence;
		leaderthumb.sprite2D = CardData.getThumbSprite ((string)ubn.mLeaderCard["id"]);
		exp.text = "経験値:" + (string)ubn.mUser["exp"];
		cost.text = "コスト:" + ubn.sumCost;
		level.text = "Lv:" + (string)ubn.mUser["level"];
		attack.text = "攻撃力:" + ubn.sumAttack;
		defence.text = "防御力:???";
		nickname.text = "名前：" + (string)ubn.mUser["nickname"];
		
		//属性アイコン
		if(ubn.mLeaderCard["zokusei"].Equals("1")){
			zokuseiIconSprite.sprite2D = Resources.Load<Sprite>("Images/UserBattle/iconyuki");
		}else if(ubn.mLeaderCard["zokusei"].Equals("2")){
			zokuseiIconSprite.sprite2D = Resources.Load<Sprite>("Images/UserBattle/icontuki");
		}else if(ubn.mLeaderCard["zokusei"].Equals("3")){
			zokuseiIconSprite.sprite2D = Resources.Load<Sprite>("Images/UserBattle/iconhana");
		}
	}
	/// <summary>
	/// 選択された花札情報を画面に表示
	/// </summary>
	private void SetTreasure(){
		// The treasure record comes from the node kept by TreasureBoxNext, while the series name
		// prefix comes from the node kept by TreasureBox; both screens must have set them before
		// this runs.
		TreasureNode treasureNode = TreasureBoxNext.keepSelectTreasureNode;
		var datum = MiniJSON.Json.Deserialize(treasureNode.GetComponent<TreasureNode>().mDetailText) as Dictionary<string, System.Object>;
		System.Collections.IDictionary mTreasure = datum["MTreasure"] as System.Collections.IDictionary;
		UI2DSprite treasurethumb = GameObject.Find ("TreasureThumb").GetComponent<UI2DSprite>();
		UILabel treasurename = GameObject.Find ("TreasureName").GetComponent<UILabel>();
		TreasureNode keepTreasureNode = TreasureBox.keepTreasureNode;
		treasurename.text = keepTreasureNode.mSeriesName + (string)mTreasure["name"];
		
		// zokusei and num go through int.Parse, so a non-numeric value throws, and inside
		// ImplOnLoadDeck that shows the error dialog.
		treasurethumb.sprite2D = TreasureData.getThumbSprite((string)mTreasure["m_series_id"],int.Parse((string)mTreasure["zokusei"]),int.Parse((string)mTreasure["num"]));
	}
	private void ImplOnCardCountCheck(string text) {
		ConnectDialog.Instance.CloseDialog();
		var result = MiniJSON.Json.Deserialize(text) as Dictionary<string, System.Object>;
		// A response that fails to parse or carries a non-null error shows a retry notice and
		// stays on this screen.
		if (result == null || result["error"] != null) {
			DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
			DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。\nもう一度お試しください。", (dialogResult) => {});
			return;
		}
		// MiniJSON yields whole numbers as long, hence the cast.
		long cardCount = (long)result["data"];
		int max_card_count = int.Parse(PlayerPrefs.GetString("muser_max_card_count"));
	    // Editing is allowed while the count is within the limit: with a limit of 100, a count of
	    // 100 passes, and 101 goes to CardBox after the notice.
	    if (max_card_count >= cardCount) {
	    	// flag survives the load into the editor and is destroyed by Awake when this screen is
	    	// entered again.
	    	DontDestroyOnLoad(flag);		//flagを継続させる
			GameObject UserNode = GameObject.Find("BattleUserPlayerSideNode");
	    	UserBattleNode ubn = UserNode.GetComponent<UserBattleNode>();
			PlayerPrefs.SetInt ("DeckEditKind", 1);
        	int num = 1;
	        GameObject DeckPullDown = GameObject.Find("DeckPullDown");			//デッキプルダウン
	    	UIPopupList uiPopupList = DeckPullDown.GetComponent<UIPopupList>();	//プルダウンリスト
	    	// num comes from the deck last shown by ClickDeckChange; with no listed deck, the
	    	// editor gets deck 1.
	    	if(uiPopupList.items.Count > 0){
	        	num = int.Parse( (string)ubn.tUserDeck["num"]);
	    	}
			PlayerPrefs.SetInt ("DeckEditNum", num);
			Application.LoadLevel ("DeckEditDetail");
	    } else {
	        DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
	        DialogManager.Instance.ShowSubmitDialog("カードの所持数が、最大数を超えています。\nカード枚数を最大数以下にしてください。", (dialogResult) => {
				Application.LoadLevel ("CardBox");
			});
	    }
	}
}
