/*
 * Plays the rare gacha reveal for the card left in GachaMenu.keepCardNode. Start fills the sprite,
 * name, name backdrop and comment, while Update waits for the first touch or mouse press and then
 * hides the guide and slides both doors open. When the right door's tween finishes, ShowCutEffect
 * starts a coroutine chain: two effects half a second apart, a white-out that fades the
 * background, a two-second wait, then a fade back that reveals the card and destroys the kept
 * node.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class RareGachaAnimation : MonoBehaviour {

	//親オブジェクト
	public GameObject naviChara;//ガチャナビ
	public GameObject fusumaLeft;//襖左
	public GameObject fusumaRight;//襖右
	public GameObject effect;//エフェクト
	public GameObject effect2;//エフェクト2
	public GameObject gotCard;//カード
	public GameObject gotCardMsg;//おめでとう
	public GameObject gotCardComment;//カードコメント
	public GameObject base_bg;//背景
	public GameObject base_bg2;//カードbg
	
	//処理用変数
	private bool touchFlg;//タップチェック用
	private bool played;
	
	//カード用オブジェクト
	private GameObject CharaNameObj;
	private UILabel charaName;
	private UI2DSprite charaNameBg;

	void Awake () {
		CharaNameObj = GameObject.Find("CharaNameObj");
		charaName = GameObject.Find("CharaName").GetComponent<UILabel>();
		charaNameBg = GameObject.Find("CharaNameBG").GetComponent<UI2DSprite>();

		//コメント欄
		CharaNameObj.SetActive(false);
		gotCardComment.SetActive(false);
	}
	
	void Start () {
		
		//カードのデータ
		CardNode cardNode = GachaMenu.keepCardNode;
		
		//立ち絵
		UI2DSprite cardSprite = gotCard.GetComponent<UI2DSprite>();
		cardSprite.sprite2D = CardData.getSprite(cardNode.mCardId);
		
		UILabel gotCardMsgL = gotCardMsg.GetComponent<UILabel>();
		
		charaName.text = cardNode.cardName;
		// Only rarity "1" appends the card name and the greeting suffix to the message already on
		// the label.
		if("1" == cardNode.rare){
			gotCardMsgL.text = gotCardMsgL.text + cardNode.cardName + "　推参!!";
		}
		
		// Attribute "1", "2" or "3" picks a name backdrop sprite; any other value keeps the sprite
		// set in the scene.
		if(cardNode.zokusei.Equals("1")){
			charaNameBg.sprite2D = Resources.Load<Sprite>("Images/CardDetail/katananameBG_s");
		}else if(cardNode.zokusei.Equals("2")){
			charaNameBg.sprite2D = Resources.Load<Sprite>("Images/CardDetail/katananameBG_m");
		}else if(cardNode.zokusei.Equals("3")){
			charaNameBg.sprite2D = Resources.Load<Sprite>("Images/CardDetail/katananameBG_f");
		}
		
		//コメント
		UILabel gotCardCommentL = gotCardComment.GetComponent<UILabel>();
		gotCardCommentL.text = cardNode.comment;
		
	}
	
	void Update () {
		//タップしたら
		if(!touchFlg) {
			for(int i = 0; i < Input.touchCount; i++) {
				if (Input.GetTouch(i).phase == TouchPhase.Began) {
					touchFlg = true;
				}
			}
			// マウスでタップしたかをチェック
	        if( Input.GetMouseButtonDown(0) )
	        {
	            touchFlg = true;
	        }	
		} else {
			if(!played) {
				//襖を開く
				naviChara.SetActive(false);
				fusumaLeft.GetComponent<TweenPosition>().PlayForward();
				fusumaRight.GetComponent<TweenPosition>().onFinished.Add(new EventDelegate(this, "ShowCutEffect"));
				fusumaRight.GetComponent<TweenPosition>().PlayForward();
				played = true;
			}
		}
	}
	
	public void ShowCutEffect(){
		StartCoroutine("Wait2");	
	}
	
	// Animation 用待機
	private IEnumerator Wait2() {
		effect.SetActive(true);
		
		yield return new WaitForSeconds(0.5f);
		
		effect2.SetActive(true);
		
		yield return new WaitForSeconds(0.5f);
		
		WhiteOut();
	}
	
	//ホワイトアウト
	public void WhiteOut(){
		Camera camera = GameObject.Find("Camera").GetComponent<Camera>();
		camera.backgroundColor = Color.white;
		iTween.FadeTo(base_bg,iTween.Hash("a",0,"time",1f));	// 時間を設定
		StartCoroutine(Wait());
	}
	
	// Animation 用待機
	private IEnumerator Wait() {
		yield return new WaitForSeconds(2.0f);
		FadeIn();
	}
	
	//フェードイン
	private void FadeIn(){
		iTween.FadeTo(base_bg,iTween.Hash("a",1,"time",1f));	// 時間を設定
		
		//おめでとう
		base_bg2.SetActive(true);
		gotCard.SetActive(true);
		gotCardMsg.SetActive(true);
		gotCardComment.SetActive(true);
		CharaNameObj.SetActive(true);
		
		// The kept card node is destroyed after all its fields have been read; the null check
		// skips this when no node is kept.
		if (GachaMenu.keepCardNode != null) Destroy(GachaMenu.keepCardNode.gameObject);
	}
	
	//閉じる
	public void ClickExit(){
		
		// With a ZokuseiConform.flg object present it is destroyed and the player goes to MyPage;
		// otherwise the player returns to GachaMenu.
		if(ZokuseiConform.flg != null){
			Destroy (ZokuseiConform.flg);
			Application.LoadLevel("MyPage");
		}else{
			Application.LoadLevel("GachaMenu");
		}
	}
}
