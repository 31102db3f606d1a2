/*
 * Shows the user-battle top screen: it fills the player's stats from PlayerPrefs and asks the
 * server how many treasures the user holds. The reply picks one of two navigator lines and starts
 * a timed move, to treasure selection when the count is above zero and to MyPage otherwise.
 * Tapping the navigator image makes the same move at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ユーザ対戦
/// </summary>
public class UserBattleTop : MonoBehaviour {
    private GameObject emptyDisp;

    public GameObject NaviSerif1;

    public GameObject NaviSerif2;

    private UILabel comment;

    /// <summary>
    /// Seconds before the automatic move; getCount subtracts 2 before starting a timer, so the wait
    /// is 8 seconds for its single call.
    /// </summary>
    private int waitTime = 10;


    void Awake() {
        emptyDisp = GameObject.Find("emptyDisp");
        comment = GameObject.Find("NaviSerif").GetComponent<UILabel>();
        // Kept hidden until getCount has handled the reply, whatever its content.
        emptyDisp.SetActive(false);

        NaviSerif1.SetActive(false);
        NaviSerif2.SetActive(false);

        Sound.Instance.startMainSound();

        ConnectDialog.Instance.ShowDialog();
        HttpApi.Instance.getUserTreasureCount(getCount);
    }
    
    // Use this for initialization
    void Start () {
        userInfoSet();
    }
    
    // Update is called once per frame
    void Update () {
    }

    /**
     * 10秒後の遷移
     */
    private IEnumerator Wait()
    {
        yield return new WaitForSeconds(waitTime);    //10秒待つ

        Application.LoadLevel("UserBattleSelectTreasure");  //花札選択画面への自動遷移
    }

    /**
     * 10秒後の遷移
     */
    private IEnumerator Wait2()
    {
        yield return new WaitForSeconds(waitTime);    //10秒待つ

        Application.LoadLevel("MyPage");
    }

    /** ユーザー情報セットするすんのよ */
    private void userInfoSet() {
        GameObject.Find("Level").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_level");  /** ユーザーのランク */
        GameObject.Find("coin").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_coin");  /** ユーザーのコイン */
        
        GameObject.Find("attack").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_a_cost");  /** ユーザーの攻撃力 */
        GameObject.Find("defence").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_d_cost");  /** ユーザーの防御力 */
        GameObject.Find("hp").GetComponent<UILabel>().text = PlayerPrefs.GetString("NOW_HP") + " / " + PlayerPrefs.GetString("muser_hp");  /** ユーザーのHP */
        GameObject.Find("kaifuku").GetComponent<UILabel>().text = PlayerPrefs.GetString("muser_tousei_count");  /** ユーザーの必要回復 */
    }


    /**
     * 花札の件数チェック
     */
	private void getCount(string callback) {
		ConnectDialog.Instance.CloseDialog();
        var resultJsonData = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		// A reply that fails to parse or has null data shows neither line and starts no timer,
		// leaving kajikoClick as the only way on.
		if (resultJsonData != null && resultJsonData["data"] != null) {
			int count = int.Parse(resultJsonData["data"].ToString());
			if (count > 0) {
	            NaviSerif1.SetActive(true);
	            waitTime -= 2;	      //フェードの分の2秒引く
	            StartCoroutine("Wait");
	        } else {
	            NaviSerif2.SetActive(true);
	            waitTime -= 2;	      //フェードの分の2秒引く
				StartCoroutine("Wait2");
	        }
	    }

        emptyDisp.SetActive(true);
    }

    /** 画像が押されたときに同じ動きさせるためメソッド作ってみた */
    public void kajikoClick() {
        // The active line tells which destination the timer would use; when neither line is
        // active, MyPage is chosen.
        if (NaviSerif1.activeSelf) {
            Application.LoadLevel("UserBattleSelectTreasure");
        } else {
            Application.LoadLevel("MyPage");

        }
    }

}
