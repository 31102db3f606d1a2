/*
 * Shows the user's cards as a selectable grid for choosing an upgrade base. Awake clears card
 * nodes held over from other card scenes. Start restores the saved sort choice, marks the "all"
 * tab active, requests the list and creates a fresh persistent CardNode in CardBox.keepCardNode.
 * GetTCardList turns the disabled tab and the sort label into a filter and an ordering for
 * HttpApi, and getCardList builds one node per returned card. Clicking a node copies its values
 * into the persistent node and loads the CardUpgrade scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CardUpgradeBox : MonoBehaviour {
    private UIButton showAllTab;
    private UIButton showAllSetsu;
    private UIButton showAllGetsu;
    private UIButton showAllKa;

	// Use this for initialization
	void Awake () {
        // Nodes kept by other card scenes are destroyed here because Start creates its own node
        // and stores it in CardBox.keepCardNode.
        Destroy(CardBox.keepCardNode);
        if (CardEvolution.keepCardNode != null) Destroy(CardEvolution.keepCardNode.gameObject);
        if (DeckEdit.keepCardNode != null) Destroy(DeckEdit.keepCardNode.gameObject);
        if (DeckEditDetail.keepCardNode != null) Destroy(DeckEditDetail.keepCardNode.gameObject);
        if (DeckCardSet.keepCardNode != null) Destroy(DeckCardSet.keepCardNode.gameObject);
        
        Application.LoadLevelAdditive("Footer");
        Sound.Instance.startMainSound();
	}
	
	void Start () {
        showAllTab = GameObject.Find("ShowAllTab").GetComponent<UIButton>();
        showAllSetsu = GameObject.Find("ShowSetsuTab").GetComponent<UIButton>();
        showAllGetsu = GameObject.Find("ShowGetsuTab").GetComponent<UIButton>();
        showAllKa = GameObject.Find("ShowKaTab").GetComponent<UIButton>();

        // ソート種類用
        string str = Base64.FromBase64(PlayerPrefs.GetString("CARD_ORDER"));
        if (str != string.Empty) {
            GameObject obj = GameObject.Find("SortPullDown");
            UILabel label = obj.GetComponent<UILabel>();
            UIPopupList pulldown = obj.GetComponent<UIPopupList>();
            pulldown.value = str;
            // The label is built the same way as in OnChangeSortCategory, and GetTCardList matches
            // its sort keywords against this label text.
            label.text = pulldown.value.Trim() + Base64.spaceandpulldown(pulldown.value.Trim());
        }
        
        // The disabled tab marks the active filter, so "all" starts disabled and GetTCardList
        // reads the tabs' enabled state to pick zokusei.
        showAllTab.isEnabled = false;
        showAllSetsu.isEnabled = true;
        showAllGetsu.isEnabled = true;
        showAllKa.isEnabled = true;

        GetTCardList();

        // This node persists across scene loads and receives the clicked card's values in
        // ClickCardDetail. Later scenes, such as the upgrade confirmation, read them through
        // CardBox.keepCardNode.
        GameObject obj2 = new GameObject("CardNode");
        CardBox.keepCardNode = obj2.AddComponent<CardNode>();
        DontDestroyOnLoad(CardBox.keepCardNode);
	}

    // Update is called once per frame
    void Update() {
    }

    private void GetTCardList() {
        //NG削除
        var target = GameObject.Find("Scroll View");
        var grid = target.GetComponent<UIGrid>();
        // Old nodes are removed first. Destroy takes effect at the end of the frame, and the new
        // nodes arrive later in getCardList.
        foreach(Transform t in grid.transform) {
            Destroy(t.gameObject);
        }
        
        MUser muser = MUser.createLoadData();
        // Both values stay null unless a tab or a sort keyword sets them, and they are passed to
        // the server as they are.
        string orderBy = null;
        string zokusei = null;

        // A null zokusei means no filter: only the "all" tab is disabled.
        if(!showAllSetsu.isEnabled) {
            zokusei = "1";
        } else if(!showAllGetsu.isEnabled) {
            //ツキ
            zokusei = "2";
        } else if(!showAllKa.isEnabled) {
            //カ
            zokusei = "3";
        }

        GameObject obj = GameObject.Find("SortPullDown");
        UILabel label = obj.GetComponent<UILabel>();

        // Contains is used rather than equality because the label also holds the suffix appended
        // from the pulldown value. A label that matches no keyword leaves orderBy null. Each
        // result is a column name, optionally followed by DESC.
        if(label.text.Length != 0) {
            if(label.text.Contains("最新獲得順")) {
                orderBy = "TUserCard.created DESC";
            } else if(label.text.Contains("LVが高い順")) {
                orderBy = "TUserCard.level DESC";
            } else if(label.text.Contains("LVが低い順")) {
                orderBy = "TUserCard.level";
            } else if(label.text.Contains("攻撃力が高い順")) {
                orderBy = "TUserCard.attack DESC";
            } else if(label.text.Contains("攻撃力が低い順")) {
                orderBy = "TUserCard.attack";
            } else if(label.text.Contains("防御力が高い順")) {
                orderBy = "TUserCard.defence DESC";
            } else if(label.text.Contains("防御力が低い順")) {
                orderBy = "TUserCard.defence";
            } else if(label.text.Contains("レア度が高い順")) {
                orderBy = "MCard.shinka DESC";
            } else if(label.text.Contains("レア度が低い順")) {
                orderBy = "MCard.shinka";
            } else if(label.text.Contains("攻撃コストが高い順")) {
                orderBy = "TUserCard.a_cost DESC";
            } else if(label.text.Contains("攻撃コストが低い順")) {
                orderBy = "TUserCard.a_cost";
            } else if(label.text.Contains("防御コストが高い順")) {
                orderBy = "TUserCard.d_cost DESC";
            } else if(label.text.Contains("防御コストが低い順")) {
                orderBy = "TUserCard.d_cost";
            }
        }
        
        // The connect dialog stays up until getCardList closes it when the response arrives.
        ConnectDialog.Instance.ShowDialog();
        HttpApi.Instance.GetTCardList(new HttpApi.connectCallback(getCardList), muser.id, zokusei, orderBy);
    }

    private void getCardList(string callback) {
        // The dialog is closed before parsing, so an unparsable response still dismisses it but
        // leaves the grid empty.
        ConnectDialog.Instance.CloseDialog();
        int count = 0;
        Dictionary<string, object> maps = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
        if(maps == null) {
            return;
        }

        GameObject target = GameObject.Find("Scroll View");
        UIGrid grid = target.GetComponent<UIGrid>();

        // The "data" key must be present, because the dictionary indexer throws if it is missing.
        IList dataList = maps["data"] as IList;
        foreach(IDictionary map in dataList) {
            // Entries that contain an MUser key are skipped rather than turned into nodes.
            if(map.Contains("MUser")) { continue; }
            List<EventDelegate> callbackList = new List<EventDelegate>();
            EventDelegate clickEvent = new EventDelegate(this, "ClickCardDetail");
            callbackList.Add(clickEvent);

            IDictionary tUserCard = map["TUserCard"] as IDictionary;
            IDictionary mCard = map["MCard"] as IDictionary;
            
            //交換しないカードのIDは返却しない
            if(mCard["reserv"].Equals("0") || mCard["reserv"].Equals("2")) {
                continue;
            }

            // Fields are written onto the loaded prefab itself. NGUITools.AddChild below
            // instantiates it under the scroll view, so each copy carries the values set on this
            // pass.
            GameObject obj = Resources.Load<GameObject>("Images/CardBox/Node");
            // Concatenating with string.Empty turns a null JSON value into an empty string instead
            // of throwing.
            obj.GetComponent<CardNode>().tUserCardId = string.Empty + tUserCard["id"];
            obj.GetComponent<CardNode>().mCardId = string.Empty + mCard["id"];
            obj.GetComponent<CardNode>().cardName = string.Empty + mCard["name"];
            obj.GetComponent<CardNode>().image = string.Empty + mCard["image"];
            obj.GetComponent<CardNode>().zokusei = string.Empty + mCard["zokusei"];
            obj.GetComponent<CardNode>().level = string.Empty + tUserCard["level"];
            obj.GetComponent<CardNode>().shinka = string.Empty + mCard["shinka"];
            obj.GetComponent<CardNode>().rare = string.Empty + mCard["reserv"];
            obj.GetComponent<CardNode>().attackArts = string.Empty + mCard["a_hissatu"];
            obj.GetComponent<CardNode>().defenceArts = string.Empty + mCard["d_hissatu"];
            obj.GetComponent<CardNode>().attack = string.Empty + tUserCard["attack"];
            obj.GetComponent<CardNode>().defence = string.Empty + tUserCard["defence"];
            obj.GetComponent<CardNode>().attackCost = string.Empty + tUserCard["a_cost"];
            obj.GetComponent<CardNode>().defenceCost = string.Empty + tUserCard["d_cost"];
            obj.GetComponent<CardNode>().comment = string.Empty + mCard["web_comment"];
            // ToString lets the test work whether the flag arrives as a number or a string: 1 and
            // "1" both give true, and 0 gives false.
            obj.GetComponent<CardNode>().isLeader = tUserCard["is_leader"].ToString() == "1";
            obj.GetComponent<CardNode>().isFavorite = tUserCard["is_favorite"].ToString() == "1";
            obj.GetComponent<CardNode>().exp = string.Empty + tUserCard["exp"];

            UIButton btn = obj.GetComponent<UIButton>();
            // The delegate's single parameter is the GameObject argument of ClickCardDetail, so
            // setting it ties each click to this node.
            EventDelegate.Parameter param = clickEvent.parameters[0];
            param.obj = obj;
            btn.onClick = callbackList;

            UI2DSprite sprite = obj.transform.FindChild("thumb").GetComponent<UI2DSprite>();
            // getThumbSprite returns null on failure, which leaves the thumbnail blank rather than
            // stopping the loop.
            sprite.sprite2D = CardData.getThumbSprite(mCard["id"].ToString());

            NGUITools.AddChild(target, obj);

            count += 1;
        }
        // Lays out the newly added nodes once all of them are in place.
        grid.Reposition();
    }

    public void OnChangeSortCategory() {
        GameObject obj = GameObject.Find("SortPullDown");
        UILabel label = obj.GetComponent<UILabel>();
        UIPopupList pulldown = obj.GetComponent<UIPopupList>();
        // Only the label changes here; the list is reloaded when ClickSort runs.
        label.text = pulldown.value.Trim() + Base64.spaceandpulldown(pulldown.value.Trim());
    }

    public void ClickAll() {
        // Resetting first keeps a single tab disabled. Without the reset, two disabled tabs would
        // resolve to whichever one GetTCardList checks first, in the order Setsu, Getsu, Ka.
        ResetZokuseiButton();
        showAllTab.isEnabled = false;
        GetTCardList();
    }

    public void ClickSetsu() {
        ResetZokuseiButton();
        showAllSetsu.isEnabled = false;
        GetTCardList();
    }

    public void ClickGetsu() {
        ResetZokuseiButton();
        showAllGetsu.isEnabled = false;
        GetTCardList();
    }

    public void ClickKa() {
        ResetZokuseiButton();
        showAllKa.isEnabled = false;
        GetTCardList();
    }

    public void ClickSort() {
        GameObject obj = GameObject.Find("SortPullDown");
        UIPopupList pulldown = obj.GetComponent<UIPopupList>();
        // Start decodes this value to restore the choice on the next visit.
        PlayerPrefs.SetString("CARD_ORDER", Base64.ToBase64(pulldown.value));
        GetTCardList();
    }

    private void ResetZokuseiButton() {
        showAllTab.isEnabled = true;
        showAllSetsu.isEnabled = true;
        showAllGetsu.isEnabled = true;
        showAllKa.isEnabled = true;
    }

    public void ClickCardDetail(GameObject obj) {
        // Every field is copied into the persistent node because the clicked node belongs to this
        // scene and is destroyed by the scene load below.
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
        CardBox.keepCardNode.exp = obj.GetComponent<CardNode>().exp;

        PlayerPrefs.SetString("CardUpgradeBackScene", "CardUpgradeBox");
        Application.LoadLevel("CardUpgrade");
    }

    public void backClick() {
        // The target scene name is read from PlayerPrefs; this class never writes that key.
        string backScene = PlayerPrefs.GetString("CardUpgradeBoxBackScene");
        Application.LoadLevel(backScene);
    }
}
