/*
 * Runs a turn-based boss battle scene. Awake caches the scene objects by name and asks the server
 * for quest, boss and deck data, and infoGet then fills each party slot's BattleParam, sprite and
 * HP bar. Each accepted press of the fight button alternates between a party attack, where every
 * slot that has a sprite strikes the boss and the damage is summed, and a boss counterattack on
 * one random slot that has a sprite. A slot counts as alive while its SpriteRenderer holds a
 * sprite; CharaClear clears it, and once all six slots are empty the lose flow starts. A win calls
 * the quest-clear API and shows the rewards, while a loss offers a continue that spends the HP in
 * PlayerPrefs "NOW_HP" or, when that is too low, a tousei item through the server.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;
using System.Text;
using MiniJSON;

public class BossBattle : MonoBehaviour {

    private string quest_id;//選択したクエストのid
    private int deck_num;//選択したデッキ番号
    private int consume_hp;//コンティニューした際に消費する体力値

    /// <summary>
    /// The six party slots are leader, thumb1 to thumb4 and friend. Whether a slot's SpriteRenderer
    /// sprite is null decides if it attacks, can be targeted, or counts toward a wipe.
    /// </summary>
    private GameObject boss;
    private GameObject leader;
    private GameObject thumb1;
    private GameObject thumb2;
    private GameObject thumb3;
    private GameObject thumb4;
    private GameObject friend;

    /// <summary>
    /// On the first result, resultMessage is shown by activating it. On later results it is already
    /// active but was moved off screen by m_TweenPositionMove, so it is tweened back to (0,200,0)
    /// instead.
    /// </summary>
    bool firstBattle = true;

    /// <summary>
    /// BattleParam keeps hp as an int and also as hp_float and max_hp_float. The int decides win
    /// and death, and the two floats give the HP bar fraction.
    /// </summary>
    private BattleParam bossParam;
    private BattleParam leaderParam;
    private BattleParam thumb1Param;
    private BattleParam thumb2Param;
    private BattleParam thumb3Param;
    private BattleParam thumb4Param;
    private BattleParam friendParam;

    /// <summary>
    /// These base heights are read in Awake before any tween runs. Update bobs the sprites to 0.05
    /// above or below these values, so the sprites never drift.
    /// </summary>
    private float boss_y;
    private float thumb_y;

    private GameObject resultMessage;
    private GameObject resultWin;
    private GameObject resultLose;

    //デッキカード情報
    private IDictionary tUserCard1;
    /// <summary>
    /// tUserCardN holds the player's copy of a card, which supplies attack and defence. mCardN
    /// holds the card's master record, which supplies the id used for the sprite. Both are kept so
    /// that retryBattleExec can rebuild the party without another request. mCardN stays null for an
    /// empty deck slot.
    /// </summary>
    private IDictionary mCard1;

    private IDictionary tUserCard2;
    private IDictionary mCard2;

    private IDictionary tUserCard3;
    private IDictionary mCard3;

    private IDictionary tUserCard4;
    private IDictionary mCard4;

    //リーダーカード情報
    private IDictionary tUserLeaderCard;
    /// <summary>
    /// The leader pair is read from the top-level "TUserCard" and "MCard" keys of the response
    /// rather than from a numbered key.
    /// </summary>
    private IDictionary mLeaderCard;

    /// <summary>
    /// Reward panel, hidden in Awake and shown only by afterQuestClear.
    /// </summary>
    private GameObject clearObj;

    /// <summary>
    /// Four reward icons, filled in response order by afterQuestClear.
    /// </summary>
    private GameObject[] itemList = new GameObject[4];

    //背景切り替え用
    private Sprite bg1;
    private Sprite bg2;
    /// <summary>
    /// Update swaps this renderer's sprite between bg1 and bg2.
    /// </summary>
    SpriteRenderer bg;

    //ボス演出用
    bool flg = true;

    //HP_Bar
    private GameObject bossSliderObj;
    private GameObject leaderSliderObj;
    private GameObject thumb1SliderObj;
    private GameObject thumb2SliderObj;
    private GameObject thumb3SliderObj;
    private GameObject thumb4SliderObj;
    private GameObject friendSliderObj;

    /// <summary>
    /// Each bar's value is set to hp_float / max_hp_float, for example 750 / 1000 = 0.75.
    /// </summary>
    private UISlider bossSlide;
    private UISlider leaderSlide;
    private UISlider thumb1Slide;
    private UISlider thumb2Slide;
    private UISlider thumb3Slide;
    private UISlider thumb4Slide;
    private UISlider friendSlide;

    /// <summary>
    /// Both buttons are hidden while a result is showing, and retryBattleExec shows them again.
    /// </summary>
    private GameObject tatakauButton;
    private GameObject nigeruButton;

    /// <summary>
    /// When true, the next accepted tap is a party attack. When false, it is a boss counterattack.
    /// Each tap flips the value.
    /// </summary>
    private bool isAttack = true;

    /// <summary>
    /// Turns on the idle bobbing in Update. A tap clears it, and Update sets it again 1.5 s later.
    /// </summary>
    bool shakeFlg = false;
    /// <summary>
    /// Set only after the battle data has been parsed, and cleared on a win. tatakauClick ignores
    /// taps while it is false.
    /// </summary>
    bool battleStart = false;

    /// <summary>
    /// Counts time toward the next bobbing step, which comes every 0.5 s.
    /// </summary>
    float intervalTime = 0f;

    //タップ連打防止
    float tapTime = 0f;

    /// <summary>
    /// Counts time toward the next background swap, which comes every 0.5 s.
    /// </summary>
    float bgChangeTime = 0f;

    /// <summary>
    /// Every object named here must exist and be active when Awake runs. GameObject.Find returns
    /// null otherwise, and the chained GetComponent calls would then throw.
    /// </summary>
    void Awake () {
        bg1 = Resources.Load<Sprite>("Images/Quest/boss_bg");
        bg2 = Resources.Load<Sprite>("Images/Quest/boss_bg2");
        bg = GameObject.Find("boss_bg").GetComponent<SpriteRenderer>();
        quest_id = PlayerPrefs.GetString("PlayQuestId");
        deck_num = PlayerPrefs.GetInt("BossBattleDeck");

        boss = GameObject.Find("boss");
        bossParam = boss.GetComponent<BattleParam>();
        boss_y = boss.transform.position.y;        

        leader = GameObject.Find("leaderthumb");
        leaderParam = leader.GetComponent<BattleParam>();

        thumb1 = GameObject.Find("thumb1");
        thumb1Param = thumb1.GetComponent<BattleParam>();

        thumb2 = GameObject.Find("thumb2");
        thumb2Param = thumb2.GetComponent<BattleParam>();

        thumb3 = GameObject.Find("thumb3");
        thumb3Param = thumb3.GetComponent<BattleParam>();

        thumb4 = GameObject.Find("thumb4");
        thumb4Param = thumb4.GetComponent<BattleParam>();
        
        friend = GameObject.Find("friendthumb");
        friendParam = friend.GetComponent<BattleParam>();
        
        thumb_y = leader.transform.position.y;

        resultMessage = GameObject.Find("ResultMessage");
        resultWin = GameObject.Find("ResultWin");
        resultLose = GameObject.Find("ResultLose");

        // These objects are found first and deactivated afterwards. GameObject.Find does not
        // return inactive objects, so all later code must use these cached references.
        resultWin.SetActive(false);
        resultLose.SetActive(false);
        resultMessage.SetActive(false);

        bossSliderObj = GameObject.Find("BossProgressBar");
        bossSlide = bossSliderObj.GetComponent<UISlider>();

        leaderSliderObj = GameObject.Find("leaderProgressBar");
        leaderSlide = leaderSliderObj.GetComponent<UISlider>();

        thumb1SliderObj = GameObject.Find("thumb1ProgressBar");
        thumb1Slide = thumb1SliderObj.GetComponent<UISlider>();
        // Deck and friend HP bars start hidden, and infoGet shows only the ones whose slot is
        // filled. The leader bar is left visible.
        thumb1SliderObj.SetActive(false);

        thumb2SliderObj = GameObject.Find("thumb2ProgressBar");
        thumb2Slide = thumb2SliderObj.GetComponent<UISlider>();
        thumb2SliderObj.SetActive(false);

        thumb3SliderObj = GameObject.Find("thumb3ProgressBar");
        thumb3Slide = thumb3SliderObj.GetComponent<UISlider>();
        thumb3SliderObj.SetActive(false);

        thumb4SliderObj = GameObject.Find("thumb4ProgressBar");
        thumb4Slide = thumb4SliderObj.GetComponent<UISlider>();
        thumb4SliderObj.SetActive(false);

        friendSliderObj = GameObject.Find("friendProgressBar");
        friendSlide = friendSliderObj.GetComponent<UISlider>();
        friendSliderObj.SetActive(false);

        itemList[0] = GameObject.Find("item1");
        itemList[1] = GameObject.Find("item2");
        itemList[2] = GameObject.Find("item3");
        itemList[3] = GameObject.Find("item4");

        clearObj = GameObject.Find("clearObj");
        clearObj.SetActive(false);

        tatakauButton = GameObject.Find("tatakauButton");
        nigeruButton = GameObject.Find("nigeruButton");

        Sound.Instance.startBossSound();

        // The connecting dialog stays up until infoGet closes it.
        ConnectDialog.Instance.ShowDialog();
        HttpApi.Instance.getInfoBeforeBossBattle(infoGet, quest_id, deck_num);
    }

    /// <summary>
    ///  クエスト消費体力ボスステータス獲得カードステータスの取得
    /// </summary>
    /// <param name="callback">Callback.</param>
    private void infoGet(string callback) {
        // The dialog is closed before parsing, so it also disappears when the response cannot be
        // read. If parsing yields null, no stats are set and battleStart stays false, so the fight
        // button does nothing.
        ConnectDialog.Instance.CloseDialog();
        Dictionary<string, object> list = Json.Deserialize(callback) as Dictionary<string, object>;
        if (list != null) {
            IDictionary data = list["data"] as IDictionary;
        
            if (data != null) {
                //クエスト情報
                IDictionary MQuest = (IDictionary)data["MQuest"];
                if(MQuest != null){
                    // consume_hp is the HP cost of one continue. retryBattle and
                    // retryBattleExecBefore subtract it.
                    consume_hp = int.Parse(MQuest["boss_battle_consume_hp"].ToString());
                }

                //ボス情報
                IDictionary MBoss = (IDictionary)data["MBoss"];
                

                //デッキカード情報
                tUserCard1 = (IDictionary)data["TUserCard1"];
                if (tUserCard1 != null) {
                    mCard1 = (IDictionary)tUserCard1["MCard"];
                }

                tUserCard2 = (IDictionary)data["TUserCard2"];
                if (tUserCard2 != null) {
                    mCard2 = (IDictionary)tUserCard2["MCard"];
                }

                tUserCard3 = (IDictionary)data["TUserCard3"];
                if (tUserCard3 != null) {
                    mCard3 = (IDictionary)tUserCard3["MCard"];
                }

                tUserCard4 = (IDictionary)data["TUserCard4"];
                if (tUserCard4 != null) {
                    mCard4 = (IDictionary)tUserCard4["MCard"];
                }

                //リーダーカード情報
                tUserLeaderCard = (IDictionary)data["TUserCard"];
                mLeaderCard = (IDictionary)data["MCard"];

                if (MBoss != null) {
                    // The boss's hp, hp_float and max_hp_float all start from the same "hp"
                    // string. Only this method sets max_hp_float, so the boss keeps its
                    // remaining-HP fraction through continues.
                    boss.GetComponent<SpriteRenderer>().sprite = MBossData.getSpriteForNormalSprite(int.Parse(MBoss["id"].ToString()));
                    bossParam.attack = int.Parse(MBoss["attack"].ToString());
                    bossParam.hp = int.Parse(MBoss["hp"].ToString());
                    bossParam.hp_float = float.Parse(MBoss["hp"].ToString());
                    bossParam.max_hp_float = float.Parse(MBoss["hp"].ToString());
                }

                if (mLeaderCard != null) {
                    leader.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mLeaderCard["id"].ToString());
                    // Party HP is taken from the card's "defence" value. max_hp_float is set only
                    // here, and retryBattleExec later resets hp_float to this same value.
                    leaderParam.attack = int.Parse(tUserLeaderCard["attack"].ToString());
                    leaderParam.hp = int.Parse(tUserLeaderCard["defence"].ToString());
                    leaderParam.max_hp_float = float.Parse(tUserLeaderCard["defence"].ToString());
                    leaderParam.hp_float = float.Parse(tUserLeaderCard["defence"].ToString());
                }

                if (mCard1 != null) {
                    thumb1.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mCard1["id"].ToString());
                    thumb1Param.attack = int.Parse(tUserCard1["attack"].ToString());
                    thumb1Param.hp = int.Parse(tUserCard1["defence"].ToString());
                    thumb1Param.max_hp_float = float.Parse(tUserCard1["defence"].ToString());
                    thumb1Param.hp_float = float.Parse(tUserCard1["defence"].ToString());
                    thumb1SliderObj.SetActive(true);
                }

                if (mCard2 != null) {
                    thumb2.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mCard2["id"].ToString());
                    thumb2Param.attack = int.Parse(tUserCard2["attack"].ToString());
                    thumb2Param.hp = int.Parse(tUserCard2["defence"].ToString());
                    thumb2Param.max_hp_float = float.Parse(tUserCard2["defence"].ToString());
                    thumb2Param.hp_float = float.Parse(tUserCard2["defence"].ToString());
                    thumb2SliderObj.SetActive(true);
                }

                if (mCard3 != null) {
                    thumb3.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mCard3["id"].ToString());
                    thumb3Param.attack = int.Parse(tUserCard3["attack"].ToString());
                    thumb3Param.hp = int.Parse(tUserCard3["defence"].ToString());
                    // int.Parse results convert implicitly to float, so this slot's defence string
                    // must be an integer.
                    thumb3Param.max_hp_float = int.Parse(tUserCard3["defence"].ToString());
                    thumb3Param.hp_float = int.Parse(tUserCard3["defence"].ToString());
                    thumb3SliderObj.SetActive(true);
                }

                if (mCard4 != null) {
                    thumb4.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mCard4["id"].ToString());
                    thumb4Param.attack = int.Parse(tUserCard4["attack"].ToString());
                    thumb4Param.hp = int.Parse(tUserCard4["defence"].ToString());
                    thumb4Param.max_hp_float = int.Parse(tUserCard4["defence"].ToString());
                    thumb4Param.hp_float = int.Parse(tUserCard4["defence"].ToString());
                    thumb4SliderObj.SetActive(true);
                }

                // The friend card comes from PlayerPrefs rather than the response.
                // PlayerPrefs.GetString returns an empty string for a missing key, and in that
                // case the friend slot keeps no sprite and never joins the battle.
                if (PlayerPrefs.GetString("BossBattleFriendCardId") != string.Empty) {
                    friend.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(PlayerPrefs.GetString("BossBattleFriendCardId"));
                    friendParam.attack = PlayerPrefs.GetInt("BossBattleFriendCardAttack");
                    friendParam.hp = PlayerPrefs.GetInt("BossBattleFriendCardDeffence");
                    friendParam.max_hp_float = PlayerPrefs.GetInt("BossBattleFriendCardDeffence");
                    friendParam.hp_float = PlayerPrefs.GetInt("BossBattleFriendCardDeffence");
                    friendSliderObj.SetActive(true);
                }

                // Bobbing and input are enabled only when the response contained data.
                shakeFlg = true;
                battleStart = true;
            }//data
        }//callback
		
		// This runs outside the null checks, so it applies even when the response could not be
		// read. hpChargeCheck stores the boss's int hp here before going to the shop. The stored
		// value replaces the boss HP set by the server; for example, a saved 350 against a max of
		// 1000 gives a bar value of 0.35.
		if(PlayerPrefs.GetInt("BOSS_BATTLE_SUSPEND_DATA") > 0) {//バトル中断データがあった場合
			bossParam.hp = PlayerPrefs.GetInt("BOSS_BATTLE_SUSPEND_DATA");
            bossParam.hp_float = PlayerPrefs.GetInt("BOSS_BATTLE_SUSPEND_DATA");
            bossSlide.value = bossParam.hp_float / bossParam.max_hp_float;
			// The stored HP is cleared so that it is restored only once.
			PlayerPrefs.SetInt("BOSS_BATTLE_SUSPEND_DATA", 0);
			
            // The battle resumes at the same tousei prompt that was showing when the player left
            // for the shop.
            hpChargeCheck();
		}
    }

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        // If bg starts with a sprite other than bg1, the first swap sets it to bg1, and after that
        // it alternates every 0.5 s.
        bgChangeTime = bgChangeTime + Time.deltaTime;
        if (bgChangeTime >= 0.5f) {
            bgChangeTime = 0f;
            if (bg.sprite == bg1) {
                bg.sprite = bg2;
            } else {
                bg.sprite = bg1;
            }
        }

        // A new move tween is issued every 0.5 s, alternating between +0.05 and -0.05 around the
        // base heights. Each tween is 1 s long.
        if (shakeFlg) {
            intervalTime = intervalTime + Time.deltaTime;
            if (intervalTime >= 0.5f) {
                intervalTime = 0f;
                if (flg) {
                    flg = false;
                    iTween.MoveTo(boss,   iTween.Hash("y", boss_y + 0.05f,   "time", 1f));
                    iTween.MoveTo(leader, iTween.Hash("y", thumb_y + 0.05f,  "time", 1f));
                    iTween.MoveTo(thumb1, iTween.Hash("y", thumb_y + 0.05f,  "time", 1f));
                    iTween.MoveTo(thumb2, iTween.Hash("y", thumb_y + 0.05f,  "time", 1f));
                    iTween.MoveTo(thumb3, iTween.Hash("y", thumb_y + 0.05f,  "time", 1f));
                    iTween.MoveTo(thumb4, iTween.Hash("y", thumb_y + 0.05f,  "time", 1f));
                    iTween.MoveTo(friend, iTween.Hash("y", thumb_y + 0.05f,  "time", 1f));
                } else {
                    flg = true;
                    iTween.MoveTo(boss,   iTween.Hash("y", boss_y - 0.05f,   "time", 1f));
                    iTween.MoveTo(leader, iTween.Hash("y", thumb_y - 0.05f,  "time", 1f));
                    iTween.MoveTo(thumb1, iTween.Hash("y", thumb_y - 0.05f,  "time", 1f));
                    iTween.MoveTo(thumb2, iTween.Hash("y", thumb_y - 0.05f,  "time", 1f));
                    iTween.MoveTo(thumb3, iTween.Hash("y", thumb_y - 0.05f,  "time", 1f));
                    iTween.MoveTo(thumb4, iTween.Hash("y", thumb_y - 0.05f,  "time", 1f));
                    iTween.MoveTo(friend, iTween.Hash("y", thumb_y - 0.05f,  "time", 1f));
                }
            }
        }

        // tapTime grows every frame and is reset only by an accepted tap. So the first tap is
        // accepted only 1.5 s after the scene starts, and bobbing resumes 1.5 s after each tap.
        tapTime = tapTime + Time.deltaTime;
        if (tapTime > 1.5f) {
            shakeFlg = true;
        }
	}

    //戦うボタン押下
    public void tatakauClick () {
        // Taps are ignored for 1.5 s after the previous accepted tap, and at any time while
        // battleStart is false.
        if (tapTime > 1.5f) {
            if (battleStart) {
                tapTime = 0;
                shakeFlg = false;
                // Party attack: the slots that have sprites strike in fixed order (leader, thumb1
                // to thumb4, friend). Each dashes to the boss for 0.2 s and back for 0.2 s,
                // delayed by moveTime so the attacks follow one another. For example, with the
                // leader, thumb1 and friend present, the delays are 0, 0.2 and 0.4, moveTime ends
                // at 0.6, and dmg is the sum of their three attacks.
                if (isAttack) {
                    float moveTime = 0;
                    int dmg = 0;
                    if (leader.GetComponent<SpriteRenderer>().sprite != null) {
                        Vector2 leaderPos = leader.transform.position;
                        iTween.MoveTo(leader, iTween.Hash("x", boss.transform.position.x, "y", boss.transform.position.y, "time", 0.2f));
                        // The return tween is delayed by 0.2 s so it starts as the outward tween
                        // ends. The boss fades to alpha 0 and back within 0.1 s to show the hit.
                        iTween.MoveTo(leader, iTween.Hash("x", leaderPos.x, "y", leaderPos.y, "time", 0.2f, "delay", 0.2f));
                        iTween.FadeTo(boss, iTween.Hash("a", 0, "time", 0.05f));
                        iTween.FadeTo(boss, iTween.Hash("a", 1, "time", 0.05f, "delay", 0.05f));
                        moveTime = moveTime + 0.2f;
                        dmg = dmg + leaderParam.attack;
                    }
                    if (thumb1.GetComponent<SpriteRenderer>().sprite != null) {
                        Vector2 thumb1Pos = thumb1.transform.position;
                        iTween.MoveTo(thumb1, iTween.Hash("x", boss.transform.position.x, "y", boss.transform.position.y, "time", 0.2f, "delay", moveTime));
                        iTween.MoveTo(thumb1, iTween.Hash("x", thumb1Pos.x, "y", thumb1Pos.y, "time", 0.2f, "delay", moveTime + 0.2f));
                        iTween.FadeTo(boss, iTween.Hash("a", 0, "time", 0.05f, "delay", moveTime));
                        iTween.FadeTo(boss, iTween.Hash("a", 1, "time", 0.05f, "delay", moveTime + 0.05f));
                        moveTime = moveTime + 0.2f;
                        dmg = dmg + thumb1Param.attack;
                    }
                    if (thumb2.GetComponent<SpriteRenderer>().sprite != null) {
                        Vector2 thumb2Pos = thumb2.transform.position;
                        iTween.MoveTo(thumb2, iTween.Hash("x", boss.transform.position.x, "y", boss.transform.position.y, "time", 0.2f, "delay", moveTime));
                        iTween.MoveTo(thumb2, iTween.Hash("x", thumb2Pos.x, "y", thumb2Pos.y, "time", 0.2f, "delay", moveTime + 0.2f));
                        iTween.FadeTo(boss, iTween.Hash("a", 0, "time", 0.05f, "delay", moveTime));
                        iTween.FadeTo(boss, iTween.Hash("a", 1, "time", 0.05f, "delay", moveTime + 0.05f));
                        moveTime = moveTime + 0.2f;
                        dmg = dmg + thumb2Param.attack;
                    }
                    if (thumb3.GetComponent<SpriteRenderer>().sprite != null) {
                        Vector2 thumb3Pos = thumb3.transform.position;
                        iTween.MoveTo(thumb3, iTween.Hash("x", boss.transform.position.x, "y", boss.transform.position.y, "time", 0.2f, "delay", moveTime));
                        iTween.MoveTo(thumb3, iTween.Hash("x", thumb3Pos.x, "y", thumb3Pos.y, "time", 0.2f, "delay", moveTime + 0.2f));
                        iTween.FadeTo(boss, iTween.Hash("a", 0, "time", 0.05f, "delay", moveTime));
                        iTween.FadeTo(boss, iTween.Hash("a", 1, "time", 0.05f, "delay", moveTime + 0.05f));
                        moveTime = moveTime + 0.2f;
                        dmg = dmg + thumb3Param.attack;
                    }
                    if (thumb4.GetComponent<SpriteRenderer>().sprite != null) {
                        Vector2 thumb4Pos = thumb4.transform.position;
                        iTween.MoveTo(thumb4, iTween.Hash("x", boss.transform.position.x, "y", boss.transform.position.y, "time", 0.2f, "delay", moveTime));
                        iTween.MoveTo(thumb4, iTween.Hash("x", thumb4Pos.x, "y", thumb4Pos.y, "time", 0.2f, "delay", moveTime + 0.2f));
                        iTween.FadeTo(boss, iTween.Hash("a", 0, "time", 0.05f, "delay", moveTime));
                        iTween.FadeTo(boss, iTween.Hash("a", 1, "time", 0.05f, "delay", moveTime + 0.05f));
                        moveTime = moveTime + 0.2f;
                        dmg = dmg + thumb4Param.attack;
                    }
                    if (friend.GetComponent<SpriteRenderer>().sprite != null) {
                        Vector2 friendPos = friend.transform.position;
                        iTween.MoveTo(friend, iTween.Hash("x", boss.transform.position.x, "y", boss.transform.position.y, "time", 0.2f, "delay", moveTime));
                        iTween.MoveTo(friend, iTween.Hash("x", friendPos.x, "y", friendPos.y, "time", 0.2f, "delay", moveTime + 0.2f));
                        iTween.FadeTo(boss, iTween.Hash("a", 0, "time", 0.05f, "delay", moveTime));
                        iTween.FadeTo(boss, iTween.Hash("a", 1, "time", 0.05f, "delay", moveTime + 0.05f));
                        moveTime = moveTime + 0.2f;
                        dmg = dmg + friendParam.attack;
                    }
                    // The summed damage is applied at once, before the animations finish. For
                    // example, a boss at 1000 hit for 250 drops to 750 and its bar to 0.75. The
                    // int hp can go below zero.
                    bossParam.hp = bossParam.hp - dmg;
                    bossParam.hp_float -= dmg;
                    bossSlide.value = bossParam.hp_float / bossParam.max_hp_float;
                    // On a win, the boss fades out just after the last hit's flicker (moveTime +
                    // 0.05). Clearing battleStart blocks any further taps while resultWinDisp
                    // runs.
                    if (bossParam.hp <= 0) {
                        iTween.FadeTo(boss, iTween.Hash("a", 0, "time", 1.5f, "delay", moveTime + 0.05f));
                        battleStart = false;
                        StartCoroutine(resultWinDisp());
                    }
                    isAttack = false;
                }
                else {
                    // Counterattack: only slots that still have a sprite are candidates. This
                    // includes a slot that is fading out but has not yet been cleared by
                    // CharaClear.
                    List<GameObject> list = new List<GameObject>();
                    if (leader.GetComponent<SpriteRenderer>().sprite != null) {
                        list.Add(leader);
                    }
                    if (thumb1.GetComponent<SpriteRenderer>().sprite != null) {
                        list.Add(thumb1);
                    }
                    if (thumb2.GetComponent<SpriteRenderer>().sprite != null) {
                        list.Add(thumb2);
                    }
                    if (thumb3.GetComponent<SpriteRenderer>().sprite != null) {
                        list.Add(thumb3);
                    }
                    if (thumb4.GetComponent<SpriteRenderer>().sprite != null) {
                        list.Add(thumb4);
                    }
                    if (friend.GetComponent<SpriteRenderer>().sprite != null) {
                        list.Add(friend);
                    }
                    // UnityEngine.Random.Range with int arguments excludes the upper bound, so the
                    // index runs from 0 to list.Count - 1.
                    GameObject moveObj = list[UnityEngine.Random.Range(0,list.Count)];
                    // moveObj is always one of the six slots, so exactly one branch below sets
                    // thumbSlide.
                    UISlider thumbSlide = null;
                    if (moveObj == leader) {
                        thumbSlide = leaderSlide;
                    } 
                    else if (moveObj == thumb1) {
                        thumbSlide = thumb1Slide;
                    } 
                    else if (moveObj == thumb2) {
                        thumbSlide = thumb2Slide;
                    } 
                    else if (moveObj == thumb3) {
                        thumbSlide = thumb3Slide;
                    } 
                    else if (moveObj == thumb4) {
                        thumbSlide = thumb4Slide;
                    } 
                    else if (moveObj == friend) {
                        thumbSlide = friendSlide;
                    }
                    // The boss position is saved first so that the return tween, delayed by 0.2 s,
                    // brings it back to where it started.
                    Vector2 bossPos = boss.transform.position;
                    iTween.MoveTo(boss, iTween.Hash("x", moveObj.transform.position.x, "y", moveObj.transform.position.y, "time", 0.2f));
                    iTween.MoveTo(boss, iTween.Hash("x", bossPos.x, "y", bossPos.y, "time", 0.2f, "delay", 0.2f));
                    // The delays for i = 0 to 4 are -0.1, 0, 0.1, 0.2 and 0.3 s. Each fade-in
                    // follows its fade-out by 0.05 s, which gives a blink on the target.
                    for (int i=0; i<5; i++) {
                        iTween.FadeTo(moveObj, iTween.Hash("a", 0, "time", 0.05f, "delay", 0.1f*(i-1)));
                        iTween.FadeTo(moveObj, iTween.Hash("a", 1, "time", 0.05f, "delay", 0.05f + 0.1f*(i-1)));
                    }
                    // The target takes the boss's full attack. Both the int hp and the bar
                    // fraction drop; for example, 400 of 400 hit for 150 gives 250 and a bar of
                    // 0.625.
                    BattleParam leftParam = moveObj.GetComponent<BattleParam>();
                    leftParam.hp = leftParam.hp - bossParam.attack;
                    if (thumbSlide != null) {
                        leftParam.hp_float -= bossParam.attack;
                        thumbSlide.value = leftParam.hp_float / leftParam.max_hp_float;
                    }
                    // A defeated member fades out over 1 s after a 0.5 s delay. CharaClear nulls
                    // its sprite once the fade has finished, which removes it from later attacks
                    // and target lists.
                    if (leftParam.hp <= 0) {
                        iTween.FadeTo(moveObj, iTween.Hash("a", 0, "time", 1f, "delay", 0.5f));
                        StartCoroutine(CharaClear(moveObj));
                    }
                    isAttack = true;
                }
            }
        }
    }

    //逃げるボタン押下
    public void nigeruClick () {
        // On an OS whose name contains "Windows", the scene changes without asking. Elsewhere,
        // only a confirmed dialog leaves the battle, and a "no" answer keeps the battle running.
        if(!SystemInfo.operatingSystem.Contains("Windows")){
            DialogManager.Instance.SetLabel("はい","いいえ", "OK");
            DialogManager.Instance.ShowSelectDialog("ボスクエストを終了します。よろしいですか？",delegate(bool result) {
            if(result != false){
                    Application.LoadLevel("StageList");
                }
            });
        }else{
            Application.LoadLevel("StageList");
        }        
    }

    //キャラクリアセリフ非表示フェードアウト
    private IEnumerator CharaClear(GameObject obj) {
        // The 1.5 s wait matches the fade started in tatakauClick (0.5 s delay plus 1 s). A null
        // sprite is the marker that every other method reads as "gone".
        yield return new WaitForSeconds(1.5f);
        obj.GetComponent<SpriteRenderer>().sprite = null;
        // Slots that were empty from the start also have null sprites, so they count as defeated
        // here.
        if (leader.GetComponent<SpriteRenderer>().sprite == null &&
            thumb1.GetComponent<SpriteRenderer>().sprite == null&&
            thumb2.GetComponent<SpriteRenderer>().sprite == null&&
            thumb3.GetComponent<SpriteRenderer>().sprite == null&&
            thumb4.GetComponent<SpriteRenderer>().sprite == null&&
            friend.GetComponent<SpriteRenderer>().sprite == null) {//全てのカードが消えたら全滅
            StartCoroutine(resultLoseDisp());
        }            
    }

    /// <summary>
    /// リザルト・勝利表示
    /// </summary>
    private IEnumerator resultWinDisp() {
        // The buttons are hidden before the first yield, so they are already gone in the same
        // frame the win is detected. The 2 s wait covers the boss's 1.5 s fade.
        tatakauButton.SetActive(false);
        nigeruButton.SetActive(false);
        yield return new WaitForSeconds(2f);

        if (firstBattle) {
            firstBattle = false;
            resultWin.SetActive(true);
            resultMessage.SetActive(true);
        }
        else {
            resultWin.SetActive(true);
            TweenPosition.Begin(resultMessage, 1f, new Vector3(0,200,0));
        }

        ConnectDialog.Instance.ShowDialog();
        // The dialog stays up until afterQuestClear closes it.
        HttpApi.Instance.setQuestClear(afterQuestClear, quest_id);
    }

    ///<summary>
    /// クエストクリア後処理
    /// </summary>
    private void afterQuestClear(string callback) {
        // Each element of the data list describes one reward and fills itemList[cnt] in order, so
        // the list must hold at most four entries. When several keys in one TBossItem are
        // non-null, the last matching branch sets the sprite, in the order treasure, card, coin,
        // tousei.
        ConnectDialog.Instance.CloseDialog();
        Dictionary<string, object> list = Json.Deserialize(callback) as Dictionary<string, object>;
        if (list != null) {
            IList data = list["data"] as IList;
            int cnt = 0;
            foreach (IDictionary elm in data) {
                IDictionary TBossItem = (IDictionary)elm["TBossItem"];
                if (TBossItem["treasure_series_id"] != null) {
                    // The treasure icon depends on the series id, the user's muser_zokusei value
                    // and treasure_num. All three must parse where parsing is applied.
                    itemList[cnt].GetComponent<SpriteRenderer>().sprite = TreasureData.getThumbSpriteForNormalSprite(TBossItem["treasure_series_id"].ToString(),int.Parse(PlayerPrefs.GetString("muser_zokusei")),int.Parse(TBossItem["treasure_num"].ToString()));
                }
                if (TBossItem["m_card_id"] != null) {
                    itemList[cnt].GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(TBossItem["m_card_id"].ToString());
                    IDictionary getCard = (IDictionary)elm["MCard"];
                    CardDownload cardDownload = GameObject.Find("CardDownload").GetComponent<CardDownload>();
                    // A "reserv" value of "1" selects downloadCard, and any other value selects
                    // downloadCardForMaterial. Both are given the card's id and image.
                    if (getCard["reserv"].ToString() == "1") {
                        cardDownload.downloadCard(getCard["id"].ToString(), getCard["image"].ToString());
                    } else {
                        cardDownload.downloadCardForMaterial(getCard["id"].ToString(), getCard["image"].ToString());
                    }
                }
                if (TBossItem["coin"] != null) {
                    itemList[cnt].GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Images/Quest/205");
                    // Coin rewards are added to the locally stored string count; for example, a
                    // stored "120" plus a coin value of 30 stores "150". The muser_coin key must
                    // hold an integer string, or int.Parse throws.
                    int coin = int.Parse(PlayerPrefs.GetString("muser_coin"));
                    coin = coin + int.Parse(TBossItem["coin"].ToString());
                    PlayerPrefs.SetString("muser_coin", coin.ToString());
                }
                if (TBossItem["tousei_count"] != null) {
                    itemList[cnt].GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Images/Quest/toseiboy192");
                    // Tousei rewards are added to muser_tousei_count in the same way as coins,
                    // which is the count hpChargeCheck reads later.
                    int tousei = int.Parse(PlayerPrefs.GetString("muser_tousei_count"));
                    tousei = tousei + int.Parse(TBossItem["tousei_count"].ToString());
                    PlayerPrefs.SetString("muser_tousei_count", tousei.ToString());
                }
                cnt++;
            }
        }

        // This runs even when the response could not be read. The party and its HP bars are hidden
        // and the reward panel is shown.
        leader.SetActive(false);
        thumb1.SetActive(false);
        thumb2.SetActive(false);
        thumb3.SetActive(false);
        thumb4.SetActive(false);
        friend.SetActive(false);
        leaderSliderObj.SetActive(false);
        thumb1SliderObj.SetActive(false);
        thumb2SliderObj.SetActive(false);
        thumb3SliderObj.SetActive(false);
        thumb4SliderObj.SetActive(false);
        friendSliderObj.SetActive(false);

        clearObj.SetActive(true);

        PlayerPrefs.SetInt("FROM_STAGE_LIST", 1);
        // NOW_HP is reset from muser_hp, which is the value retryBattle reads when deciding
        // whether a continue can be paid.
        int hp = int.Parse(PlayerPrefs.GetString("muser_hp"));
        PlayerPrefs.SetString("NOW_HP", hp.ToString());
    }

    /// <summary>
    /// リザルト・敗北表示
    /// </summary>
    private IEnumerator resultLoseDisp() {
        // The lose flow follows the same display pattern as resultWinDisp, but waits only 1 s and
        // then moves on to the continue prompt instead of calling the server.
        tatakauButton.SetActive(false);
        nigeruButton.SetActive(false);
        yield return new WaitForSeconds(1f);
        if (firstBattle) {
            firstBattle = false;
            resultLose.SetActive(true);
            resultMessage.SetActive(true);
        }
        else {
            resultLose.SetActive(true);
            TweenPosition.Begin(resultMessage, 1f, new Vector3(0,200,0));
        }
        StartCoroutine( retryBattle() );
    }

    /// <summary>
    /// リトライ実行
    /// </summary>
    private IEnumerator retryBattle() {
        // NOW_HP must hold an integer string. PlayerPrefs.GetString returns an empty string for a
        // missing key, and int.Parse would then throw.
        yield return new WaitForSeconds(3f);
        int now_hp = int.Parse(PlayerPrefs.GetString("NOW_HP"));
        if(!SystemInfo.operatingSystem.Contains("Windows")){
            DialogManager.Instance.SetLabel("はい","いいえ", "OK");
            // The lambda works on a captured copy of NOW_HP. For example, with NOW_HP 30 and
            // consume_hp 10, a "yes" stores 20 and restarts the battle; with NOW_HP 5, it moves on
            // to the tousei prompt instead.
            DialogManager.Instance.ShowSelectDialog("コンティニューしますか？\n\n消費体力:" + consume_hp,delegate(bool result) {
                if(result != false){
                    if(now_hp >= consume_hp) {
                        now_hp = now_hp - consume_hp;
                        PlayerPrefs.SetString("NOW_HP",now_hp.ToString());
                        retryBattleExec();
                    } else {
                        hpChargeCheck();
                    }
                }else{
                    Application.LoadLevel("StageList");
                }
            });
        }else{
            // On a Windows OS there is no prompt, and the continue is paid automatically when HP
            // allows.
            if(now_hp >= consume_hp) {
                now_hp = now_hp - consume_hp;
                PlayerPrefs.SetString("NOW_HP",now_hp.ToString());
                retryBattleExec();
            } else {
                hpChargeCheck();
            }
        }
    }

    //体力不足時の刀精使用確認
    private void hpChargeCheck () {
        // The count is read from PlayerPrefs, where afterQuestClear and retryBattleExecBefore keep
        // it updated. Declining any prompt here leads to StageList.
        int touseiCount = int.Parse(PlayerPrefs.GetString("muser_tousei_count"));
        DialogManager.Instance.SetLabel("はい","いいえ", "OK");
        string insertText = string.Empty;
        if (touseiCount > 0) {
            insertText = "体力が不足しています。\n\n刀精を1個使って\n体力を全回復しますか？\n刀精所持数:" + touseiCount;
        } else {
            insertText = "体力が不足しています。\n\n刀精を1個使って\n体力を全回復しますか？";
        }
        DialogManager.Instance.ShowSelectDialog(insertText,delegate(bool result) {
            if(result != false){
                if (touseiCount > 0) {
                    ConnectDialog.Instance.ShowDialog();
                    // The server is sent the new count (touseiCount - 1), and
                    // retryBattleExecBefore continues the battle once it replies.
                    HttpApi.Instance.updateTouseiCount(retryBattleExecBefore, (touseiCount - 1));
                } else {
                    DialogManager.Instance.ShowSelectDialog("刀精が不足しています。\n\nショップへ移動しますか？",delegate(bool result2) {
                        if(result2 != false){
                            // The boss's current int hp is stored so that infoGet restores it when
                            // the battle scene loads again. A value of 0 or less would not be
                            // restored, because infoGet only acts on values greater than 0.
                            PlayerPrefs.SetInt("BOSS_BATTLE_SUSPEND_DATA", bossParam.hp);
                            string age = PlayerPrefs.GetString("muser_age");
                            // If the muser_age string is empty, the player goes to AgeConfirm
                            // instead of ItemList.
                            if (age != string.Empty) {
                                Application.LoadLevel("ItemList");
                            } else {
                                //年齢確認画面に遷移
                                Application.LoadLevel("AgeConfirm");
                            }
                        } else {
                            Application.LoadLevel("StageList");
                        }
                    });
                }
            } else {
                Application.LoadLevel("StageList");
            }
        });
    }

    /// <summary>
    /// 負け→リトライの挙動
    /// </summary>
    private void retryBattleExec () {
        // Only the leftover HP of the party is reset here. The boss's hp and the max_hp_float
        // values set in infoGet are left as they are, so the boss keeps the damage it has already
        // taken.
        resultLose.SetActive(false);
        tatakauButton.SetActive(true);
        nigeruButton.SetActive(true);
            
        // resultMessage is moved off screen so that the next result can tween it back in.
        m_TweenPositionMove();

        //リーダーカード情報
        if (mLeaderCard != null) {
            // The slot's alpha is set back to 1 instantly, because the death fade left it at 0.
            // The sprite is then restored, which makes the slot count as alive again.
            iTween.FadeTo(leader, iTween.Hash("a", 1, "time", 0f));
            leader.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mLeaderCard["id"].ToString());
            leaderParam.attack = int.Parse(tUserLeaderCard["attack"].ToString());
            leaderParam.hp = int.Parse(tUserLeaderCard["defence"].ToString());
            leaderParam.hp_float = float.Parse(tUserLeaderCard["defence"].ToString());
            // The bar is set straight to 1 because hp_float has just been set equal to the
            // max_hp_float assigned in infoGet.
            leaderSlide.value = 1f;
        }

        if (mCard1 != null) {
            iTween.FadeTo(thumb1, iTween.Hash("a", 1, "time", 0f));
            thumb1.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mCard1["id"].ToString());
            thumb1Param.attack = int.Parse(tUserCard1["attack"].ToString());
            thumb1Param.hp = int.Parse(tUserCard1["defence"].ToString());
            thumb1Param.hp_float = float.Parse(tUserCard1["defence"].ToString());
            thumb1Slide.value = 1f;
        }

        if (mCard2 != null) {
            iTween.FadeTo(thumb2, iTween.Hash("a", 1, "time", 0f));
            thumb2.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mCard2["id"].ToString());
            thumb2Param.attack = int.Parse(tUserCard2["attack"].ToString());
            thumb2Param.hp = int.Parse(tUserCard2["defence"].ToString());
            thumb2Param.hp_float = float.Parse(tUserCard2["defence"].ToString());
            thumb2Slide.value = 1f;
        }

        if (mCard3 != null) {
            iTween.FadeTo(thumb3, iTween.Hash("a", 1, "time", 0f));
            thumb3.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mCard3["id"].ToString());
            thumb3Param.attack = int.Parse(tUserCard3["attack"].ToString());
            thumb3Param.hp = int.Parse(tUserCard3["defence"].ToString());
            thumb3Param.hp_float = float.Parse(tUserCard3["defence"].ToString());
            thumb3Slide.value = 1f;
        }

        if (mCard4 != null) {
            iTween.FadeTo(thumb4, iTween.Hash("a", 1, "time", 0f));
            thumb4.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mCard4["id"].ToString());
            thumb4Param.attack = int.Parse(tUserCard4["attack"].ToString());
            thumb4Param.hp = int.Parse(tUserCard4["defence"].ToString());
            thumb4Param.hp_float = float.Parse(tUserCard4["defence"].ToString());
            thumb4Slide.value = 1f;
        }

        // The friend slot is restored from PlayerPrefs, as in infoGet, so an empty id leaves it
        // out again.
        if (PlayerPrefs.GetString("BossBattleFriendCardId") != string.Empty) {
            iTween.FadeTo(friend, iTween.Hash("a", 1, "time", 0f));
            friend.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(PlayerPrefs.GetString("BossBattleFriendCardId"));
            friendParam.attack = PlayerPrefs.GetInt("BossBattleFriendCardAttack");
            friendParam.hp = PlayerPrefs.GetInt("BossBattleFriendCardDeffence");
            friendParam.hp_float = PlayerPrefs.GetInt("BossBattleFriendCardDeffence");
            friendSlide.value = 1f;
        }
            
        shakeFlg = true;
        battleStart = true;

        // The party always strikes first after a continue.
        isAttack = true;
    }

    // コンティニュー前の刀精情報取得
    private void retryBattleExecBefore(string callback) {
        ConnectDialog.Instance.CloseDialog();
        Dictionary<string, object> list = Json.Deserialize(callback) as Dictionary<string, object>;
		// A reply counts as successful only when it parses and its "error" entry is null.
		if( list != null && list["error"] == null ) {
            IDictionary data = list["data"] as IDictionary;
            IDictionary MUser = (IDictionary)data["MUser"];
			string touseiCount = MUser["tousei_count"].ToString();
			PlayerPrefs.SetString("muser_tousei_count", touseiCount);

			// HP is treated as fully restored to muser_hp and then charged for the continue. For
			// example, muser_hp 50 with consume_hp 10 stores 40 in NOW_HP.
			int hp = int.Parse( PlayerPrefs.GetString("muser_hp") );
			hp = hp - consume_hp;
			PlayerPrefs.SetString("NOW_HP", hp.ToString() );

            //コンティニュー実行
            retryBattleExec();
		} else {
            DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
            // On failure the dialog leads back to hpChargeCheck, so the player gets the same
            // tousei prompt again.
            DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。\nもう一度お試しください。", delegate(bool result) {
                hpChargeCheck();
            });
		}
    }

    private void m_TweenPositionMove() {
        // from, to and the current value are all set to (0,4000,0), and a 0.5 s tween is started
        // to that same point. resultMessage ends off screen, and the later results bring it back
        // with TweenPosition.Begin.
        TweenPosition tp = resultMessage.GetComponent<TweenPosition>();
        tp.from = new Vector3(0,4000,0);
        tp.to = new Vector3(0,200,0);
        tp.value = new Vector3(0,4000,0);
        TweenPosition.Begin(resultMessage, 0.5f, new Vector3(0,4000,0));
    }

    /// <summary>
    /// 次へボタン押下
    /// </summary>
    public void nextClick() {
        // Loads the "Quest" scene from the reward panel shown after a win.
        Application.LoadLevel("Quest");
    }

}
