/*
 * Plays the upgrade effect for the base card in CardBox.keepCardNode. startAnim puts that card's
 * image on both the before and after sprites, destroys the kept CardUpgrade screen object and
 * starts Wait. Wait flashes katanadamashii against the card and background on fixed delays. FadeIn
 * then swaps in the upgraded card, shows a result object chosen by CardUpgradeConform's result,
 * and destroys that kept object. ClickExit returns to CardUpgrade, first showing a deck warning
 * outside Windows when the DeckDeleteAlert preference is 1.
 */
using UnityEngine;
using System.Collections;

public class CardUpgradeAnimation : MonoBehaviour {
	public GameObject upgradeCard;
    public GameObject materialCard1;
    public GameObject materialCard2;
    public GameObject materialCard3;
    public GameObject materialCard4;
    public GameObject materialCard5;
    public GameObject upgradedCard;
    public GameObject base_bg;
    public GameObject base_bg2;
    public GameObject katanadamashii;
    public GameObject result1;
    public GameObject result2;
    public GameObject result3;

    private void Awake(){
        Sound.Instance.startMainSound ();
    }

    void Start(){
        StartCoroutine(startAnim());
    }

    void Update () {}

	IEnumerator startAnim (){
        UI2DSprite upgradeThumb = upgradeCard.GetComponent<UI2DSprite> ();
        UI2DSprite upgradedThumb = upgradedCard.GetComponent<UI2DSprite> ();
        // Both sprites use the base card's id, so the before and after images show the same card
        // art.
        upgradeThumb.sprite2D = CardData.getSprite (CardBox.keepCardNode.mCardId);
        upgradedThumb.sprite2D = CardData.getSprite (CardBox.keepCardNode.mCardId);
        CardUpgrade cu = CardUpgrade.keepCardUpgrade.GetComponent<CardUpgrade>();
		yield return new WaitForSeconds(0f);
        Destroy(CardUpgrade.keepCardUpgrade);
        StartCoroutine(Wait());
    }

    // 背景を白くする
    public void WhiteOut(){
        // Whites out the camera background, fades base_bg to alpha 0 over 0.1 s and shows
        // katanadamashii, then starts the same Wait sequence that startAnim starts.
        Camera MainCamera = GameObject.Find("Camera").GetComponent<Camera>();
        MainCamera.backgroundColor = Color.white;

        // base_bgを徐々に消す
        iTween.FadeTo (base_bg, iTween.Hash ( "a", 0, "time", 0.1f));

        // 刀魂の発生
        katanadamashii.SetActive (true);

        // 刀魂を消す
        StartCoroutine(Wait());
    }

    // 刀魂を消すためのディレイ
    IEnumerator Wait(){
        // After 0.5 s, katanadamashii and the card/background pair swap visibility. They flip back
        // twice at 0.1 s steps, hold 0.5 s, and swap once more; FadeIn runs 0.1 s later, 1.4 s
        // after the start.
        yield return new WaitForSeconds(0.5f);

        Camera MainCamera = GameObject.Find("Camera").GetComponent<Camera>();
        MainCamera.backgroundColor = Color.white;
        katanadamashii.SetActive (true);
        upgradeCard.SetActive (false);
        base_bg.SetActive (false);

        yield return new WaitForSeconds(0.1f);
        katanadamashii.SetActive (false);
        upgradeCard.SetActive (true);
        base_bg.SetActive (true);

        yield return new WaitForSeconds(0.1f);
        katanadamashii.SetActive (true);
        upgradeCard.SetActive (false);
        base_bg.SetActive (false);

        yield return new WaitForSeconds(0.1f);
        katanadamashii.SetActive (false);
        upgradeCard.SetActive (true);
        base_bg.SetActive (true);

        yield return new WaitForSeconds(0.5f);
        katanadamashii.SetActive (true);
        upgradeCard.SetActive (false);
        base_bg.SetActive (false);

        yield return new WaitForSeconds(0.1f);
        FadeIn();
    }

    void FadeIn(){
        base_bg2.SetActive (true);
        upgradeCard.SetActive (false);
        upgradedCard.SetActive (true);

        #region 成功率による演出の表示・非表示
        // Only results 2, 4 and 6 have an effect, shown by result1, result2 and result3
        // respectively; any other value shows none.
        switch(CardUpgradeConform.keepCardUpgradeConform.result){
        case 2:
            result1.SetActive(true);
            break;
        case 4:
            result2.SetActive(true);
            break;
        case 6:
            result3.SetActive(true);
            break;
        }
        #endregion
        // 不要な再演出物を破棄
        Destroy(CardUpgradeConform.keepCardUpgradeConform);
    }

    /// <summary>
    /// 「確認」ボタンクリック
    /// </summary>
    public void ClickExit() {
        // Outside Windows, a DeckDeleteAlert of 1 shows the deck warning, and only its callback
        // resets the flag and reloads CardUpgrade. In every other case the flag is reset to 0 and
        // CardUpgrade loads at once.
        if (!SystemInfo.operatingSystem.Contains ("Windows")) {
            if (PlayerPrefs.GetInt ("DeckDeleteAlert") == 1) {
                // アラート表示
                DialogManager.Instance.SetLabel ("Yes", "No", "閉じる");
                DialogManager.Instance.ShowSubmitDialog ("コストオーバーした為、クリアしたデッキがあります。\nデッキを編成しなおしてください。", result => {
                    PlayerPrefs.SetInt ("DeckDeleteAlert", 0);
                    Application.LoadLevel ("CardUpgrade");
                });
            } else {
                PlayerPrefs.SetInt ("DeckDeleteAlert", 0);
                Application.LoadLevel ("CardUpgrade");
            }
        } else {
            PlayerPrefs.SetInt ("DeckDeleteAlert", 0);
            Application.LoadLevel ("CardUpgrade");
        }
    }
}
