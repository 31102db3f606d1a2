/*
 * Shows the outcome of a user battle, then rebuilds the treasure series grid so the player can
 * choose again. Start fills the won-treasure panel from the JSON held by
 * UserBattleSimulation.wonGotTreasure. It takes the series name from the earlier
 * TreasureBox.keepTreasureNode before that holder is destroyed. It then replaces both persistent
 * TreasureNode holders with new ones and requests the series counts. ImplOnGetCount turns each
 * returned row into a tile under "Scroll View". Clicking a tile runs ClickTreasureDetail, which
 * copies the tile's data into TreasureBox.keepTreasureNode and requests that series, and
 * ImplOLoadNextPage opens TreasureBoxNext when the reply holds data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class UserBattleSelectResult : MonoBehaviour {

	/// <summary>
	/// Runs before Start: it adds the Footer scene on top of this one and starts the main
	/// background music.
	/// </summary>
	void Awake (){
		Application.LoadLevelAdditive("Footer");
		//BGM再生
		Sound.Instance.startMainSound();
	}

	void Start () {
		GameObject treasureThumb = GameObject.Find("TreasureThumb");
		GameObject treasureMessage = GameObject.Find("TreasureMessage");
		GameObject treasureMessage2 = GameObject.Find("TreasureMessage2");

		GameObject gotTreasureName = GameObject.Find("GotTreasureName");

		// A non-null won treasure fills in the thumbnail, the headline and the name, and hides the
		// second message. Otherwise the thumbnail and the first message are hidden and only the
		// second message stays visible.
		if(UserBattleSimulation.wonGotTreasure != null){
			UI2DSprite thumbSprite = treasureThumb.GetComponent<UI2DSprite>();
			UILabel treasureUILabel = treasureMessage.GetComponent<UILabel>();
			UILabel gotTreasureUILabel = gotTreasureName.GetComponent<UILabel>();
			
			treasureMessage2.SetActive(false);
			
			Debug.Log(UserBattleSimulation.wonGotTreasure.mDetailText);
			// mDetailText must hold JSON shaped like {"data":{"MTreasure":{...}}}, where name,
			// m_series_id, zokusei and num are JSON strings. zokusei and num go through int.Parse,
			// so non-numeric text throws.
			Dictionary<string, object> _result = Json.Deserialize(UserBattleSimulation.wonGotTreasure.mDetailText) as Dictionary<string, object>;
			
			if(_result != null){
				IDictionary _Mtreasure = (IDictionary)(_result["data"] as IDictionary)["MTreasure"];
				// The series name comes from the holder left by the earlier selection, so this has
				// to run before that holder is destroyed further down in Start.
				gotTreasureUILabel.text = TreasureBox.keepTreasureNode.mSeriesName + (string)_Mtreasure["name"];
				thumbSprite.sprite2D = TreasureData.getThumbSprite((string)_Mtreasure["m_series_id"], int.Parse(((string)_Mtreasure["zokusei"])), int.Parse(((string)_Mtreasure["num"])));
				treasureUILabel.text = "お宝を勝ち取った！！";
			}
			
			// The won-treasure object is destroyed even when its JSON failed to parse, so its
			// result is shown on this visit only.
			GameObject.Destroy(UserBattleSimulation.wonGotTreasure.gameObject);
		}else{
			treasureThumb.SetActive(false);
			treasureMessage.SetActive(false);
		}

		// Holders from the previous selection are removed here, and new empty ones are created
		// after the request is sent, so ClickTreasureDetail writes into holders made by this
		// scene.
		if(TreasureBox.keepTreasureNode != null) GameObject.Destroy(TreasureBox.keepTreasureNode.gameObject);
		if(TreasureBoxNext.keepSelectTreasureNode != null) GameObject.Destroy(TreasureBoxNext.keepSelectTreasureNode.gameObject);

		// The connecting dialog stays up until ImplOnGetCount closes it.
		ConnectDialog.Instance.ShowDialog();
		
		HttpApi.Instance.CountTreasureAllSeries(ImplOnGetCount, "cnt desc");

		GameObject tempNode = new GameObject("TreasureNode"); 
		// DontDestroyOnLoad on a component keeps its whole GameObject, so the holder survives the
		// switch to TreasureBoxNext.
		TreasureBox.keepTreasureNode = tempNode.AddComponent<TreasureNode>();
		DontDestroyOnLoad(TreasureBox.keepTreasureNode);

		GameObject tempNext = new GameObject("TreasureNode"); 
		TreasureBoxNext.keepSelectTreasureNode = tempNext.AddComponent<TreasureNode>();
		DontDestroyOnLoad(TreasureBoxNext.keepSelectTreasureNode);
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	
	/// <summary>
	/// Callback for CountTreasureAllSeries. Each item in data must carry MSeries, MCard,
	/// MCardLevel, MTreasure and a "0" map holding cnt. One tile is added per item. If the text
	/// does not parse to a JSON object, nothing is built, but the dialog has already been closed.
	/// </summary>
	void ImplOnGetCount(string text){
		ConnectDialog.Instance.CloseDialog();
		Dictionary<string, object> _result = Json.Deserialize(text) as Dictionary<string, object>;
		
		if(_result != null){
			GameObject _scrollPanel = GameObject.Find("Scroll View");
			UIGrid _grid = _scrollPanel.GetComponent<UIGrid>();
			
			IList _list = _result["data"] as IList;
			foreach(IDictionary idictionary in _list){
				IDictionary idictionaryMSeries = (IDictionary)idictionary["MSeries"];
				IDictionary idictionaryMCard = (IDictionary)idictionary["MCard"];
				IDictionary idictionaryMCardlevel = (IDictionary)idictionary["MCardLevel"];
				IDictionary idictionaryMTreasure = (IDictionary)idictionary["MTreasure"];
				IDictionary idictionaryCountMap = (IDictionary)idictionary["0"];

				// ToString lets cnt arrive either as a JSON number or as a string; 3 and "3" both
				// give 3.
				int _count = int.Parse(idictionaryCountMap["cnt"].ToString());

				// The loaded prefab is configured before AddChild makes the tile from it. Values
				// joined with "" become text, and a null becomes an empty string.
				GameObject prefab = Resources.Load<GameObject>("Images/UserBattleSelectTreasure/SelectTreasureNode");
				prefab.GetComponent<TreasureNode>().count = _count;
				prefab.GetComponent<TreasureNode>().mCardId = "" + idictionaryMCard["id"];
				prefab.GetComponent<TreasureNode>().mCardName = "" + idictionaryMCard["name"];
				prefab.GetComponent<TreasureNode>().mCharaImg = "" + idictionaryMCard["image"];
				prefab.GetComponent<TreasureNode>().mSeriesId = "" + idictionaryMSeries["id"];
				prefab.GetComponent<TreasureNode>().mSeriesName = "" + idictionaryMSeries["name"];
				prefab.GetComponent<TreasureNode>().mTreasureThumbZokusei = "" + idictionaryMTreasure["zokusei"];
				prefab.GetComponent<TreasureNode>().mTreasureThumbNum = "" + idictionaryMTreasure["num"];
				prefab.GetComponent<TreasureNode>().zokusei = "" + idictionaryMCard["zokusei"];
				prefab.GetComponent<TreasureNode>().shinka = "" + idictionaryMCard["shinka"];
				prefab.GetComponent<TreasureNode>().level = "" + idictionaryMCardlevel["level"];
				prefab.GetComponent<TreasureNode>().rare = "" + idictionaryMCard["reserv"];
				prefab.GetComponent<TreasureNode>().attackArts = "" + idictionaryMCard["a_hissatu"];
				prefab.GetComponent<TreasureNode>().defenceArts = "" + idictionaryMCard["d_hissatu"];
				prefab.GetComponent<TreasureNode>().attack = "" + idictionaryMCardlevel["attack"];
				prefab.GetComponent<TreasureNode>().defence = "" + idictionaryMCardlevel["defence"];
				prefab.GetComponent<TreasureNode>().attackCost = "" + idictionaryMCardlevel["a_cost"];
				prefab.GetComponent<TreasureNode>().defenceCost = "" + idictionaryMCardlevel["d_cost"];	
				prefab.GetComponent<TreasureNode>().comment = "" + idictionaryMCard["web_comment"];

				UILabel label = prefab.transform.FindChild("Count").GetComponent<UILabel>();	
				UI2DSprite thumbnailSprite = prefab.GetComponent<UI2DSprite>();
				UIButton button = prefab.GetComponent<UIButton>();

				// A count of 3, for example, shows "3/6".
				label.text = prefab.GetComponent<TreasureNode>().count + "/6";

				List<EventDelegate> tempList = new List<EventDelegate>();
				EventDelegate tDelegate = new EventDelegate(this, "ClickTreasureDetail");
				tempList.Add(tDelegate);
				
				// AddChild copies the delegate into the new tile and points this parameter at the
				// tile itself, so each click passes its own tile and not the reused prefab.
				tDelegate.parameters[0].obj = prefab;

				// The same loaded prefab is configured on every pass, so both branches overwrite
				// the sprite and onClick. A count of 0 shows the unknown image and leaves the tile
				// with no click handler.
				if(_count > 0){
					thumbnailSprite.sprite2D = TreasureData.getThumbSprite((string)idictionaryMSeries["id"], int.Parse((string)idictionaryMTreasure["zokusei"]), int.Parse((string)idictionaryMTreasure["num"]));
					button.onClick = tempList;
				}else{
					Sprite sprite = Resources.Load<Sprite>("Images/unknown");
					thumbnailSprite.sprite2D = sprite;
					button.onClick = null;
				}

				// The tile is parented to the scroll view and then scaled to 2 on each axis.
				GameObject go = NGUITools.AddChild(_scrollPanel, prefab);
				RectTransform tempTransform = go.GetComponent<RectTransform>();
				tempTransform.localScale = new Vector3(2f, 2f, 2f);
			}
			
			// Runs once, after every tile exists, so the grid lays them all out together.
			_grid.Reposition();
		}
	}

	/// <summary>
	/// Copies each field of the clicked tile's TreasureNode into the persistent
	/// TreasureBox.keepTreasureNode. It then requests the tile's series, and the reply goes to
	/// ImplOLoadNextPage.
	/// </summary>
	void ClickTreasureDetail(GameObject obj){
		TreasureBox.keepTreasureNode.count = obj.GetComponent<TreasureNode>().count;
		TreasureBox.keepTreasureNode.mCardId = obj.GetComponent<TreasureNode>().mCardId;
		TreasureBox.keepTreasureNode.mCardName = obj.GetComponent<TreasureNode>().mCardName;
		TreasureBox.keepTreasureNode.mCharaImg = obj.GetComponent<TreasureNode>().mCharaImg;
		TreasureBox.keepTreasureNode.mSeriesId = obj.GetComponent<TreasureNode>().mSeriesId;
		TreasureBox.keepTreasureNode.mSeriesName = obj.GetComponent<TreasureNode>().mSeriesName;
		TreasureBox.keepTreasureNode.mTreasureThumbZokusei = obj.GetComponent<TreasureNode>().mTreasureThumbZokusei;
		TreasureBox.keepTreasureNode.mTreasureThumbNum = obj.GetComponent<TreasureNode>().mTreasureThumbNum;
		TreasureBox.keepTreasureNode.zokusei = obj.GetComponent<TreasureNode>().zokusei;
		TreasureBox.keepTreasureNode.shinka = obj.GetComponent<TreasureNode>().shinka;
		TreasureBox.keepTreasureNode.level = obj.GetComponent<TreasureNode>().level;
		TreasureBox.keepTreasureNode.rare = obj.GetComponent<TreasureNode>().rare;
		TreasureBox.keepTreasureNode.attackArts = obj.GetComponent<TreasureNode>().attackArts;
		TreasureBox.keepTreasureNode.defenceArts = obj.GetComponent<TreasureNode>().defenceArts;
		TreasureBox.keepTreasureNode.attack = obj.GetComponent<TreasureNode>().attack;
		TreasureBox.keepTreasureNode.defence = obj.GetComponent<TreasureNode>().defence;
		TreasureBox.keepTreasureNode.attackCost = obj.GetComponent<TreasureNode>().attackCost;
		TreasureBox.keepTreasureNode.defenceCost = obj.GetComponent<TreasureNode>().defenceCost;
		TreasureBox.keepTreasureNode.comment = obj.GetComponent<TreasureNode>().comment;

		HttpApi.Instance.GetTreasureSeries(ImplOLoadNextPage, obj.GetComponent<TreasureNode>().mSeriesId);
	}

	/// <summary>
	/// When data is non-empty, it stores the whole reply in keepTreasureNode.mDetailText and loads
	/// TreasureBoxNext. An empty list opens a dialog whose callback does nothing, which leaves the
	/// player on this screen. A reply that does not parse is ignored.
	/// </summary>
	void ImplOLoadNextPage(string text){
		Dictionary<string, object> _result = Json.Deserialize(text) as Dictionary<string, object>;
		if(_result != null){
			IList _list = _result["data"] as IList;
			if (_list.Count != 0){			
				TreasureBox.keepTreasureNode.mDetailText = text;
				Application.LoadLevel("TreasureBoxNext");
			}else{
				DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
				DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。\nもう一度お試しください。", delegate(bool result) {
					return;
				});
			}
		}
	}
}
