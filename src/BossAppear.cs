/*
 * Boss-encounter screen: Awake requests the quest's boss info, and its reply fills the boss
 * sprite, names and HP cost, then always moves to the second view, which requests the user's decks
 * and leader card. The deck reply fills the pulldown with numbered items and the decks list.
 * ClickDeckChange, or onlyLeaderCard when no deck exists, totals the chosen cards onto the
 * UserBattleNode under BattleUserPlayerSideNode. The battle and friend-call buttons read that
 * node's deck number and deduct the HP cost before leaving, and deck edit first checks the card
 * count against the stored maximum.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BossAppear : MonoBehaviour {

    /// <summary>
    /// A new empty object each Awake; only the deck-edit path marks it to survive scene loads.
    /// </summary>
    public static GameObject flag;
	private string quest_id;
	private int boss_id;
	GameObject secondView;
	IList data;
	/// <summary>
	/// Deck entries in reply order; position N-1 matches pulldown item N because both are appended
	/// together.
	/// </summary>
	IList decks = new ArrayList();
	/// <summary>
	/// Leader card entries, taken from the reply entry holding TUserCard; they stay null until the
	/// deck reply arrives, and ClickDeckChange and onlyLeaderCard read them.
	/// </summary>
	IDictionary tUserLeaderCard;
    IDictionary mLeaderCard;
    GameObject cardNode;
	/// <summary>
	/// HP spent per boss battle, from MQuest.boss_battle_consume_hp; stays 0 if the boss reply
	/// carries no MQuest.
	/// </summary>
	int consumehp_forBoss;
	
	//ボスの名前
	UILabel bossName1;
	UILabel bossName2;



	void Awake(){
        flag = new GameObject();
		Application.LoadLevelAdditive("Footer");
		// Quest id chosen before this scene; it is sent with the boss info request.
		quest_id = PlayerPrefs.GetString("PlayQuestId");
        cardNode = GameObject.Find("BattleUserPlayerSideNode");
		// Cached before it is deactivated below, since GameObject.Find does not return inactive
		// objects.
		secondView = GameObject.Find("SecondView");
		bossName1 = GameObject.Find("bossName").GetComponent<UILabel>();
		bossName2 = GameObject.Find("secondbossName").GetComponent<UILabel>();
		
		secondView.SetActive(false);//セカンドビューを最初は表示しない。
		
		Sound.Instance.startMainSound();
		
		//boss情報
		ConnectDialog.Instance.ShowDialog();
		HttpApi.Instance.getBossInfo(new HttpApi.connectCallback(bossInfoGet),quest_id);
		
		//仲間呼び更新
		PlayerPrefs.SetString("BossBattleFriendCardId",string.Empty);
		PlayerPrefs.SetInt("BossBattleFriendCardAttack",0);
		PlayerPrefs.SetInt("BossBattleFriendCardDeffence",0);
	}
	
	// Update is called once per frame
	void Update () {
	}
	//ボス情報を読みに行った後
	private void bossInfoGet(string callback){
		ConnectDialog.Instance.CloseDialog();
		Dictionary<string, object> dic = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		// When the reply, its data, MQuest or MBoss is null, boss_id and the cost keep their
		// previous values (0 on first load), but the second view still opens.
		if(dic != null){
			IDictionary res = dic["data"] as IDictionary;
			if(res != null){
				IDictionary quest_data = (IDictionary)res["MQuest"];
				IDictionary boss_data    = (IDictionary)res["MBoss"];
				if(quest_data != null){
					// Values go through ToString before parsing, so a numeric or a string JSON
					// value both work.
					consumehp_forBoss = int.Parse(quest_data["boss_battle_consume_hp"].ToString());
				}
				if(boss_data != null){
					boss_id = int.Parse(boss_data["id"].ToString());
					
					//ボスの画像をセットする。
					GameObject.Find("boss").GetComponent<UI2DSprite>().sprite2D = MBossData.getSprite(boss_id);
					bossName1.text = boss_data["name"].ToString();
					bossName2.text = boss_data["name"].ToString();
				}
			}
		}
		
		gotoSecondView();
	}
	
	
	public void gotoSecondView(){
		
		// FirstView is found while still active; after deactivation GameObject.Find would no
		// longer return it.
		GameObject.Find("FirstView").SetActive(false);
		secondView.SetActive(true);
		
		//ボスの画像をセットする。
		GameObject.Find("bossSecondView").GetComponent<UI2DSprite>().sprite2D = MBossData.getSprite(boss_id);
		
		
		
		ConnectDialog.Instance.ShowDialog();
		// The reply is handled by ImplOnLoadDeck, which closes this dialog.
		HttpApi.Instance.GetTUserDeckListWithLeader(new HttpApi.connectCallback(ImplOnLoadDeck), "1");
	}
	
	public void ImplOnLoadDeck(string text)
    {
		ConnectDialog.Instance.CloseDialog();

        Dictionary<string, object> dict = MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;

        // Pulldown numbering starts at 1 and counts only deck entries, skipping the MUser and
        // leader entries.
        int DECKNUMBER = 1;

        if (dict != null) {
            IList data = dict["data"] as IList;
			// The full list, including the MUser and leader card entries; its decks are kept in
			// decks for lookup by deck number.
			this.data = dict["data"] as IList;

			GameObject popup = GameObject.Find("DeckPullDown");
			UIPopupList deckList = popup.GetComponent<UIPopupList>();

			// Entries are told apart by key: MUser is ignored, TUserCard marks the leader, and
			// anything else must hold TUserDeck.
			foreach (IDictionary deckData in data) {

                // MUser はいらないでしょ。
                if (deckData.Contains("MUser"))
                {

                }
                else if (deckData.Contains("TUserCard"))
                {
					tUserLeaderCard = deckData["TUserCard"] as IDictionary;
					mLeaderCard = deckData["MCard"] as IDictionary;

                }
                else
                {

					
					IDictionary tUserDeck = deckData["TUserDeck"] as IDictionary;

					// An empty or null name falls back to type and number, e.g. type 2, num 3
					// gives 防御デッキ3; type 1 gives 攻撃 instead.
					string itemName = string.IsNullOrEmpty((string)tUserDeck["name"] ) ? ((string)tUserDeck["type"] == "1" ? "攻撃":"防御") + "デッキ" + (string)tUserDeck["num"] : (string)tUserDeck["name"];

					// Items and decks are appended and not cleared in this class, which keeps item
					// N at decks[N-1].
					deckList.items.Add("" + DECKNUMBER + ":" + itemName);
					decks.Add(deckData);

                  
					DECKNUMBER++;


                }

            }

            {
                // The leader thumbnail is set once here and stays unchanged if no leader entry
                // came back.
                UI2DSprite thumb = cardNode.transform.FindChild("thumb").GetComponent<UI2DSprite>();;

                if (mLeaderCard != null)
                {
                    thumb.sprite2D = CardData.getThumbSprite((string)mLeaderCard["id"]);
                }

            }
            

            UILabel deckLabel = popup.GetComponent<UILabel>();
			
			// With decks, the first item is shown and applied at once; with none, only the
			// leader's stats are shown.
			if(deckList.items.Count >0){
			
				deckLabel.text = deckList.items[0];
				ClickDeckChange();
			}else{
				onlyLeaderCard();
				
			}
        }

    }
	
	//デッキが決定されたらの処理
    public void ClickDeckChange()
    {
		GameObject popup = GameObject.Find("DeckPullDown");
		UIPopupList list = popup.GetComponent<UIPopupList>();
		
		if (list.items.Count <= 0)
		{
			DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
			DialogManager.Instance.ShowSubmitDialog(
				"変更するデッキがありません。",(bool result) => { });

		}
		else
		{

			UILabel label = popup.GetComponent<UILabel>();
			// Only the label's first character is read as the deck number, e.g. "2:攻撃デッキ2" selects
			// decks[1].
			int deckNum = int.Parse(label.text.Substring(0,1));

			// The pulldown number is used as a 1-based index into decks, wherever the MUser and
			// leader entries come in the reply.
			IDictionary deckData = decks[deckNum - 1] as IDictionary;

			// このインデックスは 0 からではないのね。
			IDictionary tUserCard1 = (IDictionary)deckData["TUserCard1"];
			// Each deck must hold TUserCard1 to TUserCard4 with an MCard key; a null MCard clears
			// that slot's thumbnail below.
			IDictionary mCard1 = (IDictionary)tUserCard1["MCard"];

			IDictionary tUserCard2 = (IDictionary)deckData["TUserCard2"];
			IDictionary mCard2 = (IDictionary)tUserCard2["MCard"];


			IDictionary tUserCard3 = (IDictionary)deckData["TUserCard3"];
			IDictionary mCard3 = (IDictionary)tUserCard3["MCard"];


			IDictionary tUserCard4 = (IDictionary)deckData["TUserCard4"];
			IDictionary mCard4 = (IDictionary)tUserCard4["MCard"];
			// ここまで

			MUser user = MUser.createLoadData();

			// TryParse leaves iWork at 0 when a value is missing or not a number, so such a stat
			// adds nothing.
			int iWork;

			// 合計
			int sumCost = 0;
            int sumAttack = 0;
            int sumDefence = 0;

			// カード1
			int.TryParse((string)tUserCard1["d_cost"], out iWork);
			sumCost += iWork;
			int.TryParse((string)tUserCard1["attack"], out iWork);
            sumAttack += iWork;
			int.TryParse((string)tUserCard1["defence"], out iWork);
			sumDefence += iWork;

			// カード2
			int.TryParse((string)tUserCard2["d_cost"], out iWork);
			sumCost += iWork;
			int.TryParse((string)tUserCard2["attack"], out iWork);
			sumAttack += iWork;
			int.TryParse((string)tUserCard2["defence"], out iWork);
			sumDefence += iWork;

			// カード3
			int.TryParse((string)tUserCard3["d_cost"], out iWork);
			sumCost += iWork;
			int.TryParse((string)tUserCard3["attack"], out iWork);
            sumAttack += iWork;
			int.TryParse((string)tUserCard3["defence"], out iWork);
			sumDefence += iWork;

			// カード4
			int.TryParse((string)tUserCard4["d_cost"], out iWork);
			sumCost += iWork;
			int.TryParse((string)tUserCard4["attack"], out iWork);
			sumAttack += iWork;
			int.TryParse((string)tUserCard4["defence"], out iWork);
			sumDefence += iWork;

			// リーダーカード
			int.TryParse((string)tUserLeaderCard["d_cost"], out iWork);
			// The leader's stats come from the separate leader entry, not from the deck; e.g. card
			// costs 3, 4, 5, 2 and leader 6 give a cost of 20.
			sumCost += iWork;
			int.TryParse((string)tUserLeaderCard["attack"], out iWork);
            sumAttack += iWork;
			int.TryParse((string)tUserLeaderCard["defence"], out iWork);
			sumDefence += iWork;

			{
				UserBattleNode node = cardNode.GetComponent<UserBattleNode>();

				UILabel ex = cardNode.transform.FindChild("exp").GetComponent<UILabel>();
				UILabel cost = cardNode.transform.FindChild("cost").GetComponent<UILabel>();
				UILabel level = cardNode.transform.FindChild("level").GetComponent<UILabel>();
				UILabel attack = cardNode.transform.FindChild("attack").GetComponent<UILabel>();
				UILabel defence = cardNode.transform.FindChild("defence").GetComponent<UILabel>();
				UILabel nickname = cardNode.transform.FindChild("nickname").GetComponent<UILabel>();

				UI2DSprite attribute = cardNode.transform.FindChild("attribute").GetComponent<UI2DSprite>();





				// The node keeps the chosen deck's data for the battle, friend-call and edit
				// buttons, which read tUserDeck.num from it.
				node.tUserDeck = (IDictionary)deckData["TUserDeck"];

				node.tUserCard1 = (IDictionary)deckData["TUserCard1"];
				node.mCard1 = (IDictionary)tUserCard1["MCard"];
				node.tUserCard2 = (IDictionary)deckData["TUserCard2"];
				node.mCard2 = (IDictionary)tUserCard2["MCard"];
				
				node.tUserCard3 = (IDictionary)deckData["TUserCard3"];
				node.mCard3 = (IDictionary)tUserCard3["MCard"];
				
                node.tUserCard4 = (IDictionary)deckData["TUserCard4"];
				node.mCard4 = (IDictionary)tUserCard4["MCard"];

                // This leader entry is read from the deck's own TUserLeaderCard key, while the
                // MCard and sums beside it come from the leader entry in the reply.
                node.tUserLeaderCard = (IDictionary)deckData["TUserLeaderCard"];
                node.mLeaderCard = (IDictionary)tUserLeaderCard["MCard"];

				node.sumCost = sumCost;
				node.sumAttack = sumAttack;
				node.sumDefence = sumDefence;


				// Treasure thumbnails 2 to 5 show cards 1 to 4.
				UI2DSprite thumb1 = cardNode.transform.FindChild("TreasureThumb2").GetComponent<UI2DSprite>();
				UI2DSprite thumb2 = cardNode.transform.FindChild("TreasureThumb3").GetComponent<UI2DSprite>();
				UI2DSprite thumb3 = cardNode.transform.FindChild("TreasureThumb4").GetComponent<UI2DSprite>();
				UI2DSprite thumb4 = cardNode.transform.FindChild("TreasureThumb5").GetComponent<UI2DSprite>();


				if (mCard1 != null)
				{
					thumb1.sprite2D = CardData.getThumbSprite((string)mCard1["id"]);
				}else{
					thumb1.sprite2D = null;
				}

				if (mCard2 != null)
				{
					thumb2.sprite2D = CardData.getThumbSprite((string)mCard2["id"]);
				}else{
					thumb2.sprite2D = null;
				}

				if (mCard3 != null)
				{
					thumb3.sprite2D = CardData.getThumbSprite((string)mCard3["id"]);
				}else{
					thumb3.sprite2D = null;
				}

				if (mCard4 != null)
				{
					thumb4.sprite2D = CardData.getThumbSprite((string)mCard4["id"]);
				}else{
					thumb4.sprite2D = null;
				}

				// Experience, level and nickname come from the stored user; cost, attack and
				// defence are the deck totals.
				ex.text = "経験値:" + user.exp;
				cost.text = "コスト:" + sumCost;
				level.text = "Lv:" + user.level;
				attack.text = "攻撃力:" + sumAttack;
				defence.text = "防御力:" + sumDefence;
				nickname.text = "ニックネーム：" + user.nickname;

				// zokusei must equal the string 1, 2 or 3 to set an icon; any other value keeps
				// the previous sprite.
				if (mLeaderCard["zokusei"].Equals("1"))
				{
					attribute.sprite2D = Resources.Load<Sprite>("Images/UserBattle/iconyuki");
				}else if (mLeaderCard["zokusei"].Equals("2"))
				{
					attribute.sprite2D = Resources.Load<Sprite>("Images/UserBattle/icontuki");
				}else if (mLeaderCard["zokusei"].Equals("3"))
				{
					attribute.sprite2D = Resources.Load<Sprite>("Images/UserBattle/iconhana");
				}
			}


		}
	}

	private void onlyLeaderCard(){
		
		// Same display as ClickDeckChange for a user without decks: the totals hold only the
		// leader's stats, and the node's deck and card fields are left as they were.
		MUser user = MUser.createLoadData();
		int iWork;
		
		// 合計
		int sumCost = 0;
        int sumAttack = 0;
        int sumDefence = 0;
		
		
		// リーダーカード
		int.TryParse((string)tUserLeaderCard["d_cost"], out iWork);
		sumCost += iWork;
		int.TryParse((string)tUserLeaderCard["attack"], out iWork);
        sumAttack += iWork;
		int.TryParse((string)tUserLeaderCard["defence"], out iWork);
		sumDefence += iWork;
		
		UserBattleNode node = cardNode.GetComponent<UserBattleNode>();
		
		UILabel ex = cardNode.transform.FindChild("exp").GetComponent<UILabel>();
		UILabel cost = cardNode.transform.FindChild("cost").GetComponent<UILabel>();
		UILabel level = cardNode.transform.FindChild("level").GetComponent<UILabel>();
		UILabel attack = cardNode.transform.FindChild("attack").GetComponent<UILabel>();
		UILabel defence = cardNode.transform.FindChild("defence").GetComponent<UILabel>();
		UILabel nickname = cardNode.transform.FindChild("nickname").GetComponent<UILabel>();
		UI2DSprite attribute = cardNode.transform.FindChild("attribute").GetComponent<UI2DSprite>();

        node.tUserLeaderCard = tUserLeaderCard;
        node.mLeaderCard = mLeaderCard;
		node.sumCost = sumCost;
		node.sumAttack = sumAttack;
		node.sumDefence = sumDefence;
					
		ex.text = "経験値:" + user.exp;
		cost.text = "コスト:" + sumCost;
		level.text = "Lv:" + user.level;
		attack.text = "攻撃力:" + sumAttack;
		defence.text = "防御力:" + sumDefence;
		nickname.text = "ニックネーム：" + user.nickname;
		
		if (mLeaderCard["zokusei"].Equals("1"))
		{
			attribute.sprite2D = Resources.Load<Sprite>("Images/UserBattle/iconyuki");
		}else if (mLeaderCard["zokusei"].Equals("2"))
		{
			attribute.sprite2D = Resources.Load<Sprite>("Images/UserBattle/icontuki");
		}else if (mLeaderCard["zokusei"].Equals("3"))
		{
			attribute.sprite2D = Resources.Load<Sprite>("Images/UserBattle/iconhana");
		}
	}

	//ユーザバトルで選択したデッキを変更した時の処理
	public void SelectDeck(){

		GameObject popup = GameObject.Find("DeckPullDown");

		UILabel deckLabel = popup.GetComponent<UILabel>();
		UIPopupList deckList = popup.GetComponent<UIPopupList>();
		
		
		//どのデッキになったのか判定

		
		deckList.value.Trim();
		// Only the label changes here; the node's deck data changes when ClickDeckChange runs,
		// which reads the label's first character.
		deckLabel.text = deckList.value.Trim();
    }

    // 編集ボタンが押されたら

    public void ClickDeckEdit()
    {
		// The card count reply is checked in ImplOnCardCountCheck before deck edit opens.
		ConnectDialog.Instance.ShowDialog();
			HttpApi.Instance.getTUserCardCount(new HttpApi.connectCallback(ImplOnCardCountCheck));

	}
	
	
	//ボスバトルスタート
	public void bossBattleClick(){
		//デッキを選択してシーン遷移	
		
		GameObject cardNode = GameObject.Find("BattleUserPlayerSideNode");
		UserBattleNode node = cardNode.GetComponent<UserBattleNode>();
		
		// Without decks the battle uses deck number 1; otherwise the number is the deck's own num
		// field, not its pulldown position.
		int deckNum = 1;
		
		GameObject popup = GameObject.Find("DeckPullDown");
		UIPopupList deckList = popup.GetComponent<UIPopupList>();
		
		if(deckList.items.Count >0){
			deckNum = int.Parse((string)node.tUserDeck["num"]);
		}
		
		
		PlayerPrefs.SetInt("BossBattleDeck",deckNum);
		
		
		//HP分を消す処理
		int nowHP = int.Parse(PlayerPrefs.GetString("NOW_HP"));
		nowHP -= consumehp_forBoss;
		PlayerPrefs.SetString("NOW_HP",nowHP.ToString());
		
		
		Application.LoadLevel("BossBattle");
	}

	public void friendCallClick(){
		//デッキを選択してシーン遷移	
		
		GameObject cardNode = GameObject.Find("BattleUserPlayerSideNode");
		UserBattleNode node = cardNode.GetComponent<UserBattleNode>();
		
		// Same deck choice and HP deduction as bossBattleClick, but the cost is paid before a
		// friend is picked in FriendListForBattle.
		int deckNum = 1;
		
		GameObject popup = GameObject.Find("DeckPullDown");
		UIPopupList deckList = popup.GetComponent<UIPopupList>();
		
		if(deckList.items.Count >0){
			deckNum = int.Parse((string)node.tUserDeck["num"]);
		}
		
		
		PlayerPrefs.SetInt("BossBattleDeck",deckNum);
		
		
		//HP分を消す処理
		int nowHP = int.Parse(PlayerPrefs.GetString("NOW_HP"));
		nowHP -= consumehp_forBoss;
		PlayerPrefs.SetString("NOW_HP",nowHP.ToString());
		
		
		
		Application.LoadLevel("FriendListForBattle");
	}
	
	
	
	private void ImplOnCardCountCheck(string text){
		
		ConnectDialog.Instance.CloseDialog();
		
		Dictionary<string, object> dict = MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;
		// A missing reply or a non-null error shows a retry message and stays on this screen.
		if (dict == null || dict["error"] != null) {
			DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
			DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。\nもう一度お試しください。", (bool result) => { });
			return;
		}
		
		// MiniJSON yields whole numbers as long, so the count is unboxed as long.
		long cardCount = (long)dict["data"];
		
		
		int maxCardCount = int.Parse(PlayerPrefs.GetString("muser_max_card_count"));
		// Editing is allowed while the count is at or below the maximum, e.g. 100 of 100 passes,
		// 101 shows the over-limit dialog.
		if(maxCardCount >= cardCount){
			
			// Keeps flag alive through the scene change to DeckEditDetail.
			Object.DontDestroyOnLoad(flag);       
			
			GameObject cardNode = GameObject.Find("BattleUserPlayerSideNode");
			UserBattleNode node = cardNode.GetComponent<UserBattleNode>();
			
			
			// Stores edit kind 1, the deck number and BossAppear as the return scene before
			// DeckEditDetail loads.
			PlayerPrefs.SetInt("DeckEditKind",1);
			
			int deckNum = 1;
			
			GameObject popup = GameObject.Find("DeckPullDown");
			UIPopupList deckList = popup.GetComponent<UIPopupList>();
			
			if(deckList.items.Count >0){
				deckNum = int.Parse((string)node.tUserDeck["num"]);
			}
			


			PlayerPrefs.SetInt("DeckEditNum",deckNum);
			
			//デッキ編集詳細だけ戻り先を分ける必要
			PlayerPrefs.SetString("DeckEditDetailReturnScene","BossAppear");
			
			
			Application.LoadLevel("DeckEditDetail");
		}else{
			
			DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
			// Any button on this dialog loads CardBox, since the callback ignores the result.
			DialogManager.Instance.ShowSubmitDialog(
				"カードの所持数が、最大数を超えています。\nカード枚数を最大数以下にしてください。",(bool result) => {
					
					//カード数詳細に飛ぶらしい
					Application.LoadLevel("CardBox");
					
				});
		}
	}
	
	
	public void backClick(){
		Application.LoadLevel("StageList");
	}
}
