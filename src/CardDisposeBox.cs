/*
 * Shows the player's cards in a scrollable grid so one can be picked for disposal, filtered by an
 * attribute tab and ordered by a sort pull-down. GetTCardList rebuilds the list: it reads which
 * tab is disabled and what the sort label says, then asks HttpApi for the cards with getCardList
 * as the callback that fills the grid. The disabled tab marks the current filter, so every tab
 * handler re-enables all four through ResetZokuseiButton before disabling its own. The chosen sort
 * is kept Base64-encoded in PlayerPrefs under CARD_ORDER. The clicked card's data reaches the next
 * scene through the persistent CardBox.keepCardNode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class CardDisposeBox : MonoBehaviour {
    /// <summary>
    /// The four tab buttons double as filter state: the one that is disabled is the selected
    /// attribute, and GetTCardList reads them to build the request.
    /// </summary>
    private UIButton showAllTab;
    private UIButton showAllSetsu;
    private UIButton showAllGetsu;
    private UIButton showAllKa;

    /// <summary>
    /// Destroys the card holder left by an earlier visit before Start creates a new one, so only
    /// one persistent holder exists; the Footer scene is loaded on top of this one.
    /// </summary>
    void Awake() {
        Destroy(CardBox.keepCardNode);
        Application.LoadLevelAdditive("Footer");
        // bgm
        Sound.Instance.startMainSound();
    }

    /// <summary>
    /// Needs the tab buttons and the sort pull-down from the loaded scene, and must restore the
    /// saved sort before GetTCardList reads the sort label.
    /// </summary>
    void Start() {
        showAllTab = GameObject.Find("ShowAllTab").GetComponent<UIButton>();
        showAllSetsu = GameObject.Find("ShowSetsuTab").GetComponent<UIButton>();
        showAllGetsu = GameObject.Find("ShowGetsuTab").GetComponent<UIButton>();
        showAllKa = GameObject.Find("ShowKaTab").GetComponent<UIButton>();

        // When the stored order decodes to an empty string, the pull-down keeps what the scene
        // set.
        string selected_sort_category = Base64.FromBase64(PlayerPrefs.GetString("CARD_ORDER"));
        //またソート順がBase64で保存されている。
        if (selected_sort_category != string.Empty) {
            GameObject label_sort_select = GameObject.Find("SortPullDown");
            UILabel label_sort_id = label_sort_select.GetComponent<UILabel>();
            UIPopupList popupdata = label_sort_select.GetComponent<UIPopupList>();
            popupdata.value = selected_sort_category;
            // The label is the trimmed choice followed by what Base64.spaceandpulldown returns for
            // it; GetTCardList later matches against this label text, not against the pop-up
            // value.
            label_sort_id.text = popupdata.value.Trim() + Base64.spaceandpulldown(popupdata.value.Trim());
        }

        // Starts on the all-attributes tab: it is disabled, so GetTCardList sends no attribute
        // filter.
        showAllTab.isEnabled = false;
        showAllSetsu.isEnabled = true;
        showAllGetsu.isEnabled = true;
        showAllKa.isEnabled = true;

        GetTCardList();
        
        // The holder is marked DontDestroyOnLoad so ClickCardDetail can fill it and it survives
        // the load of the CardDispose scene.
        var node = new GameObject("CardNode");
        CardBox.keepCardNode = node.AddComponent<CardNode>();
        DontDestroyOnLoad(CardBox.keepCardNode);
    }

    void Update() {
    }

    /// <summary>
    /// Clears the grid, then builds the request: the attribute id comes from the disabled tab and
    /// the sort clause from the pull-down label. Each stays null when the all tab or an unmatched
    /// label is selected.
    /// </summary>
    private void GetTCardList() {
        GameObject obj = GameObject.Find("Scroll View");
        
        UIGrid grid = obj.GetComponent<UIGrid>();
        // Old nodes are destroyed first so a refresh after a tab or sort change does not stack a
        // second list onto the first.
        foreach (Transform child in grid.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        MUser muser = MUser.createLoadData();
        string zokuseiId = null;
        string sortStr = null;

        // Checked in tab order; with the all tab disabled none matches and zokuseiId stays null.
        // For example, after ClickGetsu only showAllGetsu is disabled, so zokuseiId is "2".
        if (showAllSetsu.isEnabled == false)
            zokuseiId = "1";
        else if (showAllGetsu.isEnabled == false)
            zokuseiId = "2";
        else if (showAllKa.isEnabled == false)
            zokuseiId = "3";

        GameObject label_sort_select = GameObject.Find("SortPullDown");
        UILabel label_sort_id = label_sort_select.GetComponent<UILabel>();
        // Labels are matched with Contains because the label text carries the suffix added in
        // Start and OnChangeSortCategory. Each high/low pair maps to the same column with DESC
        // only on the high one; rarity sorts on MCard.shinka and the rest on TUserCard columns.
        if (label_sort_id.text.Length != 0)
        {
            //以下ソート順により並び替え。条件ないのは処理なしということで終了。
            if (label_sort_id.text.Contains("最新獲得順"))
                sortStr = "TUserCard.created DESC";
            else if (label_sort_id.text.Contains("LVが高い順"))
                sortStr = "TUserCard.level DESC";
            else if (label_sort_id.text.Contains("LVが低い順"))
                sortStr = "TUserCard.level";
            else if (label_sort_id.text.Contains("攻撃力が高い順"))
                sortStr = "TUserCard.attack DESC";
            else if (label_sort_id.text.Contains("攻撃力が低い順"))
                sortStr = "TUserCard.attack";
            else if (label_sort_id.text.Contains("防御力が高い順"))
                sortStr = "TUserCard.defence DESC";
            else if (label_sort_id.text.Contains("防御力が低い順"))
                sortStr = "TUserCard.defence";
            else if (label_sort_id.text.Contains("レア度が高い順"))
                sortStr = "MCard.shinka DESC";
            else if (label_sort_id.text.Contains("レア度が低い順"))
                sortStr = "MCard.shinka";
            else if (label_sort_id.text.Contains("攻撃コストが高い順"))
                sortStr = "TUserCard.a_cost DESC";
            else if (label_sort_id.text.Contains("攻撃コストが低い順"))
                sortStr = "TUserCard.a_cost";
            else if (label_sort_id.text.Contains("防御コストが高い順"))
                sortStr = "TUserCard.d_cost DESC";
            else if (label_sort_id.text.Contains("防御コストが低い順"))
                sortStr = "TUserCard.d_cost";
    	}

        // The connecting dialog stays up until getCardList closes it.
        ConnectDialog.Instance.ShowDialog();
        HttpApi.Instance.GetTCardList(getCardList, muser.id, zokuseiId, sortStr);
    }

    /// <summary>
    /// Parses the JSON reply and adds one clickable node per listed card under the Scroll View
    /// grid; if the reply does not parse to a dictionary, the dialog is still closed and no node is
    /// added.
    /// </summary>
    private void getCardList(string callback) {
        ConnectDialog.Instance.CloseDialog();

        int dispcnt = 0;
        var dic = Json.Deserialize(callback) as Dictionary<string, object>;
        if (dic != null) {
            GameObject scrollView =  GameObject.Find("Scroll View");
            UIGrid grid = scrollView.GetComponent<UIGrid>();
            IList data = dic["data"] as IList;
            foreach (IDictionary cardDic in data) {
                // Entries carrying an MUser key are not cards and are skipped.
                if (cardDic.Contains ("MUser")) {
                    continue;
                }
                // Each node gets its own click list whose delegate calls ClickCardDetail with the
                // node object as its parameter.
                var buttonClick = new List<EventDelegate>();
                var delclick = new EventDelegate(this, "ClickCardDetail");
                buttonClick.Add(delclick);
                IDictionary tCard = (IDictionary)cardDic["TUserCard"];
                IDictionary mCard = (IDictionary)cardDic["MCard"];
                //callback
                GameObject prefab = Resources.Load<GameObject>("Images/CardBox/Node");
                // Each field is turned into a string by concatenating with an empty string; rare
                // comes from the reserv key of the card master.
                prefab.GetComponent<CardNode>().tUserCardId = ""+tCard["id"];
                prefab.GetComponent<CardNode>().mCardId = ""+mCard["id"];
                prefab.GetComponent<CardNode>().cardName = ""+mCard["name"];
                prefab.GetComponent<CardNode>().image = ""+mCard["image"];
                prefab.GetComponent<CardNode>().zokusei = ""+mCard["zokusei"];
                prefab.GetComponent<CardNode>().level = ""+tCard["level"];
                prefab.GetComponent<CardNode>().shinka = ""+mCard["shinka"];
                prefab.GetComponent<CardNode>().rare = ""+mCard["reserv"];
                prefab.GetComponent<CardNode>().attackArts = ""+mCard["a_hissatu"];
                prefab.GetComponent<CardNode>().defenceArts = ""+mCard["d_hissatu"];
                prefab.GetComponent<CardNode>().attack = ""+tCard["attack"];
                prefab.GetComponent<CardNode>().defence = ""+tCard["defence"];
                prefab.GetComponent<CardNode>().attackCost = ""+tCard["a_cost"];
                prefab.GetComponent<CardNode>().defenceCost = ""+tCard["d_cost"];
                prefab.GetComponent<CardNode>().comment = ""+mCard["comment"];
                // These flags are true only when the value's text is exactly "1".
                prefab.GetComponent<CardNode>().isLeader = tCard["is_leader"].ToString()=="1";
                prefab.GetComponent<CardNode>().isFavorite = tCard["is_favorite"].ToString()=="1";

                // Leader and favourite cards are not listed, so they cannot be chosen on this
                // screen.
                if (prefab.GetComponent<CardNode>().isLeader || prefab.GetComponent<CardNode>().isFavorite) {
                    continue;	
                }

                UIButton btn = prefab.GetComponent<UIButton>();
                var param = delclick.parameters[0];
                param.obj = prefab;
                btn.onClick = buttonClick;
                UI2DSprite sprite = prefab.transform.FindChild("thumb").GetComponent<UI2DSprite>();
                sprite.sprite2D = CardData.getThumbSprite(mCard["id"].ToString());
                // AddChild places a copy of the prepared prefab under the Scroll View;
                // grid.Reposition then lays out all nodes at once.
                NGUITools.AddChild(scrollView, prefab);
                dispcnt++;
            }
            grid.Reposition();
        }
    }

    /// <summary>
    /// Bound to the pull-down's change, it only refreshes the label; the list is fetched again and
    /// the choice saved only in ClickSort.
    /// </summary>
    public void OnChangeSortCategory(){
        GameObject label_sort_select = GameObject.Find("SortPullDown");
        UILabel label_sort_id = label_sort_select.GetComponent<UILabel>();
        UIPopupList popupdata = label_sort_select.GetComponent<UIPopupList>();
        label_sort_id.text = popupdata.value.Trim() + Base64.spaceandpulldown(popupdata.value.Trim());
    }//OnChangeSortCategory

    /// <summary>
    /// 全て表示の属性ボタンを押す時の処理です.
    /// </summary>
    public void ClickAll() {
        // All four tab handlers share this order (enable every tab, disable the chosen one, then
        // fetch again), so exactly one tab is disabled when GetTCardList reads them.
        ResetZokuseiButton ();
        showAllTab.isEnabled = false;
        GetTCardList();
    }

    /// <summary>
    /// 節属性を表示する属性ボタンを押す時の処理です.
    /// </summary>
    public void ClickSetsu() {
        ResetZokuseiButton ();
        showAllSetsu.isEnabled = false;
        GetTCardList();
    }

    /// <summary>
    /// 月属性を表示する属性ボタンを押す時の処理です.
    /// </summary>
    public void ClickGetsu() {
        ResetZokuseiButton ();
        showAllGetsu.isEnabled = false;
        GetTCardList();
    }

    /// <summary>
    /// 花属性を表示する属性ボタンを押す時の処理です.
    /// </summary>
    public void ClickKa() {
        ResetZokuseiButton ();
        showAllKa.isEnabled = false;
        GetTCardList();
    }

    /// <summary>
    /// ソートボタンを押す時の処理です.
    /// </summary>
    public void ClickSort() {
        GameObject label_sort_select = GameObject.Find("SortPullDown");
        UIPopupList popupdata = label_sort_select.GetComponent<UIPopupList>();
        //save user data
        PlayerPrefs.SetString("CARD_ORDER",Base64.ToBase64(popupdata.value));
        // The raw pop-up value is saved Base64-encoded; Start decodes it and sets it back into the
        // pop-up.
        GetTCardList();
    }

    /// <summary>
    /// 属性ボタンを押した時の処理です.
    /// 属性ボタンの有効/無効をリセットします.
    /// </summary>
    private void ResetZokuseiButton() {
        showAllTab.isEnabled = true;
        showAllSetsu.isEnabled = true;
        showAllGetsu.isEnabled = true;
        showAllKa.isEnabled = true;
    }

    /// <summary>
    /// 画像のクリック時の処理です.
    /// </summary>
    public void ClickCardDetail(GameObject obj) {
        // Copies every field of the clicked node into CardBox.keepCardNode, the holder that
        // survives the scene change.
        CardBox.keepCardNode.tUserCardId = obj.GetComponent<CardNode>().tUserCardId;
        CardBox.keepCardNode.mCardId = obj.GetComponent<CardNode>().mCardId;
        CardBox.keepCardNode.cardName = obj.GetComponent<CardNode>().cardName;
        CardBox.keepCardNode.image = obj.GetComponent<CardNode>().image;
        CardBox.keepCardNode.zokusei = obj.GetComponent<CardNode>().zokusei;
        CardBox.keepCardNode.level = obj.GetComponent<CardNode>().level;
        CardBox.keepCardNode.shinka = obj.GetComponent<CardNode>().shinka;
        CardBox.keepCardNode.rare = obj.GetComponent<CardNode>().rare;		
        CardBox.keepCardNode.attackArts = obj.GetComponent<CardNode>().attackArts;
        CardBox.keepCardNode.defenceArts = obj.GetComponent<CardNode>().defenceArts;
        CardBox.keepCardNode.comment = obj.GetComponent<CardNode>().comment;
        CardBox.keepCardNode.attack = obj.GetComponent<CardNode>().attack;
        CardBox.keepCardNode.defence = obj.GetComponent<CardNode>().defence;
        CardBox.keepCardNode.attackCost = obj.GetComponent<CardNode>().attackCost;
        CardBox.keepCardNode.defenceCost = obj.GetComponent<CardNode>().defenceCost;
        CardBox.keepCardNode.isLeader = obj.GetComponent<CardNode>().isLeader;
        CardBox.keepCardNode.isFavorite = obj.GetComponent<CardNode>().isFavorite;

        // Stores this scene's name under CardDisposeBackScene before loading CardDispose.
        PlayerPrefs.SetString("CardDisposeBackScene", "CardDisposeBox");
        Application.LoadLevel("CardDispose");
    }

    public void backClick() {
        Application.LoadLevel("CardAndTreasure");
    }
}
