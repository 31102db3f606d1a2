/*
 * Runs one stage's tap-battle screen in Unity: zako sprites appear, each tap on the battle button
 * defeats one, and each defeat costs HP and earns experience. Awake caches scene objects, reads HP
 * and experience from PlayerPrefs and starts a request chain: getParameter, then parameterGet,
 * then getStageInfo, then stageInfoGet. stageInfoGet sets isZakoStart, and Update then spawns a
 * round of up to three sprites. battleClick, zakoClear and zakoStart then loop through defeat,
 * progress update and the next roll, which picks an event, an item or a respawn. Shared state
 * lives in instance fields and PlayerPrefs keys such as NOW_HP, muser_exp and NEXT_LEVEL_EXP,
 * which are written back after every change.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using MiniJSON;

public class Stage : MonoBehaviour
{
    /// <summary>
    /// プレイ画面表示ディスプレイ
    /// </summary>
    private GameObject PlayDisp;

    /// <summary>
    ///ステージクリア表示ディスプレイ
    /// </summary>
    private GameObject ClearDisp;

    /// <summary>
    ///イベント発生表示ディスプレイ
    /// </summary>
    private GameObject EventDisp;

    /// <summary>
    ///通常発生表示ディスプレイ
    /// </summary>
    private GameObject NormalDisp;

    /// <summary>
    /// Card表示ディスプレイ
    /// </summary>
    private GameObject CardDisp;

    /// <summary>
    /// レアオブジェクト
    /// </summary>
    private GameObject treasure;

    /// <summary>
    /// カードオブジェクト
    /// </summary>
    private GameObject card;

    /// <summary>
    /// 次へ進むボタン
    /// </summary>
    private GameObject continueButton;

    /// <summary>
    /// 敵当たり判定用
    /// </summary>
    private GameObject zako1;
    private GameObject zako2;
    private GameObject zako3;

    /// <summary>
    /// ゲーム背景
    /// </summary>
    private GameObject stage_bg;

    /// <summary>
    /// バーオブジェクト
    /// </summary>
    private GameObject BarObj;

    /// <summary>
    /// 敵がいるか
    /// </summary>
    private bool isZako1;
    /// <summary>
    /// Together with isZako1, these flags are set when Update gives the matching object a sprite
    /// and cleared when battleClick handles it; zakoClear treats the round as over once all three
    /// are false.
    /// </summary>
    private bool isZako2;
    private bool isZako3;

    /// <summary>
    /// クエストＩＤ
    /// </summary>
    private string quest_id;

    /// <summary>
    /// クエスト番号
    /// </summary>
    private int quest_num;

    /// <summary>
    /// ステージ番号
    /// </summary>
    private int stage_num;

    /// <summary>
    /// ステージＩＤ
    /// </summary>
    private string m_stage_id;

    /// <summary>
    /// 消費体力
    /// </summary>
    private int consume_hp;

    /// <summary>
    /// 獲得経験値
    /// </summary>
    private int get_exp;

    /// <summary>
    /// 残存しているザコ数
    /// </summary>
    private int zako_count;

    /// <summary>
    /// 発生したザコ数
    /// </summary>
    private int zako_appear_count;

    /// <summary>
    /// 倒したザコ数
    /// </summary>
    private int zako_tap_count;

    /// <summary>
    /// クリア時追加ポイント
    /// </summary>
    private int stageclear_point;

    /// <summary>
    /// ザコ数Float
    /// </summary>
    private float zakoCount_float;

    /// <summary>
    /// タップザコ数Float
    /// </summary>
    private float zako_tap_count_float;

    /// <summary>
    /// 達成度
    /// </summary>
    private UISlider tasseid;

    /// <summary>
    /// 最大HP
    /// </summary>
    private float max_hp_float;

    /// <summary>
    /// 現在HP
    /// </summary>
    private float now_hp_float;

    /// <summary>
    /// 体力バー
    /// </summary>
    private UISlider hpslide;

    /// <summary>
    /// 次のレベルまでのMAX経験値
    /// </summary>
    private float max_exp_float;

    /// <summary>
    /// 次のレベルまでのMIN経験値
    /// </summary>
    private float min_exp_float;

    /// <summary>
    /// 現在の経験値
    /// </summary>
    private float now_exp_float;

    /// <summary>
    /// 経験値バー
    /// </summary>
    private UISlider expslide;

    /// <summary>
    /// 現在のHP
    /// </summary>
    private int now_hp;

    /// <summary>
    /// 現在の経験値
    /// </summary>
    private int now_exp;

    /// <summary>
    /// 次のレベルまで経験値
    /// </summary>
    private int next_level_exp;

    /// <summary>
    /// Each animator plays the hit animation over the zako object with the same number; battleClick
    /// gives it a fresh copy of the effect controller, and continueButtonClick sets it back to
    /// null.
    /// </summary>
    private Animator effect1;
    private Animator effect2;
    private Animator effect3;
    /// <summary>
    /// Fetched in Awake and set to null in the level-up branch of continueButtonClick.
    /// </summary>
    private SpriteRenderer effect1_sprite;
    private SpriteRenderer effect2_sprite;
    private SpriteRenderer effect3_sprite;

    /// <summary>
    /// Zako開始
    /// </summary>
    private bool isZakoStart;

    /// <summary>
    /// Raised while a clear coroutine waits out its 0.5 second fade so battleClick ignores taps;
    /// zakoClear lowers it again, zakoClearwithLevelUp leaves it raised until continueButtonClick
    /// runs zakoClear, and afterStageResume raises it with nothing here lowering it.
    /// </summary>
    private bool nowTapAvoid;

    /// <summary>
    /// ザコを倒し終わった後もプレイする
    /// </summary>
    private bool forever_mode;

    /// <summary>
    /// 通常排出時の背景631001
    /// </summary>
    private SpriteRenderer bg;

    /// <summary>
    /// Shows how many status points a stage clear or level-up granted; continueButtonClick empties
    /// it.
    /// </summary>
    private UILabel statusLabel;

    /// <summary>
    /// afterItemGet grows this object from zero scale with a TweenScale, and cardClick puts it back
    /// to zero so the next card grows from hidden again.
    /// </summary>
    private GameObject charaImgObj;

    private UI2DSprite charaImg;

    private UILabel CharaName;

    /// <summary>
    /// Names what was just obtained; it is emptied before each reward, clear or level-up screen so
    /// text from an earlier screen does not remain.
    /// </summary>
    private UILabel getLabel;

    private UILabel cardCommentLabel;

    /// <summary>
    /// levelUpDisp hides the battle and nigeru buttons, and continueButtonClick shows them again.
    /// </summary>
    private GameObject battleButton;

    private GameObject nigeruButton;

    /// <summary>
    /// Holds the m_zako_id values from TStageZako; Update picks one at random for each sprite it
    /// spawns. If the list is empty, Random.Range(0, 0) returns 0, indexing throws, and the catch
    /// in Update shows the error dialog.
    /// </summary>
    private List<int> zakoList = new List<int>();

    /// <summary>
    /// Unity creates the component itself, so all setup happens in Awake rather than here.
    /// </summary>
    public Stage()
    {
    }

    private bool isFirstPlay = true;
    /// <summary>
    /// Maps each TStageItem num to its id string; itemGet looks up the 1 to 4 result of itemNumber
    /// here. A duplicate num in the response makes Add throw.
    /// </summary>
    private Dictionary<int, string> itemDic = new Dictionary<int, string>();
    private bool isFirstCard = true;

    /// <summary>
    /// GameObject.Find returns only active objects, so every object named here must be active in
    /// the scene when Awake runs. A missing one leaves a null field, and the chained GetComponent
    /// call throws.
    /// </summary>
    void Awake()
    {
        battleButton = GameObject.Find("tatakauButton");
        nigeruButton = GameObject.Find("nigeruButton");

        //Display設定
        PlayDisp = GameObject.Find("PlayDisp");
        ClearDisp = GameObject.Find("ClearDisp");
        EventDisp = GameObject.Find("EventDisp");

        treasure = GameObject.Find("treasure");
        card = GameObject.Find("card");

        BarObj = GameObject.Find("BarObj");

        tasseid = GameObject.Find("TasseidProgressBar").GetComponent<UISlider>();
        hpslide = GameObject.Find("HPProgressBar").GetComponent<UISlider>();
        expslide = GameObject.Find("ExpProgressBar").GetComponent<UISlider>();

        getLabel = GameObject.Find("getLabel").GetComponent<UILabel>();

        continueButton = GameObject.Find("cleardisp_continueButton");

        stage_bg = GameObject.Find("stage_bg");

        bg = stage_bg.GetComponent<SpriteRenderer>();

        // The PlayStageBackground int selects the background sprite; afterItemGet uses the same
        // key to rebuild the background after an item screen.
        bg.sprite = MBackgroundData.getSprite(PlayerPrefs.GetInt("PlayStageBackground"));

        statusLabel = GameObject.Find("statusdivideLabel").GetComponent<UILabel>();

        // These panels are hidden only after they have been found, because Find could not reach
        // them once inactive; later code toggles them through the cached references.
        ClearDisp.SetActive(false);
        EventDisp.SetActive(false);

        CardDisp = GameObject.Find("CardDisp");
        charaImgObj = GameObject.Find("GotCharaImg");
        charaImg = charaImgObj.GetComponent<UI2DSprite>();
        CharaName = GameObject.Find("CharaName").GetComponent<UILabel>();
        cardCommentLabel = GameObject.Find("GotCharaComment").GetComponent<UILabel>();

        CardDisp.SetActive(false);

        //Player情報取得
        quest_id = PlayerPrefs.GetString("PlayQuestId");
        // quest_num is compared with event_minumum_quest in zakoStart, while quest_id and
        // stage_num are sent with getStageInfo.
        quest_num = PlayerPrefs.GetInt("PlayQuestNum");
        stage_num = PlayerPrefs.GetInt("PlayStageNum");

        //体力取得
        now_hp = int.Parse(PlayerPrefs.GetString("NOW_HP"));
        now_hp_float = float.Parse(PlayerPrefs.GetString("NOW_HP"));
        max_hp_float = float.Parse(PlayerPrefs.GetString("muser_hp"));
        hpslide.value = now_hp_float / max_hp_float;

        //経験値取得
        now_exp = int.Parse(PlayerPrefs.GetString("muser_exp"));
        next_level_exp = PlayerPrefs.GetInt("NEXT_LEVEL_EXP");
        max_exp_float = float.Parse(PlayerPrefs.GetInt("NEXT_LEVEL_EXP").ToString());
        min_exp_float = float.Parse(PlayerPrefs.GetInt("PREVIOUS_LEVEL_EXP").ToString());
        now_exp_float = float.Parse(PlayerPrefs.GetString("muser_exp"));
        expslide.value = (now_exp_float - min_exp_float) / (max_exp_float - min_exp_float);

        //Zako設定
        zako1 = GameObject.Find("zako1");
        zako2 = GameObject.Find("zako2");
        zako3 = GameObject.Find("zako3");

        // Each effect object carries both an Animator and a SpriteRenderer, and both are cached
        // here.
        effect1 = GameObject.Find("effect1").GetComponent<Animator>();
        effect2 = GameObject.Find("effect2").GetComponent<Animator>();
        effect3 = GameObject.Find("effect3").GetComponent<Animator>();

        effect1_sprite = GameObject.Find("effect1").GetComponent<SpriteRenderer>();
        effect2_sprite = GameObject.Find("effect2").GetComponent<SpriteRenderer>();
        effect3_sprite = GameObject.Find("effect3").GetComponent<SpriteRenderer>();

        Sound.Instance.startQuestSound();

        //通信スタート
        ConnectDialog.Instance.ShowDialog();

        //パラメータ取得
        HttpApi.Instance.getParameter(parameterGet);

    }

    /// <summary>
    /// This default is kept unless the parameter response carries EVENT_MINIMUM_QUEST.
    /// </summary>
    private int event_minumum_quest = 8;
    /// <summary>
    /// パラメータ取得後
    /// </summary>
    /// <param name="callback">Callback.</param>
    private void parameterGet(string callback)
    {
        // resultDic is a Dictionary, so reading a missing "data" key throws instead of returning
        // null; only a null value or a value that is not a dictionary skips the block.
        var resultDic = Json.Deserialize(callback) as Dictionary<string, object>;
        if (resultDic != null)
        {
            IDictionary dataDic = resultDic["data"] as IDictionary;
            if (dataDic != null)
            {
                this.stege_item_1_percent = float.Parse(dataDic["STAGE_ITEM_1_PERCENT"].ToString());
                this.stege_item_2_percent = float.Parse(dataDic["STAGE_ITEM_2_PERCENT"].ToString());
                this.stege_item_3_percent = float.Parse(dataDic["STAGE_ITEM_3_PERCENT"].ToString());
                this.stege_item_4_percent = float.Parse(dataDic["STAGE_ITEM_4_PERCENT"].ToString());

                // The four percentages become running totals so that itemNumber can test one roll
                // against rising thresholds. For example, 10, 5, 3 and 2 become 10, 15, 18 and 20.
                // When the block is skipped, all four stay at 0.
                this.stege_item_2_percent = this.stege_item_2_percent + this.stege_item_1_percent;
                this.stege_item_3_percent = this.stege_item_3_percent + this.stege_item_2_percent;
                this.stege_item_4_percent = this.stege_item_4_percent + this.stege_item_3_percent;

                this.event_minumum_quest = int.Parse(dataDic["EVENT_MINIMUM_QUEST"].ToString());
                // event_percent is compared with a 0 to 100 roll in zakoStart, so 5 means an event
                // on roughly 5 rolls in 100.
                this.event_percent = float.Parse(dataDic["EVENT_PERCENT"].ToString());
            }
        }
        // The stage request is sent even when the parameter response could not be read, so the
        // stage still loads with default parameters.
        HttpApi.Instance.getStageInfo(stageInfoGet, quest_id, stage_num);
    }


    /// <summary>
    /// ステージ情報取得後
    /// </summary>
    /// <param name="callback">Callback.</param>
    private void stageInfoGet(string callback)
    {
        // This closes the dialog that Awake opened before getParameter.
        ConnectDialog.Instance.CloseDialog();

        var resultDic = Json.Deserialize(callback) as Dictionary<string, object>;
        if (resultDic != null)
        {
            IDictionary dataDic = resultDic["data"] as IDictionary;
            if (dataDic != null)
            {
                // An explicit cast of a null value gives null, so the null checks below work, but
                // a key that is missing from dataDic throws.
                var mQuestDic = (IDictionary)dataDic["MQuest"];
                var mStage = (IDictionary)dataDic["MStage"];
                var stageItemList = (IList)dataDic["TStageItem"];
                var stageZakoList = (IList)dataDic["TStageZako"];
                var userStage = (IDictionary)dataDic["TUserStage"];

                //MQuest
                if (mQuestDic != null)
                {
                    // consume_hp is charged for every defeat and also sets how many sprites Update
                    // spawns, because HP is checked against one, two and three times this value.
                    consume_hp = int.Parse(mQuestDic["consume_hp"].ToString());
                    get_exp = int.Parse(mQuestDic["get_exp"].ToString());
                }

                //MStage
                if (mStage != null)
                {
                    // zako_count is the number of defeats needed to clear the stage; m_stage_id is
                    // sent with every later stage request.
                    zako_count = int.Parse(mStage["zako_count"].ToString());
                    m_stage_id = mStage["id"].ToString();
                    stageclear_point = int.Parse(mStage["status_point"].ToString());
                }

                //TStageItem一覧を取得
                if (stageItemList != null)
                {
                    foreach (IDictionary stageItem in stageItemList)
                    {
                        string item = stageItem["id"].ToString();
                        int itemNum = int.Parse(stageItem["num"].ToString());

                        itemDic.Add(itemNum, item);
                    }
                }

                //TstageZako一覧を取得
                if (stageZakoList != null)
                {
                    foreach (IDictionary stageZako in stageZakoList)
                    {
                        int m_zako_id = int.Parse(stageZako["m_zako_id"].ToString());

                        zakoList.Add(m_zako_id);
                    }
                }

                // is_clear of 1 turns on forever_mode: play goes on, but no clear request is sent
                // and the progress bar stays full. zako_get_count restores earlier progress.
                if (userStage != null)
                {
                    if (userStage["is_clear"] != null)
                    {
                        if (int.Parse(userStage["is_clear"].ToString()) == 1)
                        {
                            forever_mode = true;
                        }
                    }
                    if (userStage["zako_get_count"] != null)
                    {
                        zako_tap_count = int.Parse(userStage["zako_get_count"].ToString());
                        // The appearance count starts equal to the saved defeat count. For
                        // example, with 10 required and 7 already defeated, isStagePlay allows 3
                        // more spawns.
                        zako_appear_count = int.Parse(userStage["zako_get_count"].ToString());
                    }
                }
            }

            // This flag is picked up by Update on the next frame, which spawns the first round.
            isZakoStart = true;

            //ザコポイント計算
            zakoCount_float = float.Parse(zako_count.ToString());
            zako_tap_count_float = float.Parse(zako_tap_count.ToString());
            if (forever_mode)
            {
                zako_tap_count_float = zakoCount_float;
            }
            tasseid.value = zako_tap_count_float / zakoCount_float;

            //タップしたザコ数が総ザコ数を超えた場合はステージクリア
            if (!forever_mode)
            {
                // If the saved progress already meets the target, the clear is reported at once.
                // This includes a zako_count of 0 with no defeats, because 0 >= 0.
                if (zako_tap_count_float >= zakoCount_float)
                {
                    ConnectDialog.Instance.ShowDialog();
                    HttpApi.Instance.setStageClear(afterStageClear, m_stage_id);
                }
            }
        }
    }

    /// <summary>
    /// Each frame, this spawns at most one round when isZakoStart is set, then grows the three
    /// sprites. Any exception sends the player back to StageList.
    /// </summary>
    void Update()
    {
        try {
            if (this.isZakoStart)
            {
                // The flag is cleared first so that a round is spawned only once for each request.
                this.isZakoStart = false;

                // zako1 needs HP of at least consume_hp, zako2 at least twice that, and zako3 at
                // least three times. For example, HP 25 with a cost of 10 spawns zako1 and zako2.
                // isStagePlay is re-checked after each increment, so with one appearance left only
                // zako1 appears.
                if (this.now_hp >= this.consume_hp && this.isStagePlay())
                {
                    // This sets the sprite on the existing SpriteRenderer, which zakoStart,
                    // playContinue or continueButtonClick adds back after zakoClear destroyed it.
                    this.zako1.GetComponent<SpriteRenderer>().sprite = MZakoData.getSprite(this.zakoList[UnityEngine.Random.Range(0, this.zakoList.Count)]);
                    this.zako_appear_count++;
                    // Resetting the offset makes the new sprite start small and grow again below.
                    this.zako1_kakudai = 0.0f;
                    this.isZako1 = true;
                }
                if (this.now_hp >= this.consume_hp * 2 && this.isStagePlay())
                {
                    this.zako2.GetComponent<SpriteRenderer>().sprite = MZakoData.getSprite(this.zakoList[UnityEngine.Random.Range(0, this.zakoList.Count)]);
                    this.zako_appear_count++;
                    this.zako2_kakudai = 0.0f;
                    this.isZako2 = true;
                }
                if (this.now_hp >= this.consume_hp * 3 && this.isStagePlay())
                {
                    this.zako3.GetComponent<SpriteRenderer>().sprite = MZakoData.getSprite(this.zakoList[UnityEngine.Random.Range(0, this.zakoList.Count)]);
                    this.zako_appear_count++;
                    this.zako3_kakudai = 0.0f;
                    this.isZako3 = true;
                }

                this.isFirstPlay = false;
            }

            //ザコ拡大処理
            zako1.transform.localScale = new Vector2(0.4f+zako1_kakudai, 0.4f+zako1_kakudai);
            if (zako1_kakudai <= 0.2f)
            {
                zako1_kakudai += 0.01f;
            }

            zako2.transform.localScale = new Vector2(0.4f+zako2_kakudai, 0.4f+zako2_kakudai);
            if (zako2_kakudai <= 0.2f)
            {
                zako2_kakudai += 0.01f;
            }

            zako3.transform.localScale = new Vector2(0.4f+zako3_kakudai, 0.4f+zako3_kakudai);
            if (zako3_kakudai <= 0.2f)
            {
                zako3_kakudai += 0.01f;
            }

        } catch (Exception) {
            // The dialog shows one closing button; whatever the result, the callback returns to
            // StageList.
            DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
            //通常ダイアログ
            DialogManager.Instance.ShowSubmitDialog(
                "予期せぬエラーが発生しました。前画面へ戻ります。",
                delegate(bool result) {

                    //STAGE一覧に戻る
                    Application.LoadLevel("StageList");
                }
            );
        }
    }

    /// <summary>
    /// 刀で敵倒し始めイベント
    /// </summary>
    public void battleClick()
    {
        // This blocks taps while a clear coroutine is waiting, which stops one sprite from being
        // counted twice.
        if (this.nowTapAvoid)
        {
            return;
        }
        //通常プレイ時のロジック
        try {
            // Targets are checked in the order zako2, zako1, zako3, and each tap handles only the
            // first object whose renderer still has a sprite. A renderer that was added back but
            // never given a sprite is skipped.
            if (zako2.GetComponent<SpriteRenderer>() != null
                && zako2.GetComponent<SpriteRenderer>().sprite != null)
            {
                isZako2 = false;

                // The 0.5 second fade matches the wait in zakoClear and zakoClearwithLevelUp
                // before the renderer is destroyed.
                iTween.FadeTo(zako2, iTween.Hash("a",0, "time", 0.5f));
                effect2.runtimeAnimatorController = Instantiate(Resources.Load("Images/Stage/effect1")) as RuntimeAnimatorController;
                effect2.Play("zako_effect");

                //HP計算処理
                now_hp = now_hp - consume_hp;
                PlayerPrefs.SetString("NOW_HP", now_hp.ToString());
                now_hp_float = float.Parse(PlayerPrefs.GetString("NOW_HP"));
                max_hp_float = float.Parse(PlayerPrefs.GetString("muser_hp"));
                hpslide.value = now_hp_float / max_hp_float;

                //経験値計算処理
                now_exp = now_exp + get_exp;
                PlayerPrefs.SetString("muser_exp", now_exp.ToString());
                now_exp_float = float.Parse(PlayerPrefs.GetString("muser_exp"));
                expslide.value = (now_exp_float - min_exp_float) / (max_exp_float - min_exp_float);

                //レベルアップする場合
                if(next_level_exp <= now_exp )
                {
                    StartCoroutine(zakoClearwithLevelUp(zako2));
                }
                else
                {
                    StartCoroutine(zakoClear(zako2));
                }
                // Returning here makes one tap handle only one sprite.
                return;
            }

            if (zako1.GetComponent<SpriteRenderer>() != null
                && zako1.GetComponent<SpriteRenderer>().sprite != null)
            {
                isZako1 = false;

                iTween.FadeTo(zako1, iTween.Hash("a",0, "time", 0.5f));
                effect1.runtimeAnimatorController = Instantiate(Resources.Load("Images/Stage/effect1")) as RuntimeAnimatorController;
                effect1.Play("zako_effect");

                //HP計算処理
                now_hp = now_hp - consume_hp;
                PlayerPrefs.SetString("NOW_HP", now_hp.ToString());
                now_hp_float = float.Parse(PlayerPrefs.GetString("NOW_HP"));
                max_hp_float = float.Parse(PlayerPrefs.GetString("muser_hp"));
                hpslide.value = now_hp_float / max_hp_float;

                //経験値計算処理
                now_exp = now_exp + get_exp;
                PlayerPrefs.SetString("muser_exp", now_exp.ToString());
                now_exp_float = float.Parse(PlayerPrefs.GetString("muser_exp"));
                expslide.value = (now_exp_float - min_exp_float) / (max_exp_float - min_exp_float);

                //レベルアップする場合
                if(next_level_exp <= now_exp )
                {
                    StartCoroutine(zakoClearwithLevelUp(zako1));
                }
                else
                {
                    StartCoroutine(zakoClear(zako1));
                }
                return;
            }

            if (zako3.GetComponent<SpriteRenderer>() != null
                && zako3.GetComponent<SpriteRenderer>().sprite != null)
            {
                isZako3 = false;

                iTween.FadeTo(zako3, iTween.Hash("a",0, "time", 0.5f));
                effect3.runtimeAnimatorController = Instantiate(Resources.Load("Images/Stage/effect1")) as RuntimeAnimatorController;
                effect3.Play("zako_effect");

                //HP計算処理
                now_hp = now_hp - consume_hp;
                PlayerPrefs.SetString("NOW_HP", now_hp.ToString());
                now_hp_float = float.Parse(PlayerPrefs.GetString("NOW_HP"));
                max_hp_float = float.Parse(PlayerPrefs.GetString("muser_hp"));
                hpslide.value = now_hp_float / max_hp_float;

                //経験値計算処理
                now_exp = now_exp + get_exp;
                PlayerPrefs.SetString("muser_exp", now_exp.ToString());
                now_exp_float = float.Parse(PlayerPrefs.GetString("muser_exp"));
                expslide.value = (now_exp_float - min_exp_float) / (max_exp_float - min_exp_float);

                //レベルアップする場合
                if(next_level_exp <= now_exp )
                {
                    StartCoroutine(zakoClearwithLevelUp(zako3));
                }
                else
                {
                    StartCoroutine(zakoClear(zako3));
                }
                return;
            }
        } catch (Exception) {
            DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
            //通常ダイアログ
            DialogManager.Instance.ShowSubmitDialog(
                "予期せぬエラー(#2)が発生しました。前画面へ戻ります。",
                delegate(bool result) {

                    //STAGE一覧に戻る
                    Application.LoadLevel("StageList");
                }
            );
        }
    }

    /// <summary>
    /// 刀で敵を倒したイベント
    /// </summary>
    /// <returns>The clear.</returns>
    /// <param name="obj">Object.</param>
    private IEnumerator zakoClear(GameObject obj)
    {
        // The wait lets the fade and effect finish. Destroying the renderer then makes battleClick
        // skip this object until a respawn adds a new renderer.
        nowTapAvoid = true;
        yield return new WaitForSeconds (0.5f);
        Destroy(obj.GetComponent<SpriteRenderer>());
        nowTapAvoid = false;

        //ザココンプ達成度を加算
        zako_tap_count++;
        zako_tap_count_float = float.Parse(zako_tap_count.ToString());
        if (forever_mode)
        {
            zako_tap_count_float = zakoCount_float;
        }
        tasseid.value = zako_tap_count_float / zakoCount_float;

        //togetherフラグ
        bool isNext = true;
        //タップしたザコ数が総ザコ数を超えた場合はステージクリア
        if(zako_tap_count >= zako_count && !forever_mode)
        {
            isNext = false;
            ConnectDialog.Instance.ShowDialog();
            HttpApi.Instance.setStageClear(afterStageClear, m_stage_id);
        }
        //体力が総消費値を下回った場合
        else if(now_hp < consume_hp)
        {
            isNext = false;
            ConnectDialog.Instance.ShowDialog();
            //StageResumeで再度取ってくる
            HttpApi.Instance.setStageResume(afterStageResume, m_stage_id, zako_tap_count);
        }

        bool isLast = false;
        if (!isZako1 && !isZako2 && !isZako3)
        {
            isLast = true;
        }
        // Because && binds tighter than ||, this reads (islevelupafter && isLast) || obj == zako3.
        // In a full round the tap order ends with zako3, so its defeat, or the last defeat after a
        // level-up, starts the next roll.
        if (this.islevelupafter && isLast || obj == zako3)
        {
            //最後のザコを実行した場合
            if (isNext)
            {
                this.islevelupafter = false;
                StartCoroutine(zakoStart());
            }
        }

    }

    /// <summary>
    /// 刀で敵を倒して、レベルアップしたイベント
    /// </summary>
    /// <returns>The clear.</returns>
    /// <param name="obj">Object.</param>
    private IEnumerator zakoClearwithLevelUp(GameObject obj)
    {
        // Unlike zakoClear, this leaves nowTapAvoid raised and the renderer in place;
        // continueButtonClick finishes both later by running zakoClear on levelUpZako.
        nowTapAvoid = true;
        yield return new WaitForSeconds (0.5f);

        // The level is raised locally before the server confirms it; for example, "12" becomes
        // "13".
        int nextLevel = int.Parse(PlayerPrefs.GetString("muser_level")) + 1;
        PlayerPrefs.SetString("muser_level", nextLevel.ToString());
        levelUpZako = obj;
        ConnectDialog.Instance.ShowDialog();
        // The count is sent plus one because zako_tap_count is incremented only when zakoClear
        // later runs for this sprite.
        HttpApi.Instance.updateMUserLevel(levelUpDisp, m_stage_id, zako_tap_count + 1);
    }

    /// <summary>
    /// ザコ復活
    /// </summary>
    /// <returns>The start.</returns>
    private IEnumerator zakoStart()
    {
        // After a one second pause, a single roll leads to a boss event, an item, or a new round,
        // checked in that order.
        yield return new WaitForSeconds (1);

        float rnd_f = UnityEngine.Random.Range(0.0f, 100.0f);
        //イベント発生条件： イベント対応クエスト番号のStageで一定確率で発生
        if( this.quest_num >= this.event_minumum_quest && PlayerPrefs.GetString("EVENT_ACTIVE") == string.Empty && rnd_f <= this.event_percent)
        {
            ConnectDialog.Instance.ShowDialog();
            HttpApi.Instance.setEventQuest(afterSetEvent, this.quest_num);
            yield break;
        }

        int rnd = itemNumber();

        // itemNumber returns 1 to 4 for an item and 99 otherwise; the item path whitens the camera
        // and fades out the background.
        if (rnd <= 4)
        {
            Camera MainCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
            MainCamera.backgroundColor = Color.white;

            iTween.FadeTo(this.stage_bg, iTween.Hash("a", 0, "time", 1));

            StartCoroutine(itemGet(rnd));
            //背景画像すっきり

        } else {
            //すでにザココンプしている場合
            if (forever_mode)
            {
                // In forever_mode, nothing is saved to the server and the round respawns locally.
                zako1.AddComponent<SpriteRenderer>();
                zako2.AddComponent<SpriteRenderer>();
                zako3.AddComponent<SpriteRenderer>();

                isZakoStart = true;
            }
            else
            {
                ConnectDialog.Instance.ShowDialog();
                // Outside forever_mode, progress is saved first, and playContinue respawns the
                // round once the server answers.
                HttpApi.Instance.setStageResume(playContinue, m_stage_id, zako_tap_count);
            }
        }
    }

    /// <summary>
    /// The response content is not read; the callback only closes the dialog, adds fresh renderers,
    /// and raises isZakoStart for Update.
    /// </summary>
    private void playContinue(string callback)
    {
        ConnectDialog.Instance.CloseDialog();

        zako1.AddComponent<SpriteRenderer>();
        zako2.AddComponent<SpriteRenderer>();
        zako3.AddComponent<SpriteRenderer>();

        isZakoStart = true;
    }

    /// <summary>
    /// The one second wait matches the background fade started in zakoStart. itemDic[key] throws if
    /// the stage has no item with that number.
    /// </summary>
    private IEnumerator itemGet(int key)
    {
        yield return new WaitForSeconds (1);

        ConnectDialog.Instance.ShowDialog();
        HttpApi.Instance.getStageItem(afterItemGet, itemDic[key], m_stage_id, zako_tap_count);

        //背景画像削除
        GameObject.Destroy(this.stage_bg.GetComponent<SpriteRenderer>());
    }


    /// <summary>
    /// The response must carry an "error" key, and a null value there counts as success. Treasure,
    /// card and coin fields are each handled when present, and a later block overwrites the label
    /// and sprite set by an earlier one.
    /// </summary>
    private void afterItemGet(string callback)
    {
        ConnectDialog.Instance.CloseDialog();

        getLabel.text = string.Empty;
        cardCommentLabel.text = string.Empty;

        var resultDic = Json.Deserialize(callback) as Dictionary<string, object>;
        if (resultDic != null && resultDic["error"] == null)
        {
            IDictionary dataDic = resultDic["data"] as IDictionary;
            // True when PlayerPrefs does not yet mark this card with MCard plus its id as 1; the
            // grow tween then waits 2 seconds instead of 0.5, leaving time for the download.
            bool isCardDownloading = false;
            if (dataDic != null)
            {
                var stageItemDic = (IDictionary)dataDic["TStageItem"];

                bool isCard = false;

                //素材中
                if (stageItemDic["treasure_series_id"] != null)
                {
                    //素材取得
                    treasure.GetComponent<SpriteRenderer>().sprite = TreasureData.getThumbSpriteForNormalSprite(
                        stageItemDic["treasure_series_id"].ToString(),
                        int.Parse(PlayerPrefs.GetString("muser_zokusei")),
                        int.Parse(stageItemDic["treasure_num"].ToString()));

                    var mSeriesDic = (IDictionary)dataDic["MSeries"];
                    getLabel.text = mSeriesDic["name"].ToString()
                        + TreasureData.getColorString(int.Parse(PlayerPrefs.GetString("muser_zokusei")), int.Parse(stageItemDic["treasure_num"].ToString()))
                        + "を入手した！";
                }

                if (stageItemDic["m_card_id"] != null)
                {
                    isCard = true;

                    //カード取得
                    card.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(stageItemDic["m_card_id"].ToString());

                    var mCardDic = (IDictionary)dataDic["MCard"];

                    CardDownload cardDownload = GameObject.Find("CardDownload").GetComponent<CardDownload>();

                    if(PlayerPrefs.GetInt("MCard" + mCardDic["id"].ToString()) != 1){
                        isCardDownloading = true;
                    }
                    // A reserv value of "1" selects downloadCard; any other value selects
                    // downloadCardForMaterial.
                    if (mCardDic["reserv"].ToString() == "1")
                    {
                        cardDownload.downloadCard(mCardDic["id"].ToString(), mCardDic["image"].ToString());
                    }
                    else
                    {
                        //すっぴん
                        cardDownload.downloadCardForMaterial(mCardDic["id"].ToString(), mCardDic["image"].ToString());
                    }

                    CharaName.text = mCardDic["name"].ToString();
                    getLabel.text = mCardDic["name"].ToString() + "を入手した！";
                    charaImg.sprite2D = CardData.getSprite(stageItemDic["m_card_id"].ToString());
                    if (mCardDic["comment"] != null)
                    {
                        cardCommentLabel.text = mCardDic["comment"].ToString();
                    }
                }

                //通貨取得
                if (stageItemDic["coin"] != null)
                {
                    //通貨アイコン
                    treasure.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Images/Quest/205");

                    // The coin total is kept as a string in muser_coin and increased locally by
                    // the amount the server returned.
                    int coin = int.Parse(PlayerPrefs.GetString("muser_coin"));
                    coin += int.Parse(stageItemDic["coin"].ToString());
                    PlayerPrefs.SetString("muser_coin", coin.ToString());
                    getLabel.text = "コイン" + stageItemDic["coin"].ToString() + "枚を入手した！";
                }

                Camera MainCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
                MainCamera.backgroundColor = Color.black;

                // The background removed in itemGet is rebuilt here, and sortingOrder -10 keeps it
                // drawn behind the other sprites.
                stage_bg.AddComponent<SpriteRenderer>();
                stage_bg.GetComponent<SpriteRenderer>().sprite = MBackgroundData.getSprite(PlayerPrefs.GetInt("PlayStageBackground"));
                stage_bg.GetComponent<SpriteRenderer>().sortingOrder = -10;

                PlayDisp.SetActive(false);
                if (isCard)
                {
                    // A new TweenScale is added for every card and grows the image from zero to
                    // 1.5 times its size over one second.
                    TweenScale anim = charaImgObj.AddComponent<TweenScale>();
                    anim.from = new Vector3(0.0f, 0.0f, 1.0f);
                    anim.to = new Vector3(1.5f, 1.5f, 1.0f);
                    anim.style = UITweener.Style.Once;
                    anim.duration = 1.0f;
                    if(isCardDownloading){
                        anim.delay = 2.0f;
                    }else{
                        anim.delay = 0.50f;
                    }
                    CardDisp.SetActive (true);
                    anim.PlayForward();
                } else {
                    // Non-card rewards go straight to ClearDisp; card rewards reach it through
                    // cardClick.
                    ClearDisp.SetActive(true);
                }
                continueButton.SetActive(true);
            }
        };
    }

    /// <summary>
    /// Resetting the scale to zero hides the image until the next tween runs. ClearDisp is where
    /// the continue button waits.
    /// </summary>
    public void cardClick()
    {
        charaImgObj.transform.localScale = new Vector2(0, 0);
        CardDisp.SetActive (false);
        ClearDisp.SetActive(true);
    }

    /// <summary>
    /// On success, this shows the clear screen with no continue button and turns on forever_mode.
    /// It adds the stage's status points to NEXT_LEVEL_UP_POINT, so a total of 3 plus 5 becomes 8.
    /// </summary>
    private void afterStageClear(string callback)
    {
        ConnectDialog.Instance.CloseDialog();

        var resultDic = Json.Deserialize(callback) as Dictionary<string, object>;
        if (resultDic != null && resultDic["error"] == null)
        {
            PlayDisp.SetActive(false);
            getLabel.text = string.Empty;
            cardCommentLabel.text = string.Empty;
            ClearDisp.SetActive(true);
            continueButton.SetActive(false);
            forever_mode = true;
            GameObject.Find("labelImage").GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Images/Stage/stageclear");

            int nextLevelUpPoint = PlayerPrefs.GetInt("NEXT_LEVEL_UP_POINT");
            PlayerPrefs.SetInt("NEXT_LEVEL_UP_POINT", nextLevelUpPoint + stageclear_point);
            statusLabel.text = "ステータスが" + stageclear_point + "追加できます";
        }
    }

    /// <summary>
    /// This runs when HP ran out after a defeat. powerdisable lets the recovery offer appear only
    /// once per scene load, and nowTapAvoid stops further taps.
    /// </summary>
    private void afterStageResume(string callback)
    {
        ConnectDialog.Instance.CloseDialog();

        var resultDic = Json.Deserialize(callback) as Dictionary<string, object>;
        if (resultDic != null && resultDic["error"] == null)
        {
            this.nowTapAvoid = true;
            if (this.powerdisable)return;
            this.powerdisable = true;
            // The count is read before the dialog opens, and the callback uses that value.
            int touseiCount = int.Parse(PlayerPrefs.GetString("muser_tousei_count"));
            // When the operating system name contains "Windows", the offer is skipped and play
            // returns to StageList.
            if ( ! SystemInfo.operatingSystem.Contains("Windows")) {
                DialogManager.Instance.SetLabel("はい", "いいえ", "OK");
                DialogManager.Instance.ShowSelectDialog(
                "体力が不足しています。\n\n刀精を1個使って\n体力を全回復しますか？",
                delegate(bool result) {
                    if (result) {

                        //刀精所持数確認
                        if (touseiCount > 0){
                            ConnectDialog.Instance.ShowDialog();
                            // The server is sent the reduced count, and afterStamina applies the
                            // full recovery.
                            HttpApi.Instance.updateTouseiCount(afterStamina, touseiCount - 1);
                            //所持刀精数確認、減らして復活する。
                        } else {

                            DialogManager.Instance.ShowSelectDialog(
                            "刀精が不足しています。\n\nショップへ移動しますか？",
                            delegate(bool result2) {
                                if (result2)
                                {
                                    Application.LoadLevel("Shop");
                                }
                                else
                                {
                                    Application.LoadLevel("MyPage");
                                }
                            });
                        }
                    } else {
                        //STAGE一覧に戻る
                        Application.LoadLevel("StageList");
                    }
                });
            } else {
                //STAGE一覧に戻る
                Application.LoadLevel("StageList");
            }
        }
    }

    /// <summary>
    /// This stores the server's count, sets NOW_HP to the maximum, and reloads the Stage scene so
    /// that Awake starts again with full HP.
    /// </summary>
    private void afterStamina(string callback)
    {
        ConnectDialog.Instance.CloseDialog();

        var resultDic = Json.Deserialize(callback) as Dictionary<string, object>;
        if (resultDic != null && resultDic["error"] == null)
        {
            IDictionary dataDic = resultDic["data"] as IDictionary;
            IDictionary muserDic = (IDictionary)dataDic["MUser"];
            PlayerPrefs.SetString("muser_tousei_count", muserDic["tousei_count"].ToString());

            int hp = int.Parse(PlayerPrefs.GetString("muser_hp"));
            PlayerPrefs.SetString("NOW_HP", hp.ToString());

            Application.LoadLevel("Stage");
        }
    }


    /// <summary>
    /// Set by zakoClearwithLevelUp to the sprite whose defeat is still pending; continueButtonClick
    /// runs zakoClear on it and clears the field.
    /// </summary>
    private GameObject levelUpZako;
    /// <summary>
    /// The buttons are hidden so no tap can arrive before continueButtonClick. On success, HP is
    /// refilled to muser_hp, shown on the level-up screen.
    /// </summary>
    private void levelUpDisp(string callback)
    {
        ConnectDialog.Instance.CloseDialog();
        //原因究明のため
        battleButton.SetActive(false);
        nigeruButton.SetActive(false);

        var resultDic = Json.Deserialize(callback) as Dictionary<string, object>;
        if (resultDic != null)
        {
            if (resultDic["error"] == null)
            {
                getLabel.text = string.Empty;
                ClearDisp.SetActive(true);
                continueButton.SetActive(true);

                GameObject.Find("labelImage").GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Images/Stage/103");
                int hp = int.Parse(PlayerPrefs.GetString("muser_hp"));
                PlayerPrefs.SetString("NOW_HP", hp.ToString());
                now_hp = hp;
                now_hp_float = float.Parse(PlayerPrefs.GetString("NOW_HP"));
                max_hp_float = float.Parse(PlayerPrefs.GetString("muser_hp"));
                hpslide.value = now_hp_float / max_hp_float;
            }

            //レベルアップ処理
            IDictionary dataDic = resultDic["data"] as IDictionary;
            if (dataDic != null)
            {
                var muserLevelDic = (IDictionary)dataDic["MUserLevel"];
                if (muserLevelDic != null)
                {
                    // The old target becomes the new lower bound. For example, previous 100 and
                    // next 200 become 200 and 350; with 210 experience, the bar shows (210 - 200)
                    // / 150, about 0.067.
                    PlayerPrefs.SetInt("PREVIOUS_LEVEL_EXP", PlayerPrefs.GetInt("NEXT_LEVEL_EXP"));
                    PlayerPrefs.SetInt("NEXT_LEVEL_EXP", int.Parse(muserLevelDic["max_exp"].ToString()));
                    next_level_exp = PlayerPrefs.GetInt("NEXT_LEVEL_EXP");
                    int nextLevelUpPoint = PlayerPrefs.GetInt("NEXT_LEVEL_UP_POINT");
                    PlayerPrefs.SetInt("NEXT_LEVEL_UP_POINT", nextLevelUpPoint + int.Parse(muserLevelDic["point"].ToString()));
                    statusLabel.text = "ステータスが" + muserLevelDic["point"].ToString() + "追加できます";
                    max_exp_float = float.Parse(PlayerPrefs.GetInt("NEXT_LEVEL_EXP").ToString());
                    min_exp_float = float.Parse(PlayerPrefs.GetInt("PREVIOUS_LEVEL_EXP").ToString());
                    now_exp_float = float.Parse(PlayerPrefs.GetString("muser_exp"));
                    expslide.value = (now_exp_float - min_exp_float) / (max_exp_float - min_exp_float);
                }
            }
        }
    }

    /// <summary>
    /// 戻るボタンイベント
    /// </summary>
    public void backButtonClick(){

        // This leaves for StageList directly, with no setStageResume call as nigeruButtonClick
        // makes.
        Application.LoadLevel ("StageList");
    }

    /// <summary>
    /// 逃げるボタンイベント
    /// </summary>
    public void nigeruButtonClick()
    {
        // Progress is saved before leaving; afterNigeru ignores the response and loads StageList.
        ConnectDialog.Instance.ShowDialog();
        HttpApi.Instance.setStageResume(afterNigeru, m_stage_id, zako_tap_count);
    }

    private void afterNigeru(string callback)
    {
        ConnectDialog.Instance.CloseDialog();

        Application.LoadLevel ("StageList");
    }

    /// <summary>
    /// 次へ進むボタンを押したとき
    /// </summary>

    public void continueButtonClick()
    {
        // Has two paths: after a level-up it finishes the pending sprite, otherwise it clears the
        // rewards and starts a new round.
        this.BarObj.SetActive(true);
        //原因究明のため

        nigeruButton.SetActive (true);
        battleButton.SetActive (true);

        statusLabel.text = string.Empty;

        // Find returns null when the object is inactive, and this check guards that case.
        if (GameObject.Find("labelImage") != null)
        {
            GameObject.Find("labelImage").GetComponent<SpriteRenderer>().sprite = null;
        }

        //LevelUp時の処理
        if (this.levelUpZako != null)
        {
            this.islevelupafter = true;
            // zakoClear waits 0.5 seconds again, then counts the defeat. islevelupafter lets it
            // respawn once every flag is down.
            StartCoroutine(zakoClear(this.levelUpZako));
            this.levelUpZako = null;
            effect1.runtimeAnimatorController = null;
            effect2.runtimeAnimatorController = null;
            effect3.runtimeAnimatorController = null;

            effect1_sprite = null;
            effect2_sprite = null;
            effect3_sprite = null;
            PlayDisp.SetActive (true);
            ClearDisp.SetActive (false);
        } else {

            effect1.runtimeAnimatorController = null;
            effect2.runtimeAnimatorController = null;
            effect3.runtimeAnimatorController = null;

            //Displayセット
            PlayDisp.SetActive (true);
            ClearDisp.SetActive (false);

            //エフェクトクリア
            //ザコ復活
            if (zako1.GetComponent<SpriteRenderer>() == null)
            {
                // Renderers destroyed by zakoClear are added back only where missing, so objects
                // that were never defeated keep theirs.
                zako1.AddComponent<SpriteRenderer>();
            }
            if (zako2.GetComponent<SpriteRenderer>() == null)
            {
                zako2.AddComponent<SpriteRenderer>();
            }
            if (zako3.GetComponent<SpriteRenderer>() == null)
            {
                zako3.AddComponent<SpriteRenderer>();
            }

            //素材クリア
            card.GetComponent<SpriteRenderer>().sprite = null;
            treasure.GetComponent<SpriteRenderer>().sprite = null;

            // The round is requested before the HP check, but Update's own HP test spawns nothing
            // when HP is below consume_hp.
            this.isZakoStart = true;

            //体力が総消費値を下回った場合
            if(now_hp < consume_hp)
            {
                PlayDisp.SetActive(false);
                getLabel.text = string.Empty;
                ClearDisp.SetActive(true);
                GameObject.Find("notHP").GetComponent<UILabel>().text = "体力が無くなりました。";
                continueButton.SetActive(false);
            }
        }

    }

    /// <summary>
    /// ステージが現在プレイ可能な状態か
    /// </summary>
    private bool isStagePlay(){
        // This allows a spawn while appearances are below zako_count, or at any time in
        // forever_mode. For example, with 10 needed and 9 appeared, exactly one more spawn is
        // allowed.
        if(forever_mode){
            return true;
        }
        if (zako_appear_count < zako_count)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// On success with data, this shows the event panel, hides the bar, and stores the event id. If
    /// the data block is missing, play resumes through bossContinueButtonClick, and on an error
    /// nothing happens.
    /// </summary>
    private void afterSetEvent(string callback)
    {
        var resultDic = Json.Deserialize(callback) as Dictionary<string, object>;
        if (resultDic != null)
        {
            if (resultDic["error"] == null)
            {
                IDictionary dataDic = resultDic["data"] as IDictionary;
                if (dataDic != null)
                {
                    //イベント発生フラグ
                    EventDisp.SetActive(true);
                    BarObj.SetActive(false);

                    var tEventQuestDic = (IDictionary)dataDic["TEventQuest"];
                    PlayerPrefs.SetInt("event_quest_flag", 0);
                    PlayerPrefs.SetString("EVENT_ACTIVE", tEventQuestDic["id"].ToString());
                    // Save writes PlayerPrefs to disk at once, so the active event survives a
                    // scene change.
                    PlayerPrefs.Save();
                    //character
                    IDictionary mBossDic = (IDictionary)dataDic["MBoss"];
                    if (mBossDic != null)
                    {
                        int boss_id = int.Parse(mBossDic["id"].ToString());
                        GameObject.Find("boss").GetComponent<SpriteRenderer>().sprite = MBossData.getSpriteForNormalSprite(boss_id);
                        GameObject.Find("bossLabel1").GetComponent<UILabel>().text = mBossDic["name"].ToString() + "を見つけた！";
                    }
                }
                else
                {
                    bossContinueButtonClick();
                }

            }
        }
    }

    public void bossFriendButtonClick()
    {
        ConnectDialog.Instance.ShowDialog();
        // The stored event id tells the server which event the friends are invited to.
        HttpApi.Instance.setEventFriendOK(friendBattleOK, PlayerPrefs.GetString("EVENT_ACTIVE"));
    }

    private void friendBattleOK(string callback)
    {
        ConnectDialog.Instance.CloseDialog();

        var resultDic = Json.Deserialize(callback) as Dictionary<string, object>;
        if (resultDic != null && resultDic["error"] == null)
        {
            DialogManager.Instance.SetLabel("Yes", "No", "閉じる");

            //フレンド数が0より上の場合
            int count = int.Parse(resultDic["data"].ToString());
            if (count > 0) {
                //通常ダイアログ
                DialogManager.Instance.ShowSubmitDialog(
                    "フレンドにボス戦参加への声をかけました。",
                    delegate(bool result) {
                    }
                );
            }else{
                //通常ダイアログ
                DialogManager.Instance.ShowSubmitDialog(
                    "フレンドがいません。フレンド申請をしてフレンドをつくりましょう。",
                    delegate(bool result) {
                    }
                );
            }
        }
    }

    public void battleButtonClick()
    {
        // This moves to the EventBossAppear scene; progress on this stage is not sent first.
        Application.LoadLevel("EventBossAppear");
    }

    public void bossContinueButtonClick()
    {
        //Displayセット
        EventDisp.SetActive(false);
        // After the panel is hidden, play goes through continueButtonClick; levelUpZako is
        // normally null at this point, so the respawn path runs.
        continueButtonClick();
    }

    /// <summary>
    /// 排出されたアイテムがなんなのかを判定する処理
    /// </summary>
    /// <returns>The number.</returns>
    private int itemNumber(){
        // One 0 to 100 roll is compared with the running totals from parameterGet. With thresholds
        // 10, 15, 18 and 20, a roll of 16.4 returns 3, and a roll above 20 returns 99, which
        // zakoStart treats as no item.
        float rnd_f = UnityEngine.Random.Range(0.0f, 100.0f);
        if(rnd_f <= this.stege_item_1_percent){
            return 1;
        }
        if(rnd_f <= this.stege_item_2_percent){
            return 2;
        }
        if(rnd_f <= this.stege_item_3_percent){
            return 3;
        }
        if(rnd_f <= this.stege_item_4_percent){
            return 4;
        }
        return 99;
    }

    //パラメータから持ってくる
    private bool powerdisable = false;
    /// <summary>
    /// These hold cumulative thresholds after parameterGet, not the per-item percentages the server
    /// sends.
    /// </summary>
    private float stege_item_1_percent;
    private float stege_item_2_percent;
    private float stege_item_3_percent;
    private float stege_item_4_percent;

    //ボス戦確率
    private float event_percent;

    //ザコ拡大用
    private float zako1_kakudai = 0.0f;
    /// <summary>
    /// Each offset is added to the base scale of 0.4 in Update and reset to 0 when its sprite
    /// spawns.
    /// </summary>
    private float zako2_kakudai = 0.0f;
    private float zako3_kakudai = 0.0f;

    //レベルアップだった時用
    private bool islevelupafter = false;
}
