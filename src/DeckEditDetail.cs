/*
 * Shows one deck for editing. Awake reads the deck kind and number from PlayerPrefs, caches the
 * widgets of the four slots and requests the deck from the server. deckInfoGet then fills the
 * slots, the leader thumbnail and the cost and power totals. A delete button asks the server to
 * remove that card and, on success, reloads this scene so Awake rebuilds everything. A set button
 * hands the slot number and the remaining cost to DeckCardSet through PlayerPrefs. The static
 * keepCardNode is a CardNode that survives scene loads; deckCardClick fills it before opening the
 * read-only card detail scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DeckEditDetail : MonoBehaviour {
	/// <summary>
	/// Widgets for slots 1 to 4, stored at indexes 0 to 3 by Awake; setData indexes it with the
	/// slot number minus one, and index 4 is never assigned.
	/// </summary>
	DeckEditDetailData[] objectList = new DeckEditDetailData[5];
	/// <summary>
	/// A value of 1 selects the attack deck (a_cost, attack header and attack back button); any
	/// other value is treated as defence. It is read once in Awake and sent with every server call.
	/// </summary>
	int deckType;
	int deckNum;
	/// <summary>
	/// Total cost of the four slots plus the leader, computed in deckInfoGet; it stays 0 until the
	/// response arrives.
	/// </summary>
	int nowCost;
	/// <summary>
	/// Cost of each slot, left at 0 when the slot is empty or its cost entry is null, so the set
	/// buttons then subtract nothing.
	/// </summary>
	int card1Cost;
	int card2Cost;
	int card3Cost;
	int card4Cost;
	UILabel costLabel;
	UILabel pwLabel;
	/// <summary>
	/// Shared CardNode that outlives scene loads; deckCardClick copies the clicked card into it so
	/// the next scene can read it.
	/// </summary>
	public static CardNode keepCardNode;
	/// <summary>
	/// Slot number of the card being deleted, stored just before the delete request is sent.
	/// </summary>
	int delNum;
	
	// Use this for initialization
	void Awake () {
		// Other screens keep their own persistent CardNode, and all five are destroyed here so
		// that only the fresh one created below survives across loads.
		if (keepCardNode != null) Destroy(keepCardNode.gameObject);
		if (CardEvolution.keepCardNode != null) Destroy(CardEvolution.keepCardNode.gameObject);
		if (CardUpgrade.keepCardNode != null) Destroy(CardUpgrade.keepCardNode.gameObject);
		if (DeckEdit.keepCardNode != null) Destroy(DeckEdit.keepCardNode.gameObject);
		if (DeckCardSet.keepCardNode != null) Destroy(DeckCardSet.keepCardNode.gameObject);
		GameObject cardNodeObj = new GameObject("CardNode");
		keepCardNode = cardNodeObj.AddComponent<CardNode>();
		// Without DontDestroyOnLoad the node would be destroyed when CardDetailReadOnly loads, and
		// the copied card would be lost.
		DontDestroyOnLoad(keepCardNode);
		
		// Both values come from PlayerPrefs, so they must be set before this scene loads; a
		// missing key reads as 0, which takes the defence branch.
		deckType = PlayerPrefs.GetInt("DeckEditKind");
		deckNum = PlayerPrefs.GetInt("DeckEditNum");
		
		Sound.Instance.startMainSound();
		
		// The connect dialog stays open until deckInfoGet closes it when the response arrives.
		ConnectDialog.Instance.ShowDialog();
		HttpApi.Instance.getTUserDeck(deckInfoGet, deckType.ToString(), deckNum.ToString());
		
		Application.LoadLevelAdditive("Footer");
		
		SpriteRenderer headerImg = GameObject.Find("header").GetComponent<SpriteRenderer>();
		costLabel = GameObject.Find("costLabel").GetComponent<UILabel>();
		pwLabel = GameObject.Find("powerLabel").GetComponent<UILabel>();
		
		// Picks the header sprite and the cost label prefix, and hides the back button of the
		// other deck kind; deckInfoGet appends the totals to this prefix.
		if (deckType == 1) {
			headerImg.sprite = Resources.Load<Sprite>("Images/DeckEdit/kougekideckhensei");
			GameObject.Find("backDiffenceButton").SetActive(false);
			costLabel.text = "攻撃コスト ";
		} else {
			headerImg.sprite = Resources.Load<Sprite>("Images/DeckEdit/bogyodeckhensei");
			GameObject.Find("backAttackButton").SetActive(false);
			costLabel.text = "防御コスト ";
		}
		
		// The back-to-battle button appears only when one of the three battle screens has left its
		// flag object; backAttackButtonClick reads the same flags.
		if (UserBattleStandby.flag == null
		 && BossAppear.flag == null
		 && EventBossAppear.flag == null
		) {
			GameObject.Find("backBattleButton").SetActive(false);
		}
		// Slot widgets are looked up by name, so the scene must contain add1Button through
		// del4Button; a missing one stays null and setData would throw on it.
		for (var i = 1; i <= 4; i++)
		{
			var d = new DeckEditDetailData();
			d.addButton  = GameObject.Find("add" + i + "Button");
			d.thumb      = GameObject.Find("thumb" + i);
			d.level      = GameObject.Find("level" + i);
			d.attack     = GameObject.Find("attack" + i);
			d.diffence   = GameObject.Find("diffence" + i);
			d.cost       = GameObject.Find("cost" + i);
			d.ex         = GameObject.Find("ex" + i);
			d.changeButton = GameObject.Find("change" + i + "Button");
			d.delButton    = GameObject.Find("del" + i + "Button");
			
			objectList[i-1] = d;
		}
		
	}
	
	void Start () {
		
	}
	// Update is called once per frame
	void Update () {
		
	}
	
	/// <summary>
	/// Server callback for getTUserDeck. The data entry holds the deck (TUserDeck), the slot cards
	/// TUserCard1 to TUserCard4, each with a nested MCard, and the leader as TUserCard with its
	/// master card at data.MCard. If the response or its data entry is missing, the slots and
	/// labels keep what Awake set.
	/// </summary>
	void deckInfoGet(string callback) {
		ConnectDialog.Instance.CloseDialog();
		
		IDictionary resObj = MiniJSON.Json.Deserialize(callback) as IDictionary;
		if (resObj != null) {
			IDictionary dataObj = resObj["data"] as IDictionary;
			if (dataObj != null) {
				IDictionary userDeck = (IDictionary)dataObj["TUserDeck"];
				// Without a stored name, the label shows the deck kind word followed by the deck
				// number.
				if (userDeck != null && !string.IsNullOrEmpty((string)userDeck["name"])) {
					GameObject.Find("deckNameLabel").GetComponent<UILabel>().text = (string)userDeck["name"];
				} else {
					GameObject.Find("deckNameLabel").GetComponent<UILabel>().text = (deckType == 1 ? "攻撃" : "防御") + "デッキ" + deckNum;
				}
				
				IDictionary tUserCard1 = (IDictionary)dataObj["TUserCard1"];
				if (tUserCard1 != null) {
					IDictionary card = (IDictionary)tUserCard1["MCard"];
					setData(1, card, tUserCard1);
				} else {
					setData(1, null, null);
				}
				
				IDictionary tUserCard2 = (IDictionary)dataObj["TUserCard2"];
				if (tUserCard2 != null) {
					IDictionary card = (IDictionary)tUserCard2["MCard"];
					setData(2, card, tUserCard2);
				} else {
					setData(2, null, null);
				}
				
				IDictionary tUserCard3 = (IDictionary)dataObj["TUserCard3"];
				if (tUserCard3 != null) {
					IDictionary card = (IDictionary)tUserCard3["MCard"];
					setData(3, card, tUserCard3);
				} else {
					setData(3, null, null);
				}
				
				IDictionary tUserCard4 = (IDictionary)dataObj["TUserCard4"];
				if (tUserCard4 != null) {
					IDictionary card = (IDictionary)tUserCard4["MCard"];
					setData(4, card, tUserCard4);
				} else {
					setData(4, null, null);
				}
				
				// The leader's master data is read from data's own MCard entry, not from inside
				// TUserCard.
				IDictionary leaderTUserCard = (IDictionary)dataObj["TUserCard"];
				if (leaderTUserCard != null) {
					IDictionary card = (IDictionary)dataObj["MCard"];
					setDataLeader(card, leaderTUserCard);
				} else {
					setDataLeader(null, null);
				}
				
				// Sums cost, attack and defence over the four slots and the leader, using a_cost
				// for attack decks and d_cost otherwise; a card counts only when that cost entry
				// is non-null. Example: slot costs 3, 5, empty, 2 and leader 4 give nowCost 14 and
				// card3Cost 0, and the label ends in 14/ followed by the stored limit.
				if (deckType == 1) {
					int _nowCost = 0;
					int _attack  = 0;
					int _diffence = 0;
					if (tUserCard1 != null && tUserCard1["a_cost"] != null) {
						_nowCost = _nowCost + int.Parse(tUserCard1["a_cost"].ToString());
						card1Cost = int.Parse(tUserCard1["a_cost"].ToString());
						_attack = _attack + int.Parse(tUserCard1["attack"].ToString());
						_diffence = _diffence + int.Parse(tUserCard1["defence"].ToString());
					}
					if (tUserCard2 != null && tUserCard2["a_cost"] != null) {
						_nowCost = _nowCost + int.Parse(tUserCard2["a_cost"].ToString());
						card2Cost = int.Parse(tUserCard2["a_cost"].ToString());
						_attack = _attack + int.Parse(tUserCard2["attack"].ToString());
						_diffence = _diffence + int.Parse(tUserCard2["defence"].ToString());
					}
					if (tUserCard3 != null && tUserCard3["a_cost"] != null) {
						_nowCost = _nowCost + int.Parse(tUserCard3["a_cost"].ToString());
						card3Cost = int.Parse(tUserCard3["a_cost"].ToString());
						_attack = _attack + int.Parse(tUserCard3["attack"].ToString());
						_diffence = _diffence + int.Parse(tUserCard3["defence"].ToString());
					}
					if (tUserCard4 != null && tUserCard4["a_cost"] != null) {
						_nowCost = _nowCost + int.Parse(tUserCard4["a_cost"].ToString());
						card4Cost = int.Parse(tUserCard4["a_cost"].ToString());
						_attack = _attack + int.Parse(tUserCard4["attack"].ToString());
						_diffence = _diffence + int.Parse(tUserCard4["defence"].ToString());
					}
					if (leaderTUserCard != null && leaderTUserCard["a_cost"] != null) {
						_nowCost = _nowCost + int.Parse(leaderTUserCard["a_cost"].ToString());
						_attack = _attack + int.Parse(leaderTUserCard["attack"].ToString());
						_diffence = _diffence + int.Parse(leaderTUserCard["defence"].ToString());
					}
					nowCost = _nowCost;
					// The limit is the PlayerPrefs string muser_a_cost, shown as stored and never
					// compared with the total.
					costLabel.text = costLabel.text + _nowCost + "/" + PlayerPrefs.GetString("muser_a_cost");
					pwLabel.text = "攻撃力:" + _attack + " 防御力:" + _diffence;
				} else {
					int _nowCost = 0;
					int _attack  = 0;
					int _diffence = 0;
					if (tUserCard1 != null && tUserCard1["d_cost"] != null) {
						_nowCost = _nowCost + int.Parse(tUserCard1["d_cost"].ToString());
						card1Cost = int.Parse(tUserCard1["d_cost"].ToString());
						_attack = _attack + int.Parse(tUserCard1["attack"].ToString());
						_diffence = _diffence + int.Parse(tUserCard1["defence"].ToString());
					}
					if (tUserCard2 != null && tUserCard2["d_cost"] != null) {
						_nowCost = _nowCost + int.Parse(tUserCard2["d_cost"].ToString());
						card2Cost = int.Parse(tUserCard2["d_cost"].ToString());
						_attack = _attack + int.Parse(tUserCard2["attack"].ToString());
						_diffence = _diffence + int.Parse(tUserCard2["defence"].ToString());
					}
					if (tUserCard3 != null && tUserCard3["d_cost"] != null) {
						_nowCost = _nowCost + int.Parse(tUserCard3["d_cost"].ToString());
						card3Cost = int.Parse(tUserCard3["d_cost"].ToString());
						_attack = _attack + int.Parse(tUserCard3["attack"].ToString());
						_diffence = _diffence + int.Parse(tUserCard3["defence"].ToString());
					}
					if (tUserCard4 != null && tUserCard4["d_cost"] != null) {
						_nowCost = _nowCost + int.Parse(tUserCard4["d_cost"].ToString());
						card4Cost = int.Parse(tUserCard4["d_cost"].ToString());
						_attack = _attack + int.Parse(tUserCard4["attack"].ToString());
						_diffence = _diffence + int.Parse(tUserCard4["defence"].ToString());
					}
					if (leaderTUserCard != null && leaderTUserCard["d_cost"] != null) {
						_nowCost = _nowCost + int.Parse(leaderTUserCard["d_cost"].ToString());
						_attack = _attack + int.Parse(leaderTUserCard["attack"].ToString());
						_diffence = _diffence + int.Parse(leaderTUserCard["defence"].ToString());
					}
					nowCost = _nowCost;
					costLabel.text = costLabel.text + _nowCost + "/" + PlayerPrefs.GetString("muser_d_cost");
					pwLabel.text = "攻撃力:" + _attack + " 防御力:" + _diffence;
				}
				
			}
		}
		
		for (var i = 2; i <= 5; i++) {
			
			var beforeBtn = GameObject.Find("add" + (i-1) + "Button");
			if (beforeBtn != null)
			{
				GameObject nowBtn;
				if (i != 5) {
					nowBtn = GameObject.Find("add" + i + "Button");
				} else {
					if (deckType == 1) {
						nowBtn = GameObject.Find("backAttackButton");
					} else {
						nowBtn = GameObject.Find("backDiffenceButton");
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Fills slot arrNum (1 to 4) from a master card and the user's copy of it, or, when mCard is
	/// null, turns the slot into an empty slot with only its add button.
	/// </summary>
	void setData(int arrNum, IDictionary mCard, IDictionary tUserCard) {
		if (mCard != null) {
			objectList[arrNum-1].addButton.SetActive(false);
			objectList[arrNum-1].thumb.GetComponent<UI2DSprite>().sprite2D = CardData.getThumbSprite(mCard["id"].ToString());
			// Each label keeps the prefix text set in the scene and gets the value appended, which
			// is why this runs only once per scene load.
			objectList[arrNum-1].level.GetComponent<UILabel>().text     = objectList[arrNum-1].level.GetComponent<UILabel>().text + tUserCard["level"].ToString();
			objectList[arrNum-1].attack.GetComponent<UILabel>().text    = objectList[arrNum-1].attack.GetComponent<UILabel>().text + tUserCard["attack"].ToString();
			objectList[arrNum-1].diffence.GetComponent<UILabel>().text = objectList[arrNum-1].diffence.GetComponent<UILabel>().text + tUserCard["defence"].ToString();
			
			if (deckType == 1) {
				objectList[arrNum-1].cost.GetComponent<UILabel>().text   = objectList[arrNum-1].cost.GetComponent<UILabel>().text + tUserCard["a_cost"].ToString();
			} else {
				objectList[arrNum-1].cost.GetComponent<UILabel>().text   = objectList[arrNum-1].cost.GetComponent<UILabel>().text + tUserCard["d_cost"].ToString();
			}
			
			objectList[arrNum-1].ex.GetComponent<UILabel>().text = objectList[arrNum-1].ex.GetComponent<UILabel>().text + tUserCard["exp"].ToString();
			
			// The thumb's CardNode carries the card's data for deckCardClick; every field is
			// stored as a string, and a null entry becomes an empty string through the
			// concatenation.
			CardNode cardNode = objectList[arrNum-1].thumb.GetComponent<CardNode>();
			cardNode.tUserCardId = ""     + tUserCard["id"];
			cardNode.mCardId = ""     + mCard["id"];
			cardNode.cardName = ""     + mCard["name"];
			cardNode.image = ""     + mCard["image"];
			cardNode.zokusei = ""     + mCard["zokusei"];
			cardNode.level = ""     + tUserCard["level"];
			cardNode.shinka = ""     + mCard["shinka"];
			cardNode.rare = ""     + mCard["reserv"];
			cardNode.attackArts = ""     + mCard["a_hissatu"];
			cardNode.defenceArts = ""     + mCard["d_hissatu"];
			cardNode.attack = ""     + tUserCard["attack"];
			cardNode.defence = ""     + tUserCard["defence"];
			cardNode.attackCost = ""     + tUserCard["a_cost"];
			cardNode.defenceCost = ""     + tUserCard["d_cost"];
			cardNode.comment = ""     + mCard["web_comment"];
			// Only the string "1" counts as true for the leader and favourite flags.
			cardNode.isLeader = tUserCard["is_leader"].ToString() == "1" ? true :false;
			cardNode.isFavorite = tUserCard["is_favorite"].ToString() == "1" ? true :false;
			
		} else {
			// The thumb and its CardNode are left untouched, so the stat labels and the change and
			// delete buttons are hidden instead.
			objectList[arrNum-1].addButton.SetActive(true);
			objectList[arrNum-1].level.SetActive(false);
			objectList[arrNum-1].attack.SetActive(false);
			objectList[arrNum-1].diffence.SetActive(false);
			objectList[arrNum-1].cost.SetActive(false);
			objectList[arrNum-1].ex.SetActive(false);
			objectList[arrNum-1].changeButton.SetActive(false);
			objectList[arrNum-1].delButton.SetActive(false);
		}
	}
	
	/// <summary>
	/// Fills the leader thumbnail thumbL in the same way as a slot, but has no stat labels; with a
	/// null mCard nothing is changed.
	/// </summary>
	void setDataLeader(IDictionary mCard, IDictionary tUserCard) {
		if (mCard != null) {
			var thumb = GameObject.Find("thumbL");
			thumb.GetComponent<UI2DSprite>().sprite2D = CardData.getThumbSprite((string)mCard["id"]);
			
			CardNode cardNode = thumb.GetComponent<CardNode>();
			cardNode.tUserCardId = ""     + tUserCard["id"];
			cardNode.mCardId = ""     + mCard["id"];
			cardNode.cardName = ""     + mCard["name"];
			cardNode.image = ""     + mCard["image"];
			cardNode.zokusei = ""     + mCard["zokusei"];
			cardNode.level = ""     + tUserCard["level"];
			cardNode.shinka = ""     + mCard["shinka"];
			cardNode.rare = ""     + mCard["reserv"];
			cardNode.attackArts = ""     + mCard["a_hissatu"];
			cardNode.defenceArts = ""     + mCard["d_hissatu"];
			cardNode.attack = ""     + tUserCard["attack"];
			cardNode.defence = ""     + tUserCard["defence"];
			cardNode.attackCost = ""     + tUserCard["a_cost"];
			cardNode.defenceCost = ""     + tUserCard["d_cost"];
			cardNode.comment = ""     + mCard["web_comment"];
			cardNode.isLeader = tUserCard["is_leader"].ToString() == "1" ? true :false;
			cardNode.isFavorite = tUserCard["is_favorite"].ToString() == "1" ? true :false;
		}
	}
	
	/// <summary>
	/// Per-slot entry points for the four delete buttons.
	/// </summary>
	public void del1ButtonClick() { delButtonClick(1); }
	public void del2ButtonClick() { delButtonClick(2); }
	public void del3ButtonClick() { delButtonClick(3); }
	public void del4ButtonClick() { delButtonClick(4); }
	void delButtonClick(int card_num) {
		// On Windows the delete request is sent at once. Elsewhere a yes/no dialog asks first, and
		// only a yes sends the request and shows the connect dialog.
		if (SystemInfo.operatingSystem.Contains("Windows"))
		{
			delNum = card_num;
			HttpApi.Instance.deleteTUserDeckCard( afterDeleteCard, deckType.ToString(), deckNum.ToString(), card_num);
		}
		else
		{
			DialogManager.Instance.SetLabel("はい", "いいえ", "OK");
			DialogManager.Instance.ShowSelectDialog("このカードをデッキから外します。よろしいですか？", delegate(bool result) {
				if (result) {
					delNum = card_num;
					ConnectDialog.Instance.ShowDialog();
					HttpApi.Instance.deleteTUserDeckCard( afterDeleteCard, deckType.ToString(), deckNum.ToString(), card_num);
				}
			});
		}
	}
	
	/// <summary>
	/// On success the scene is reloaded, so Awake fetches the deck again and rebuilds every slot,
	/// total and label from scratch; otherwise only the dialog is closed.
	/// </summary>
	void afterDeleteCard(string callback) {
		ConnectDialog.Instance.CloseDialog();
		
		Dictionary<string, object> resObj = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if (resObj != null && resObj["error"] == null) {
			Application.LoadLevel("DeckEditDetail");
		}
	}
	
	/// <summary>
	/// Passes the slot number and the cost of the rest of the deck to DeckCardSet; with nowCost 14
	/// and card1Cost 3, NowCost becomes 11.
	/// </summary>
	public void set1ButtonClick() {
		PlayerPrefs.SetInt("DeckEditCardNum", 1);
		PlayerPrefs.SetInt("NowCost", nowCost - card1Cost);
		Application.LoadLevel("DeckCardSet");
	}
	public void set2ButtonClick() {
		PlayerPrefs.SetInt("DeckEditCardNum", 2);
		PlayerPrefs.SetInt("NowCost", nowCost - card2Cost);
		Application.LoadLevel("DeckCardSet");
	}
	
	public void set3ButtonClick() {
		PlayerPrefs.SetInt("DeckEditCardNum", 3);
		PlayerPrefs.SetInt("NowCost", nowCost - card3Cost);
		Application.LoadLevel("DeckCardSet");
	}
	public void set4ButtonClick() {
		PlayerPrefs.SetInt("DeckEditCardNum", 4);
		PlayerPrefs.SetInt("NowCost", nowCost - card4Cost);
		Application.LoadLevel("DeckCardSet");
	}
	
	/// <summary>
	/// The flags are checked in a fixed order: the first non-null one is destroyed and its scene
	/// loaded, so only one battle screen is returned to. With no flag the user goes back to
	/// DeckEdit.
	/// </summary>
	public void backAttackButtonClick() {
		if (UserBattleStandby.flag != null) {
			Destroy(UserBattleStandby.flag);
			Application.LoadLevel("UserBattleStandby");
		} else if (BossAppear.flag != null) {
			Destroy(BossAppear.flag);
			Application.LoadLevel("BossAppear");
		} else if (EventBossAppear.flag != null) {
			Destroy(EventBossAppear.flag);
			Application.LoadLevel("EventBossAppear");
		} else {
			Application.LoadLevel("DeckEdit");
		}
	}
	public void backDiffenceButtonClick() {
		// DeckEditReturnType 1 is left in PlayerPrefs for DeckEdit; the attack path never sets it.
		PlayerPrefs.SetInt("DeckEditReturnType", 1);
		Application.LoadLevel("DeckEdit");
	}
	public void backButtonClick() {
		// Only deckType 2 takes the defence path; any other value, including 1, takes the attack
		// path.
		if (deckType == 2) {
			backDiffenceButtonClick();
		} else {
			backAttackButtonClick();
		}
	}
	
	/// <summary>
	/// Clicks on a thumb whose CardNode has no mCardId are ignored. Otherwise the card's fields are
	/// copied into the persistent keepCardNode before CardDetailReadOnly loads, because the clicked
	/// object is destroyed with this scene.
	/// </summary>
	public void deckCardClick(GameObject obj) {
		CardNode cardNode = obj.GetComponent<CardNode>();
		if (!string.IsNullOrEmpty(cardNode.mCardId)) {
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
