/*
 * Shows the full-size image of the card chosen by the same keepCardNode chain that
 * CardDetailReadOnly uses, and returns to that screen on click.
 */
using UnityEngine;

public class CardDispReadOnly : MonoBehaviour {
    private CardNode node;

	void Awake () {
        Sound.Instance.startMainSound();
    }

	/// <summary>
	/// The sources are checked in the same order as CardDetailReadOnly so that both screens show
	/// the same card. node stays null when no source is set.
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

        //画像設定
        UI2DSprite charaImg = GameObject.Find("CharaImg").GetComponent<UI2DSprite>();
        charaImg.sprite2D	= CardData.getSpriteForNormalSprite(node.mCardId);
    }

	void Update () {}

    //画像クリック
    public void cardClick() {
        Application.LoadLevel("CardDetailReadOnly");
    }
}
