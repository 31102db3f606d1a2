/*
 * Fills the card library detail screen from CardLibrary.keepCardNode, which
 * CardLibrary.ClickCardDetail sets before loading this scene. Start finds the labels and sprites
 * by GameObject name, then writes the name, comment, full image and both arts, and picks the name
 * background and attribute text from the attribute code. ClickBack returns to CardLibrary.
 */
using UnityEngine;

public class CardLibraryDetail : MonoBehaviour {

    private void Awake(){
        Application.LoadLevelAdditive("Footer");
        Sound.Instance.startMainSound ();
    }

    void Start () {
        // ラベルの取得
        UILabel nameText = GameObject.Find("CharaName").GetComponent<UILabel> ();
        UILabel zokuseiText = GameObject.Find("Zokusei").GetComponent<UILabel> ();
        UILabel attackArtsText = GameObject.Find("AttackArts").GetComponent<UILabel> ();
        UILabel defenceArtsText = GameObject.Find("DefenceArts").GetComponent<UILabel> ();
        UILabel commentText = GameObject.Find("TextDetail").GetComponent<UILabel> ();

        CardNode cardNode = CardLibrary.keepCardNode;
        // カード情報をセット
        nameText.text = cardNode.cardName;
        commentText.text = cardNode.comment;
        UI2DSprite chara = GameObject.Find("CharaImg").GetComponent<UI2DSprite> ();
        chara.sprite2D = CardData.getSpriteForNormalSprite (cardNode.mCardId);
        // 属性毎にステータス部の背景と属性を変更
        UI2DSprite zokuseiBG = GameObject.Find("CharaNameBG").GetComponent<UI2DSprite> ();
        // Codes 1, 2 and 3 are the same attribute codes CardLibrary uses for its filter tabs. Any
        // other value leaves the scene's default background sprite and attribute label unchanged.
        if (cardNode.zokusei.Equals ("1")) {
            zokuseiBG.sprite2D = Resources.Load<Sprite> ("Images/CardDetail/katananameBG_s");
            zokuseiText.text = "雪";
        } else if (cardNode.zokusei.Equals ("2")) {
            zokuseiText.text = "月";
            zokuseiBG.sprite2D = Resources.Load<Sprite> ("Images/CardDetail/katananameBG_m");
        } else if (cardNode.zokusei.Equals ("3")) {
            zokuseiBG.sprite2D = Resources.Load<Sprite> ("Images/CardDetail/katananameBG_f");
            zokuseiText.text = "花";
        }
        attackArtsText.text = cardNode.attackArts;
        defenceArtsText.text = cardNode.defenceArts;
    }
    void Update () {
	
	}

    /// <summary>
    /// 戻るボタン押下
    /// </summary>
    public void ClickBack(){
        Application.LoadLevel ("CardLibrary");
    }
    
}
