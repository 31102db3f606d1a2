/*
 * Reads the drawn card from GachaMenu.keepCardNode and fills the sprite, name, name background and
 * comment in Start, then waits in Update for a touch or click. The touch starts both sliding panel
 * tweens. The right one's finish calls ShowCutEffect, whose coroutine chains WhiteOut and then
 * FadeIn through short waits. When the card has no tUserCardId, Start skips the touch and panels
 * and goes straight to a fade and FadeIn.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Plays the reveal of a drawn card: sliding screens open on touch, then the cut effect, then a
/// white flash, then the card, name and comment.
/// </summary>
public class GachaAnimation : MonoBehaviour {

    // ナビーのアニメーション
    public GameObject naviChara;
    // フスマ
    public GameObject fusumaLeft;
    public GameObject fusumaRight;
	public GameObject effect;
	public GameObject gotCard;
	public GameObject gotCardMsg;
	public GameObject gotCardComment;
	public GameObject base_bg;
	public GameObject base_bg2;
	public GameObject base_bg3;
	bool touchFlg;
	bool played;
	GameObject CharaNameObj;
	UILabel charaName;
	UI2DSprite charaNameBg;



	void Awake(){
		CharaNameObj = GameObject.Find ("CharaNameObj");
		charaName = GameObject.Find ("CharaName").GetComponent<UILabel> ();
		charaNameBg = GameObject.Find ("CharaNameBG").GetComponent<UI2DSprite> ();
		CharaNameObj.SetActive (false);
		gotCardComment.SetActive (false);
	}

   // ガヤガヤ始まる
    void Start () {
		// ガチャを引いた時に保存しておいたカードノードの内容からカードを取得する。
		CardNode cn = GachaMenu.keepCardNode;
		
		// 該当するカードを表示
		UI2DSprite c = gotCard.GetComponent<UI2DSprite>();
		c.sprite2D = CardData.getSprite (cn.mCardId);
		// コメントの変更


		UILabel gotMsg = gotCardMsg.GetComponent<UILabel>();
		charaName.text = cn.cardName;
		// The suffix is appended only when rare is "1"; otherwise the label keeps its scene text.
		if ("1" == cn.rare) {
			gotMsg.text = gotMsg.text + cn.cardName + "　推参!!";
		}

		// 属性表示
		if(cn.zokusei.Equals("1")){
			charaNameBg.sprite2D = Resources.Load <Sprite>("Images/CardDetail/katananameBG_s");
		}else if(cn.zokusei.Equals("2")){
			charaNameBg.sprite2D = Resources.Load <Sprite>("Images/CardDetail/katananameBG_m");
		}else if(cn.zokusei.Equals("3")){
			charaNameBg.sprite2D = Resources.Load <Sprite>("Images/CardDetail/katananameBG_f");
		}
		
		
		// コメントを表示
		UILabel cmt = gotCardComment.GetComponent<UILabel>();
		cmt.text = cn.comment;

		// An empty tUserCardId skips the touch stage: setting touchFlg and played together means
		// Update neither waits for input nor starts the panel tweens.
		if (string.IsNullOrEmpty (GachaMenu.keepCardNode.tUserCardId)) {
			// 持っているカードだったら
			touchFlg = true;
			played = true;
			naviChara.SetActive (false);
			fusumaLeft.SetActive (false);
			fusumaRight.SetActive (false);
			//背景を白
			Camera camera = GameObject.Find ("Camera").GetComponent<Camera> ();
			camera.backgroundColor = Color.white;
			SpriteRenderer renderer = base_bg.GetComponent<SpriteRenderer> ();
			renderer.color = Color.black;
			StartCoroutine ("Wait3");
		}
    }
	IEnumerator Wait3() {
		iTween.FadeTo(base_bg, iTween.Hash("a", 0,"time", 1.0f));
		// The two-second wait lets the one-second fade finish before FadeIn shows the card.
		yield return new WaitForSeconds( 2.0f );
		FadeIn ();
	}
    
    void Update () {
		if (!touchFlg) {
			// スマホのタッチ処理
			for (int i=0; i <Input.touchCount; i++){
				if(Input.GetTouch(i).phase == TouchPhase.Began){
					touchFlg = true;
				}
			}
			
			// マウスの処理
			if(Input.GetMouseButtonDown(0)){
				touchFlg = true;
			}
		} else {
			// played makes the tweens start once; without it Update would restart them every frame
			// after the touch.
			if(!played){
				naviChara.SetActive (false);
				
				// フスマの初期化
				TweenPosition tl = fusumaLeft.GetComponent<TweenPosition> ();
				tl.PlayForward();
				TweenPosition tr = fusumaRight.GetComponent<TweenPosition> ();
				// Only the right panel's tween drives the next step, and the left one runs
				// alongside it.
				tr.onFinished.Add(new EventDelegate(this, "ShowCutEffect"));
				tr.PlayForward();
				
				played = true;
			}
		}
    }

    // カット表示
    public void ShowCutEffect() {
		
		StartCoroutine ("Wait2");
    }

    IEnumerator Wait2() {
		effect.SetActive (true);
		yield return new WaitForSeconds( 0.5f );
		WhiteOut();
    }
	
	public void WhiteOut() {
		//背景を白
		Camera camera = GameObject.Find ("Camera").GetComponent<Camera> ();
		camera.backgroundColor = Color.white;
		iTween.FadeTo(base_bg, iTween.Hash("a", 0,"time", 0.2f));
		StartCoroutine (Wait ());
	}
	
	IEnumerator Wait() {
		yield return new WaitForSeconds( 0.2f );
		FadeIn ();
	}
	
	void FadeIn(){
		// ガチャを引いた時に保存しておいたカードノードの内容からカードを取得する。
		CardNode cn = GachaMenu.keepCardNode;
		
		// shinka above 2 (for example "3") shows base_bg2, while 2 or less clears base_bg's sprite
		// and shows base_bg3 instead; int.Parse throws on a non-number.
		int s = int.Parse (cn.shinka);
		if(2 < s){
			// 進化するなら		
			base_bg2.SetActive (true);
			
		}else{
			// もともと進化していたなら
			SetNotShinka();
		}
		// カードを引いたメッセージなどを表示
		gotCard.SetActive (true);
		gotCardMsg.SetActive (true);
		gotCardComment.SetActive (true);
		CharaNameObj.SetActive (true);
		// 役目を果たしたので消します
		if (GachaMenu.keepCardNode != null) Destroy (GachaMenu.keepCardNode.gameObject);
	}
	
	void SetNotShinka(){
		SpriteRenderer bg = base_bg.GetComponent<SpriteRenderer> ();
		bg.sprite = null;
		base_bg3.SetActive(true);
	}
	// メニューに戻る
    public void ClickExit() {
		// 持っているカードだったら
		if (ZokuseiConform.flg != null) {
			Destroy (ZokuseiConform.flg);
			Application.LoadLevel ("MyPage");	
		} else if (string.IsNullOrEmpty (GachaMenu.keepCardNode.tUserCardId)) {
			// 宝箱から引いていたら
			if (UserBattleSelectTreasure.flag != null) {
				// ユーザーバトルで取ったときだったら
				Application.LoadLevel ("UserBattleSelectTreasure");
			} else {
				// フツーに取った時だったら
				Application.LoadLevel ("TreasureBox");
			}
		} else {
			// ガチャ引いていたら
			Application.LoadLevel ("GachaMenu");
		}
    }
}
