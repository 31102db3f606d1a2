/*
 * Shows the user's cards in a scrollable grid, filtered by an attribute tab and ordered by a sort
 * pulldown, and lets the user open a card's detail or extend the box capacity. Start restores the
 * saved sort choice, marks the All tab as active and requests the card list. It also creates one
 * persistent object that holds the shared CardNode and CardNodeList. The list callback rebuilds
 * the grid, keeps a persistent copy of every card's data, shows the count against the saved
 * maximum, and then requests the server parameters that hold the box size limit. The static
 * holders and their card objects are destroyed in Awake the next time this scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class CardBox : MonoBehaviour {
	/// <summary>
	/// The four attribute tabs. The tab whose isEnabled is false marks the current filter, and
	/// GetTCardList reads it from there.
	/// </summary>
	UIButton showAllTab;
	UIButton showAllSetsu;
	UIButton showAllGetsu;
	UIButton showAllKa;

	/// <summary>
	/// Both holders outlive scene changes. keepCardNode carries the clicked card's data into
	/// CardDetail, and keepCardNodeList tracks the per-card objects from the last list load.
	/// </summary>
	static public CardNode keepCardNode = null;
	static public CardNodeList keepCardNodeList = null;
	/// <summary>
	/// max_count and tosei_count are refreshed from the saved user on each list load. max_card_num
	/// is the server's box size ceiling and stays 0 until parameterGet sets it.
	/// </summary>
	private int max_count;
	private int tosei_count;
	private int max_card_num;

	void Awake()
	{
		// Cleans up what the previous visit left alive. Each stored card object is destroyed
		// first, then the holder object, because all of them were marked DontDestroyOnLoad.
		if (keepCardNode != null) DestroyObject(keepCardNode.gameObject);
		
		// カードNode削除
		if (keepCardNodeList != null && keepCardNodeList.cardNodeList != null)
		{
			foreach (GameObject obj in keepCardNodeList.cardNodeList)
			{
				DestroyObject(obj);
			}
		}
		if (keepCardNodeList != null) DestroyObject(keepCardNodeList.gameObject);
		
		Sound.Instance.startMainSound ();
		
		Application.LoadLevelAdditive("Footer");
	}


	// Use this for initialization
	void Start () {
		// ボタン取得
		this.showAllTab = GameObject.Find("ShowAllTab").GetComponent<UIButton>();
		this.showAllSetsu = GameObject.Find("ShowSetsuTab").GetComponent<UIButton>();
		this.showAllGetsu = GameObject.Find("ShowGetsuTab").GetComponent<UIButton>();
		this.showAllKa = GameObject.Find("ShowKaTab").GetComponent<UIButton>();

		// ClickSort saves the sort choice Base64-encoded. When a value is stored, it is written
		// back to the pulldown and the label is rebuilt with the same helper OnChangeSortCategory
		// uses.
		string card_order = Base64.FromBase64(PlayerPrefs.GetString("CARD_ORDER"));
		if(card_order != String.Empty)
		{
	        GameObject sort = GameObject.Find("SortPullDown");
	        UILabel sortText = sort.GetComponent<UILabel>();
	        UIPopupList sortPulldown = sort.GetComponent<UIPopupList>();
			sortPulldown.value = card_order;
	        sortText.text = sortPulldown.value.Trim() + Base64.spaceandpulldown(sortPulldown.value.Trim());
		}
		

		// ボタン初期化
		showAllTab.isEnabled = false;
		// The All tab starts disabled, so the first request has no attribute filter.
		showAllSetsu.isEnabled = true;
		showAllGetsu.isEnabled = true;
		showAllKa.isEnabled = true;

		// カードリストの取得
		this.GetTCardList();
		
		// カードリスト格納
		GameObject keepCardObj = new GameObject("CardNode");
		
		// Both components sit on one GameObject. getCardList writes into keepCardNodeList, so the
		// holder has to exist before the list response is handled.
		keepCardNode = keepCardObj.AddComponent<CardNode>();
		DontDestroyOnLoad(keepCardNode);
		
		keepCardNodeList = keepCardObj.AddComponent<CardNodeList>();
		DontDestroyOnLoad(keepCardNodeList);
	}

	// Update is called once per frame
	void Update () {
	
	}

	/**
	 * 第二引数
	 * 	null	：すべて
	 *  1		：攻撃
	 *  2		：防御
	 *  3		：回復
	 */
	private void GetTCardList()
	{
		// スクロールビュー参照
		GameObject scrollView = GameObject.Find("Scroll View");
		// Clears the existing card buttons before each request, so a filter or sort change
		// replaces the grid instead of adding to it.
		UIGrid grid = scrollView.GetComponent<UIGrid>();
		foreach (Transform child in grid.transform) {
			GameObject.Destroy(child.gameObject);
		}

		// ユーザID取得
		MUser user = MUser.createLoadData();
		string muserId = user.id;

		// Maps the disabled tab to the attribute code sent to the server: Setsu gives 1, Getsu 2
		// and Ka 3. With the All tab active the value stays null. Example: after ClickGetsu only
		// showAllGetsu is disabled, so zokusei becomes "2".
		string zokusei = null;
		if (!showAllSetsu.isEnabled)
		{
			zokusei = "1";
		}
		else if (!showAllGetsu.isEnabled)
		{
			zokusei = "2";
		}
		else if (!showAllKa.isEnabled)
		{
			zokusei = "3";
		}

		// Turns the visible sort label into an ORDER BY fragment by substring match, and the first
		// matching label wins. An empty label, or one that matches none of these, leaves the value
		// null.
		string sqlSortSub = null;
		GameObject sort = GameObject.Find("SortPullDown");
        UILabel sortText = sort.GetComponent<UILabel>();
		
		if (sortText.text.Length > 0) 
		{
			if (sortText.text.Contains ("最新獲得順")) {
				sqlSortSub = "TUserCard.created DESC";
			} else if (sortText.text.Contains ("LVが高い順")) {
				sqlSortSub = "TUserCard.level DESC";
			} else if (sortText.text.Contains ("LVが低い順")) {
				sqlSortSub = "TUserCard.level";
			} else if (sortText.text.Contains ("攻撃力が高い順")) {
				sqlSortSub = "TUserCard.attack DESC";
			} else if (sortText.text.Contains ("攻撃力が低い順")) {
				sqlSortSub = "TUserCard.attack";
			} else if (sortText.text.Contains ("防御力が高い順")) {
				sqlSortSub = "TUserCard.defence DESC";
			} else if (sortText.text.Contains ("防御力が低い順")) {
				sqlSortSub = "TUserCard.defence";
			} else if (sortText.text.Contains ("レア度が高い順")) {
				sqlSortSub = "MCard.shinka DESC";
			} else if (sortText.text.Contains ("レア度が低い順")) {
				sqlSortSub = "MCard.shinka";
			} else if (sortText.text.Contains ("攻撃コストが高い順")) {
				sqlSortSub = "TUserCard.a_cost DESC";
			} else if (sortText.text.Contains ("攻撃コストが低い順")) {
				sqlSortSub = "TUserCard.a_cost";
			} else if (sortText.text.Contains ("防御コストが高い順")) {
				sqlSortSub = "TUserCard.d_cost DESC";
			} else if (sortText.text.Contains ("防御コストが低い順")) {
				sqlSortSub = "TUserCard.d_cost";
			} 
		}

		// The connecting dialog stays up until getCardList closes it.
		ConnectDialog.Instance.ShowDialog();
		HttpApi.Instance.GetTCardList(new HttpApi.connectCallback(getCardList), muserId, zokusei, sqlSortSub);
	}
	
	private void getCardList(string callback)
	{
		ConnectDialog.Instance.CloseDialog();
		
		// 前回のカードNode削除
		if (keepCardNodeList.cardNodeList != null)
		{
			// Objects from the previous load are destroyed before the list is replaced, because
			// DontDestroyOnLoad would otherwise keep them alive.
			foreach (GameObject obj in keepCardNodeList.cardNodeList)
			{
				DestroyObject(obj);
			}
		}
		// カードリストNode格納
		keepCardNodeList.cardNodeList = new List<GameObject>();
		
		// カード所持枚数
		Int32 maxOwnCardCount = 0;
		
		// データ取得結果を辞書として読み込む
		Dictionary<string, object> jsonObj = Json.Deserialize(callback) as Dictionary<string, object>; 
		// If the response is not a JSON object, no cards are added and the count label shows 0
		// against the last known maximum.
		if (jsonObj != null)
		{
			//カード所持数インスタンス化
			MUser flt_user = MUser.createLoadData();
			// The limits are read from the locally saved user, not from this response.
			max_count = int.Parse(flt_user.max_card_count);
			tosei_count = int.Parse(flt_user.tousei_count);


			GameObject scrollView = GameObject.Find("Scroll View");
			UIGrid grid = scrollView.GetComponent<UIGrid>();

			// 結果取得
			IList cardCollection = jsonObj["data"] as IList; 
			foreach(System.Collections.IDictionary data in cardCollection)
			{
				// Entries that carry a MUser key are skipped, so they are not counted or shown as
				// cards.
				if(data.Contains("MUser")){
					continue;
				}

				// メッセージ処理設定
				List<EventDelegate> callbackList = new List<EventDelegate>();
				// Each button calls ClickCardDetail by name. Its single parameter is pointed at
				// the card object further down.
				EventDelegate callbackMethod = new EventDelegate(this, "ClickCardDetail");
				callbackList.Add(callbackMethod);
				
				IDictionary tUserCardData = (IDictionary)data["TUserCard"];
				IDictionary mCardData = (IDictionary)data["MCard"];
				
				
				CardDownload cardDownload = GameObject.Find("CardDownload").GetComponent<CardDownload>();
				
				// A reserv value of "1" selects downloadCard and any other value selects
				// downloadCardForMaterial. The same reserv value is stored as rare.
				if (mCardData["reserv"].ToString() == "1")
				{
					cardDownload.downloadCard(mCardData["id"].ToString(), mCardData["image"].ToString());
				}
				else
				{
					cardDownload.downloadCardForMaterial(mCardData["id"].ToString(), mCardData["image"].ToString());
				}
				
				// カードボタンのプレハブ設定
				GameObject card = Resources.Load<GameObject>("Images/CardBox/Node");
				// Copies the joined TUserCard and MCard fields into the button's CardNode as
				// strings. isLeader and isFavorite are true only when the value is "1".
				card.GetComponent<CardNode>().tUserCardId = "" + tUserCardData["id"];
				card.GetComponent<CardNode>().mCardId = "" + mCardData["id"];
				card.GetComponent<CardNode>().cardName = "" + mCardData["name"];
				card.GetComponent<CardNode>().image = "" + mCardData["image"];
				card.GetComponent<CardNode>().zokusei = "" + mCardData["zokusei"];
				card.GetComponent<CardNode>().level = "" + tUserCardData["level"];
				card.GetComponent<CardNode>().shinka = "" + mCardData["shinka"];
				card.GetComponent<CardNode>().rare = "" + mCardData["reserv"];
				card.GetComponent<CardNode>().attackArts = "" + mCardData["a_hissatu"];
				card.GetComponent<CardNode>().defenceArts = "" + mCardData["d_hissatu"];
				card.GetComponent<CardNode>().attack = "" + tUserCardData["attack"];
				card.GetComponent<CardNode>().defence = "" + tUserCardData["defence"];
				card.GetComponent<CardNode>().attackCost = "" + tUserCardData["a_cost"];
				card.GetComponent<CardNode>().defenceCost = "" + tUserCardData["d_cost"];
				card.GetComponent<CardNode>().mCharaCardId = "" + mCardData["char_id"];
				card.GetComponent<CardNode>().shinka = "" + mCardData["shinka"];
				card.GetComponent<CardNode>().comment = "" + mCardData["web_comment"];
				card.GetComponent<CardNode>().isLeader = tUserCardData["is_leader"].ToString() == "1";
				card.GetComponent<CardNode>().isFavorite = tUserCardData["is_favorite"].ToString() == "1";
				card.GetComponent<CardNode>().exp = "" + tUserCardData["exp"];
				
				// カード格納
				GameObject cardNodeObj = new GameObject("CardNode");
				
				// プレハブからインスタンス作成
				CardNode node = cardNodeObj.AddComponent<CardNode>();
				// A second, standalone CardNode gets the same data. It is kept alive across scenes
				// and added to the list, so the next load or Awake can destroy it.
				node.tUserCardId = "" + tUserCardData["id"];
				node.mCardId = "" + mCardData["id"];
				node.cardName = "" + mCardData["name"];
				node.image = "" + mCardData["image"];
				node.zokusei = "" + mCardData["zokusei"];
				node.level = "" + tUserCardData["level"];
				node.shinka = "" + mCardData["shinka"];
				node.rare = "" + mCardData["reserv"];
				node.attackArts = "" + mCardData["a_hissatu"];
				node.defenceArts = "" + mCardData["d_hissatu"];
				node.attack = "" + tUserCardData["attack"];
				node.defence = "" + tUserCardData["defence"];
				node.attackCost = "" + tUserCardData["a_cost"];
				node.defenceCost = "" + tUserCardData["d_cost"];
				node.mCharaCardId = "" + mCardData["char_id"];
				node.shinka = "" + mCardData["shinka"];
				node.comment = "" + mCardData["web_comment"];
				node.isLeader = tUserCardData["is_leader"].ToString() == "1";
				node.isFavorite = tUserCardData["is_favorite"].ToString() == "1";
				node.exp = "" + tUserCardData["exp"];
				
				DontDestroyOnLoad(cardNodeObj);

				keepCardNodeList.cardNodeList.Add(cardNodeObj);
				
				// ボタン設定
				UIButton btn = card.GetComponent<UIButton>();
				// Sets the delegate's first parameter to the card, so the click handler receives
				// that card's CardNode.
				EventDelegate.Parameter param = callbackMethod.parameters[0];
				param.obj = card;
				btn.onClick = callbackList;

				//画像設定
				Sprite sp = CardData.getThumbSprite(mCardData["id"].ToString());
				UI2DSprite face = card.transform.FindChild("thumb").GetComponent<UI2DSprite>();
				face.sprite2D = sp;

				// スクロールビューに追加
				NGUITools.AddChild(scrollView, card);
				maxOwnCardCount++;
			}
			
			// Lays out the newly added children in the grid.
			grid.Reposition();
			
		}
		
		// カード総枚数表示
		UILabel cardCount = GameObject.Find("CardCount").GetComponent<UILabel>();
		// Example: 37 shown cards with a saved maximum of 100 reads "37 / 100". At exactly 100 the
		// text turns red and the limit notice is added.
		cardCount.text = maxOwnCardCount + " / " + max_count; 
		
		//上限数であれば、テキスト赤へ変更
		if (maxOwnCardCount == max_count)
		{
			cardCount.color = Color.red;

			cardCount.text = cardCount.text +  "\nカード所持枚数が上限に達しました";
		}

		// With no tosei left, the extend button is hidden. The null check covers the case where
		// the button is already inactive, because Find does not return inactive objects.
		if (tosei_count <= 0) {
			GameObject sort = GameObject.Find("ButtonExtend");
			if(sort != null ){
				sort.SetActive(false);
			}
		}

		// The parameter request runs after the list request, so max_card_num is loaded before the
		// user can use ClickExtend.
		ConnectDialog.Instance.ShowDialog();
		HttpApi.Instance.getParameter(new HttpApi.connectCallback(parameterGet));

	}

	private void parameterGet(string callback)
	{
		ConnectDialog.Instance.CloseDialog();
				
		// データ取得結果を辞書として読み込む
		Dictionary<string, object> jsonObj = Json.Deserialize(callback) as Dictionary<string, object>; 
		if (jsonObj != null)
		{
			IDictionary parameterList = jsonObj["data"] as IDictionary; 
			if (parameterList != null)
			{
				// CARD_BOX_MAX_NUM is the ceiling that ClickExtend compares max_count against.
				max_card_num = int.Parse(parameterList["CARD_BOX_MAX_NUM"].ToString());
			}
		}
	}

	public void OnChangeSortCategory()
	{
		// Only rebuilds the label text. The list is re-requested by ClickSort, which also saves
		// the choice.
		GameObject sort = GameObject.Find("SortPullDown");
        UILabel sortText = sort.GetComponent<UILabel>();
        UIPopupList sortPulldown = sort.GetComponent<UIPopupList>();
        sortText.text = sortPulldown.value.Trim() + Base64.spaceandpulldown(sortPulldown.value.Trim());
	}
	
	/**
	 * すべて一覧取得ボタン
	 */
	public void ClickAll()
	{
		// Every tab handler re-enables all tabs, disables the chosen one and reloads, so only one
		// tab is disabled at a time.
		ResetZokuseiButton();
		showAllTab.isEnabled = false;
		GetTCardList();
	}

	/**
	 * 攻撃属性一覧取得ボタン
	 */
	public void ClickSetsu()
	{
		ResetZokuseiButton();
		showAllSetsu.isEnabled = false;
		GetTCardList();
	}

	/**
	 * 防御属性一覧取得ボタン
	 */
	public void ClickGetsu()
	{
		ResetZokuseiButton();
		showAllGetsu.isEnabled = false;
		GetTCardList();
	}
	
	/**
	 * 回復属性一覧取得ボタン
	 */
	public void ClickKa()
	{
		ResetZokuseiButton();
		showAllKa.isEnabled = false;
		GetTCardList();
	}

	public void ClickSort()
	{
		GameObject sort = GameObject.Find("SortPullDown");
        UIPopupList sortPulldown = sort.GetComponent<UIPopupList>();
		// Stores the pulldown value Base64-encoded so Start can restore it on the next visit, then
		// reloads the list using the label's current sort.
		PlayerPrefs.SetString("CARD_ORDER",Base64.ToBase64(sortPulldown.value));
		GetTCardList();
	}
	
	/**
	 * クリックってしているボタンの有効化を解除
	 */
	private void ResetZokuseiButton()
	{
		showAllTab.isEnabled = true;
		showAllSetsu.isEnabled = true;
		showAllGetsu.isEnabled = true;
		showAllKa.isEnabled = true;
	}


	public void ClickExtend()
	{
		// Refuses to extend once the saved maximum has reached the server ceiling. While
		// max_card_num is still 0 this branch is taken as well.
		if(this.max_card_num <= this.max_count)
		{
			DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
			DialogManager.Instance.ShowSubmitDialog("これ以上カードBOXの拡張は行えません。",
			                                        (result) => {
			});
			return;
		}

		MUser userData = MUser.createLoadData();

		if(SystemInfo.operatingSystem.Contains("Windows"))
		{
			ConnectDialog.Instance.ShowDialog();
	    	HttpApi.Instance.MaxCardCountUpdate(new HttpApi.connectCallback(ImplOnExtend), userData.id , this.max_count + 50,this.tosei_count - 10);
		}
		else if(this.tosei_count > 0)
		{
			// After the user confirms, the request asks for five more slots at the cost of one
			// tosei: a maximum of 100 with 3 tosei sends 105 and 2. With no tosei, nothing
			// happens.
			DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
			DialogManager.Instance.ShowSelectDialog("刀精を１つ使用してカードBOXを5個拡張できます。" +
				                                        "\n\n現在:最大" + this.max_count +
				                                        "\n\n刀精" + this.tosei_count,
			                                        (result) => {
				if (result)
				{
					ConnectDialog.Instance.ShowDialog();
			    	HttpApi.Instance.MaxCardCountUpdate(new HttpApi.connectCallback(ImplOnExtend),
					                                   	userData.id , this.max_count + 5, this.tosei_count - 1);
				}
			});
		}
	}

	/**
	 * カード詳細ボタンを押下
	 */
	public void ClickCardDetail(GameObject obj)
	{	
		// Copies every field of the clicked card into the persistent keepCardNode. That object
		// survives the scene load, so CardDetail can read the data from it.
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
		keepCardNode.exp = obj.GetComponent<CardNode>().exp;
		
		Application.LoadLevel("CardDetail");
	}

	private void ImplOnExtend(string text)
	{
		ConnectDialog.Instance.CloseDialog();

		// データ取得結果を辞書として読み込む
		Dictionary<string, object> cardData = Json.Deserialize(text) as Dictionary<string, object>; 
		if (cardData != null)
		{
			IDictionary dataList = cardData["data"] as IDictionary; 
			// A non-empty data object counts as success. The new limits are then saved locally as
			// max_count + 5 and tosei_count - 1 (100 and 3 become 105 and 2), and the scene
			// reloads to redraw with them.
			if (dataList.Count != 0)
			{
				DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
				DialogManager.Instance.ShowSubmitDialog("カードBOXを拡張しました。",
				                                        (result) => {
					
				});

				MUser mUserData =  MUser.createLoadData();
				mUserData.max_card_count = (this.max_count + 5).ToString();
				mUserData.tousei_count = (this.tosei_count - 1).ToString();
				MUser.SaveMUser(mUserData);

				// 再描画
				Application.LoadLevel("CardBox");
			}
			else
			{
				DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
				DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。\nもう一度お試しください。",
				                                        (result) => {
					
				});
			}
		}
		
	}
	
	public void backButtonClick()
	{
		// Returns to the menu scene. The persistent card objects stay alive until this scene's
		// Awake runs again.
		Application.LoadLevel("CardAndTreasure");
	}


}
