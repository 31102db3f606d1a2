/*
 * Shows the full-size image of CardBox.keepCardNode, and returns to CardDetail when the image is
 * clicked.
 */
using UnityEngine;

public class CardDisp : MonoBehaviour {
	void Awake () {
        Sound.Instance.startMainSound();
    }

	void Start () {
        //更新対象のレコードを取得
        CardNode node = CardBox.keepCardNode;

        //画像設定
        UI2DSprite charaImg = GameObject.Find("CharaImg").GetComponent<UI2DSprite>();
        charaImg.sprite2D	= CardData.getSpriteForNormalSprite(node.mCardId);
    }

	void Update () {}

    //画像クリック
    public void cardClick() {
        Application.LoadLevel("CardDetail");
    }
}
