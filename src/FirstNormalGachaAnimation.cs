/*
 * Plays the reveal for a card drawn from the gacha, using the card kept in GachaMenu.keepCardNode.
 * When that card has no user card id, Start skips the sliding doors and goes straight to a fade.
 * Otherwise Update waits for a touch or click and then opens the doors. Finishing the right door
 * triggers a cut effect, a white-out and a delayed FadeIn. FadeIn shows the card and destroys the
 * kept node. ClickExit picks the next scene from static flags and that node.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;


public class FirstNormalGachaAnimation : MonoBehaviour {

	public GameObject naviChara;
	public GameObject fusumaLeft;
	public GameObject fusumaRight;
	public GameObject effect;
	public GameObject gotCard;
	public GameObject gotCardMsg;
	public GameObject gotCardComment;
	public GameObject base_bg;
	public GameObject base_bg2;
	public GameObject base_bg3;

	private GameObject CharaNameObj;
	private UILabel charaName;
	private UI2DSprite charaNameBg;

	/// <summary>
	/// touchFlg records the first tap and played keeps the door animation from starting twice. The
	/// skip path sets both to true, so Update does nothing there.
	/// </summary>
	private bool touchFlg;
	private bool played;

	void Awake(){

		CharaNameObj = GameObject.Find("CharaNameObj");
		charaName = GameObject.Find("CharaName").GetComponent< UILabel >();
		charaNameBg = GameObject.Find("CharaNameBG").GetComponent<UI2DSprite>();

		CharaNameObj.SetActive(false);
		gotCardComment.SetActive (false);
	}

	void Start () {

		// GachaMenu must have set keepCardNode before this scene starts.
		CardNode node = GachaMenu.keepCardNode;

		UI2DSprite picture = gotCard.GetComponent< UI2DSprite >();
		picture.sprite2D = CardData.getSprite(node.mCardId);
	
		UILabel msg = gotCardMsg.GetComponent< UILabel >();

		// 当てはめるデータ
		charaName.text = node.cardName;
		// Only rare "1" adds the name line to the message.
		if("1" == node.rare) {
			msg.text = msg.text + node.cardName + "　推参!!";
		}

		// A zokusei other than "1" to "3" leaves the name background as it is.
		if(node.zokusei.Equals("1"))
		{
			charaNameBg.sprite2D = Resources.Load<Sprite>("Images/CardDetail/katananameBG_s");
		}else if(node.zokusei.Equals("2")){
			charaNameBg.sprite2D = Resources.Load<Sprite>("Images/CardDetail/katananameBG_m");
	
		}else if(node.zokusei.Equals("3")){
			charaNameBg.sprite2D = Resources.Load<Sprite>("Images/CardDetail/katananameBG_f");
		}

		UILabel comment = gotCardComment.GetComponent< UILabel >();
		comment.text = node.comment;
		
		// An empty user card id takes the short path: no navigator or doors, a black background
		// over a white camera, and Wait3 fades the background out before FadeIn.
		if(string.IsNullOrEmpty(GachaMenu.keepCardNode.tUserCardId)) {
			// 推参の場合
			touchFlg = true;
			played = true;
			
			naviChara.SetActive (false);
			fusumaLeft.SetActive (false);
			fusumaRight.SetActive (false);
			
			Camera c = GameObject.Find ("Camera").GetComponent<Camera> ();
			c.backgroundColor = Color.white;
			SpriteRenderer bg = base_bg.GetComponent< SpriteRenderer >();
			bg.color = Color.black;
			
			StartCoroutine ("Wait3");
		}
	}

	IEnumerator Wait3() {

		iTween.FadeTo(base_bg, iTween.Hash("a" , 0f ,"time", 1f));

		yield return new WaitForSeconds(2);
		FadeIn();
	}

	void Update () {
		// A tap sets touchFlg in one frame, and the doors start in a later frame through the else
		// branch.
		if( ! touchFlg){
			for(int i = 0;i < Input.touchCount;i++){
				if(Input.GetTouch(i).phase == TouchPhase.Began){
					touchFlg = true;
				}
			}
		
			if (Input.GetMouseButtonDown(0)) {
				touchFlg = true;
			}
		} else {
			if(! played) {
				naviChara.SetActive (false);
				fusumaLeft.GetComponent< TweenPosition >().PlayForward();
				// Because played is set right after, the finish callback is added only once.
				fusumaRight.GetComponent< TweenPosition >().onFinished.Add(new EventDelegate(this, "ShowCutEffect"));
				fusumaRight.GetComponent< TweenPosition >().PlayForward();

				played = true;
			}
			
		}
	}

	public void ShowCutEffect() {

		StartCoroutine ("Wait2");
	}

	IEnumerator Wait2() {
		effect.SetActive(true);
		yield return new WaitForSeconds(0.5f);
		WhiteOut();
	}

	/// <summary>
	/// The background fades to transparent over 1 second, showing the white camera colour, and Wait
	/// calls FadeIn after 2 seconds.
	/// </summary>
	public void WhiteOut() {
		Camera c = GameObject.Find ("Camera").GetComponent<Camera> ();
		c.backgroundColor = Color.white;
		iTween.FadeTo(base_bg, iTween.Hash("a" , 0f ,"time", 1f));
		StartCoroutine(Wait());
	}

	IEnumerator Wait() {
		yield return new WaitForSeconds(2);
		FadeIn();
	}

	/// <summary>
	/// Fades the background back to opaque and chooses a backdrop from shinka. Values above 2 show
	/// base_bg2; otherwise SetNotShinka clears the base sprite and shows base_bg3.
	/// </summary>
	private void FadeIn () { 
		iTween.FadeTo(base_bg, iTween.Hash("a" , 1.0f ,"time", 1f));
		CardNode node = GachaMenu.keepCardNode;
		int shinka = int.Parse(node.shinka);
		if(shinka >2){
			base_bg2.SetActive(true);
		} else {
			SetNotShinka();
		}
		gotCard.SetActive(true);
		gotCardMsg.SetActive(true);
		gotCardComment.SetActive(true);
		CharaNameObj.SetActive(true);
		// Destroyed here; ClickExit still reads its tUserCardId afterwards, which the destroyed
		// component keeps.
		if (GachaMenu.keepCardNode != null) UnityEngine.Object.Destroy (GachaMenu.keepCardNode.gameObject);
	}
	
	private void SetNotShinka() {
		SpriteRenderer bg = base_bg.GetComponent< SpriteRenderer >();
		bg.sprite = null;
		base_bg3.SetActive (true);
	}
	/// <summary>
	/// The attribute-selection flag takes priority. Otherwise an empty user card id leads to the
	/// treasure scenes and a set one leads back to the gacha.
	/// </summary>
	public void ClickExit(){
		// 属性選択を経由した場合
		if (ZokuseiConform.flg != null) {
			// 属性選択フラグをクリア
			UnityEngine.Object.Destroy (ZokuseiConform.flg);
			//マイページに遷移
			Application.LoadLevel ("MyPage");
		} else {
			if(string.IsNullOrEmpty(GachaMenu.keepCardNode.tUserCardId)) {
				//推参の場合
				if (UserBattleSelectTreasure.flag != null)
				{
					Application.LoadLevel("UserBattleSelectTreasure");

				}
				else
				{
					//宝物箱に遷移
					Application.LoadLevel("TreasureBox");
				}
			} else {
				//ガチャに戻る
				Application.LoadLevel("GachaMenu");
			}
		}
	}
}
