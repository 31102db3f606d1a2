/*
 * Shows a card's details with no actions, for cards picked in the upgrade, evolution and deck
 * screens. Start takes the first non-null keepCardNode from CardUpgrade, CardEvolution, DeckEdit,
 * DeckEditDetail and DeckCardSet, in that order. ClickBack walks the same order to choose the
 * scene to return to, so the two chains must stay in step. cardDispClick opens the read-only full
 * image, which picks its card the same way.
 */
using System;
using UnityEngine;

public class CardDetailReadOnly : MonoBehaviour {
    private CardNode node;

    void Awake () {
        //フッター起動
        Application.LoadLevelAdditive("Footer");

        Sound.Instance.startMainSound();
    }

    /// <summary>
    /// When several sources hold a node at once, the earliest in the chain wins. For example, if
    /// both CardUpgrade and DeckEdit hold one, CardUpgrade's card is shown.
    /// </summary>
    void Start () {
        if (CardUpgrade.keepCardNode != null) {
            node = CardUpgrade.keepCardNode;
        }else if (CardEvolution.keepCardNode != null) {
            node = CardEvolution.keepCardNode;
        }else if (DeckEdit.keepCardNode != null) {
            node = DeckEdit.keepCardNode;
        }else if (DeckEditDetail.keepCardNode != null) {
            node = DeckEditDetail.keepCardNode;
        }else if (DeckCardSet.keepCardNode != null) {
            node = DeckCardSet.keepCardNode;
        }

        // Labels are looked up on each run and kept in locals. Nothing on this screen hides them,
        // so the lookups can succeed here.
        if (node != null) {
            //カード名
            UILabel charaName		= GameObject.Find("CharaName").GetComponent<UILabel>();
            //カード属性
            UILabel zokusei			= GameObject.Find("Zokusei").GetComponent<UILabel>();
            //レベル
            UILabel level			= GameObject.Find("Level").GetComponent<UILabel>();
            //攻撃術式
            UILabel attackArts		= GameObject.Find("AttackArts").GetComponent<UILabel>();
            //防御術式
            UILabel defenceArts		= GameObject.Find("DefenceArts").GetComponent<UILabel>();
            //攻撃力
            UILabel attack			= GameObject.Find("Attack").GetComponent<UILabel>();
            //防御力
            UILabel defence			= GameObject.Find("Defence").GetComponent<UILabel>();
            //攻撃力/Lv
            UILabel attackCost		= GameObject.Find("AttackCost").GetComponent<UILabel>();
            //防御力/Lv
            UILabel defenceCost		= GameObject.Find("DefenceCost").GetComponent<UILabel>();
            //キャラクターテキスト
            UILabel textDetail		= GameObject.Find("TextDetail").GetComponent<UILabel>();

            // Same rendering as CardDetail.Start, without the action buttons and arrows.
            charaName.text		= node.cardName;
            textDetail.text		= node.comment;

            //画像設定
            UI2DSprite charaImg = GameObject.Find("CharaImg").GetComponent<UI2DSprite>();
            charaImg.sprite2D	= CardData.getSpriteForNormalSprite(node.mCardId);
            UI2DSprite charaNameBG = GameObject.Find("CharaNameBG").GetComponent<UI2DSprite>();

            // Attribute codes other than "1", "2" and "3" leave both the attribute label and the
            // name background unchanged.
            if (node.zokusei.Equals("1")) {
                zokusei.text = "雪";
                charaNameBG.sprite2D = Resources.Load<Sprite>("Images/CardDetail/katananameBG_s");
            }else if (node.zokusei.Equals("2")) {
                zokusei.text = "月";
                charaNameBG.sprite2D = Resources.Load<Sprite>("Images/CardDetail/katananameBG_m");
            }else if (node.zokusei.Equals("3")) {
                zokusei.text = "花";
                charaNameBG.sprite2D = Resources.Load<Sprite>("Images/CardDetail/katananameBG_f");
            }

            // When rare is anything other than "1", every stat label is blanked.
            if (node.rare.Equals("1")) {
                level.text			= node.level;
                attackArts.text		= node.attackArts;
                defenceArts.text	= node.defenceArts;
                attack.text			= node.attack;
                defence.text		= node.defence;
                attackCost.text		= node.attackCost;
                defenceCost.text	= node.defenceCost;
            }else{
                //アタッカーの場合
                level.text			= string.Empty;
                attackArts.text		= string.Empty;
                defenceArts.text	= string.Empty;
                attack.text			= string.Empty;
                defence.text		= string.Empty;
                attackCost.text		= string.Empty;
                defenceCost.text	= string.Empty;
            }
        }else{
            // With no source set, none of the labels or sprites is filled in.
            Debug.Log("NULL");
        }
	}

	void Update () {}

    //「戻る」ボタンクリック
    public void ClickBack() {
        // If no source holds a node, no scene loads and the button has no effect.
        if (CardUpgrade.keepCardNode != null) {
            Application.LoadLevel("CardUpgrade");
        }else if (CardEvolution.keepCardNode != null) {
            Application.LoadLevel("CardEvolution");
        }else if (DeckEdit.keepCardNode != null) {
            Application.LoadLevel("DeckEdit");
        }else if (DeckEditDetail.keepCardNode != null) {
            Application.LoadLevel("DeckEditDetail");
        }else if (DeckCardSet.keepCardNode != null) {
            Application.LoadLevel("DeckCardSet");
        }
    }

    //←クリック
    public void cardDispClick() {
        // Opens the read-only full image, which picks the same card by the same chain.
        Application.LoadLevel("CardDispReadOnly");
    }
}
