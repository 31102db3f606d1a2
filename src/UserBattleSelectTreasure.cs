/*
 * Lists the treasure series and passes the one the player picks on to the TreasureBoxNext scene.
 * Awake clears state left from an earlier visit: the static flag object and both persistent
 * TreasureNode holders. It also adds the Footer scene, starts the music and writes the player's
 * stats into labels. Start then creates a new flag and new holders and asks HttpApi for the series
 * counts. ImplOnGetCount builds one tile per returned row; clicking a tile runs
 * ClickTreasureDetail, which copies the tile into TreasureBox.keepTreasureNode, keeps flag alive
 * across the load and requests the series. ImplOnGetTreasureList builds the same kind of tile from
 * a per-user treasure list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class UserBattleSelectTreasure : MonoBehaviour {
	
	/// <summary>
	/// Created in each Start. ClickTreasureDetail marks it DontDestroyOnLoad so it outlives the
	/// scene change, and the next Awake of this class destroys it.
	/// </summary>
	public static GameObject flag;

	/// <summary>
	/// Destroys the previous flag and holders before Start recreates them, so returning to this
	/// screen does not leave the earlier objects behind.
	/// </summary>
	void Awake (){
		Destroy(flag);
		if(TreasureBox.keepTreasureNode != null) Destroy(TreasureBox.keepTreasureNode.gameObject);
		if(TreasureBoxNext.keepSelectTreasureNode != null) Destroy(TreasureBoxNext.keepSelectTreasureNode.gameObject);
		Application.LoadLevelAdditive("Footer");
		//BGM再生
		Sound.Instance.startMainSound();
		// Runs in Awake, so the stat labels are filled before the first frame.
		userInfoSet();
	}

	void Start () {
		// Replaces the flag destroyed in Awake. Unless ClickTreasureDetail marks it, this flag
		// belongs to the scene and goes away when the scene is unloaded.
		flag = new GameObject();

		ConnectDialog.Instance.ShowDialog();

		// The connecting dialog stays up until ImplOnGetCount closes it.
		HttpApi.Instance.CountTreasureAllSeries(ImplOnGetCount, "cnt desc");

		GameObject tempNode = new GameObject("TreasureNode"); 
		// DontDestroyOnLoad on the component keeps its GameObject, so both holders survive the
		// load of TreasureBoxNext.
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
	/// Callback for CountTreasureAllSeries. Every item in data needs MSeries, MCard, MCardLevel,
	/// MTreasure and a "0" map with cnt; a missing map throws partway through the loop. Reply text
	/// that is not a JSON object builds nothing, after the dialog has been closed.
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

				// Going through ToString accepts cnt as either a JSON number or a string, so 5 and
				// "5" both give 5.
				int _count = int.Parse(idictionaryCountMap["cnt"].ToString());

				// The fields, label, sprite and click list are all set on the loaded prefab first,
				// and AddChild then makes the tile from it. A null value joined with "" becomes an
				// empty string.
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

				// A count of 0, for example, shows "0/6".
				label.text = prefab.GetComponent<TreasureNode>().count + "/6";

				List<EventDelegate> tempList = new List<EventDelegate>();
				EventDelegate tDelegate = new EventDelegate(this, "ClickTreasureDetail");
				tempList.Add(tDelegate);
				
				tDelegate.parameters[0].obj = prefab;

				// Because one prefab is reused for every row, both branches must overwrite sprite
				// and onClick. An unowned series gets the unknown image and no click handler, so
				// tapping it does nothing.
				if(_count > 0){
					thumbnailSprite.sprite2D = TreasureData.getThumbSprite((string)idictionaryMSeries["id"], int.Parse((string)idictionaryMTreasure["zokusei"]), int.Parse((string)idictionaryMTreasure["num"]));
					button.onClick = tempList;
				}else{
					Sprite sprite = Resources.Load<Sprite>("Images/unknown");
					thumbnailSprite.sprite2D = sprite;
					button.onClick = null;
				}

				GameObject go = NGUITools.AddChild(_scrollPanel, prefab);
				RectTransform tempTransform = go.GetComponent<RectTransform>();
				tempTransform.localScale = new Vector3(2f, 2f, 2f);
			}
			
			// Runs once, after all tiles are added, so they are laid out in one pass.
			_grid.Reposition();
		}
	}

	/// <summary>
	/// Builds tiles from rows that each hold TUserTreasure, MTreasure, MSeries, MCard and
	/// MCardLevel, with the count taken from the user's num. Unlike ImplOnGetCount, it gives every
	/// tile the click handler and chooses the image by sprite name on a UISprite. It also keeps
	/// each row's own JSON in mDetailText.
	/// </summary>
	void ImplOnGetTreasureList(string text){
		ConnectDialog.Instance.CloseDialog();
		Dictionary<string, object> _result = Json.Deserialize(text) as Dictionary<string, object>;
		
		if(_result != null){
			GameObject _scrollPanel = GameObject.Find("Scroll View");
			UIGrid _grid = _scrollPanel.GetComponent<UIGrid>();
			
			IList _list = _result["data"] as IList;
			foreach(IDictionary idictionary in _list){
				IDictionary idictionaryTUserTreasure = (IDictionary)idictionary["TUserTreasure"];
				IDictionary idictionaryMTreasure = (IDictionary)idictionary["MTreasure"];
				IDictionary idictionaryMSeries = (IDictionary)idictionary["MSeries"];
				IDictionary idictionaryMCard = (IDictionary)idictionary["MCard"];
				IDictionary idictionaryMCardlevel = (IDictionary)idictionary["MCardLevel"];
				
				GameObject prefab = Resources.Load<GameObject>("Images/UserBattleSelectTreasure/SelectTreasureNode");
				
				int count = 0;
				// TryParse leaves count at 0 when num is not numeric text, so such a row is
				// displayed as not owned.
				int.TryParse((string)idictionaryTUserTreasure["num"], out count);
				
				prefab.GetComponent<TreasureNode>().count = count;
				// Here mCardId holds the MTreasure id, not an MCard id.
				prefab.GetComponent<TreasureNode>().mCardId = (string)idictionaryMTreasure["id"];
				prefab.GetComponent<TreasureNode>().mSeriesId = (string)idictionaryMSeries["id"];
				prefab.GetComponent<TreasureNode>().mSeriesName = (string)idictionaryMSeries["name"];
				prefab.GetComponent<TreasureNode>().mTreasureThumbZokusei = (string)idictionaryMTreasure["zokusei"];
				prefab.GetComponent<TreasureNode>().mTreasureThumbNum = (string)idictionaryMTreasure["num"];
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
				// Serialize re-encodes this row alone, so each tile carries only its own part of
				// the reply.
				prefab.GetComponent<TreasureNode>().mDetailText = Json.Serialize(idictionary);
				
				UIButton button = prefab.GetComponent<UIButton>();
				List<EventDelegate> tempList = new List<EventDelegate>();
				EventDelegate tDelegate = new EventDelegate(this, "ClickTreasureDetail");
				tempList.Add(tDelegate);
				
				tDelegate.parameters[0].obj = prefab;
				button.onClick = tempList;
				
				UISprite sprite = prefab.GetComponent<UISprite>();
				// A count above 0 uses the treasure's own image name. Otherwise the fixed name
				// "186" is shown.
				sprite.spriteName = count > 0 ? (string)idictionaryMTreasure["image"] : "186";
				
				UILabel label = prefab.transform.FindChild("Count").GetComponent<UILabel>();	
				label.text = prefab.GetComponent<TreasureNode>().count + "/6";
				
				GameObject go = NGUITools.AddChild(_scrollPanel, prefab);
				RectTransform tempTransform = go.GetComponent<RectTransform>();
				tempTransform.localScale = new Vector3(2f, 2f, 2f);
			}			
			_grid.Reposition();
		}
	}

	/// <summary>
	/// Copies each field of the clicked tile's TreasureNode into TreasureBox.keepTreasureNode,
	/// which TreasureBoxNext reads after the load. It then requests the tile's series, and the
	/// reply goes to ImplOLoadNextPage.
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

		// Lets the flag survive the TreasureBoxNext load until this screen's Awake destroys it on
		// return.
		DontDestroyOnLoad(flag);
		ConnectDialog.Instance.ShowDialog();
		HttpApi.Instance.GetTreasureSeries(ImplOLoadNextPage, obj.GetComponent<TreasureNode>().mSeriesId);
	}

	/// <summary>
	/// Closes the dialog opened in ClickTreasureDetail. A non-empty data list is stored whole in
	/// mDetailText before the scene loads. An empty list opens a dialog with a callback that does
	/// nothing, and a reply that does not parse is dropped.
	/// </summary>
	void ImplOLoadNextPage(string text){
		ConnectDialog.Instance.CloseDialog();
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

	/// <summary>
	/// Finds each label by object name and fills it from PlayerPrefs, where a key never stored
	/// reads as an empty string. The hp label joins the current and maximum values, for example "40
	/// / 100".
	/// </summary>
	private void userInfoSet(){
		GameObject.Find("Level").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_level");
		GameObject.Find("coin").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_coin");
		GameObject.Find("attack").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_a_cost");
		GameObject.Find("defence").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_d_cost");
		GameObject.Find("hp").GetComponent<UILabel>().text = PlayerPrefs.GetString("NOW_HP")+" / "+PlayerPrefs.GetString("muser_hp");
		GameObject.Find("kaifuku").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_tousei_count");
	}
}
