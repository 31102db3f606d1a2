/*
 * Builds the card library screen, a grid of cards filtered by attribute, and passes the tapped
 * card on to the detail screen. Start finds the four filter tabs, disables the All tab, creates a
 * persistent CardNode and requests the card history list. The disabled tab marks the active
 * filter: GetCardLibrary reads it to pick the attribute code it sends, and each Click handler
 * re-enables all tabs, disables its own and reloads. ImplOnGetCardLibrary adds one node per card,
 * giving unobtained cards a placeholder image and no click handler. ClickCardDetail copies the
 * chosen node's fields into the static keepCardNode, which the detail scene reads after the scene
 * change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class CardLibrary : MonoBehaviour {
    private UIButton showAllTab ;
    private UIButton showAllSetsu ;
    private UIButton showAllGetsu ;
    private UIButton showAllKa ;
    /// <summary>
    /// Shared with CardLibraryDetail, which reads the selected card from it. It sits on a
    /// DontDestroyOnLoad object so it outlives this scene's LoadLevel.
    /// </summary>
    public static CardNode keepCardNode;
    private UIAtlas atlas;

    private void Awake(){
        // Destroys the node left from the previous visit with its GameObject; Start then makes a
        // fresh node and re-points the static field.
        if (keepCardNode != null) Destroy(keepCardNode.gameObject);
        Sound.Instance.startMainSound();
        Application.LoadLevelAdditive("Footer");
    }

    void Start () {
        // 属性ボタンの取得
        showAllTab = GameObject.Find ("ShowAllTab").GetComponent<UIButton> ();
        showAllSetsu = GameObject.Find ("ShowSetsuTab").GetComponent<UIButton> ();
        showAllGetsu = GameObject.Find ("ShowGetsuTab").GetComponent<UIButton> ();
        showAllKa = GameObject.Find ("ShowKaTab").GetComponent<UIButton> ();
        // The All tab starts disabled, so the first GetCardLibrary finds no disabled attribute tab
        // and requests the unfiltered list.
        showAllTab.isEnabled = false;
        showAllSetsu.isEnabled = true;
        showAllGetsu.isEnabled = true;
        showAllKa.isEnabled = true;

        // 永続化ノードの作成
        GameObject keepCardNodeTemp = new GameObject ("CardLibraryNode");
        keepCardNode = keepCardNodeTemp.AddComponent<CardNode> ();
        // Keeps the node alive through Application.LoadLevel so CardLibraryDetail can still read
        // it after this scene is unloaded.
        DontDestroyOnLoad (keepCardNode);
        // 図鑑の生成
        GetCardLibrary ();
    }
	void Update () {
	
	}

    /// <summary>
    /// 図鑑を取得
    /// </summary>
    private void GetCardLibrary(){
        // アイテムリストの取得
        GameObject ScrollView = GameObject.Find("Scroll View");
        UIGrid uigrid = ScrollView.GetComponent<UIGrid>();
        // アイテムボックス内のオブジェクトをすべて削除
        foreach (Transform child in uigrid.transform) {
            Destroy(child.gameObject);
        }
        // Stays null when no attribute tab is disabled, and that null is what goes to
        // GetCardHistoryList. For example, after ClickGetsu only showAllGetsu is disabled, so the
        // second branch yields "2".
        string zokuseiNum = null;
        // 属性ボタン毎に情報を変える
        if (!showAllSetsu.isEnabled) {
            zokuseiNum = "1";
        }
        else if (!showAllGetsu.isEnabled) {
            zokuseiNum = "2";
        }else if (!showAllKa.isEnabled) {
            zokuseiNum = "3";
        }
        // The dialog opened here is closed first thing in ImplOnGetCardLibrary, the callback
        // passed on the next line.
        ConnectDialog.Instance.ShowDialog();
        HttpApi.Instance.GetCardHistoryList(ImplOnGetCardLibrary, zokuseiNum);
    }

    private void ImplOnGetCardLibrary(string text){
        // 通信完了と同時に通信中の意を解除
        ConnectDialog.Instance.CloseDialog();
        var dict = Json.Deserialize(text) as Dictionary<string, object>;
        // Nodes are added only when the reply parses to an object whose error entry is null.
        // Otherwise the grid stays empty, because GetCardLibrary already destroyed the old nodes.
        if (dict != null && dict["error"] == null) {
            // アイテムリストの取得
            GameObject ScrollView = GameObject.Find("Scroll View");
            UIGrid uigrid = ScrollView.GetComponent<UIGrid>();
            var data = dict["data"] as IList;
            // A null id in the TUserCardHistory record marks a card the player has never obtained.
            // The MCard record supplies the display fields either way.
            foreach (IDictionary userCardHistory in data) {
                List<EventDelegate> onClickList = new List<EventDelegate>();
                // NGUI looks up ClickCardDetail on this component by its name, so renaming that
                // method silently unhooks every card button.
                EventDelegate onClickDelegate = new EventDelegate (this, "ClickCardDetail");
                onClickList.Add (onClickDelegate);
                var tCardHistory = userCardHistory["TUserCardHistory"] as IDictionary;
                var mCard = userCardHistory["MCard"] as IDictionary;
                // ゲーム本編用オブジェクトを作成
                GameObject cardNode = Resources.Load<GameObject>("Images/CardBox/Node");
                cardNode.GetComponent<CardNode> ().mCardId = ""+mCard ["id"];
                cardNode.GetComponent<CardNode> ().cardName = ""+mCard ["name"];
                cardNode.GetComponent<CardNode> ().image = ""+mCard ["image"];
                cardNode.GetComponent<CardNode> ().zokusei = ""+mCard ["zokusei"];
                cardNode.GetComponent<CardNode> ().shinka = ""+mCard ["shinka"];
                cardNode.GetComponent<CardNode> ().attackArts = ""+mCard ["a_hissatu"];
                cardNode.GetComponent<CardNode> ().defenceArts = ""+mCard ["d_hissatu"];
                cardNode.GetComponent<CardNode> ().comment = ""+mCard ["web_comment"];

                UI2DSprite thumb = cardNode.transform.FindChild ("thumb").GetComponent<UI2DSprite>();
                UIButton thumbButton = cardNode.GetComponent<UIButton> ();
                // 未取得カードの場合はクリックできないように
                if (tCardHistory ["id"] != null) {
                    thumb.sprite2D = CardData.getThumbSprite (mCard ["id"].ToString());
                    // The delegate's first parameter is what ClickCardDetail receives as obj, and
                    // ClickCardDetail copies the CardNode fields set above from it.
                    onClickDelegate.parameters[0].obj = cardNode;
                    thumbButton.onClick = onClickList;
                } else {
                    thumb.sprite2D = Resources.Load<Sprite> ("Images/unknown");
                    thumbButton.onClick = null;
                }
                NGUITools.AddChild(ScrollView, cardNode);
            }
            // 並び替え
            uigrid.Reposition ();
        }
    }
    /// <summary>
    /// 全ての属性表示ボタンクリック
    /// </summary>
    public void ClickAll(){
        // The reset must come before this tab is disabled, because GetCardLibrary chooses the
        // filter from whichever tab is disabled. If two were left disabled, the Setsu, Getsu, Ka
        // order of its checks would decide the filter.
        ResetZokuseiButton ();
        showAllTab.isEnabled = false;
        GetCardLibrary ();
    }
    /// <summary>
    /// 雪属性のみ表示
    /// </summary>
    public void ClickSetsu(){
        ResetZokuseiButton ();
        showAllSetsu.isEnabled = false;
        GetCardLibrary ();
    }
    /// <summary>
    /// 月属性のみ表示
    /// </summary>
    public void ClickGetsu(){
        ResetZokuseiButton ();
        showAllGetsu.isEnabled = false;
        GetCardLibrary ();
    }
    /// <summary>
    /// 花属性のみ表示
    /// </summary>
    public void ClickKa(){
        ResetZokuseiButton ();
        showAllKa.isEnabled = false;
        GetCardLibrary ();
    }
    /// <summary>
    /// 属性表示ボタンを初期状態に戻す
    /// </summary>
    private void ResetZokuseiButton(){
        showAllTab.isEnabled = true;
        showAllSetsu.isEnabled = true;
        showAllGetsu.isEnabled = true;
        showAllKa.isEnabled = true;
    }
    /// <summary>
    /// カードボタンクリック
    /// </summary>
    /// <param name="obj">オブジェクト</param>
    public void ClickCardDetail(GameObject obj){
        // カード情報をCardNodeハッシュに保存
        keepCardNode.mCardId = obj.GetComponent<CardNode> ().mCardId;
        keepCardNode.cardName = obj.GetComponent<CardNode> ().cardName;
        keepCardNode.image = obj.GetComponent<CardNode> ().image;
        keepCardNode.zokusei = obj.GetComponent<CardNode> ().zokusei;
        keepCardNode.shinka = obj.GetComponent<CardNode> ().shinka;
        keepCardNode.attackArts = obj.GetComponent<CardNode> ().attackArts;
        keepCardNode.defenceArts = obj.GetComponent<CardNode> ().defenceArts;
        keepCardNode.comment = obj.GetComponent<CardNode> ().comment;

        // カード詳細へ遷移
        Application.LoadLevel ("CardLibraryDetail");
    }

    public void backClick (){
        // keepCardNode is left in place here; Awake destroys it on the next visit to this screen.
        Application.LoadLevel ("Other");
    }
}
