/*
 * Lists the user's cards for choosing an evolution base, filtered by attribute tab and ordered by
 * a saved sort choice. Start restores the sort label and requests the list from HttpApi.
 * getCardList builds one grid node per card from the JSON reply, and a tap on a node goes to
 * ClickCardDetail. That method copies the tapped node into the persistent CardBox.keepCardNode,
 * which Start creates and the next Awake destroys, and then opens the evolution scene. The tab and
 * sort handlers only change the tab state or the saved order and then fetch the list again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System;

public class CardEvolutionBox : MonoBehaviour {
	private UIButton showAllTab;
	private UIButton showAllSetsu;
	private UIButton showAllGetsu;
	private UIButton showAllKa;

	/// <summary>
	/// Clears the card holders kept by the other card screens, so that none carries over into this
	/// scene.
	/// </summary>
	void Awake(){
		// 情報を削除
		Destroy(CardBox.keepCardNode);
		if (CardUpgrade.keepCardNode != null) Destroy(CardUpgrade.keepCardNode.gameObject);
		if (DeckEdit.keepCardNode != null) Destroy(DeckEdit.keepCardNode.gameObject);
		if (DeckEditDetail.keepCardNode != null) Destroy(DeckEditDetail.keepCardNode.gameObject);
		if (DeckCardSet.keepCardNode != null) Destroy(DeckCardSet.keepCardNode.gameObject);

		/*音*/
		Sound.Instance.startMainSound();
		Application.LoadLevelAdditive ("Footer");
	}
	
	void Start () {
		showAllTab = GameObject.Find ("ShowAllTab").GetComponent<UIButton>();
		showAllSetsu = GameObject.Find ("ShowSetsuTab").GetComponent<UIButton>();
		showAllGetsu = GameObject.Find ("ShowGetsuTab").GetComponent<UIButton>();
		showAllKa = GameObject.Find ("ShowKaTab").GetComponent<UIButton>();

		//並び順
		string cardOrder = Base64.FromBase64(PlayerPrefs.GetString ("CARD_ORDER"));
		// The pull-down's value and label are restored from the Base64 text saved by ClickSort, so
		// GetTCardList below reads the saved order from the label.
		if(cardOrder != string.Empty){
			GameObject pullDownTextObj;
			pullDownTextObj = GameObject.Find ("SortPullDown");
			UILabel pullDownLabel = pullDownTextObj.GetComponent<UILabel>();
			UIPopupList pullDownpop = pullDownTextObj.GetComponent<UIPopupList>();
			pullDownpop.value = cardOrder;
			pullDownLabel.text = pullDownpop.value.Trim() + Base64.spaceandpulldown(pullDownpop.value.Trim());
		}
		
		// The ALL tab starts selected. A disabled button marks the selected tab, which
		// GetTCardList reads as the attribute filter.
		showAllTab.isEnabled = false;
		showAllSetsu.isEnabled = true;
		showAllGetsu.isEnabled = true;
		showAllKa.isEnabled = true;
		GetTCardList();
		
		// The holder is created after Awake has destroyed the previous one and survives scene
		// loads, so ClickCardDetail can pass the chosen card to the next scene.
		GameObject cardObj = new GameObject("CardNode");
		CardBox.keepCardNode = cardObj.AddComponent<CardNode>();
		DontDestroyOnLoad( CardBox.keepCardNode );
	}

	void Update () {
	}

	/// <summary>
	/// サービスからTカードリストを取得し、生成する
	/// </summary>
	void GetTCardList(){
		
		GameObject panel = GameObject.Find("Scroll View");
		UIGrid grid = panel.GetComponent<UIGrid>();
		
		// The old nodes are removed before the new request is sent, so the grid is emptied even if
		// the reply never arrives.
		foreach(Transform child in grid.transform)
		{
			Destroy(child.gameObject);
		}

		MUser user = MUser.createLoadData();
		String sortOrder = null;
		String zokusei = null;

		//屬性のソート
		if(!showAllSetsu.isEnabled){
			zokusei = "1";
		}else if(!showAllGetsu.isEnabled){
			zokusei = "2";
		}else if(!showAllKa.isEnabled){
			zokusei = "3";
		}

		//ソートする文字列の取得
		GameObject pullDownTextObj;
		pullDownTextObj = GameObject.Find ("SortPullDown");
		UILabel pullDownLabel = pullDownTextObj.GetComponent<UILabel>();
		// sortOrder holds an ORDER BY fragment chosen by matching the label text, so the Japanese
		// strings must match the pull-down entries exactly. An unknown label leaves it null.
		if(pullDownLabel.text.Length != 0) {
			if (pullDownLabel.text.Contains("最新獲得順")) {
				sortOrder = "TUserCard.created DESC";
			}else if(pullDownLabel.text.Contains("LVが高い順")){
				sortOrder = "TUserCard.level DESC"; 
			}else if(pullDownLabel.text.Contains("LVが低い順")){
				sortOrder = "TUserCard.level"; 
			}else if(pullDownLabel.text.Contains("攻撃力が高い順")){
				sortOrder = "TUserCard.attack DESC"; 
			}else if(pullDownLabel.text.Contains("攻撃力が低い順")){
				sortOrder = "TUserCard.attack";
			}else if(pullDownLabel.text.Contains("防御力が高い順")){
				sortOrder = "TUserCard.defence DESC";
			}else if(pullDownLabel.text.Contains("防御力が低い順")){
				sortOrder = "TUserCard.defence";
			}else if(pullDownLabel.text.Contains("レア度が高い順")){
				sortOrder = "MCard.shinka DESC";
			}else if(pullDownLabel.text.Contains("レア度が低い順")){
				sortOrder = "MCard.shinka";
			}else if(pullDownLabel.text.Contains("攻撃コストが高い順")){
				sortOrder = "TUserCard.a_cost DESC";
			}else if(pullDownLabel.text.Contains("攻撃コストが低い順")){
				sortOrder = "TUserCard.a_cost";
			}else if(pullDownLabel.text.Contains("防御コストが高い順")){
				sortOrder = "TUserCard.d_cost DESC";
			}else if(pullDownLabel.text.Contains("防御コストが低い順")){
				sortOrder = "TUserCard.d_cost";
			}
		}

		//ローディング
		ConnectDialog.Instance.ShowDialog();
		// The reply comes back asynchronously in getCardList, which also closes the loading dialog
		// opened just above.
		HttpApi.Instance.GetTCardList(new HttpApi.connectCallback(getCardList), user.id, zokusei, sortOrder);
	}
	
	/// <summary>
	/// A reply that does not deserialize to a dictionary is ignored after the loading dialog
	/// closes, leaving the grid empty.
	/// </summary>
	void getCardList( string callback ){
		ConnectDialog.Instance.CloseDialog();
		int number = 0;
		Dictionary<string, object> json;
		json = Json.Deserialize(callback) as Dictionary<string, object>;
		if (json != null) {
			GameObject panel = GameObject.Find("Scroll View");
			UIGrid grid = panel.GetComponent<UIGrid>();
			
			IList list = json["data"] as IList;		//Tカードリスト
			
			// Entries holding an "MUser" key, cards whose "reserv" is "0" or "2", and cards marked
			// as favourites are skipped; number counts only the nodes actually added.
			foreach (IDictionary card in list) {
				if(card.Contains("MUser")){
					continue;
				}
				List<EventDelegate> onClick = new List<EventDelegate>();
				EventDelegate clickEvent = new EventDelegate(this,"ClickCardDetail");
				onClick.Add(clickEvent);
				IDictionary userCard = (IDictionary)card["TUserCard"];		//User所持カード
				IDictionary mCard = (IDictionary)card["MCard"];				//Mカード
				if(mCard["reserv"].Equals( "0" ) || mCard["reserv"].Equals( "2" ) ) continue;
				// The fields are written onto the loaded prefab itself, and the grid gets a copy
				// of it from NGUITools.AddChild, so each copy carries the values set in this pass.
				GameObject cardNode = Resources.Load<GameObject>( "Images/CardBox/Node" );
				
				cardNode.GetComponent<CardNode>().tUserCardId = "" + userCard["id"];
				cardNode.GetComponent<CardNode>().mCardId = "" + mCard["id"];
				cardNode.GetComponent<CardNode>().cardName = "" + mCard["name"];
				cardNode.GetComponent<CardNode>().image = "" + mCard["image"];
				cardNode.GetComponent<CardNode>().zokusei = "" + mCard["zokusei"];
				cardNode.GetComponent<CardNode>().level = "" + userCard["level"];
				cardNode.GetComponent<CardNode>().shinka = "" + mCard["shinka"];
                // rare takes the same "reserv" value that is used above to filter cards.
                cardNode.GetComponent<CardNode>().rare = "" + mCard["reserv"];
				cardNode.GetComponent<CardNode>().attackArts = "" + mCard["a_hissatu"];
				cardNode.GetComponent<CardNode>().defenceArts = "" + mCard["d_hissatu"];
				cardNode.GetComponent<CardNode>().attack = "" + userCard["attack"];
				cardNode.GetComponent<CardNode>().defence = "" + userCard["defence"];
				cardNode.GetComponent<CardNode>().attackCost = "" + userCard["a_cost"];
				cardNode.GetComponent<CardNode>().defenceCost = "" + userCard["d_cost"];
				cardNode.GetComponent<CardNode>().mCharaCardId = "" + mCard["char_id"];
				cardNode.GetComponent<CardNode>().shinka = "" + mCard["shinka"];
				cardNode.GetComponent<CardNode>().comment = "" + mCard["web_comment"];
				cardNode.GetComponent<CardNode>().isLeader = userCard["is_leader"].ToString()=="1";
				cardNode.GetComponent<CardNode>().isFavorite = userCard["is_favorite"].ToString()=="1";

				if(cardNode.GetComponent<CardNode>().isFavorite){
					continue;
				}

				UIButton button = cardNode.GetComponent<UIButton>();
				button.onClick = onClick;
				// The click handler's first parameter is bound to the prefab; the copy AddChild makes
				// has it bound to that copy, so ClickCardDetail gets the tapped node.
				EventDelegate.Parameter eventParameter = clickEvent.parameters[0];
				eventParameter.obj = cardNode;
				
				UI2DSprite thumb = cardNode.transform.FindChild( "thumb" ).GetComponent<UI2DSprite>();
				thumb.sprite2D = CardData.getThumbSprite( mCard["id"].ToString() );
				NGUITools.AddChild(panel, cardNode);
				number++;
			}
			// The grid is laid out once, after all nodes have been added.
			grid.Reposition();
		}
	}

	/// <summary>
	/// ソートのプルダウン変更時
	/// </summary>
	public void OnChangeSortCategory() {
		// This only rewrites the label; the list is fetched again in ClickSort.
		GameObject o = GameObject.Find ("SortPullDown");
		UILabel pullDownLabel = o.GetComponent<UILabel>();
		UIPopupList pullDownpop = o.GetComponent<UIPopupList>();
		pullDownLabel.text = pullDownpop.value.Trim() + Base64.spaceandpulldown(pullDownpop.value.Trim());
	}

	/// <summary>
	/// ALLタブ
	/// </summary>
	public void ClickAll(){
		// Each tab handler resets all four tabs, disables the chosen one to mark it, and fetches
		// the list again with that filter.
		ResetZokuseiButton();
		showAllTab.isEnabled = false;
		GetTCardList();
	}
	
	/// <summary>
	/// 雪タブ
	/// </summary>
	public void ClickSetsu(){
		ResetZokuseiButton();
		showAllSetsu.isEnabled = false;
		GetTCardList();
	}
	
	/// <summary>
	/// 月タブ
	/// </summary>
	public void ClickGetsu(){
		ResetZokuseiButton();
		showAllGetsu.isEnabled = false;
		GetTCardList();
	}
	
	/// <summary>
	/// 花タブ
	/// </summary>
	public void ClickKa(){
		ResetZokuseiButton();
		showAllKa.isEnabled = false;
		GetTCardList();
	}
	
	/// <summary>
	/// ソート変更時
	/// </summary>
	public void ClickSort(){
		GameObject o = GameObject.Find ("SortPullDown");
		UIPopupList pullDownpop = o.GetComponent<UIPopupList>();
		// The value is saved Base64-encoded under CARD_ORDER, where Start reads it back when the
		// scene next loads.
		PlayerPrefs.SetString("CARD_ORDER", Base64.ToBase64(pullDownpop.value));
		GetTCardList();
	}
	
	/// <summary>
	/// タブがどこも押されていない状態にする
	/// </summary>
	private void ResetZokuseiButton(){
		showAllTab.isEnabled = true;
		showAllSetsu.isEnabled = true;
		showAllGetsu.isEnabled = true;
		showAllKa.isEnabled = true;
	}
	
	/// <summary>
	/// Tカード詳細シーンへ遷移
	/// </summary>
	/// <param name="obj">Object.</param>
	public void ClickCardDetail( GameObject obj ){
		// Every field is copied into the holder, because the grid nodes are destroyed when the
		// next scene loads.
		CardBox.keepCardNode.tUserCardId = obj.GetComponent<CardNode>().tUserCardId;
		CardBox.keepCardNode.mCardId = obj.GetComponent<CardNode>().mCardId;
		CardBox.keepCardNode.cardName = obj.GetComponent<CardNode>().cardName ;
		CardBox.keepCardNode.image = obj.GetComponent<CardNode>().image ;
		CardBox.keepCardNode.zokusei = obj.GetComponent<CardNode>().zokusei ;
		CardBox.keepCardNode.level = obj.GetComponent<CardNode>().level ;
		CardBox.keepCardNode.shinka = obj.GetComponent<CardNode>().shinka ;
		CardBox.keepCardNode.rare = obj.GetComponent<CardNode>().rare;
		CardBox.keepCardNode.attackArts = obj.GetComponent<CardNode>().attackArts ;
		CardBox.keepCardNode.defenceArts = obj.GetComponent<CardNode>().defenceArts ;
		CardBox.keepCardNode.comment = obj.GetComponent<CardNode>().comment ;
		CardBox.keepCardNode.attack = obj.GetComponent<CardNode>().attack ;
		CardBox.keepCardNode.defence = obj.GetComponent<CardNode>().defence ;
		CardBox.keepCardNode.attackCost = obj.GetComponent<CardNode>().attackCost ;
		CardBox.keepCardNode.defenceCost = obj.GetComponent<CardNode>().defenceCost ;
		CardBox.keepCardNode.mCharaCardId = obj.GetComponent<CardNode>().mCharaCardId ;
		CardBox.keepCardNode.shinka = obj.GetComponent<CardNode>().shinka ;
		CardBox.keepCardNode.isLeader = obj.GetComponent<CardNode>().isLeader ;
		CardBox.keepCardNode.isFavorite = obj.GetComponent<CardNode>().isFavorite ;
		// CardEvolutionBackScene is set so that the evolution scene can return here.
		PlayerPrefs.SetString ("CardEvolutionBackScene", "CardEvolutionBox");
		Application.LoadLevel("CardEvolution");
	}

	// 戻るボタン
	public void backClick(){
		// The return scene is read from PlayerPrefs under CardEvolutionBoxBackScene, a value this
		// code never writes.
		String backSceneName = PlayerPrefs.GetString ("CardEvolutionBoxBackScene");
		Application.LoadLevel(backSceneName);
	}
}
