/*
 * Drives the deck list screen: five attack deck slots and one defence slot are shown as
 * thumbnails, and each can be edited, renamed, copied into a free slot or deleted through server
 * calls. On wake it gathers the slot widgets by scene object name into attackList and
 * diffenceList, then chains two requests: the user reply fills the leader thumbnail of every slot
 * and starts the deck list request, whose reply fills each deck through setData. Delete and copy
 * park their slot numbers in fields because the reply callbacks get only the response text. Scene
 * hand-offs go through PlayerPrefs for edits and through the static keepCardNode for card details.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MiniJSON;

public class DeckEdit : MonoBehaviour {
		/// <summary>
		/// Slot widgets for attack decks 1 to 5, indexed by deck number minus one; all five entries
		/// are filled in Awake.
		/// </summary>
		DeckListData[] attackList = new DeckListData[5]; 
		/// <summary>
		/// Has room for five, but Awake fills only index 0, so indexes 1 to 4 stay null; code that
		/// walks this array past the first slot must check for null, as deckCopyClick does.
		/// </summary>
		DeckListData[] diffenceList = new DeckListData[5];
		
		private GameObject changeAttackButtonObject;
		private GameObject changeDiffenceButtonObject;
		private GameObject attackScroll;
		private GameObject diffenceScroll;
		private SpriteRenderer header;
		/// <summary>
		/// Cost label texts built once in Awake from PlayerPrefs; the tab switch methods swap
		/// costLabel between them.
		/// </summary>
		private string attackCost;
		private string diffenceCost;
		private UILabel costLabel;
		private UILabel explanationLabel;
		
		/// <summary>
		/// Set by userInfoGet from the user reply; while it stays null or empty, setData leaves the
		/// leader thumbnail alone.
		/// </summary>
		private string leaderCardId;
		private IDictionary leaderMCard;
		private IDictionary leaderTUserCard;

		/// <summary>
		/// Static and kept across scene loads, so the card copied into it by deckCardClick is still
		/// there after the detail scene loads; Awake destroys the previous one before making a
		/// fresh one.
		/// </summary>
		public static CardNode keepCardNode; 
		
		/// <summary>
		/// Slot of the delete in flight, held here because deleteAfter receives only the response
		/// text.
		/// </summary>
		private int deleteType;
		private int deleteNum;		

		/// <summary>
		/// Copy source and target slot, set in the confirm callback of deckCopyClick and read by
		/// copyAfter; copyNum is the first free slot found there.
		/// </summary>
		private int copyType;
		private int copyBaseNum;
		private int copyNum;
		
		void Awake() {
			// Every screen that hands a card to the next scene keeps its own static holder marked
			// DontDestroyOnLoad. These holders outlive their scenes, so all of them are destroyed
			// on entry here before this screen makes its own. No battle flow passes through here,
			// so the battle screens' flags go too: a deck opened from this list goes back to it.
			if (keepCardNode != null) Destroy(keepCardNode.gameObject);
			if (CardEvolution.keepCardNode != null) Destroy(CardEvolution.keepCardNode.gameObject);
			if (CardUpgrade.keepCardNode != null) Destroy(CardUpgrade.keepCardNode.gameObject);
			if (DeckEditDetail.keepCardNode != null) Destroy(DeckEditDetail.keepCardNode.gameObject);
			if (DeckCardSet.keepCardNode != null) Destroy(DeckCardSet.keepCardNode.gameObject);
			Destroy(UserBattleStandby.flag);
			Destroy(BossAppear.flag);
			Destroy(EventBossAppear.flag);
			
			// Shown here and closed in deckInfoGet, after userInfoGet has chained the deck list
			// request. userInfoGet writes into attackList and diffenceList, which are filled
			// further down in this method, so the reply must be handled after Awake returns.
			ConnectDialog.Instance.ShowDialog();
		    HttpApi.Instance.getMUser(userInfoGet);
			
			Sound.Instance.startMainSound();
			
		    // Loaded additively, so the footer sits beside this scene instead of replacing it.
		    Application.LoadLevelAdditive("Footer");
			
			changeAttackButtonObject = GameObject.Find("changeAttackButton");
			changeDiffenceButtonObject = GameObject.Find("changeDiffenceButton");
			explanationLabel = GameObject.Find("explanationLabel").GetComponent<UILabel>();
			attackScroll = GameObject.Find("attackScroll");
			diffenceScroll = GameObject.Find("diffenceScroll");
			
			// Slot widgets are looked up by name, for example attack3-2 for the second card
			// thumbnail of attack deck 3; a name missing from the scene leaves that field null.
			for (int i = 1; i <= 5; i++) {
				DeckListData deckList = new DeckListData();
				
				deckList.thumbL = GameObject.Find("attack" + i + "-L");
				deckList.thumb1 = GameObject.Find("attack" + i + "-1");
				deckList.thumb2 = GameObject.Find("attack" + i + "-2");
				deckList.thumb3 = GameObject.Find("attack" + i + "-3");
				deckList.thumb4 = GameObject.Find("attack" + i + "-4");
				deckList.addButton = GameObject.Find("attack" + i + "EditButton");
				deckList.delButton = GameObject.Find("attack" + i + "Delete");
				deckList.textObj = GameObject.Find("deckName" + i);
				deckList.deckButton = GameObject.Find("deckNameChange" + i + "Button");
				
				attackList[i - 1] = deckList;
			}
			
			// Only defence slot 1 is built; its name field uses the deckNamed prefix, matching the
			// lookups in the deffenceDeckName handlers.
			for (int i = 1; i <= 1; i++) {
				DeckListData deckList = new DeckListData();
				
				deckList.thumbL = GameObject.Find("diffence" + i + "-L");
				deckList.thumb1 = GameObject.Find("diffence" + i + "-1");
				deckList.thumb2 = GameObject.Find("diffence" + i + "-2");
				deckList.thumb3 = GameObject.Find("diffence" + i + "-3");
				deckList.thumb4 = GameObject.Find("diffence" + i + "-4");
				deckList.addButton = GameObject.Find("diffence" + i + "EditButton");
				deckList.delButton = GameObject.Find("diffence" + i + "Delete");
				deckList.textObj = GameObject.Find("diffence" + i + "Text");
				
				deckList.textObj = GameObject.Find("deckNamed" + i);
				deckList.deckButton = GameObject.Find("deckNameChanged" + i + "Button");
				
				diffenceList[i - 1] = deckList;
			}
			
			// The screen opens on the attack tab: the attack switch button is hidden because that
			// tab is already shown, and the defence scroll is off.
			header = GameObject.Find("header").GetComponent<SpriteRenderer>();
			changeAttackButtonObject.SetActive(false);
			diffenceScroll.SetActive(false);
			
			costLabel = GameObject.Find("costLabel").GetComponent<UILabel>();
			// PlayerPrefs.GetString returns an empty string when the key is absent, so the label
			// then shows only the prefix.
			attackCost = "攻撃コスト " + PlayerPrefs.GetString("muser_a_cost");
			diffenceCost = "防御コスト " + PlayerPrefs.GetString("muser_d_cost");
			costLabel.text = attackCost;
			
			// Value 1 opens the screen on the defence tab once; it is reset to 0 first, so later
			// visits start on attack again. changeDiffenceButton needs header and costLabel, which
			// are set above.
			if (PlayerPrefs.GetInt("DeckEditReturnType") == 1) {
				PlayerPrefs.SetInt("DeckEditReturnType", 0);
				changeDiffenceButton();
			}
			
			//CardのListを保持し、次画面に渡すやつ
			GameObject cardNodeBase = new GameObject("CardNode");
	        // Unity keeps the whole new GameObject across loads when DontDestroyOnLoad gets one of
	        // its components.
	        keepCardNode = cardNodeBase.AddComponent<CardNode>();
	        DontDestroyOnLoad(keepCardNode);
		}
		
		void Start() {
		}
		
		void Update() {
		}
		
		/// <summary>
		/// Edit handlers store the deck kind (1 attack, 2 defence) and the deck number in
		/// PlayerPrefs before loading DeckEditDetail, since this screen and its fields are
		/// destroyed by the load. deckCardClick calls them for an empty card slot.
		/// </summary>
		public void attack1Edit() {
			PlayerPrefs.SetInt("DeckEditKind", 1);
			PlayerPrefs.SetInt("DeckEditNum", 1);
			Application.LoadLevel("DeckEditDetail");
		}
		
		public void attack2Edit() {
			PlayerPrefs.SetInt("DeckEditKind", 1);
			PlayerPrefs.SetInt("DeckEditNum", 2);
			Application.LoadLevel("DeckEditDetail");
		}
		
		public void attack3Edit() {
			PlayerPrefs.SetInt("DeckEditKind", 1);
			PlayerPrefs.SetInt("DeckEditNum", 3);
			Application.LoadLevel("DeckEditDetail");
		}
		
		public void attack4Edit() {
			PlayerPrefs.SetInt("DeckEditKind", 1);
			PlayerPrefs.SetInt("DeckEditNum", 4);
			Application.LoadLevel("DeckEditDetail");
		}
		
		public void attack5Edit() {
			PlayerPrefs.SetInt("DeckEditKind", 1);
			PlayerPrefs.SetInt("DeckEditNum", 5);
			Application.LoadLevel("DeckEditDetail");
		}
		
		public void deffence1Edit() {
			PlayerPrefs.SetInt("DeckEditKind", 2);
			PlayerPrefs.SetInt("DeckEditNum", 1);
			Application.LoadLevel("DeckEditDetail");
		}
		
		public void deffence2Edit() {
			PlayerPrefs.SetInt("DeckEditKind", 2);
			PlayerPrefs.SetInt("DeckEditNum", 2);
			Application.LoadLevel("DeckEditDetail");
		}
		
		public void deffence3Edit() {
			PlayerPrefs.SetInt("DeckEditKind", 2);
			PlayerPrefs.SetInt("DeckEditNum", 3);
			Application.LoadLevel("DeckEditDetail");
		}
		
		public void deffence4Edit() {
			PlayerPrefs.SetInt("DeckEditKind", 2);
			PlayerPrefs.SetInt("DeckEditNum", 4);
			Application.LoadLevel("DeckEditDetail");
		}
		
		public void deffence5Edit() {
			PlayerPrefs.SetInt("DeckEditKind", 2);
			PlayerPrefs.SetInt("DeckEditNum", 5);
			Application.LoadLevel("DeckEditDetail");
		}

		/// <summary>
		/// Delete handlers pass kind and deck number on to deckDeleteClick.
		/// </summary>
		public void attack1Delete() {
			deckDeleteClick(1, 1);
		}
		
		public void attack2Delete() {
			deckDeleteClick(1, 2);
		}
		
		public void attack3Delete() {
			deckDeleteClick(1, 3);
		}
		
		public void attack4Delete() {
			deckDeleteClick(1, 4);
		}
		
		public void attack5Delete() {
			deckDeleteClick(1, 5);
		}
		
		public void deffence1Delete() {
			deckDeleteClick(2, 1);
		}
		
		public void deffence2Delete() {
			deckDeleteClick(2, 2);
		}
		
		public void deffence3Delete() {
			deckDeleteClick(2, 3);
		}
		
		public void deffence4Delete() {
			deckDeleteClick(2, 4);
		}
		
		public void deffence5Delete() {
			deckDeleteClick(2, 5);
		}
		

		/// <summary>
		/// Copy handlers pass kind and source deck number on to deckCopyClick, which picks the
		/// target slot itself.
		/// </summary>
		public void attack1Copy() {
			deckCopyClick(1, 1);
		}
		
		public void attack2Copy() {
			deckCopyClick(1, 2);
		}
		
		public void attack3Copy() {
			deckCopyClick(1, 3);
		}
		
		public void attack4Copy() {
			deckCopyClick(1, 4);
		}
		
		public void attack5Copy() {
			deckCopyClick(1, 5);
		}
		
		public void deffence1Copy() {
			deckCopyClick(2, 1);
		}
		
		public void deffence2Copy() {
			deckCopyClick(2, 2);
		}
		
		public void deffence3Copy() {
			deckCopyClick(2, 3);
		}
		
		public void deffence4Copy() {
			deckCopyClick(2, 4);
		}
		
		public void deffence5Copy() {
			deckCopyClick(2, 5);
		}
		
		/// <summary>
		/// Rename handlers read the text typed into the slot's name field, the same object setData
		/// writes the deck name into, and send it unchanged, empty text included, through
		/// updateDeckName.
		/// </summary>
		public void attackDeckName1Change() {
			GameObject tmp = GameObject.Find ("deckName1");
			UIInput uiinput = tmp.GetComponent<UIInput>();
			string name = uiinput.value;
			updateDeckName(1, 1, name);
		}
		
		public void attackDeckName2Change() {
			GameObject tmp = GameObject.Find ("deckName2");
			UIInput uiinput = tmp.GetComponent<UIInput>();
			string name = uiinput.value;
			updateDeckName(1, 2, name);
		}
		
		public void attackDeckName3Change() {
			GameObject tmp = GameObject.Find ("deckName3");
			UIInput uiinput = tmp.GetComponent<UIInput>();
			string name = uiinput.value;
			updateDeckName(1, 3, name);
		}
		
		public void attackDeckName4Change() {
			GameObject tmp = GameObject.Find ("deckName4");
			UIInput uiinput = tmp.GetComponent<UIInput>();
			string name = uiinput.value;
			updateDeckName(1, 4, name);
		}
		
		public void attackDeckName5Change() {
			GameObject tmp = GameObject.Find ("deckName5");
			UIInput uiinput = tmp.GetComponent<UIInput>();
			string name = uiinput.value;
			updateDeckName(1, 5, name);
		}
		
		public void deffenceDeckName1Change() {
			GameObject tmp = GameObject.Find ("deckNamed1");
			UIInput uiinput = tmp.GetComponent<UIInput>();
			string name = uiinput.value;
			updateDeckName(2, 1, name);
		}
		
		public void deffenceDeckName2Change() {
			GameObject tmp = GameObject.Find ("deckNamed2");
			UIInput uiinput = tmp.GetComponent<UIInput>();
			string name = uiinput.value;
			updateDeckName(2, 2, name);
		}
		
		public void deffenceDeckName3Change() {
			GameObject tmp = GameObject.Find ("deckNamed3");
			UIInput uiinput = tmp.GetComponent<UIInput>();
			string name = uiinput.value;
			updateDeckName(2, 3, name);
		}
		
		public void deffenceDeckName4Change() {
			GameObject tmp = GameObject.Find ("deckNamed4");
			UIInput uiinput = tmp.GetComponent<UIInput>();
			string name = uiinput.value;
			updateDeckName(2, 4, name);
		}
		
		public void deffenceDeckName5Change() {
			GameObject tmp = GameObject.Find ("deckNamed5");
			UIInput uiinput = tmp.GetComponent<UIInput>();
			string name = uiinput.value;
			updateDeckName(2, 5, name);
		}

		/// <summary>
		/// Shows the attack tab: the cost label, header sprite and explanation text switch over,
		/// and the scrolls and switch buttons are set so that only one of each pair is active.
		/// </summary>
		public void changeAttackButton() {
			costLabel.text = attackCost;
			header.sprite = Resources.Load<Sprite>("Images/DeckEdit/152");
			changeAttackButtonObject.SetActive(false);
			diffenceScroll.SetActive(false);
			changeDiffenceButtonObject.SetActive(true);
			attackScroll.SetActive(true);
			explanationLabel.text = "最大5デッキまで編成できます。";
		}

		/// <summary>
		/// Mirror of changeAttackButton for the defence tab, with the single defence slot's scroll
		/// shown.
		/// </summary>
		public void changeDiffenceButton() {
			costLabel.text = diffenceCost;
			header.sprite = Resources.Load<Sprite>("Images/DeckEdit/153");
			changeAttackButtonObject.SetActive(true);
			diffenceScroll.SetActive(true);
			changeDiffenceButtonObject.SetActive(false);
			attackScroll.SetActive(false);
			explanationLabel.text = "最大1デッキまで編成できます。";
		}

		public void battleClick() {
			Application.LoadLevel("Battle");
		}
		
		public void backClick() {
			Application.LoadLevel("CardAndTreasure");
		}
		
		/// <summary>
		/// Reply of the deck list request started by userInfoGet. Closes the connect dialog, then
		/// hands each deck row to setData by its type and num; a reply that is not a JSON object
		/// leaves every slot as it was.
		/// </summary>
		private void deckInfoGet(string callback) {
			ConnectDialog.Instance.CloseDialog();
			var dic = Json.Deserialize(callback) as IDictionary;
			if (dic != null) {
				// Each row must carry all four TUserCard objects, since their MCard is read
				// without a null check; a null MCard inside one is passed on, and setData then
				// leaves that thumbnail unchanged.
				IList list = dic ["data"] as IList;
				
				foreach (IDictionary item in list) {

					IDictionary TUserDeck = (IDictionary)item ["TUserDeck"];
					IDictionary TUserCard1 = (IDictionary)item ["TUserCard1"];
					IDictionary MCard1 = (IDictionary)TUserCard1 ["MCard"];
					IDictionary TUserCard2 = (IDictionary)item ["TUserCard2"];
					IDictionary MCard2 = (IDictionary)TUserCard2 ["MCard"];
					IDictionary TUserCard3 = (IDictionary)item ["TUserCard3"];
					IDictionary MCard3 = (IDictionary)TUserCard3 ["MCard"];
					IDictionary TUserCard4 = (IDictionary)item ["TUserCard4"];
					IDictionary MCard4 = (IDictionary)TUserCard4 ["MCard"];
					
					// type and num are parsed from their text form, so numeric and string JSON
					// values both work; rows whose type is neither 1 nor 2 are skipped.
					if (int.Parse(TUserDeck["type"].ToString()) == 1) {
						Debug.Log("attack:" + int.Parse(TUserDeck["num"].ToString()));
						setData(1, int.Parse(TUserDeck["num"].ToString()), MCard1, MCard2, MCard3, MCard4, TUserCard1, TUserCard2, TUserCard3, TUserCard4, (string)TUserDeck["name"]);
					} else if (int.Parse(TUserDeck["type"].ToString()) == 2) {
						Debug.Log("defence:" + int.Parse(TUserDeck["num"].ToString()));
						setData(2, int.Parse(TUserDeck["num"].ToString()), MCard1, MCard2, MCard3, MCard4, TUserCard1, TUserCard2, TUserCard3, TUserCard4, (string)TUserDeck["name"]);
					}
				}
			}
		}
		
		/// <summary>
		/// Fills one slot from a deck row: type 1 picks attackList and any other type picks
		/// diffenceList, and num is 1-based, so num 0 or above the array's size throws. Hiding the
		/// add button marks the slot as used for deckCopyClick.
		/// </summary>
		private void setData(int type, int num, IDictionary mCard1, IDictionary mCard2, IDictionary mCard3, IDictionary mCard4, IDictionary tUserCard1, IDictionary tUserCard2, IDictionary tUserCard3, IDictionary tUserCard4, string name) {
			DeckListData deckData;
			if (type == 1) {
				deckData = attackList[num - 1];
			} else {
				deckData = diffenceList[num - 1];
			}
			deckData.addButton.SetActive(false);
			// An empty name falls back to the kind word plus deck number, e.g. type 1, num 3 gives
			// 攻撃デッキ3.
			if (!string.IsNullOrEmpty(name)) {
				deckData.textObj.GetComponent<UIInput>().value = name;
			} else {
				deckData.textObj.GetComponent<UIInput>().value = (type == 1 ? "攻撃" : "防御") + "デッキ" + num;
			}
			
			CardNode cardNode = null;
			//Leader
			if (!string.IsNullOrEmpty(leaderCardId)) {
				deckData.thumbL.GetComponent<UI2DSprite>().sprite2D = CardData.getThumbSprite(leaderCardId);
				cardNode = deckData.thumbL.GetComponent<CardNode>();
				cardNode.tUserCardId = "" + leaderTUserCard["id"];
				cardNode.mCardId = "" + leaderMCard["id"];
				cardNode.cardName = "" + leaderMCard["name"];
				cardNode.image = "" + leaderMCard["image"];
				cardNode.zokusei = "" + leaderMCard["zokusei"];
				cardNode.level = "" + leaderTUserCard["level"];
				cardNode.shinka = "" + leaderMCard["shinka"];
				cardNode.rare = "" + leaderMCard["reserv"];
				cardNode.attackArts = "" + leaderMCard["a_hissatu"];
				cardNode.defenceArts = "" + leaderMCard["d_hissatu"];
				cardNode.attack = "" + leaderTUserCard["attack"];
				cardNode.defence = "" + leaderTUserCard["defence"];
				cardNode.attackCost = "" + leaderTUserCard["a_cost"];
				cardNode.defenceCost = "" + leaderTUserCard["d_cost"];
				cardNode.comment =  "" + leaderMCard["web_comment"];
				cardNode.isLeader = leaderTUserCard["is_leader"].ToString() == "1";
				cardNode.isFavorite = leaderTUserCard["is_favorite"].ToString() == "1";
			}

			//ここから	1っこ目カード
			if (mCard1 != null) {
				// Each card copies its thumbnail and the MCard and TUserCard fields into the
				// thumbnail's CardNode; deckCardClick later takes a non-empty tUserCardId as a
				// filled slot. The two flags are true only when the value's text is exactly 1.
				deckData.thumb1.GetComponent<UI2DSprite>().sprite2D = CardData.getThumbSprite(mCard1["id"].ToString());
				cardNode = deckData.thumb1.GetComponent<CardNode>();
				cardNode.tUserCardId = "" + tUserCard1["id"];
				cardNode.mCardId = "" + mCard1["id"];
				cardNode.cardName = "" + mCard1["name"];
				cardNode.image = "" + mCard1["image"];
				cardNode.zokusei = "" + mCard1["zokusei"];
				cardNode.level = "" + tUserCard1["level"];
				cardNode.shinka = "" + mCard1["shinka"];
				cardNode.rare = "" + mCard1["reserv"];
				cardNode.attackArts = "" + mCard1["a_hissatu"];
				cardNode.defenceArts = "" + mCard1["d_hissatu"];
				cardNode.attack = "" + tUserCard1["attack"];
				cardNode.defence = "" + tUserCard1["defence"];
				cardNode.attackCost = "" + tUserCard1["a_cost"];
				cardNode.defenceCost = "" + tUserCard1["d_cost"];
				cardNode.comment =  "" + mCard1["web_comment"];
				cardNode.isLeader = tUserCard1["is_leader"].ToString() == "1";
				cardNode.isFavorite = tUserCard1["is_favorite"].ToString() == "1";
			}
			
			// Same steps as card 1, here for thumbnail 2 and below for 3 and 4.
			if (mCard2 != null) {
				deckData.thumb2.GetComponent<UI2DSprite>().sprite2D = CardData.getThumbSprite(mCard2["id"].ToString());
				cardNode = deckData.thumb2.GetComponent<CardNode>();
				cardNode.tUserCardId = "" + tUserCard2["id"];
				cardNode.mCardId = "" + mCard2["id"];
				cardNode.cardName = "" + mCard2["name"];
				cardNode.image = "" + mCard2["image"];
				cardNode.zokusei = "" + mCard2["zokusei"];
				cardNode.level = "" + tUserCard2["level"];
				cardNode.shinka = "" + mCard2["shinka"];
				cardNode.rare = "" + mCard2["reserv"];
				cardNode.attackArts = "" + mCard2["a_hissatu"];
				cardNode.defenceArts = "" + mCard2["d_hissatu"];
				cardNode.attack = "" + tUserCard2["attack"];
				cardNode.defence = "" + tUserCard2["defence"];
				cardNode.attackCost = "" + tUserCard2["a_cost"];
				cardNode.defenceCost = "" + tUserCard2["d_cost"];
				cardNode.comment =  "" + mCard2["web_comment"];
				cardNode.isLeader = tUserCard2["is_leader"].ToString() == "1";
				cardNode.isFavorite = tUserCard2["is_favorite"].ToString() == "1";
			}
			
			if (mCard3 != null) {
				deckData.thumb3.GetComponent<UI2DSprite>().sprite2D = CardData.getThumbSprite(mCard3["id"].ToString());
				cardNode = deckData.thumb3.GetComponent<CardNode>();
				cardNode.tUserCardId = "" + tUserCard3["id"];
				cardNode.mCardId = "" + mCard3["id"];
				cardNode.cardName = "" + mCard3["name"];
				cardNode.image = "" + mCard3["image"];
				cardNode.zokusei = "" + mCard3["zokusei"];
				cardNode.level = "" + tUserCard3["level"];
				cardNode.shinka = "" + mCard3["shinka"];
				cardNode.rare = "" + mCard3["reserv"];
				cardNode.attackArts = "" + mCard3["a_hissatu"];
				cardNode.defenceArts = "" + mCard3["d_hissatu"];
				cardNode.attack = "" + tUserCard3["attack"];
				cardNode.defence = "" + tUserCard3["defence"];
				cardNode.attackCost = "" + tUserCard3["a_cost"];
				cardNode.defenceCost = "" + tUserCard3["d_cost"];
				cardNode.comment =  "" + mCard3["web_comment"];
				cardNode.isLeader = tUserCard3["is_leader"].ToString() == "1";
				cardNode.isFavorite = tUserCard3["is_favorite"].ToString() == "1";
			}
			
			if (mCard4 != null) {
				deckData.thumb4.GetComponent<UI2DSprite>().sprite2D = CardData.getThumbSprite(mCard4["id"].ToString());
				cardNode = deckData.thumb4.GetComponent<CardNode>();
				cardNode.tUserCardId = "" + tUserCard4["id"];
				cardNode.mCardId = "" + mCard4["id"];
				cardNode.cardName = "" + mCard4["name"];
				cardNode.image = "" + mCard4["image"];
				cardNode.zokusei = "" + mCard4["zokusei"];
				cardNode.level = "" + tUserCard4["level"];
				cardNode.shinka = "" + mCard4["shinka"];
				cardNode.rare = "" + mCard4["reserv"];
				cardNode.attackArts = "" + mCard4["a_hissatu"];
				cardNode.defenceArts = "" + mCard4["d_hissatu"];
				cardNode.attack = "" + tUserCard4["attack"];
				cardNode.defence = "" + tUserCard4["defence"];
				cardNode.attackCost = "" + tUserCard4["a_cost"];
				cardNode.defenceCost = "" + tUserCard4["d_cost"];
				cardNode.comment =  "" + mCard4["web_comment"];
				cardNode.isLeader = tUserCard4["is_leader"].ToString() == "1";
				cardNode.isFavorite = tUserCard4["is_favorite"].ToString() == "1";
			}
		}

		/// <summary>
		/// With a Windows OS string the delete request goes out at once; elsewhere it waits for a
		/// yes in the select dialog, and a no leaves everything unchanged. The slot is saved in the
		/// fields before the request so deleteAfter knows which one to clear.
		/// </summary>
		public void deckDeleteClick(int type, int num) {
			if (UnityEngine.SystemInfo.operatingSystem.Contains("Windows")) {
				deleteType = type;
				deleteNum = num;
				HttpApi.Instance.deleteTUserDeck(deleteAfter, type.ToString(), num.ToString());
			} else {	
				DialogManager.Instance.SetLabel("はい", "いいえ", "OK");
				DialogManager.Instance.ShowSelectDialog("このデッキを解散します。よろしいですか？", (bool result) => {
					if(result) {
						deleteType = type;
						deleteNum = num;
						
						ConnectDialog.Instance.ShowDialog();
						HttpApi.Instance.deleteTUserDeck(deleteAfter, type.ToString(), num.ToString());
					}
				});
			}
		}
		
		/// <summary>
		/// The response text is not read; the slot is cleared once any reply arrives.
		/// </summary>
		private void deleteAfter(string callback) {
			ConnectDialog.Instance.CloseDialog();
			deleteData(deleteType, deleteNum);
		}
		
		/// <summary>
		/// The slot is shown as empty again: the add button comes back, which later marks the slot
		/// as free for deckCopyClick. The four card thumbnails lose their card ids, so a tap on one
		/// opens the empty deck for editing. The leader thumbnail is left untouched.
		/// </summary>
		private void deleteData(int type, int num) {
			DeckListData deckData;
			if (type == 1) {
				deckData = attackList[num - 1];
			} else {
				deckData = diffenceList[num - 1];
			}
			
			deckData.addButton.SetActive(true);
			deckData.delButton.SetActive(false);
			
			deckData.textObj.GetComponent<UIInput>().value = null;
			deckData.thumb1.GetComponent<UI2DSprite>().sprite2D = Resources.Load<Sprite>("Images/katananasi");
			deckData.thumb2.GetComponent<UI2DSprite>().sprite2D = Resources.Load<Sprite>("Images/katananasi");
			deckData.thumb3.GetComponent<UI2DSprite>().sprite2D = Resources.Load<Sprite>("Images/katananasi");
			deckData.thumb4.GetComponent<UI2DSprite>().sprite2D = Resources.Load<Sprite>("Images/katananasi");
			deckData.thumb1.GetComponent<CardNode>().tUserCardId = "";
			deckData.thumb2.GetComponent<CardNode>().tUserCardId = "";
			deckData.thumb3.GetComponent<CardNode>().tUserCardId = "";
			deckData.thumb4.GetComponent<CardNode>().tUserCardId = "";
		}
		
		/// <summary>
		/// Finds the first free slot of the same kind, free meaning its add button is active in the
		/// hierarchy, as setData hides it and deleteData shows it. With attack decks 1 and 2 filled
		/// and 3 free, empty_num becomes 3 and the server is asked to copy into 3.
		/// activeInHierarchy also needs the tab's scroll to be on.
		/// </summary>
		public void deckCopyClick(int type, int num) {
			int empty_num = 0;
			for (int i = 1; i <= 5; i++) {
				if (type == 1) {
					DeckListData deckData = attackList[i - 1];
					if (deckData.addButton.activeInHierarchy) {
						empty_num = i;
						break;
					}
				} else {
					DeckListData deckData = diffenceList[i - 1];
					// The null check lets the loop pass diffenceList entries 2 to 5, which are
					// never filled.
					if (deckData != null && deckData.addButton.activeInHierarchy) {
						empty_num = i;
						break;
					}
				}
			}
			// 0 means no slot was free: a close-only dialog is shown and no request is sent.
			if (empty_num == 0) {
				DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
				DialogManager.Instance.ShowSubmitDialog("デッキの数が上限に達しています。", (bool result) => {
				});
				return;
			}
			
			DialogManager.Instance.SetLabel("はい", "いいえ", "OK");
			DialogManager.Instance.ShowSelectDialog("このデッキを複製します。よろしいですか？", (bool result) => {
				if(result) {
					copyType = type;
					copyBaseNum = num;
					copyNum = empty_num;
					
					ConnectDialog.Instance.ShowDialog();
					HttpApi.Instance.copyTUserDeck(copyAfter, type.ToString(), num.ToString(), empty_num.ToString());
				}
			});
		}
		
		/// <summary>
		/// Runs on the copy reply without reading it: the target slot is shown as filled and its
		/// four card thumbnails take the source slot's sprites; the leader thumbnail is not
		/// touched.
		/// </summary>
		private void copyAfter(string callback) {
			ConnectDialog.Instance.CloseDialog();
			
			DeckListData baseDeckData;
			DeckListData deckData;
			
			if (copyType == 1) {
				baseDeckData = attackList[copyBaseNum - 1];
				deckData = attackList[copyNum - 1];
			} else {
				baseDeckData = diffenceList[copyBaseNum - 1];
				deckData = diffenceList[copyNum - 1];
			}
			
			deckData.addButton.SetActive(false);
			deckData.delButton.SetActive(true);
			deckData.textObj.SetActive(true);
			
			deckData.thumb1.GetComponent<UI2DSprite>().sprite2D = baseDeckData.thumb1.GetComponent<UI2DSprite>().sprite2D;
			deckData.thumb2.GetComponent<UI2DSprite>().sprite2D = baseDeckData.thumb2.GetComponent<UI2DSprite>().sprite2D;
			deckData.thumb3.GetComponent<UI2DSprite>().sprite2D = baseDeckData.thumb3.GetComponent<UI2DSprite>().sprite2D;
			deckData.thumb4.GetComponent<UI2DSprite>().sprite2D = baseDeckData.thumb4.GetComponent<UI2DSprite>().sprite2D;
		}
		
		/// <summary>
		/// Reply of the user request from Awake. A found leader card is saved in the leader fields
		/// and written into the leader thumbnail of attack slots 1 to 5 and defence slot 1. The
		/// deck list request at the end runs even when the reply has no leader, so setData then
		/// finds leaderCardId null.
		/// </summary>
		private void userInfoGet(string callback) {
			var dic = Json.Deserialize(callback) as IDictionary;
			if(dic!=null) {
				IDictionary data = dic["data"] as IDictionary;	
				if(data!=null) {
					IDictionary card = (IDictionary)data["MCard"];
					leaderMCard = card;
					leaderTUserCard = (IDictionary)data["TUserCard"];
					if(card!=null){
						// Both the card and its id must be present; otherwise the leader
						// thumbnails keep what they had.
						if(card["id"]!=null) {
							leaderCardId = card["id"].ToString();
							//Attack
							for (int i = 1; i <= 5; i++) {
								DeckListData deckData = attackList[i - 1];
								deckData.thumbL.GetComponent<UI2DSprite>().sprite2D = CardData.getThumbSprite(leaderCardId);
								CardNode cardNode = deckData.thumbL.GetComponent<CardNode>();
								cardNode.tUserCardId = "" + leaderTUserCard["id"];
								cardNode.mCardId = "" + leaderMCard["id"];
								cardNode.cardName = "" + leaderMCard["name"];
								cardNode.image = "" + leaderMCard["image"];
								cardNode.zokusei = "" + leaderMCard["zokusei"];
								cardNode.level = "" + leaderTUserCard["level"];
								cardNode.shinka = "" + leaderMCard["shinka"];
								cardNode.rare = "" + leaderMCard["reserv"];
								cardNode.attackArts = "" + leaderMCard["a_hissatu"];
								cardNode.defenceArts = "" + leaderMCard["d_hissatu"];
								cardNode.attack = "" + leaderTUserCard["attack"];
								cardNode.defence = "" + leaderTUserCard["defence"];
								cardNode.attackCost = "" + leaderTUserCard["a_cost"];
								cardNode.defenceCost = "" + leaderTUserCard["d_cost"];
								cardNode.comment = "" + leaderMCard["web_comment"];
								cardNode.isLeader = leaderTUserCard["is_leader"].ToString() == "1";
								cardNode.isFavorite = leaderTUserCard["is_favorite"].ToString() == "1";
							}
							//Diffence
							for (int i = 1; i <= 1; i++) {
								DeckListData deckData = diffenceList[i - 1];
								deckData.thumbL.GetComponent<UI2DSprite>().sprite2D = CardData.getThumbSprite(leaderCardId);
								CardNode cardNode = deckData.thumbL.GetComponent<CardNode>();
								cardNode.tUserCardId = "" + leaderTUserCard["id"];
								cardNode.mCardId = "" + leaderMCard["id"];
								cardNode.cardName = "" + leaderMCard["name"];
								cardNode.image = "" + leaderMCard["image"];
								cardNode.zokusei = "" + leaderMCard["zokusei"];
								cardNode.level = "" + leaderTUserCard["level"];
								cardNode.shinka = "" + leaderMCard["shinka"];
								cardNode.rare = "" + leaderMCard["reserv"];
								cardNode.attackArts = "" + leaderMCard["a_hissatu"];
								cardNode.defenceArts = "" + leaderMCard["d_hissatu"];
								cardNode.attack = "" + leaderTUserCard["attack"];
								cardNode.defence = "" + leaderTUserCard["defence"];
								cardNode.attackCost = "" + leaderTUserCard["a_cost"];
								cardNode.defenceCost = "" + leaderTUserCard["d_cost"];
								cardNode.comment = "" + leaderMCard["web_comment"];
								cardNode.isLeader = leaderTUserCard["is_leader"].ToString() == "1";
								cardNode.isFavorite = leaderTUserCard["is_favorite"].ToString() == "1";
							}
						}	
					}	
				}
				
			}	
			HttpApi.Instance.getTUserDeckList(deckInfoGet);
		}
		
		/// <summary>
		/// Sends the rename without a connect dialog; afterUpdateDeckName ignores the reply, as the
		/// input already shows the new name.
		/// </summary>
		public void updateDeckName(int deckType, int deckNum, string deckName) {
			HttpApi.Instance.updateTUserDeckName(afterUpdateDeckName, deckType.ToString(), deckNum.ToString(), deckName);
		}
		
		private void afterUpdateDeckName(string callback) {
		}
	
		/// <summary>
		/// Target of a tap on a thumbnail. An empty tUserCardId, from a slot setData never filled
		/// or deleteData cleared, opens that deck for editing; otherwise the card is copied into
		/// keepCardNode and the read-only detail scene is loaded.
		/// </summary>
		public void deckCardClick(GameObject obj) {
			CardNode cardNode = obj.GetComponent<CardNode>();
			
			if (string.IsNullOrEmpty(cardNode.tUserCardId)) {
				if(obj.name.StartsWith("attack")) {
					// The deck number is the digit after the prefix: attack3-1 has attack at
					// positions 0 to 5, so Substring(6,1) is 3; diffence1-2 gives 1 from
					// Substring(8,1). A number outside 1 to 5 matches no case and nothing happens.
					switch(int.Parse(obj.name.Substring(6,1))) {
					case 1:	attack1Edit();break;
					case 2:	attack2Edit();break;
					case 3:	attack3Edit();break;
					case 4:	attack4Edit();break;
					case 5:	attack5Edit();break;
					}
				}else {
					switch(int.Parse(obj.name.Substring(8,1))) {
					case 1:	deffence1Edit();break;
					case 2:	deffence2Edit();break;
					case 3:	deffence3Edit();break;
					case 4:	deffence4Edit();break;
					case 5:	deffence5Edit();break;
					}
				}
			} else {
				// Copied field by field so the data outlives this scene's thumbnails, which are
				// destroyed by the load.
				keepCardNode.tUserCardId = cardNode.tUserCardId;
				keepCardNode.mCardId = cardNode.mCardId;
				keepCardNode.cardName = cardNode.cardName;
				keepCardNode.image = cardNode.image;
				keepCardNode.zokusei = cardNode.zokusei;
				keepCardNode.level = cardNode.level;
				keepCardNode.shinka = cardNode.shinka;
				keepCardNode.rare = cardNode.rare;
				keepCardNode.attackArts = cardNode.attackArts;
				keepCardNode.defenceArts = cardNode.defenceArts;
				keepCardNode.comment = cardNode.comment;
				keepCardNode.attack = cardNode.attack;
				keepCardNode.defence = cardNode.defence;
				keepCardNode.attackCost = cardNode.attackCost;
				keepCardNode.defenceCost = cardNode.defenceCost;
				keepCardNode.mCharaCardId = cardNode.mCharaCardId;
				keepCardNode.shinka = cardNode.shinka;
				keepCardNode.isLeader = cardNode.isLeader;
				keepCardNode.isFavorite = cardNode.isFavorite;
				
				Application.LoadLevel("CardDetailReadOnly");
			}
		}
	}
