/*
 * Runs the card upgrade screen, where material cards are chosen for the base card held in
 * CardBox.keepCardNode. Awake removes persistent nodes left by earlier visits, creates a fresh
 * keepCardNode and hides the empty-list message. With no base card, Start leaves at once;
 * otherwise it shows the base card and requests the level table. ImplGetCardLevels then either
 * shows the empty message, when the card is already at its top level, or requests the player's
 * cards, which ImplOnGetCardList lists without favorites, the leader or the base card itself.
 * OnChangedMaterialSelect caps checks at five, and GroupingCheck gathers the checked rows before
 * loading the confirm scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System.Linq;

public class CardUpgrade : MonoBehaviour {
    /// <summary>
    /// Number of material toggles currently counted as checked. GroupingCheck does nothing while it
    /// is 0.
    /// </summary>
    private int checkedItemCounts = 0;
    private int result;
    /// <summary>
    /// This screen's own GameObject, kept alive by Start's DontDestroyOnLoad. CardUpgradeAnimation
    /// destroys it, and so does the next Awake here.
    /// </summary>
    public static GameObject keepCardUpgrade;
    public IList<CardNode> selectItems;
    private GameObject emptyDisp;
    // カード情報をキープするオブジェクト
    public static CardNode keepCardNode;
    /// <summary>
    /// Gate for SelectUpgradeCard, so the back action does nothing while the level or card list
    /// request is pending. It becomes true once there is nothing left to wait for: no base card,
    /// base card at its top level, or the card list has been handled.
    /// </summary>
    private bool isBackOK = false;

    private void Awake(){
        // Before the new node is made below, Awake clears what earlier visits left behind: this
        // class's node, the screen object kept by the previous Start, and CardEvolution's node.
        if (keepCardNode != null) Destroy(keepCardNode.gameObject);
        Destroy(keepCardUpgrade);
        if (CardEvolution.keepCardNode != null) Destroy(CardEvolution.keepCardNode.gameObject);
        // 永続化ノードの作成
        GameObject keepCardNodeTemp = new GameObject ("CardNode");
        keepCardNode = keepCardNodeTemp.AddComponent<CardNode> ();
        DontDestroyOnLoad (keepCardNode);

        //「カードがありません」表示部
        emptyDisp = GameObject.Find ("emptyDisp");
        // Only ImplGetCardLevels shows this again, when the base card is already at its top level.
        emptyDisp.SetActive (false);

        Application.LoadLevelAdditive("Footer");
        Sound.Instance.startMainSound ();
    }

    void Start () {
        DontDestroyOnLoad (gameObject);
        // A null CardBox.keepCardNode means no base card was chosen. isBackOK is set first so that
        // SelectUpgradeCard really loads the scene stored under CardUpgradeBackScene.
        if(CardBox.keepCardNode == null){
            // カードが選択されてない時は強化画面を出さない
            keepCardUpgrade = gameObject;
            isBackOK = true;
            SelectUpgradeCard();
        }else{
            SetUpgradeCard();
            // CardUpgradeAnimation reads it and assumes it is set.
            keepCardUpgrade = gameObject;
            //HTTP通信
            ConnectDialog.Instance.ShowDialog();
            HttpApi.Instance.GetCardLevelAll(ImplGetCardLevels);
        }
    }
	void Update () {
	
	}

    private void SetUpgradeCard(){
        GameObject ScrollViewUpgrade = GameObject.Find ("UpgradeNode");

        // Levelラベルの取得
        UILabel level = ScrollViewUpgrade.transform.FindChild ("level").GetComponent<UILabel> ();
        // attackCostラベルの取得
        UILabel attackCost = ScrollViewUpgrade.transform.FindChild ("attackCost").GetComponent<UILabel> ();
        // defenceCostラベルの取得
        UILabel defenceCost = ScrollViewUpgrade.transform.FindChild ("defenceCost").GetComponent<UILabel> ();
        UI2DSprite thumb = ScrollViewUpgrade.transform.FindChild("thumb").GetComponent<UI2DSprite>();

        // サムネイル画像の取得
        thumb.sprite2D = CardData.getThumbSprite (CardBox.keepCardNode.mCardId);

        // ステータスのセット
        level.text = "LV： "+CardBox.keepCardNode.level;
        attackCost.text = "攻撃コスト： "+CardBox.keepCardNode.attackCost;
        defenceCost.text = "防御コスト： "+CardBox.keepCardNode.defenceCost;
    }

    /// <summary>
    /// 強化カード一覧を取得
    /// </summary>
    /// <param name="text">テキスト.</param>
    private void ImplOnGetCardList(string text){
        var dict = Json.Deserialize(text) as Dictionary<string, object>;
        if (dict != null) {
            GameObject ScrollView = GameObject.Find ("Scroll View");
            UIGrid uigrid = ScrollView.GetComponent<UIGrid> ();
            var data = dict["data"] as IList;
            foreach (IDictionary userCard in data) {
                // Entries carrying an MUser key are skipped, so only card entries reach the field
                // copying below.
                if(userCard.Contains("MUser")){
                    continue;
                }
                var mCard = userCard["MCard"] as IDictionary;
                var tUserCard = userCard["TUserCard"] as IDictionary;

                // The prefab asset, not an instance; AddChild below makes the copy.
                GameObject CardNode = Resources.Load<GameObject>("Images/CardUpgrade/UpgradeNode");
                CardNode cn = CardNode.GetComponent<CardNode>();
                cn.tUserCardId = ""+tUserCard["id"];
                cn.mCardId = ""+mCard["id"];
                cn.cardName = ""+mCard["name"];
                cn.image = ""+mCard["image"];
                cn.zokusei = ""+mCard["zokusei"];
                cn.level = ""+tUserCard["level"];
                cn.shinka = ""+mCard["shinka"];
                cn.rare = ""+mCard["reserv"];
                cn.attackArts = ""+mCard["a_hissatu"];
                cn.defenceArts = ""+mCard["d_hissatu"];
                cn.attack = ""+tUserCard["attack"];
                cn.defence = ""+tUserCard["defence"];
                cn.attackCost = ""+tUserCard["a_cost"];
                cn.defenceCost = ""+tUserCard["d_cost"];
                cn.comment = ""+mCard["web_comment"];
                // A flag is true only when the value's string form is exactly "1"; any other value
                // counts as false.
                cn.isLeader = tUserCard["is_leader"].ToString()=="1";
                cn.isFavorite = tUserCard["is_favorite"].ToString()=="1";
                cn.exp = "" +tUserCard["exp"];

                //★お気に入り・リーダーカードは除外
                if(cn.isFavorite || cn.isLeader || cn.tUserCardId.Equals(CardBox.keepCardNode.tUserCardId) ){
                    continue;
                }

                // Levelラベルの取得
                UILabel level = CardNode.transform.FindChild ("level").GetComponent<UILabel> ();
                // attackCostラベルの取得
                UILabel attackCost = CardNode.transform.FindChild ("attackCost").GetComponent<UILabel> ();
                // defenceCostラベルの取得
                UILabel defenceCost = CardNode.transform.FindChild ("defenceCost").GetComponent<UILabel> ();
                // チェックボックス（UIToggle）の取得
                UIToggle toggle = CardNode.transform.FindChild("Toggle").GetComponent<UIToggle>();
                // サムネイル
                UI2DSprite thumb = CardNode.transform.FindChild ("thumb").GetComponent<UI2DSprite> ();

                // サムネイル画像の取得
                thumb.sprite2D = CardData.getThumbSprite (mCard["id"].ToString());
                // ステータスのセット
                level.text = "LV： " + cn.level;
                attackCost.text = "攻撃コスト： " + cn.attackCost;
                defenceCost.text = "防御コスト： " + cn.defenceCost;

                // チェックボックス（UIToggle）にEvent　Listenerを追加
                List<EventDelegate> onChangeList = new List<EventDelegate>();
                // Each row gets its own delegates whose first parameter is that row. NGUI looks up
                // OnChangedMaterialSelect and cardClick on this component by name, so both receive
                // the row as obj.
                EventDelegate onChangeDelegate = new EventDelegate(this, "OnChangedMaterialSelect");
                onChangeList.Add(onChangeDelegate);
                onChangeDelegate.parameters[0].obj = CardNode;
                toggle.onChange = onChangeList;

                // ボタンにEvent　Listenerを追加
                List<EventDelegate> onClickList = new List<EventDelegate>();
                EventDelegate onClickDelegate = new EventDelegate(this, "cardClick");
                onClickList.Add(onClickDelegate);
                onClickDelegate.parameters[0].obj = CardNode;
                UIButton cardButton = CardNode.transform.FindChild("thumb").GetComponent<UIButton>();
                cardButton.onClick = onClickList;

                NGUITools.AddChild(ScrollView, CardNode);
            }
            uigrid.Reposition();
        }
        // 通信完了と同時に通信中の意を解除
        ConnectDialog.Instance.CloseDialog();
        // Runs even when the reply did not parse, so a failed list still lets the player go back.
        isBackOK = true;
    }


    /// <summary>
    /// 取得カードレベルの取得
    /// </summary>
    public void ImplGetCardLevels(string text){
        // Highest level in the table among rows matching the base card's attribute and evolution
        // stage. For example, matching rows with levels 10, 20 and 40 and a base card at level 40
        // give 40 == 40, so the empty message is shown and no card list is fetched.
        int maxLevel = 0;
        int selectLevel = int.Parse(CardBox.keepCardNode.level);
        var dict = Json.Deserialize(text) as Dictionary<string, object>;
        if (dict != null) {
            var data = dict["data"] as IList;
            foreach (IDictionary mCardLevelwrapper in data) {
                var mCardLevel = mCardLevelwrapper["MCardLevel"] as IDictionary;
                // Equals compares the boxed JSON value with the stored string, so a row matches
                // only when the server sent the same string.
                if(!mCardLevel["zokusei"].Equals(CardBox.keepCardNode.zokusei)){
                    continue;
                }
                if(!mCardLevel["shinka"].Equals(CardBox.keepCardNode.shinka)){
                    continue;
                }
                if (maxLevel < int.Parse(mCardLevel["level"].ToString())) {
                    maxLevel = int.Parse(mCardLevel["level"].ToString());
                }
            }
        }
        // 取得最大レベルが選択カードのレベルと同値の場合
        if(maxLevel == selectLevel){
            // 「カード一覧」及び「決定せずに戻るボタン」非表示
            isBackOK = true;
            // The group is looked up while it is still active, because GameObject.Find does not
            // return inactive objects.
            GameObject showGroup = GameObject.Find("ShowGroup");
            showGroup.SetActive(false);
            //「カードがありません」表示
            emptyDisp.SetActive(true);
        }else{
            // Reached whenever the levels differ, including a maxLevel of 0 from an empty or
            // unparsed reply. The dialog opened in Start stays up until ImplOnGetCardList closes
            // it.
            HttpApi.Instance.GetTCardList(ImplOnGetCardList, MUser.createLoadData().id,"","");
        }
    }

    /// <summary>
    /// 「決定」ボタンクリック
    /// </summary>
    public void GroupingCheck(){
        // 選択されているカードの数のチェック
        if (checkedItemCounts > 0){
            // 選択したカードをリストに格納
            selectItems = new List<CardNode>();
            // Walks the grid's direct children, which are the material rows. Rows whose toggle is
            // on go into selectItems and are passed to DontDestroyOnLoad before CardUpgradeConform
            // loads.
            GameObject ScrollView = GameObject.Find ("Scroll View");
            foreach (Transform child in ScrollView.transform) {
                CardNode cardNode = child.gameObject.GetComponent<CardNode>();
                UIToggle toggle = child.transform.FindChild("Toggle").GetComponent<UIToggle>();
                if (toggle.value) {
                    selectItems.Add(cardNode);
                    DontDestroyOnLoad(cardNode);
                }
            }
            Application.LoadLevel("CardUpgradeConform");
        }
    }

    public void SelectUpgradeCard(){
        // 強化画面の遷移元によって戻る画面を変える
        if (isBackOK) {
            // Reads the scene name stored under CardUpgradeBackScene. Nothing happens while
            // isBackOK is false.
            string backScene = PlayerPrefs.GetString ("CardUpgradeBackScene");
            Application.LoadLevel (backScene);
        }
    }

    private void OnChangedMaterialSelect(GameObject obj){
        // The toggle's value after the change decides whether this is a new check that may be
        // refused or an uncheck that lowers the count.
        UIToggle toggle = obj.transform.FindChild ("Toggle").GetComponent<UIToggle> ();
        // 素材の枚数オーバーチェック
        if (toggle.value) {
            // Already 5 selected, so this sixth check is reverted; the count stays at 5.
            if (checkedItemCounts > 4) {
                // アラート表示
                DialogManager.Instance.SetLabel ("Yes", "No", "閉じる");
                // The dialog's callback does nothing; the toggle is switched off on the following
                // line without waiting for the dialog to close.
                DialogManager.Instance.ShowSubmitDialog ("一回の強化で選択可能な素材カードは最大5枚までです。" , result => {
                    return;
                });
                toggle.value = false;
            } else {
                checkedItemCounts ++;
            }
        } else {
            // Keeps the count from going below zero when a toggle turns off without a counted
            // check.
            if (checkedItemCounts > 0) {
                checkedItemCounts--;
            }
        }
    }

    /// <summary>
    /// カード情報が押された時
    /// </summary>
    private void cardClick(GameObject obj){
        // The tapped row belongs to the scene being left, so every field is copied into the
        // persistent keepCardNode before CardDetailReadOnly loads.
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
        Application.LoadLevel ("CardDetailReadOnly");
    }

    public void cardDetailClick(){
        // Same copy as cardClick, but taken from the base card, so the read-only detail opens for
        // the card being upgraded.
        keepCardNode.tUserCardId = CardBox.keepCardNode.tUserCardId;
        keepCardNode.mCardId = CardBox.keepCardNode.mCardId;
        keepCardNode.cardName = CardBox.keepCardNode.cardName;
        keepCardNode.image = CardBox.keepCardNode.image;
        keepCardNode.zokusei = CardBox.keepCardNode.zokusei;
        keepCardNode.level = CardBox.keepCardNode.level;
        keepCardNode.shinka = CardBox.keepCardNode.shinka;
        keepCardNode.rare = CardBox.keepCardNode.rare;
        keepCardNode.attackArts = CardBox.keepCardNode.attackArts;
        keepCardNode.defenceArts = CardBox.keepCardNode.defenceArts;
        keepCardNode.comment = CardBox.keepCardNode.comment;
        keepCardNode.attack = CardBox.keepCardNode.attack;
        keepCardNode.defence = CardBox.keepCardNode.defence;
        keepCardNode.attackCost = CardBox.keepCardNode.attackCost;
        keepCardNode.defenceCost = CardBox.keepCardNode.defenceCost;
        keepCardNode.mCharaCardId = CardBox.keepCardNode.mCharaCardId;
        keepCardNode.shinka = CardBox.keepCardNode.shinka;
        keepCardNode.isLeader = CardBox.keepCardNode.isLeader;
        keepCardNode.isFavorite = CardBox.keepCardNode.isFavorite;

        Application.LoadLevel ("CardDetailReadOnly");
    }
}
