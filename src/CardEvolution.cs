/*
 * Lets the player pick material cards to evolve the card held in CardBox.keepCardNode, then hands
 * the chosen materials to the CardEvolutionConform scene. Start shows the target card and requests
 * its evolution combination. ImplOnGetEvolutionCombination records five material ids and then
 * requests the player's cards, which ImplOnGetCardList turns into toggle nodes, plus dimmed nodes
 * for required materials the player lacks. OnChangedMaterialSelect keeps checkedItemCounts in step
 * with the toggles, and GroupingCheck reads that count before collecting checked nodes into
 * selectItems. This object persists across scene loads through the static keepCardEvolution, and
 * the next instance's Awake destroys it.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class CardEvolution : MonoBehaviour {
    /// <summary>
    /// Number of material toggles currently on; changed only by OnChangedMaterialSelect and
    /// compared against 5 or 0 in GroupingCheck.
    /// </summary>
    private int checkedItemCounts;

    /// <summary>
    /// Points at the persisting instance of this screen; the next instance's Awake destroys it, so
    /// at most one survives.
    /// </summary>
    public static GameObject keepCardEvolution;
    /// <summary>
    /// Filled by GroupingCheck with the checked nodes just before CardEvolutionConform is loaded.
    /// </summary>
    public IList<CardNode> selectItems;
    public CardNode newCardItem;

    /// <summary>
    /// Set only when the server returns combination data; it switches GroupingCheck to the rule
    /// that five materials must be checked.
    /// </summary>
    private bool isRareEvolution;
    private IList<string> materialList = new List<string>();
    /// <summary>
    /// Card master ids that already have a node in the list; it keeps one node per required
    /// material and shows which required materials are missing.
    /// </summary>
    private IList<string> alreadydisp_materialList = new List<string>();
    /// <summary>
    /// Cleared once a missing-material node is shown; GroupingCheck uses it to choose between its
    /// two messages.
    /// </summary>
    private bool hasNeedMaterial = true;

    private GameObject emptyDisp;
    private GameObject AbnormalEvolution;
    private GameObject base_bg_for_abnormal;
    /// <summary>
    /// Holds the card opened in CardDetailReadOnly from this screen; a new one replaces it on every
    /// Awake.
    /// </summary>
    public static CardNode keepCardNode;
    void Awake() {
        // Removes holders left by earlier scenes (this screen's previous card holder and screen
        // object, and CardUpgrade's holder) before creating a new holder.
        if (keepCardNode != null) Destroy(keepCardNode.gameObject);
        Destroy(keepCardEvolution);
        if (CardUpgrade.keepCardNode != null) Destroy(CardUpgrade.keepCardNode.gameObject);
        Application.LoadLevelAdditive("Footer");

        emptyDisp = GameObject.Find("emptyDisp");
        // Hidden here; ImplOnGetCardList shows it when the target is above shinka 3 but no
        // materials were returned.
        emptyDisp.SetActive(false);
        // cardnode
        var keepCard = new GameObject("CardNode");
        keepCardNode = keepCard.AddComponent<CardNode>();
        DontDestroyOnLoad(keepCardNode);

        // bgm
        Sound.Instance.startMainSound();
    }

    void Start() {
        // Keeps this object alive into later scenes so selectItems stays reachable through
        // keepCardEvolution after GroupingCheck loads CardEvolutionConform.
        DontDestroyOnLoad(gameObject);

        // 進化素材の検索
        if (CardBox.keepCardNode == null) {
            // With no target card the screen returns to the scene stored under
            // CardEvolutionBackScene; keepCardEvolution is still set first so the next Awake can
            // destroy this object.
            keepCardEvolution = gameObject;
            SelectEvolutionCard();
            return;
        }

        // Both alternate layout pieces start hidden and are shown only for a target above shinka 3
        // that has materials.
        AbnormalEvolution = GameObject.Find("AbnormalEvolution");
        AbnormalEvolution.SetActive(false);
        base_bg_for_abnormal = GameObject.Find("base_bg_for_abnormal");
        base_bg_for_abnormal.SetActive(false);

        var item = new GameObject();
        newCardItem = item.AddComponent<CardNode>();
        DontDestroyOnLoad(newCardItem);
        SetUpgradeCard();

        keepCardEvolution = gameObject;

        ConnectDialog.Instance.ShowDialog();
        // Requests run in sequence (combination first, then card list), so materialList is filled
        // before ImplOnGetCardList filters against it.
        HttpApi.Instance.getEvolutionCombination(ImplOnGetEvolutionCombination, CardBox.keepCardNode.mCardId);
    }

    /// <summary>
    /// If the reply's data field is a dictionary, the five material ids are read from
    /// MEvolutionCombination; otherwise materialList stays empty and isRareEvolution false. In both
    /// cases the card list is requested next.
    /// </summary>
    private void ImplOnGetEvolutionCombination(string text) {
        ConnectDialog.Instance.CloseDialog();

        var dic = Json.Deserialize(text) as Dictionary<string, object>;
        if (dic != null) {
            IDictionary data = dic["data"] as IDictionary;
            if (data != null) {
                IDictionary evolutionCombination = (IDictionary)data["MEvolutionCombination"];
                materialList.Add(evolutionCombination["material1_id"].ToString());
                materialList.Add(evolutionCombination["material2_id"].ToString());
                materialList.Add(evolutionCombination["material3_id"].ToString());
                materialList.Add(evolutionCombination["material4_id"].ToString());
                materialList.Add(evolutionCombination["material5_id"].ToString());
                isRareEvolution = true;
            }
        }

        ConnectDialog.Instance.ShowDialog();
        // Requests all of the player's cards with no attribute filter, ordered by card master id.
        HttpApi.Instance.GetTCardList(ImplOnGetCardList, MUser.createLoadData().id, string.Empty, "TUserCard.m_card_id");
    }

    void Update() {

    }

    /// <summary>
    /// 進化したいカードを設定する.
    /// </summary>
    private void SetUpgradeCard() {
        // 進化したいカードを設定する
        GameObject evolutionNode = GameObject.Find("EvolutionNode");
        // Fills the EvolutionNode with the target card's thumbnail, level and costs.
        UILabel label_level = evolutionNode.transform.FindChild("level").GetComponent<UILabel>();
        UILabel label_attack_cost = evolutionNode.transform.FindChild("attackCost").GetComponent<UILabel>();
        UILabel label_defence_cost = evolutionNode.transform.FindChild("defenceCost").GetComponent<UILabel>();
        UI2DSprite sprite = evolutionNode.transform.FindChild("thumb").GetComponent<UI2DSprite>();
        sprite.sprite2D = CardData.getThumbSprite(CardBox.keepCardNode.mCardId);
        label_level.text   = "LV： " + CardBox.keepCardNode.level;
        label_attack_cost.text = "攻撃コスト： " + CardBox.keepCardNode.attackCost;
        label_defence_cost.text  = "防御コスト： " + CardBox.keepCardNode.defenceCost;
    }

    /// <summary>
    /// Builds one toggle node per usable material card, then one dimmed node per required material
    /// not found, then lays out the grid and picks the layout for targets above shinka 3.
    /// </summary>
    private void ImplOnGetCardList(string text) {
        ConnectDialog.Instance.CloseDialog();

        var dic = Json.Deserialize(text) as Dictionary<string, object>;
        if (dic != null) {
            GameObject scrollView = GameObject.Find("Scroll View");
            UIGrid grid = scrollView.GetComponent<UIGrid>();

            IList data = dic["data"] as IList;
            foreach (IDictionary cardDic in data) {
                if (cardDic.Contains ("MUser")) {
                    continue;	
                }

                // callback
                GameObject prefab = Resources.Load<GameObject>("Images/CardUpgrade/UpgradeNode");
                CardNode prefabCardNode = prefab.GetComponent<CardNode>();

                IDictionary tCard = (IDictionary)cardDic["TUserCard"];
                IDictionary mCard = (IDictionary)cardDic["MCard"];
                prefabCardNode.tUserCardId = ""+tCard["id"];
                prefabCardNode.mCardId = ""+mCard["id"];
                prefabCardNode.cardName = ""+mCard["name"];
                prefabCardNode.image = ""+mCard["image"];
                prefabCardNode.zokusei = ""+mCard["zokusei"];
                prefabCardNode.level = ""+tCard["level"];
                prefabCardNode.shinka = ""+mCard["shinka"];
                prefabCardNode.rare = ""+mCard["reserv"];
                prefabCardNode.attackArts = ""+mCard["a_hissatu"];
                prefabCardNode.defenceArts = ""+mCard["d_hissatu"];
                prefabCardNode.attack = ""+tCard["attack"];
                prefabCardNode.defence = ""+tCard["defence"];
                prefabCardNode.attackCost = ""+tCard["a_cost"];
                prefabCardNode.defenceCost = ""+tCard["d_cost"];
                prefabCardNode.comment = ""+mCard["web_comment"];
                prefabCardNode.mCharaCardId = ""+mCard["char_id"];
                prefabCardNode.shinka = ""+mCard["shinka"];
                prefabCardNode.isLeader = tCard["is_leader"].ToString()=="1";
                prefabCardNode.isFavorite = tCard["is_favorite"].ToString()=="1";

                // Favourites, the leader and the target card itself are never offered as material.
                if (prefabCardNode.isFavorite || prefabCardNode.isLeader || 
                    prefabCardNode.tUserCardId.Equals(CardBox.keepCardNode.tUserCardId)) {
                    continue;	
                }

                // ★2以下の進化素材
                if (int.Parse(CardBox.keepCardNode.shinka) <= 3) {
                    // For a target with shinka 3 or lower, only cards of the same character
                    // qualify.
                    if (!prefabCardNode.mCharaCardId.Equals(CardBox.keepCardNode.mCharaCardId)) {
                        continue;
                    }
                }
                    // ★3以上の進化素材
                else {
                    // Above shinka 3, only cards whose master id is in materialList qualify, and
                    // only the first one seen per id. Example: with materialList {10, 11, 12, 13,
                    // 14} and two owned cards of master 11, only the first gets a node. The id of
                    // every shown node is then recorded for the missing-material check.
                    if (!materialList.Contains(prefabCardNode.mCardId)) {
                        continue;	
                    }
                    if (alreadydisp_materialList.Contains(prefabCardNode.mCardId)) {
                        continue;	
                    }
                }

                //★3以上はcardIDを取得
                alreadydisp_materialList.Add(mCard["id"].ToString());

                //画像などセットするコンポーネント群
                UILabel label_level = prefab.transform.FindChild("level").GetComponent<UILabel>();
                UILabel label_attack_cost = prefab.transform.FindChild("attackCost").GetComponent<UILabel>();
                UILabel label_defence_cost = prefab.transform.FindChild("defenceCost").GetComponent<UILabel>();
                UIToggle t = prefab.transform.FindChild("Toggle").GetComponent<UIToggle>();
                UI2DSprite sprite = prefab.transform.FindChild("thumb").GetComponent<UI2DSprite>();

                //各コンポーネントにカード情報をあてる
                sprite.sprite2D = CardData.getThumbSprite(mCard["id"].ToString());
                // A rare value of "0" marks a plain material card, so its name is shown instead of
                // level and costs.
                if (prefabCardNode.rare.Equals("0")) {// 雑まな分岐
                    label_level.text = "素材名:" + prefabCardNode.cardName;
                    label_attack_cost.text = string.Empty;
                    label_defence_cost.text = string.Empty;
                }
                else {
                    label_level.text = "LV： " + prefabCardNode.level;
                    label_attack_cost.text = "攻撃コスト： " + prefabCardNode.attackCost;
                    label_defence_cost.text = "防御コスト： " + prefabCardNode.defenceCost;
                }

                //EventDelegate設定
                var buttonChange = new List<EventDelegate>();
                // The toggle's change calls OnChangedMaterialSelect and the thumbnail's click
                // calls cardClick, each given the node object as parameter.
                var delChange = new EventDelegate(this, "OnChangedMaterialSelect");
                buttonChange.Add(delChange);
                var paramChange = delChange.parameters[0];
                paramChange.obj = prefab;
                t.onChange = buttonChange;

                var buttonClick = new List<EventDelegate>();
                var btnDel = new EventDelegate(this, "cardClick");
                buttonClick.Add(btnDel);
                var param = btnDel.parameters[0];
                param.obj = prefab;
                UIButton btn = prefab.transform.FindChild("thumb").GetComponent<UIButton>();
                btn.onClick = buttonClick;

                NGUITools.AddChild(scrollView, prefab);
            }

            // 不足素材を表示する
            foreach (string material in materialList) {
                if (alreadydisp_materialList.Contains(material)) {
                    continue;
                }
                hasNeedMaterial = false;

                GameObject prefab = Resources.Load<GameObject>("Images/CardUpgrade/UpgradeNode");
                CardNode prefabCardNode = prefab.GetComponent<CardNode>();
                prefabCardNode.mCardId = material;

                UI2DSprite sprite = prefab.transform.FindChild("thumb").GetComponent<UI2DSprite>();
                sprite.sprite2D = CardData.getThumbSprite(material);
                UILabel label_level = prefab.transform.FindChild("level").GetComponent<UILabel>();
                UILabel label_attack_cost = prefab.transform.FindChild("attackCost").GetComponent<UILabel>();
                UILabel label_defence_cost = prefab.transform.FindChild("defenceCost").GetComponent<UILabel>();
                UIToggle t = prefab.transform.FindChild("Toggle").GetComponent<UIToggle>();
                label_level.text = string.Empty;
                label_attack_cost.text = "この素材が不足しています。";
                label_defence_cost.text = string.Empty;
                var buttonChange = new List<EventDelegate>();
                var delChange = new EventDelegate(this, "OnChangedDummy");
                buttonChange.Add(delChange);
                var paramChange = delChange.parameters[0];
                paramChange.obj = prefab;
                t.onChange = buttonChange;

                // The thumbnail is drawn at half brightness to mark the material as missing; the copy
                // is tinted, not the prefab that later nodes are made from.
                GameObject node = NGUITools.AddChild(scrollView, prefab);
                node.transform.FindChild("thumb").GetComponent<UI2DSprite>().color = new Color(0.5f ,0.5f , 0.5f);
            }

            grid.Reposition();

            // ★3以上で素材がないと表示を切り替える
            if (int.Parse(CardBox.keepCardNode.shinka) > 3) {
                // With no required materials, the empty notice replaces the evolution button;
                // otherwise the alternate evolution layout replaces the normal one and its
                // background.
                if (materialList.Count < 1) {
                    emptyDisp.SetActive(true);
                    GameObject BT =  GameObject.Find("ButtonEvolution");
                    BT.SetActive(false);
                }
                else {
                    AbnormalEvolution.SetActive(true);
                    base_bg_for_abnormal.SetActive(true);
                    GameObject.Find("NormalEvolution").SetActive(false);
                    GameObject.Find("base_bg").SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Evolution button handler. With combination data it needs at least five checked toggles,
    /// otherwise at least one. On success it gathers the checked nodes in child order into
    /// selectItems, keeps each across scene loads and opens CardEvolutionConform; on failure it
    /// shows a dialog whose callback does nothing.
    /// </summary>
    public void GroupingCheck() {
        if (isRareEvolution) {
            if (checkedItemCounts >= 5) {
                selectItems = new List<CardNode>();
                GameObject scrollView = GameObject.Find("Scroll View");
                foreach (Transform item in scrollView.transform) {
                    CardNode itemCardNode = item.gameObject.GetComponent<CardNode>();
                    UIToggle t = item.FindChild("Toggle").GetComponent<UIToggle>();
                    if (!t.value) {
                        continue;	
                    }
                    selectItems.Add(itemCardNode);
                    DontDestroyOnLoad(itemCardNode);
                }

                Application.LoadLevel("CardEvolutionConform");
            }
            else if (hasNeedMaterial){
                DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
                DialogManager.Instance.ShowSubmitDialog("全ての素材にチェックを入れて下さい。", (result) => { return; });
            }
            else {
                DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
                DialogManager.Instance.ShowSubmitDialog("進化素材が不足しています。", (result) => { return; });
            }
        }
        else {
            if(checkedItemCounts > 0) {
                selectItems = new List<CardNode>();
                GameObject scrollView = GameObject.Find("Scroll View");
                foreach (Transform item in scrollView.transform) {
                    CardNode itemCardNode = item.gameObject.GetComponent<CardNode>();
                    UIToggle t = item.FindChild("Toggle").GetComponent<UIToggle>();
                    if (!t.value) {
                        continue;	
                    }
                    selectItems.Add(itemCardNode);
                    DontDestroyOnLoad(itemCardNode);
                }

                Application.LoadLevel("CardEvolutionConform");
            }
            else {
                DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
                DialogManager.Instance.ShowSubmitDialog("進化素材が不足しています。", (result) => { return; });
            }
        }
    }

    /// <summary>
    /// 進化対象のカードを選択する画面へ戻る.
    /// </summary>
    public void SelectEvolutionCard() {
        // Loads whatever scene name is stored under CardEvolutionBackScene.
        string scene = PlayerPrefs.GetString("CardEvolutionBackScene");
        Application.LoadLevel(scene);
    }

    /// <summary>
    /// Counts checks with a cap of 3 for a target of shinka 3 or lower, and 5 above that. Example:
    /// with shinka 2 and three toggles on, checking a fourth finds the count at 3, which is above
    /// 2, so that toggle is set back off. Unchecking lowers the count, never below 0.
    /// </summary>
    private void OnChangedMaterialSelect(GameObject obj) {
        UIToggle t = obj.transform.FindChild("Toggle").GetComponent<UIToggle>();
        if (t.value) {
            if (int.Parse(CardBox.keepCardNode.shinka) <= 3) {
                if (checkedItemCounts > 2) {
                    t.value = false;
                }
                else {
                    checkedItemCounts++;
                }
            }
            else if (int.Parse(CardBox.keepCardNode.shinka) > 3) {
                if (checkedItemCounts > 4) {
                    t.value = false;
                }
                else {
                    checkedItemCounts++;
                }
            }
        }
        else {
            if (checkedItemCounts > 0) {
                checkedItemCounts--;
            }
        }
    }

    /// <summary>
    /// 不足素材表示時は押せなくする.
    /// </summary>
    private void OnChangedDummy(GameObject obj) {
        // Bound to missing-material nodes: any change sets the toggle back off.
        UIToggle t = obj.transform.FindChild("Toggle").GetComponent<UIToggle>();
        t.value = false;
    }

    /// <summary>
    /// Copies the tapped material's data into this screen's persistent keepCardNode and opens the
    /// read-only detail scene.
    /// </summary>
    private void cardClick(GameObject obj) {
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
        // カードボックス内では本来不要な情報だが、キープするクラスを統一する都合で更新する
        keepCardNode.isLeader = obj.GetComponent<CardNode>().isLeader;
        keepCardNode.isFavorite = obj.GetComponent<CardNode>().isFavorite;
        Application.LoadLevel("CardDetailReadOnly");
    }

    /// <summary>
    /// Same as cardClick, but copies the evolution target from CardBox.keepCardNode.
    /// </summary>
    public void cardDetailClick() {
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
        // カードボックス内では本来不要な情報だが、キープするクラスを統一する都合で更新する
        keepCardNode.isLeader = CardBox.keepCardNode.isLeader;
        keepCardNode.isFavorite = CardBox.keepCardNode.isFavorite;
        Application.LoadLevel("CardDetailReadOnly");
    }

}
