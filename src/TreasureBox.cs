/*
 * Lists the player's treasure series and opens the detail of one series. Awake discards any holder
 * left from an earlier visit and loads the footer. Start creates a fresh persistent TreasureNode
 * in keepTreasureNode and asks the server for the series counts. ImplOnGetCount adds one
 * scroll-view row per series entry, or shows the empty notice if it adds none. Clicking a row
 * copies its fields into keepTreasureNode and fetches that series. ImplOLoadNextPage then stores
 * the reply there and loads TreasureBoxNext, which reads it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class TreasureBox : MonoBehaviour
{
    /// <summary>
    /// Notice shown only when the count reply adds no row. Awake finds it by name and hides it
    /// first.
    /// </summary>
    private GameObject emptyDisp;

    /// <summary>
    /// Holds the chosen series across scene loads. Start marks it DontDestroyOnLoad, this class
    /// fills it, and TreasureBoxNext and TreasureDetail read it after this scene is gone.
    /// </summary>
    public static TreasureNode keepTreasureNode;

    void Awake() {
		// Start always creates a new holder, so one kept alive from an earlier visit would
		// otherwise pile up. Destroying it here in Awake runs before that.
		if( keepTreasureNode != null ) Destroy( keepTreasureNode.gameObject );
		Destroy( UserBattleSelectTreasure.flag );
		Application.LoadLevelAdditive("Footer");

		Sound.Instance.startMainSound();
		emptyDisp = GameObject.Find("emptyDisp");
		emptyDisp.SetActive(false);
    }

	// Use this for initialization
	void Start () {
		GameObject obj = new GameObject ("TreasureNode");
		keepTreasureNode = obj.AddComponent<TreasureNode> ();
		DontDestroyOnLoad (keepTreasureNode);

		ConnectDialog.Instance.ShowDialog ();
		HttpApi.Instance.CountTreasureSeries (new HttpApi.connectCallback (ImplOnGetCount));
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	private void ImplOnGetCount( string text ){
		ConnectDialog.Instance.CloseDialog ();
		
		Dictionary<string ,object> deserializedData = Json.Deserialize(text) as Dictionary<string, object>;

		// Stays false when the reply does not parse as an object or every entry is skipped; the
		// empty notice then appears below.
		bool isExist = false;
		if( deserializedData != null ){
			GameObject obj = GameObject.Find("Scroll View");

			UIGrid grid = obj.GetComponent<UIGrid>();

			IList resultList = deserializedData["data"] as IList;

			// Entries with an MUser key are skipped. Every other entry must hold MSeries, MCard,
			// MCardLevel and MTreasure, plus a count record under the key 0.
			foreach (IDictionary deserializedDictionary2 in resultList ){
				if( deserializedDictionary2.Contains("MUser")){
					continue;
				}
				IDictionary series = (IDictionary)deserializedDictionary2["MSeries"];
				IDictionary card = (IDictionary)deserializedDictionary2["MCard"];
				IDictionary cardLevel = (IDictionary)deserializedDictionary2["MCardLevel"];
				IDictionary treasure = (IDictionary)deserializedDictionary2["MTreasure"];
				IDictionary userTreasure = (IDictionary)deserializedDictionary2["0"];
				int cnt = int.Parse( userTreasure["cnt"].ToString() );

				// All fields and labels below are written on the loaded prefab itself.
				// NGUITools.AddChild then places a copy of it under the scroll view, so each row
				// carries the values set in its own pass.
				GameObject prefab = Resources.Load<GameObject>("Images/TreasureBox/TreasureNode");
				prefab.GetComponent<TreasureNode>().count = cnt;
				prefab.GetComponent<TreasureNode>().mCardId = "" + card["id"];
				prefab.GetComponent<TreasureNode>().mCardName = "" + card["name"];
				prefab.GetComponent<TreasureNode>().mCharaImg = "" + card["image"];
				prefab.GetComponent<TreasureNode>().mSeriesId = "" + series["id"];
				prefab.GetComponent<TreasureNode>().mSeriesName = "" + series["name"];
				prefab.GetComponent<TreasureNode>().mTreasureThumbZokusei = "" + treasure["zokusei"];
				prefab.GetComponent<TreasureNode>().mTreasureThumbNum = "" + treasure["num"];
				prefab.GetComponent<TreasureNode>().zokusei = "" + card["zokusei"];
				prefab.GetComponent<TreasureNode>().shinka = "" + card["shinka"];
				prefab.GetComponent<TreasureNode>().level = "" + cardLevel["level"];
				prefab.GetComponent<TreasureNode>().rare = "" + card["reserv"];
				prefab.GetComponent<TreasureNode>().attackArts = "" + card["a_hissatu"];
				prefab.GetComponent<TreasureNode>().defenceArts = "" + card["d_hissatu"];
				prefab.GetComponent<TreasureNode>().attack = "" + cardLevel["attack"];
				prefab.GetComponent<TreasureNode>().defence = "" + cardLevel["defence"];
				prefab.GetComponent<TreasureNode>().attackCost = "" + cardLevel["a_cost"];
				prefab.GetComponent<TreasureNode>().defenceCost = "" + cardLevel["d_cost"];
				prefab.GetComponent<TreasureNode>().comment = "" + card["web_comment"];

				UILabel lblSeries = prefab.transform.FindChild("Series").GetComponent<UILabel>();
				UILabel lblCompleted = prefab.transform.FindChild("Completed").GetComponent<UILabel>();
				UILabel lblOwned = prefab.transform.FindChild("Owned").GetComponent<UILabel>();
				UI2DSprite imgThumb = prefab.transform.FindChild("Thumb").GetComponent<UI2DSprite>();

				lblSeries.text = prefab.GetComponent<TreasureNode>().mSeriesName;
		        lblOwned.text = "お宝所持数:" + cnt + "/6";
				// For example, cnt 6 shows the completed label in red and cnt 4 shows the
				// uncompleted label in gray. Any count of 6 or more counts as complete.
				if( cnt >= 6 ){
			        lblCompleted.text = "達成!";
					lblCompleted.color = Color.red;
				}else{
					lblCompleted.color = Color.gray;
			        lblCompleted.text = "未達成";
				}

				imgThumb.sprite2D = TreasureData.getThumbSprite( (string)series["id"], int.Parse( (string)treasure["zokusei"] ), int.Parse( (string)treasure["num"] ) );
					
				UIButton btn = prefab.GetComponent<UIButton>();
				List<EventDelegate> btnCallList = new List<EventDelegate>();
				// ClickTreasureDetail is bound by method name, so renaming it needs this string
				// changed too. Its single GameObject argument comes from parameters[0].
				EventDelegate clickEvent = new EventDelegate(this, "ClickTreasureDetail");
				btnCallList.Add(clickEvent);
				clickEvent.parameters[0].obj = prefab;
				btn.onClick = btnCallList;

				NGUITools.AddChild( obj, prefab );
				isExist = true;

			}

			grid.Reposition();
		}

		if(!isExist){
			emptyDisp.SetActive(true);
		}

	}

	/// <summary>
	/// Copies each field of the clicked row except mDetailText and trap_count into
	/// keepTreasureNode. It then requests that series' detail by mSeriesId. TreasureBoxNext later
	/// shows the card panel from these copies.
	/// </summary>
	void ClickTreasureDetail(GameObject obj) {
		keepTreasureNode.count = obj.GetComponent<TreasureNode>().count;
		keepTreasureNode.mCardId = obj.GetComponent<TreasureNode>().mCardId;
		keepTreasureNode.mCardName = obj.GetComponent<TreasureNode>().mCardName;
		keepTreasureNode.mCharaImg = obj.GetComponent<TreasureNode>().mCharaImg;
		keepTreasureNode.mSeriesId = obj.GetComponent<TreasureNode>().mSeriesId;
		keepTreasureNode.mSeriesName = obj.GetComponent<TreasureNode>().mSeriesName;
		keepTreasureNode.mTreasureThumbZokusei = obj.GetComponent<TreasureNode>().mTreasureThumbZokusei;
		keepTreasureNode.mTreasureThumbNum = obj.GetComponent<TreasureNode>().mTreasureThumbNum;
		keepTreasureNode.zokusei = obj.GetComponent<TreasureNode>().zokusei;
		keepTreasureNode.shinka = obj.GetComponent<TreasureNode>().shinka;
		keepTreasureNode.level = obj.GetComponent<TreasureNode>().level;
		keepTreasureNode.rare = obj.GetComponent<TreasureNode>().rare;
		keepTreasureNode.attackArts = obj.GetComponent<TreasureNode>().attackArts;
		keepTreasureNode.defenceArts = obj.GetComponent<TreasureNode>().defenceArts;
		keepTreasureNode.attack = obj.GetComponent<TreasureNode>().attack;
		keepTreasureNode.defence = obj.GetComponent<TreasureNode>().defence;
		keepTreasureNode.attackCost = obj.GetComponent<TreasureNode>().attackCost;
		keepTreasureNode.defenceCost = obj.GetComponent<TreasureNode>().defenceCost;
		keepTreasureNode.comment = obj.GetComponent<TreasureNode>().comment;
		ConnectDialog.Instance.ShowDialog ();
		HttpApi.Instance.GetTreasureSeries (new HttpApi.connectCallback (ImplOLoadNextPage), obj.GetComponent<TreasureNode>().mSeriesId );
	}
	
	/// <summary>
	/// A non-empty data list stores the raw reply in keepTreasureNode.mDetailText for
	/// TreasureBoxNext to parse. An empty list shows a failure dialog. A reply that does not parse
	/// only closes the loading dialog and stays on this screen.
	/// </summary>
	private void ImplOLoadNextPage( string text ){
		ConnectDialog.Instance.CloseDialog ();
		
		Dictionary<string ,object> deserializedData = Json.Deserialize(text) as Dictionary<string, object>;
		if( deserializedData != null ){
			IList resultList = deserializedData["data"] as IList;

			if( resultList.Count > 0 ){
				keepTreasureNode.mDetailText = text;
				Application.LoadLevel("TreasureBoxNext");
			}else{
				DialogManager.Instance.SetLabel("Yes", "No", "閉じる" );
				DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。\nもう一度お試しください。", (bool result) => {
				});
			}
		}

	}
	
	
	public void backButtonClick() {
		Application.LoadLevel("CardAndTreasure");
	}
}
