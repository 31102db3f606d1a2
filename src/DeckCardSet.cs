/*
 * Lets the player choose a card for one slot of an attack or guard deck. Awake reads deck kind,
 * deck number, slot number and used cost from PlayerPrefs, sets header art and tab states, then
 * calls GetTCardList. GetTCardList builds a filter and a sort order from the tabs and the sort
 * label and asks the server for cards, and getCardList fills the grid with one row per card.
 * Choosing a row checks the cost limit and sends the slot assignment, and afterSetCard opens
 * DeckEditDetail on success. Tapping a thumbnail copies the card into the static keepCardNode and
 * opens the read-only detail screen.
 */
using UnityEngine;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System;
using MiniJSON;

public class DeckCardSet : MonoBehaviour {

	// 1:アタック それ以外:ガード
	private int deckType;
	// デッキ番号
	private int deckNum;
	// 編集カードの枚数番号
	private int deckEditCardNum;
	// 現在使っているコスト
	private int nowCost;

	/// <summary>
	/// Filter tabs: the disabled tab is the selected filter. GetTCardList reads which tab is off to
	/// pick the attribute filter.
	/// </summary>
	private UIButton showAllTab;
	private UIButton showAllSetsu;
	private UIButton showAllGetsu;
	private UIButton showAllKa;

	/// <summary>
	/// Card kept across scene loads for the detail screen. Each Awake creates it fresh, and
	/// cardClick fills it.
	/// </summary>
	public static CardNode keepCardNode;
	
	// Use this for initialization
	void Awake () {
		// Each screen's kept card survives scene loads, so any left by this or the other card
		// screens is destroyed first, leaving only the new one alive.
		if (keepCardNode != null) Destroy(keepCardNode.gameObject);
		if (CardEvolution.keepCardNode != null) Destroy(CardEvolution.keepCardNode.gameObject);
		if (CardUpgrade.keepCardNode != null) Destroy(CardUpgrade.keepCardNode.gameObject);
		if (DeckEdit.keepCardNode != null) Destroy(DeckEdit.keepCardNode.gameObject);
		if (DeckEditDetail.keepCardNode != null) Destroy(DeckEditDetail.keepCardNode.gameObject);
		
		GameObject card = new GameObject("CardNode");
		keepCardNode = card.AddComponent<CardNode>();
		// Without this, the kept card would be destroyed when cardClick loads the detail scene.
		GameObject.DontDestroyOnLoad(keepCardNode);
		
		Sound.Instance.startMainSound();
		Application.LoadLevelAdditive ("Footer");
		
		// デッキタイプを取得
		deckType = PlayerPrefs.GetInt("DeckEditKind");
		// デッキ番号を取得
		deckNum = PlayerPrefs.GetInt("DeckEditNum");
		// 編集カード番号を取得
		deckEditCardNum = PlayerPrefs.GetInt("DeckEditCardNum");
		// 使用コストを取得
		nowCost = PlayerPrefs.GetInt("NowCost");
		
		// The tabs must be found before GetTCardList runs, because it reads their enabled state. A
		// missing object gives a null reference here.
		showAllTab = GameObject.Find("ShowAllTab").GetComponent<UIButton>();
		showAllSetsu = GameObject.Find("ShowSetsuTab").GetComponent<UIButton>();
		showAllGetsu = GameObject.Find("ShowGetsuTab").GetComponent<UIButton>();
		showAllKa = GameObject.Find("ShowKaTab").GetComponent<UIButton>();
		
		// ソート情報を反映
		string cardOrder = Base64.FromBase64(PlayerPrefs.GetString("CARD_ORDER"));
		// ClickSort stores the popup value through Base64.ToBase64, and Base64.FromBase64 reverses
		// it. When the result is non-empty, the popup and the label are set from it so the first
		// request already uses the saved order.
		if(cardOrder != string.Empty){
			GameObject sort = GameObject.Find("SortPullDown");
			UILabel sortLabel = sort.GetComponent<UILabel>();
			UIPopupList popup = sort.GetComponent<UIPopupList>();
			popup.value = cardOrder;
			// The label holds the trimmed popup value followed by whatever spaceandpulldown
			// returns. GetTCardList later matches this text with Contains.
			sortLabel.text = popup.value.Trim()+Base64.spaceandpulldown(popup.value.Trim());
		}
		
		// The All tab starts disabled, which means no attribute filter: zokei stays null in
		// GetTCardList.
		showAllTab.isEnabled = false;
		showAllSetsu.isEnabled = true;
		showAllGetsu.isEnabled = true;
		showAllKa.isEnabled = true;
		
		// ヘッダのスプライト分け
		SpriteRenderer header = GameObject.Find("header").GetComponent<SpriteRenderer>();
		// ラベル
		UISprite label = GameObject.Find("label").GetComponent<UISprite>();
		
		// アタックデッキなら
		if(deckType == 1){
			// Deck numbers 1 to 5 pick the label sprite; any other number leaves the label as it
			// is.
			header.sprite = Resources.Load<Sprite>("Images/DeckEdit/152");
			switch(deckNum){
				case 1: label.spriteName = "156"; break;
				case 2: label.spriteName = "157"; break;
				case 3: label.spriteName = "158"; break;
				case 4: label.spriteName = "159"; break;
				case 5: label.spriteName = "160"; break;
			}
		}
		else{
			// Every deckType other than 1 is treated as a guard deck, with its own header and the
			// same 1 to 5 mapping.
			header.sprite = Resources.Load<Sprite>("Images/DeckEdit/153");
			switch(deckNum){
				case 1: label.spriteName = "161"; break;
				case 2: label.spriteName = "162"; break;
				case 3: label.spriteName = "163"; break;
				case 4: label.spriteName = "164"; break;
				case 5: label.spriteName = "165"; break;
			}
		}
		
		// Called last in Awake, after the tabs and the sort label are set, because the request
		// reads both.
		GetTCardList();		
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	//カード一覧
	private void GetTCardList(){
		// Old rows are destroyed first so that each filter or sort change rebuilds the list from
		// scratch.
		GameObject scrollView = GameObject.Find("ScrollView");
		UIGrid uiGrid = scrollView.GetComponent<UIGrid>();
		
		//子要素を削除する場合
	    foreach (Transform child in uiGrid.transform) {
	      Destroy(child.gameObject);
	    }
		
		MUser muser = MUser.createLoadData();

		string orderby = null;
		string zokei = null;
				
		// The first disabled tab in this order wins: Setsu gives "1", Getsu gives "2" and Ka gives
		// "3". With the All tab selected, none match and zokei stays null.
		if(!showAllSetsu.isEnabled){
			zokei = "1";
		}
		else if(!showAllGetsu.isEnabled){
			zokei = "2";
		}
		else if(!showAllKa.isEnabled){
			zokei = "3";
		}
		
		GameObject obj = GameObject.Find("SortPullDown");
		UILabel uiLabel = obj.GetComponent<UILabel>();
		
		// Matching is by substring, so the suffix added to the label does not matter. For example,
		// a label holding 攻撃力が高い順 gives "TUserCard.attack DESC". An empty label, or text matching
		// no entry, leaves orderby null.
		if(uiLabel.text.Length != 0 ){
			//最新取得順チェック
			if(uiLabel.text.Contains("最新獲得順")){
				orderby = "TUserCard.created DESC";
			}
			else if(uiLabel.text.Contains("LVが高い順")){
				orderby = "TUserCard.level DESC";
			}
			else if(uiLabel.text.Contains("LVが低い順")){
				orderby = "TUserCard.level";
			}
			else if(uiLabel.text.Contains("攻撃力が高い順")){
				orderby = "TUserCard.attack DESC";
			}
			else if(uiLabel.text.Contains("攻撃力が低い順")){
				orderby = "TUserCard.attack";
			}
			else if(uiLabel.text.Contains("防御力が高い順")){
				orderby = "TUserCard.defence DESC";
			}
			else if(uiLabel.text.Contains("防御力が低い順")){
				orderby = "TUserCard.defence";
			}
			else if(uiLabel.text.Contains("レア度が高い順")){
				orderby = "MCard.shinka DESC";
			}
			else if(uiLabel.text.Contains("レア度が低い順")){
				orderby = "MCard.shinka";
			}
			else if(uiLabel.text.Contains("攻撃コストが高い順")){
				orderby = "TUserCard.a_cost DESC";
			}
			else if(uiLabel.text.Contains("攻撃コストが低い順")){
				orderby = "TUserCard.a_cost";
			}
			else if(uiLabel.text.Contains("防御コストが高い順")){
				orderby = "TUserCard.d_cost DESC";
			}
			else if(uiLabel.text.Contains("防御コストが低い順")){
				orderby = "TUserCard.d_cost";
			}
		}
		
		// The connect dialog stays open until getCardList closes it. The request carries the user
		// id, the attribute filter, the order, the deck kind and the deck number.
		ConnectDialog dialog = ConnectDialog.Instance;
		dialog.ShowDialog();
		HttpApi.Instance.GetTCardListForDeck(new HttpApi.connectCallback(getCardList), muser.id, zokei, orderby, deckType, deckNum);
	}
	
	private void getCardList(string callback){
		ConnectDialog dialog = ConnectDialog.Instance;
		// The dialog is closed before parsing, so it also closes when the reply is not a JSON
		// object. In that case the grid stays empty, since the old rows were already removed.
		dialog.CloseDialog();

		var dicData = Json.Deserialize(callback) as Dictionary<string, object>;
		
		if(dicData != null){
			GameObject obj = GameObject.Find("ScrollView");
			UIGrid uiGrid = obj.GetComponent<UIGrid>();
			
			// Each entry of data holds a TUserCard and an MCard dictionary describing one owned
			// card.
			IList dataList = dicData["data"] as IList;
			
			foreach (IDictionary card in dataList) {
				// The entry holding MUser is no card: it is skipped and the list goes on.
				if(card.Contains("MUser"))	continue;
				IDictionary tCard = (IDictionary)card["TUserCard"];
				IDictionary mCard = (IDictionary)card["MCard"];
				
				// Leader cards are skipped, so they never appear as choices for the slot.
				if(tCard["is_leader"].ToString() == "1")continue;
				
				// Each row is a new DeckCardNode prefab instance added under the grid. Its
				// CardNode keeps every value as text, and a null value becomes an empty string
				// through the concatenation.
				GameObject cardObj = Resources.Load<GameObject>("Images/DeckEdit/DeckCardNode");
				GameObject tcard = NGUITools.AddChild(obj, cardObj);
				
				tcard.GetComponent<CardNode>().tUserCardId = string.Empty + tCard["id"];
				tcard.GetComponent<CardNode>().mCardId = string.Empty + mCard["id"];
				tcard.GetComponent<CardNode>().cardName = string.Empty + mCard["name"];
				tcard.GetComponent<CardNode>().image = string.Empty + mCard["image"];
				tcard.GetComponent<CardNode>().zokusei = string.Empty + mCard["zokusei"];
				tcard.GetComponent<CardNode>().level = string.Empty + tCard["level"];
				tcard.GetComponent<CardNode>().attackArts = string.Empty + mCard["a_hissatu"];
				tcard.GetComponent<CardNode>().defenceArts = string.Empty + mCard["d_hissatu"];
				tcard.GetComponent<CardNode>().rare = string.Empty + mCard["reserv"];
				tcard.GetComponent<CardNode>().comment = string.Empty + mCard["web_comment"];
				tcard.GetComponent<CardNode>().attack = string.Empty + tCard["attack"];
				tcard.GetComponent<CardNode>().defence = string.Empty + tCard["defence"];
				tcard.GetComponent<CardNode>().attackCost = string.Empty + tCard["a_cost"];
				tcard.GetComponent<CardNode>().defenceCost = string.Empty + tCard["d_cost"];
				tcard.GetComponent<CardNode>().isLeader = tCard["is_leader"].ToString() == "1";
				tcard.GetComponent<CardNode>().isFavorite = tCard["is_favorite"].ToString() == "1" ;
				
				tcard.transform.Find("cardname").GetComponent<UILabel>().text = string.Empty + mCard["name"];
				
				UILabel attack = tcard.transform.Find("attack").GetComponent<UILabel>();
				// The labels are appended to rather than replaced, so any text already in the
				// prefab stays in front of the value.
				attack.text += string.Empty + tCard["attack"];
				
				UILabel diffence = tcard.transform.Find("diffence").GetComponent<UILabel>();
				diffence.text += string.Empty + tCard["defence"];
				
				UILabel level = tcard.transform.Find("level").GetComponent<UILabel>();
				level.text += string.Empty + tCard["level"];
				
				
				// The cost shown matches the deck kind: attack cost for attack decks, defence cost
				// otherwise. decideButtonClick makes the same choice.
				if(deckType == 1){
					UILabel cost = tcard.transform.Find("cost").GetComponent<UILabel>();
					cost.text += string.Empty + tCard["a_cost"];
				}
				else{
					UILabel cost = tcard.transform.Find("cost").GetComponent<UILabel>();
					cost.text += string.Empty + tCard["d_cost"];	
				}
				
				UILabel ex = tcard.transform.Find("ex").GetComponent<UILabel>();
				ex.text += string.Empty + tCard["exp"];
				
				//決定ボタンをアタッチ
				EventDelegate eventDelegate = new EventDelegate(this, "decideButtonClick");
				// The row object is bound as the first parameter, so the handler knows which
				// card was chosen.
				EventDelegate.Parameter parameter = eventDelegate.parameters[0]; 
				parameter.obj = tcard; 
				UIButton decideButton = tcard.transform.Find("decideButton").GetComponent<UIButton>();
				decideButton.onClick.Add(eventDelegate); 				
				
				//画像アタッチ
				UI2DSprite thumb = tcard.transform.FindChild ("thumb").GetComponent<UI2DSprite> ();
				// The thumbnail sprite is looked up by the master card id.
				thumb.sprite2D = CardData.getThumbSprite(mCard["id"].ToString());
				
				//タップイベント
				List<EventDelegate> event3 = new List<EventDelegate>();
				EventDelegate eventDelegate3 = new EventDelegate(this, "cardClick");
				event3.Add (eventDelegate3);
				EventDelegate.Parameter parameter3 = eventDelegate3.parameters[0]; 
				parameter3.obj = tcard;
				
				UIButton btnParent3 = tcard.transform.FindChild("thumb").GetComponent<UIButton>();			
				// The thumbnail's onClick list is replaced rather than appended, so cardClick is
				// its only handler. The row is bound as the parameter, the same way as for the
				// decide button.
				btnParent3.onClick = event3;							
			}

			//グリッドの位置を調整する場合
			uiGrid.Reposition();
			
		}
	}
	
	public void decideButtonClick(UnityEngine.Object id){
		// The argument is the row object bound to the decide button in getCardList.
		GameObject obj = (GameObject)id;
			
		int checkCost;
		int currentCost;
		// アタック
		if(deckType == 1){
			// The cost limit is stored as a string in PlayerPrefs and the card cost as text in
			// CardNode, so both go through int.Parse.
			checkCost = int.Parse(PlayerPrefs.GetString("muser_a_cost"));
			currentCost = int.Parse(obj.GetComponent<CardNode>().attackCost);
		}
		// ディフェンス
		else{
			checkCost = int.Parse(PlayerPrefs.GetString("muser_d_cost"));
			currentCost = int.Parse(obj.GetComponent<CardNode>().defenceCost);
		}
					
		// A card is refused when the used cost plus its cost exceeds the limit. With a limit of 30
		// and nowCost of 25, a card of cost 5 passes (30 < 30 is false), but a card of cost 6 is
		// refused.
		if(checkCost < (nowCost+currentCost)){
			DialogManager.Instance.SetLabel("Yes","No","閉じる");			
			// The dialog callback does nothing, and the return leaves the list and the slot
			// unchanged.
			DialogManager.Instance.ShowSubmitDialog("コストを超えてしまう為、設定できません。", delegate(bool result){
			});			
			return;
		}		
		
		// On Windows the assignment is sent at once. Elsewhere a yes/no dialog asks first and
		// sends only on yes. Both paths send deck kind, deck number, slot number and the row's
		// user card id.
		if(SystemInfo.operatingSystem.Contains("Windows")){
			string tCardId = obj.GetComponent<CardNode>().tUserCardId;
			ConnectDialog dialog = ConnectDialog.Instance;
			dialog.ShowDialog();
			
			HttpApi.Instance.setTUserDeckCard(new HttpApi.connectCallback(afterSetCard), deckType.ToString(), deckNum.ToString(), deckEditCardNum, tCardId);
		}else{
			DialogManager.Instance.SetLabel("はい", "いいえ", "OK");
			DialogManager.Instance.ShowSelectDialog("このカードを設定します。よろしいですか？", delegate(bool result){
				if(result == true){
					string tCardId = obj.GetComponent<CardNode>().tUserCardId;
					ConnectDialog dialog = ConnectDialog.Instance;
					dialog.ShowDialog();
					
					HttpApi.Instance.setTUserDeckCard(new HttpApi.connectCallback(afterSetCard), deckType.ToString(), deckNum.ToString(), deckEditCardNum, tCardId);
				}
			});
		}		
	}
	
	/// <summary>
	/// Only a parsed reply whose error entry is null leads to DeckEditDetail. Otherwise the screen
	/// stays, with the connect dialog already closed.
	/// </summary>
	private void afterSetCard(string callback){
		ConnectDialog dialog = ConnectDialog.Instance;
		dialog.CloseDialog();
		
		var dicData = Json.Deserialize(callback) as Dictionary<string, object>;
		
		if(dicData != null){
			if(dicData["error"] == null){				
				Application.LoadLevel("DeckEditDetail");
			}
		}
	}
	
	/// <summary>
	/// Only the label text is updated from the popup; the list is not reloaded until ClickSort
	/// runs.
	/// </summary>
	public void OnChangeSortCategory(){
		GameObject sort = GameObject.Find("SortPullDown");
		UILabel label = sort.GetComponent<UILabel>();
		UIPopupList popup = sort.GetComponent<UIPopupList>();
		label.text = popup.value.Trim()+Base64.spaceandpulldown(popup.value.Trim());
	}
	
	/// <summary>
	/// Each tab handler enables all four tabs, disables the chosen one and reloads, so exactly one
	/// tab is disabled after any click.
	/// </summary>
	public void ClickAll(){
		ResetZokuseiButton();
		showAllTab.isEnabled = false;
		
		GetTCardList();
	}
	
	public void ClickSetsu(){
		ResetZokuseiButton();
		showAllSetsu.isEnabled = false;
		
		GetTCardList();
	}
	
	public void ClickGetsu(){
		ResetZokuseiButton();
		showAllGetsu.isEnabled = false;
		
		GetTCardList();
	}
	
	public void ClickKa(){
		ResetZokuseiButton();
		showAllKa.isEnabled = false;
		
		GetTCardList();
	}
	
	//ソートマネージャへ渡して再度カード一覧読み込み
	public void ClickSort(){
		// The popup value is saved so the next Awake can restore it. The list is then rebuilt from
		// the label text, which OnChangeSortCategory keeps in step with the popup.
		GameObject sort = GameObject.Find("SortPullDown");
		UIPopupList popup = sort.GetComponent<UIPopupList>();
		
		PlayerPrefs.SetString("CARD_ORDER", Base64.ToBase64(popup.value));
		GetTCardList();
	}
	
	private void ResetZokuseiButton(){
		showAllTab.isEnabled = true;
		showAllSetsu.isEnabled = true;
		showAllGetsu.isEnabled = true;
		showAllKa.isEnabled = true;
	}
	
	public void backAttackButtonClick(){
		// Both back handlers open the same scene and leave the slot unchanged.
		Application.LoadLevel("DeckEditDetail");
	}
	
	public void backDiffenceButtonClick(){
		Application.LoadLevel("DeckEditDetail");
	}
	
	private void cardClick(GameObject obj){
		//カードタップ処理
		keepCardNode.tUserCardId = obj.GetComponent<CardNode>().tUserCardId;
		keepCardNode.mCardId = obj.GetComponent<CardNode>().mCardId;
		keepCardNode.cardName = obj.GetComponent<CardNode>().cardName;
		keepCardNode.image = obj.GetComponent<CardNode>().image;
		keepCardNode.zokusei = obj.GetComponent<CardNode>().zokusei;
		keepCardNode.level = obj.GetComponent<CardNode>().level;
		keepCardNode.shinka = obj.GetComponent<CardNode>().shinka;
		keepCardNode.rare = obj.GetComponent<CardNode>().rare;
		keepCardNode.attackArts = obj.GetComponent<CardNode>().attackArts;
		keepCardNode.defenceArts = obj.GetComponent<CardNode>().defenceArts;
		keepCardNode.comment = obj.GetComponent<CardNode>().comment;
		keepCardNode.attack = obj.GetComponent<CardNode>().attack;
		keepCardNode.defence = obj.GetComponent<CardNode>().defence;
		keepCardNode.attackCost = obj.GetComponent<CardNode>().attackCost;
		keepCardNode.defenceCost = obj.GetComponent<CardNode>().defenceCost;
		keepCardNode.mCharaCardId = obj.GetComponent<CardNode>().mCharaCardId;
		keepCardNode.shinka = obj.GetComponent<CardNode>().shinka;
		keepCardNode.isLeader = obj.GetComponent<CardNode>().isLeader;
		keepCardNode.isFavorite = obj.GetComponent<CardNode>().isFavorite;
		
		Application.LoadLevel("CardDetailReadOnly");
	}
}
