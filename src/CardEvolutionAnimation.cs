/*
 * Plays the card evolution result screen, driven by a chain of coroutines and timed callbacks.
 * Awake looks up the name widgets and hides them, and startAnim fills every sprite from the state
 * kept in CardBox.keepCardNode and CardEvolution.keepCardEvolution. One second later it starts the
 * material and card tweens and calls Circling, which runs the circle reveal and a 2 s timer in
 * parallel. The timer leads to WhiteOut, then 3 s later to FadeIn, which shows the result and
 * destroys the kept evolution object. The screen then leaves through NextDisplay after 15 s or on
 * ClickExit.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using System;
using System.Collections.Generic;

public class CardEvolutionAnimation : MonoBehaviour {
	/// <summary>
	/// 進化中演出
	/// </summary>
	public GameObject upgradeCard;
	public GameObject materialCard1;
	public GameObject materialCard2;
	public GameObject materialCard3;
	public GameObject materialCard4;
	public GameObject materialCard5;
	/// <summary>
	/// Circle 1 shows the base card; circles 2 to 6 show the materials in the same reversed order
	/// as materialCard1 to materialCard5.
	/// </summary>
	public GameObject EvolutionCardCircle1;
	public GameObject EvolutionCardCircle2;
	public GameObject EvolutionCardCircle3;
	public GameObject EvolutionCardCircle4;
	public GameObject EvolutionCardCircle5;
	public GameObject EvolutionCardCircle6;
	/// <summary>
	/// 進化終了演出
	/// </summary>
	public GameObject upgradedCard;
	public GameObject base_bg;
	public GameObject base_bg2;
	public GameObject base_bg3;
	public GameObject katanadamashii;
	public GameObject result1;
	public GameObject result2;
	public GameObject result3;
	public GameObject result4;

	/// <summary>
	/// カード情報
	/// </summary>
	public GameObject CharaNameObj;
	private UILabel charaName;
	public GameObject gotCardComment;

	/// <summary>
	/// The "CharaNameObj" and "CharaName" objects must exist in the scene when Awake runs, because
	/// GameObject.Find only finds active objects and the name object is deactivated here until
	/// FadeIn.
	/// </summary>
	void Awake(){
		CharaNameObj = GameObject.Find ("CharaNameObj");
		charaName = GameObject.Find ("CharaName").GetComponent<UILabel> ();
		CharaNameObj.SetActive (false);
		gotCardComment.SetActive (false);
		/*音*/
		Sound.Instance.startMainSound();
	}

	void Start () {
		StartCoroutine (startAnim());
	}

	IEnumerator startAnim(){
		// 進化結果
		var cu = CardEvolution.keepCardEvolution.GetComponent<CardEvolution>();
		
		UI2DSprite upgradeThumb = upgradeCard.GetComponent<UI2DSprite>();
		UI2DSprite upgradedThumb = upgradedCard.GetComponent<UI2DSprite>();
		UI2DSprite materialThumb1 = materialCard1.GetComponent<UI2DSprite>();
		UI2DSprite materialThumb2 = materialCard2.GetComponent<UI2DSprite>();
		UI2DSprite materialThumb3 = materialCard3.GetComponent<UI2DSprite>();
		UI2DSprite materialThumb4 = materialCard4.GetComponent<UI2DSprite>();
		UI2DSprite materialThumb5 = materialCard5.GetComponent<UI2DSprite>();
		UI2DSprite upgradeCirclingThumb1 = EvolutionCardCircle1.GetComponent<UI2DSprite>();
		UI2DSprite materialCirclingThumb2 = EvolutionCardCircle2.GetComponent<UI2DSprite>();
		UI2DSprite materialCirclingThumb3 = EvolutionCardCircle3.GetComponent<UI2DSprite>();
		UI2DSprite materialCirclingThumb4 = EvolutionCardCircle4.GetComponent<UI2DSprite>();
		UI2DSprite materialCirclingThumb5 = EvolutionCardCircle5.GetComponent<UI2DSprite>();
		UI2DSprite materialCirclingThumb6 = EvolutionCardCircle6.GetComponent<UI2DSprite>();

		upgradeThumb.sprite2D = CardData.getSprite( CardBox.keepCardNode.mCardId );
		upgradeCirclingThumb1.sprite2D = CardData.getSprite( CardBox.keepCardNode.mCardId );
		upgradedThumb.sprite2D = CardData.getSprite( cu.newCardItem.mCardId );
		charaName.text = cu.newCardItem.cardName;
		gotCardComment.GetComponent<UILabel>().text = cu.newCardItem.comment;

		// Materials fill the slots from the end, so the first selected item always lands in
		// materialCard5 and circle 6. For example, with 3 items, item 2 goes to slot 3 and circle
		// 4, item 1 to slot 4 and circle 5, and item 0 to slot 5 and circle 6. Slots 1 and 2 keep
		// their scene sprite.
		if(cu.selectItems.Count >= 5){
			materialThumb1.sprite2D = CardData.getSprite( cu.selectItems[4].mCardId );
			materialCirclingThumb2.sprite2D = CardData.getSprite( cu.selectItems[4].mCardId );
		}
		if(cu.selectItems.Count >= 4){
			materialThumb2.sprite2D = CardData.getSprite( cu.selectItems[3].mCardId );
			materialCirclingThumb3.sprite2D = CardData.getSprite( cu.selectItems[3].mCardId );
		}
		if(cu.selectItems.Count >= 3){
			materialThumb3.sprite2D = CardData.getSprite( cu.selectItems[2].mCardId );
			materialCirclingThumb4.sprite2D = CardData.getSprite( cu.selectItems[2].mCardId );
		}
		if(cu.selectItems.Count >= 2){
			materialThumb4.sprite2D = CardData.getSprite( cu.selectItems[1].mCardId );
			materialCirclingThumb5.sprite2D = CardData.getSprite( cu.selectItems[1].mCardId );
		}
		if(cu.selectItems.Count >= 1){
			materialThumb5.sprite2D = CardData.getSprite( cu.selectItems[0].mCardId );
			materialCirclingThumb6.sprite2D = CardData.getSprite( cu.selectItems[0].mCardId );
		}

		// Timeline from scene start: tweens and circling start at 1 s, WhiteOut at 3 s, FadeIn at
		// 6 s, and the automatic exit at 21 s.
		yield return new WaitForSeconds(1.0f);
		var tp1 = materialCard1.GetComponent<TweenPosition>();
		var ta1 = materialCard1.GetComponent<TweenAlpha>();
		tp1.enabled = true;
		ta1.enabled = true;
		var tp2 = materialCard2.GetComponent<TweenPosition>();
		var ta2 = materialCard2.GetComponent<TweenAlpha>();
		tp2.enabled = true;
		ta2.enabled = true;
		var tp3 = materialCard3.GetComponent<TweenPosition>();
		var ta3 = materialCard3.GetComponent<TweenAlpha>();
		tp3.enabled = true;
		ta3.enabled = true;
		var tp4 = materialCard4.GetComponent<TweenPosition>();
		var ta4 = materialCard4.GetComponent<TweenAlpha>();
		tp4.enabled = true;
		ta4.enabled = true;
		var tp5 = materialCard5.GetComponent<TweenPosition>();
		var ta5 = materialCard5.GetComponent<TweenAlpha>();
		tp5.enabled = true;
		ta5.enabled = true;

		// 進化カード
		var tpc = upgradeCard.GetComponent<TweenPosition>();
		var tac = upgradeCard.GetComponent<TweenAlpha>();
		tpc.enabled = true;
		tac.enabled = true;
		Circling();
		// 空のゴミを削除
		Destroy (CardUpgrade.keepCardUpgrade);
	}

	void Update () {
	
	}

	//回転開始
	public void Circling(){
		// Both coroutines run at once, so the 2 s WhiteOut timer counts from this call and not
		// from the end of the circle reveal.
		StartCoroutine("_circling_a");
		StartCoroutine("Wait2");
	}

	/// <summary>
	/// Six steps of 0.12 s each, so the last circle appears after 0.6 s and the coroutine ends at
	/// about 0.72 s, well inside Wait2's 2 s.
	/// </summary>
	IEnumerator _circling_a(){
		//メインカードを消す
		upgradeCard.SetActive(false);

		//円形で表示させる
		EvolutionCardCircle1.SetActive(true);
		yield return new WaitForSeconds(0.12f);
		EvolutionCardCircle2.SetActive(true);
		yield return new WaitForSeconds(0.12f);
		EvolutionCardCircle3.SetActive(true);
		yield return new WaitForSeconds(0.12f);
		EvolutionCardCircle4.SetActive(true);
		yield return new WaitForSeconds(0.12f);
		EvolutionCardCircle5.SetActive(true);
		yield return new WaitForSeconds(0.12f);
		EvolutionCardCircle6.SetActive(true);
		yield return new WaitForSeconds(0.12f);
	}

	IEnumerator Wait2(){
		yield return new WaitForSeconds(2.0f);
		WhiteOut();
	}

	//真っ白ー２秒
	public void WhiteOut(){
		// base_bg fades to transparent over 2 s against the white camera background, then Wait
		// holds for 3 s before FadeIn restores it.
		Camera cm = GameObject.Find("Camera").GetComponent<Camera>();
		cm.backgroundColor = Color.white;
		iTween.FadeTo(base_bg, iTween.Hash("a", 0, "time", 2.0f));
		katanadamashii.SetActive(true); 
		StartCoroutine (Wait());
	}
	IEnumerator Wait(){
		yield return new WaitForSeconds(3);
		FadeIn ();
	}

	//フェードインー1秒

	private void FadeIn(){
		iTween.FadeTo(base_bg, iTween.Hash("a", 1, "time", 1.0f));
		CardEvolution cu = CardEvolution.keepCardEvolution.GetComponent<CardEvolution>();
		var item = cu.newCardItem;
		// int.Parse throws if shinka is not an integer. Values from 5 to 8 each show one of
		// result1 to result4 over base_bg2, a value above 8 shows base_bg2 with no result object,
		// and any value up to 4 takes the SetNotShinka branch.
		if (int.Parse (item.shinka) > 4) {
			base_bg2.SetActive(true);
			switch (int.Parse(item.shinka)) {
			case 5:
				result1.SetActive(true);
				break;
			case 6:
				result2.SetActive(true);
				break;
			case 7:
				result3.SetActive(true);
				break;
			case 8:
				result4.SetActive(true);
				break;
			}
		} else {
			SetNotShinka(); //進化しなかった場合
		}
		upgradedCard.SetActive(true);//進化後のカードを表示
		CharaNameObj.SetActive (true);
		// The name and comment text were already set in startAnim; only their visibility changes
		// here.
		gotCardComment.SetActive (true);
		// The result screen leaves by itself after 15 seconds; ClickExit leaves sooner and stops the
		// timer. Both paths go through NextDisplay.
		StartCoroutine ("Exit");
		// 情報を削除
		Destroy (CardEvolution.keepCardEvolution);
	}

	/// <summary>
	/// Clearing base_bg's sprite means that FadeIn's fade back to full alpha shows nothing, leaving
	/// base_bg3 as the visible background.
	/// </summary>
	private void SetNotShinka(){
		SpriteRenderer sr = base_bg.GetComponent<SpriteRenderer>();
		sr.sprite = null;
		base_bg3.SetActive(true);

	}

	public void ClickExit(){
		// StopCoroutine by name only stops a coroutine that was started with the same string,
		// which is why Exit is started as "Exit".
		StopCoroutine ("Exit");
		NextDisplay ();
	}
	
	IEnumerator Exit(){
		yield return new WaitForSeconds(15);
		NextDisplay ();
	}

	private void NextDisplay(){
		//Windowsだった場合は強制遷移
		if( SystemInfo.operatingSystem.Contains( "Windows" ) == false ){
			if(PlayerPrefs.GetInt ("DeckDeleteAlert") == 1){
				DialogManager.Instance.SetLabel( "Yes","No","閉じる" );
				DialogManager.Instance.ShowSubmitDialog( "コストオーバーした為、クリアしたデッキがあります。\nデッキを編成しなおしてください。", ( bool result ) => {
					PlayerPrefs.SetInt("DeckDeleteAlert", 0);
					Application.LoadLevel("CardEvolutionBox");
				});
			}else{
				PlayerPrefs.SetInt("DeckDeleteAlert", 0);
				Application.LoadLevel("CardEvolutionBox");
			}
		}else{
			PlayerPrefs.SetInt("DeckDeleteAlert", 0);
			Application.LoadLevel("CardEvolutionBox");
		}
	}
}
