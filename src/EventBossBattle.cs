/*
 * Runs one event boss battle scene: it loads the party and boss state from the server, lets the
 * player and the boss take turns attacking, and then shows a win, loss or time-limit result. Awake
 * finds the scene objects and starts two requests whose callbacks, infoGet and friendListGet, can
 * arrive in either order; closedialog closes the wait dialog only after both have run. Each tap of
 * the attack button alternates between a party attack, whose summed damage goes to the server, and
 * a boss attack, resolved locally on one random member. Boss HP comes only from server replies,
 * and a boss HP of zero or less starts the win chain (Update, resultWinDisp, afterQuestClear,
 * resultWinDisp1/2). Party members count as alive while their SpriteRenderer has a sprite; when
 * all five lose it, the loss and continue chain starts (resultLoseDisp, retryBattle,
 * hpChargeCheck, retryBattleExec).
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Object = UnityEngine.Object;

/// <summary>
/// Most of the state is plain fields shared by Update, button handlers, HTTP callbacks and
/// coroutines, so the order in which these set and clear the flags decides which phase the scene is
/// in.
/// </summary>
public class EventBossBattle : MonoBehaviour
{
	/// <summary>
	/// バトルの勝利状態。
	/// </summary>
	private volatile bool isWin;

	// ボススライド
	private GameObject bossSliderObj;
	// リーダーカードスライド
	private GameObject leaderSliderObj;
	// 刀娘スライド
	private GameObject thumb1SliderObj;
	private GameObject thumb2SliderObj;
	private GameObject thumb3SliderObj;
	private GameObject thumb4SliderObj;
	// 応援スライド
	private GameObject friendSliderObj;

	// ボススライド
	private UISlider bossSlide;
	// リーダーカードスライド
	private UISlider leaderSlide;
	// 刀娘スライド
	private UISlider thumb1Slide;
	private UISlider thumb2Slide;
	private UISlider thumb3Slide;
	private UISlider thumb4Slide;
	// 応援スライド
	private UISlider friendSlide;

	/// <summary>
	/// 情報取得済みのフラグ。
	/// </summary>
	private bool infoOk = false;
	/// <summary>
	/// 応援データ取得済みのフラグ。
	/// </summary>
	private bool friendInfoOk = false;
	/// <summary>
	/// 初回撃破済みのフラグ。
	/// </summary>
	private bool alreadyWin = false;
	/// <summary>
	/// Guard for the win sequence: isWin stays true once set, so without this flag Update would
	/// start the fade and result coroutines again on every frame.
	/// </summary>
	private bool isWon;

	// アイテム取得欄
	private GameObject[] itemList = new GameObject[3];

	// 対戦ボタン
	private GameObject tatakauButton;
	// 逃げるボタン
	private GameObject nigeruButton;

	// カード取得
	private GameObject getCard;
	private GameObject getCardImg;
	private GameObject getCardLabel;
	private GameObject getCardMsg;
	private GameObject getCardComment;

	/// <summary>
	/// 手前に出たボス応援団
	/// </summary>
	private List<Object> friendList = new List<Object>();
	/// <summary>
	/// ボスと味方、応援団を揺らすかどうかのフラグ。
	/// </summary>
	private bool shakeFlg = false;
	/// <summary>
	/// Gates tatakauClick. It is set once battle data has loaded or a continue has run, and it is
	/// cleared on win, on total party loss and when time runs out.
	/// </summary>
	private bool battleStart = false;
	/// <summary>
	/// Direction of the next shake step: true sends the targets 0.05 up, false sends them 0.05
	/// down, and it flips each time a step is issued.
	/// </summary>
	private bool flg = true;
	/// <summary>
	/// 味方の攻撃か敵の攻撃かのフラグ。isAttack = true:味方の攻撃
	/// </summary>
	private bool isAttack = true;

	// 敵ボス、リーダー、サポートメンバー4名のモジュール
	private GameObject boss;
	private GameObject leader;
	private GameObject thumb1;
	private GameObject thumb2;
	private GameObject thumb3;
	private GameObject thumb4;

	private BattleParam bossParam;
	private BattleParam leaderParam;
	private BattleParam thumb1Param;
	private BattleParam thumb2Param;
	private BattleParam thumb3Param;
	private BattleParam thumb4Param;

	/// <summary>
	/// Rest heights read in Awake; the shake tweens oscillate around these values, and all five
	/// party slots share the leader's height.
	/// </summary>
	private float boss_y;
	private float thumb_y;
	private float intervalTime = 0f;
	/// <summary>
	/// Seconds since the last accepted attack tap. Both the tap cooldown and the restart of the
	/// shake use the same 1.5 s threshold, so a new attack cannot start while the previous motion
	/// is still active.
	/// </summary>
	private float tapTime = 0f;
	private float friendMoveTime = 0f;
	private float bgChangeTime = 0f;
	
	private GameObject resultMessage;
	private GameObject resultWin;
	private GameObject resultLose;

	/// <summary>
	/// The raw card records from infoGet are kept so that retryBattleExec can restore every
	/// member's attack and HP on a continue without another request.
	/// </summary>
	private IDictionary tUserCard1;
	private IDictionary mCard1;
	private IDictionary tUserCard2;
	private IDictionary mCard2;
	private IDictionary tUserCard3;
	private IDictionary mCard3;
	private IDictionary tUserCard4;
	private IDictionary mCard4;
	private IDictionary tUserLeaderCard;
	private IDictionary mLeaderCard;
	
	// イベント情報
	private string event_id;
	// イベントクエスト情報
	private string m_event_quest_id;
	// 決定デッキ
	private int deck_num;
	// コンティニュー時消費体力
	private int consume_hp;
	
	//クリアオブジェクト
	private GameObject clearObj;
	//マイページボタンオブジェクト
	private GameObject myPageObj;
	
	//報酬画面
	private GameObject itemgroup;
	
	//タイム
	private DateTime created;
	/// <summary>
	/// server_time starts as the server's clock in the battle reply and is advanced each frame by
	/// the local elapsed time measured from local_start_time, so the countdown follows server time
	/// without polling.
	/// </summary>
	private DateTime server_time;
	private DateTime local_start_time;
	private TimeSpan enable_timespan;
	private UILabel timeLabel;
	private bool timerStart = false;
	/// <summary>
	/// The first result shown only activates the message; later results tween it back into view,
	/// because m_TweenPositionMove moved it off screen on retry.
	/// </summary>
	private bool firstBattle = true;
	
	//背景
	private Sprite bg1;
	private Sprite bg2;
	private SpriteRenderer bg;
	
	void Awake() {
		// Must run before the friend list reply arrives, because friendAdd takes its positions
		// from the list this fills.
		vectorListGenerate();
		// 背景変更用に画像を読み込んでおく。
		bg1 = Resources.Load<Sprite>("Images/Quest/boss_bg");
		bg2 = Resources.Load<Sprite>("Images/Quest/boss_bg2");
		// Both background sprites are loaded once here so that Update only swaps references when
		// it alternates them.
		bg = GameObject.Find("boss_bg").GetComponent<SpriteRenderer>();

		//event_idを入手
		event_id = PlayerPrefs.GetString("EVENT_ACTIVE");
		//決定デッキを入手
		deck_num = PlayerPrefs.GetInt("BossBattleDeck");
		//ボスを入手。スライダ0初期化
		boss = GameObject.Find("boss");
		// The boss's starting height is stored before any shake tween moves it.
		bossParam = boss.GetComponent<BattleParam>();
		boss_y = boss.transform.position.y;
		//リーダーを入手。スライダ0初期化
		leader = GameObject.Find("leaderthumb");
		leaderParam = leader.GetComponent<BattleParam>();
		//刀娘１を入手。
		thumb1 = GameObject.Find("thumb1");
		thumb1Param = thumb1.GetComponent<BattleParam>();
		//刀娘２を入手。
		thumb2 = GameObject.Find("thumb2");
		thumb2Param = thumb2.GetComponent<BattleParam>();
		//刀娘３を入手。
		thumb3 = GameObject.Find("thumb3");
		thumb3Param = thumb3.GetComponent<BattleParam>();
		//刀娘４を入手。
		thumb4 = GameObject.Find("thumb4");
		thumb4Param = thumb4.GetComponent<BattleParam>();
		// The leader's height doubles as the rest height for all four support slots.
		thumb_y = leader.transform.position.y;
		
		resultMessage = GameObject.Find("ResultMessage");
		resultWin = GameObject.Find("ResultWin");
		resultLose = GameObject.Find("ResultLose");
		
		// The objects are found first and only then deactivated, because GameObject.Find does not
		// return inactive objects; finding them after deactivation would give null.
		resultWin.SetActive(false);
		resultLose.SetActive(false);
		resultMessage.SetActive(false);
		
		//バーオブジェクトを入手
		bossSliderObj = GameObject.Find("BossProgressBar");
		bossSlide = bossSliderObj.GetComponent<UISlider>();
		leaderSliderObj = GameObject.Find("leaderProgressBar");
		leaderSlide = leaderSliderObj.GetComponent<UISlider>();
		thumb1SliderObj = GameObject.Find("thumb1ProgressBar");
		thumb1Slide = thumb1SliderObj.GetComponent<UISlider>();
		// Each support HP bar is hidden until infoGet finds a card for that slot; the leader and
		// boss bars stay visible.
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
		
		// アイテムフィールド
		itemList[0] = GameObject.Find("item1");
		itemList[1] = GameObject.Find("item2");
		itemList[2] = GameObject.Find("item3");
		
		//報酬を入手
		itemgroup = GameObject.Find("itemgroup");
		itemgroup.SetActive(false);
		
		// クリアオブジェクトを入手
		clearObj = GameObject.Find("clearObj");
		clearObj.SetActive(false);
		
		// マイページボタンオブジェクトを入手
		myPageObj = GameObject.Find("myPageObj");
		myPageObj.SetActive(false);
		
		// タイム
		timeLabel = GameObject.Find("timeLabel").GetComponent<UILabel>();
		
		// 対戦ボタン
		tatakauButton = GameObject.Find("tatakauButton");
		
		// 逃げるボタン
		nigeruButton = GameObject.Find("nigeruButton");
		
		// card
		getCard = GameObject.Find("getCard");
		getCardImg = GameObject.Find("getCardImg");
		getCardLabel = GameObject.Find("getCardLabel");
		getCardMsg = GameObject.Find("getCardMsg");
		getCardComment = GameObject.Find("getCardComment");
		getCard.SetActive(false);
		
		// シーンの開始をコール
		Sound.Instance.startEventSound();
		
		// The dialog stays up until both replies below have arrived; see closedialog.
		ConnectDialog.Instance.ShowDialog();
		
		// API接続
		// ボス戦前情報取得
		HttpApi.Instance.getInfoBeforeEventBossBattle(infoGet, event_id, deck_num);
		HttpApi.Instance.getEventFriendList(friendListGet, event_id);
	}

	/// <summary>
	/// ボス戦前情報取得</summary>
	/// <param name="callback">
	/// A <see cref="System.String"/></param>
	private void infoGet(string callback) {
		var jsonParsed = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if (jsonParsed != null) {
			var data = jsonParsed["data"] as IDictionary;
			if (data != null) {
				// The master quest record supplies the boss's base stats, and the per-user record,
				// if present, supplies its current HP and the timer start.
				IDictionary mEQ = (IDictionary)data["MEventQuest"];
				IDictionary tEQ = (IDictionary)data["TEventQuest"];
				// ここであえてデータを分けるのは、リトライ時に再度読み込みが必要になるから
				tUserCard1 = (IDictionary)data["TUserCard1"];
				if(tUserCard1!=null){
					mCard1 = (IDictionary)tUserCard1["MCard"];
				}
				tUserCard2 = (IDictionary)data["TUserCard2"];
				if(tUserCard2!=null){
					mCard2 = (IDictionary)tUserCard2["MCard"];
				}
				tUserCard3 = (IDictionary)data["TUserCard3"];
				if(tUserCard3!=null){
					mCard3 = (IDictionary)tUserCard3["MCard"];
				}
				tUserCard4 = (IDictionary)data["TUserCard4"];
				if(tUserCard4!=null){
					mCard4 = (IDictionary)tUserCard4["MCard"];
				}
				tUserLeaderCard = (IDictionary)data["TUserCard"];
				mLeaderCard = (IDictionary)data["MCard"];

				if (mEQ != null) {
					// Kept so that afterQuestClear can request the clear bonus for this quest.
					m_event_quest_id = mEQ["id"].ToString();
					
					boss.GetComponent<SpriteRenderer>().sprite = MBossData.getSpriteForNormalSprite(int.Parse(mEQ["m_boss_id"].ToString()));
					bossParam.attack = int.Parse(mEQ["attack"].ToString());
					bossParam.hp = int.Parse(mEQ["hp"].ToString());
					consume_hp = int.Parse(mEQ["consume_hp"].ToString());
					
					bossParam.hp_float = float.Parse(mEQ["hp"].ToString());
					// Max HP always comes from the master record, so the bar ratio stays relative
					// to full HP even after tEQ overwrites the current HP.
					bossParam.max_hp_float = float.Parse(mEQ["hp"].ToString());
					
					if (tEQ != null) {
						bossParam.hp = int.Parse(tEQ["hp"].ToString());
						bossParam.hp_float = float.Parse(tEQ["hp"].ToString());
						
						// For example, with a max HP of 1000 and a stored HP of 400, the boss bar
						// starts at 0.4.
						bossSlide.value = bossParam.hp_float / bossParam.max_hp_float;
						
						created = DateTime.Parse(tEQ["created"].ToString());
						server_time = DateTime.Parse(tEQ["server_time"].ToString());
						// Marks the local moment that corresponds to server_time, so Update can
						// add the local elapsed time to it.
						local_start_time = DateTime.Now;
						timeLabelDisp();
						timerStart = true;
						
						// The boss has already been defeated, so closedialog will leave for
						// EventBossEnd instead of starting a fight.
						if (bossParam.hp <= 0) {
							alreadyWin = true;
						}
					}
				}
				
				// リーダー取得
				if (mLeaderCard != null) {
					leader.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mLeaderCard["id"].ToString());
					leaderParam.attack = int.Parse(tUserLeaderCard["attack"].ToString());
					leaderParam.hp = int.Parse(tUserLeaderCard["defence"].ToString());
				
					leaderParam.max_hp_float = float.Parse(tUserLeaderCard["defence"].ToString());
					leaderParam.hp_float = float.Parse(tUserLeaderCard["defence"].ToString());
				}
				
				// 刀娘1
				if (mCard1 != null) {
					thumb1.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mCard1["id"].ToString());
					thumb1Param.attack = int.Parse(tUserCard1["attack"].ToString());
					thumb1Param.hp = int.Parse(tUserCard1["defence"].ToString());
				
					thumb1Param.max_hp_float = float.Parse(tUserCard1["defence"].ToString());
					thumb1Param.hp_float = float.Parse(tUserCard1["defence"].ToString());;

					// The bar is shown only for a slot that has a card; with no card the sprite
					// stays as the scene set it.
					thumb1SliderObj.SetActive(true);
				}
				
				// 刀娘2
				if (mCard2 != null) {
					thumb2.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mCard2["id"].ToString());
					thumb2Param.attack = int.Parse(tUserCard2["attack"].ToString());
					thumb2Param.hp = int.Parse(tUserCard2["defence"].ToString());
				
					thumb2Param.max_hp_float = float.Parse(tUserCard2["defence"].ToString());
					thumb2Param.hp_float = float.Parse(tUserCard2["defence"].ToString());
		
					thumb2SliderObj.SetActive(true);
				}
				
				// 刀娘3
				if (mCard3 != null) {
					thumb3.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mCard3["id"].ToString());
					thumb3Param.attack = int.Parse(tUserCard3["attack"].ToString());
					thumb3Param.hp = int.Parse(tUserCard3["defence"].ToString());
				
					thumb3Param.max_hp_float = int.Parse(tUserCard3["defence"].ToString());
					thumb3Param.hp_float = int.Parse(tUserCard3["defence"].ToString());
					thumb3SliderObj.SetActive(true);
				}
				
				// 刀娘4
				if (mCard4 != null) {
					thumb4.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mCard4["id"].ToString());
					thumb4Param.attack = int.Parse(tUserCard4["attack"].ToString());
					thumb4Param.hp = int.Parse(tUserCard4["defence"].ToString());
				
					thumb4Param.max_hp_float = int.Parse(tUserCard4["defence"].ToString());
					thumb4Param.hp_float = int.Parse(tUserCard4["defence"].ToString());
					thumb4SliderObj.SetActive(true);
				}
				
				// The battle becomes playable only when the data block parsed. If parsing failed,
				// the scene shows but tatakauClick does nothing.
				shakeFlg = true;
				battleStart = true;
			}
		}
		// This is set even when the reply did not parse, so that the wait dialog can still close.
		infoOk = true;
		closedialog();
	}

	/// <summary>
	/// ダイアログを閉じます
	/// </summary>
	private void closedialog(){
		// Runs from both callbacks; only the second one to arrive passes this check, which makes
		// the outcome independent of reply order.
		if (infoOk && friendInfoOk) {
			ConnectDialog.Instance.CloseDialog();
			if (alreadyWin) {
				Application.LoadLevel("EventBossEnd");
			}
		}
	}

	/// <summary>
	/// 応援団情報取得。
	/// 取得したカードから応援団が作成される。
	/// </summary>
	private void friendListGet(string callback) {
		// Marked and closed before parsing, so the dialog closes even if this reply is malformed.
		friendInfoOk = true;
		closedialog();
		var jsonParsed = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if (jsonParsed != null) {
			var data = jsonParsed["data"] as IList;
			// Each entry's MCard id becomes one instantiated supporter thumbnail, kept in
			// friendList for the shake and attack animations.
			foreach (IDictionary entry in data) {
				IDictionary d = (IDictionary)entry["MCard"];
				if (d["id"] != null) {
					friendList.Add(friendAdd(d["id"].ToString()));
				}
				// vectorListGenerate provides 14 slots (8 on the outer columns and 6 on the inner
				// ones), so reading stops once the 14th supporter has taken the last free slot.
				if (friendLocationList.Count <= 0) {
					return;
				}
			}
		}
	}

	void Start() {
	}
	
	void Update() {
		//タイム
		if (timerStart) {
			// The wall-clock time since the last frame is added to server_time, then
			// local_start_time moves forward, so each interval is counted once.
			DateTime nowTime = DateTime.Now;
			TimeSpan elapsed = nowTime - local_start_time;
			local_start_time = nowTime;
			server_time += elapsed;
			timeLabelDisp();
		}
		// 背景変更タイマー
		bgChangeTime += Time.deltaTime;
		// Alternates between the two background sprites every 0.5 s, counted from when the timer
		// resets.
		if (bgChangeTime >= 0.5f) {
			bgChangeTime = 0f;
			if (bg.sprite == bg1) {
				bg.sprite = bg2;
			} else {
				bg.sprite = bg1;
			}
		}
		// Every 0.5 s a 1 s tween is issued toward alternate ends, so each tween is replaced
		// halfway through and the motion never settles.
		if (shakeFlg) {
			intervalTime += Time.deltaTime;
			if (intervalTime >= 0.5f) {
				intervalTime = 0;
				if (flg) {
					flg = false;
					iTween.MoveTo(boss, iTween.Hash("y", boss_y + 0.05f, "time", 1));
					iTween.MoveTo(leader, iTween.Hash("y", thumb_y + 0.05f, "time", 1));
					iTween.MoveTo(thumb1, iTween.Hash("y", thumb_y + 0.05f, "time", 1));
					iTween.MoveTo(thumb2, iTween.Hash("y", thumb_y + 0.05f, "time", 1));
					iTween.MoveTo(thumb3, iTween.Hash("y", thumb_y + 0.05f, "time", 1));
					iTween.MoveTo(thumb4, iTween.Hash("y", thumb_y + 0.05f, "time", 1));
					foreach (Object friend in friendList) {
						GameObject obj = (GameObject)friend;
						// Each supporter rests at its own EventFriendThumb.y, which friendAdd
						// recorded when it placed that supporter.
						iTween.MoveTo(obj, iTween.Hash("y", (obj.GetComponent<EventFriendThumb>().y + 0.05f), "time", 1));
					}
				} else {
					flg = true;
					iTween.MoveTo(boss, iTween.Hash("y", boss_y - 0.05f, "time", 1));
					iTween.MoveTo(leader, iTween.Hash("y", thumb_y - 0.05f, "time", 1));
					iTween.MoveTo(thumb1, iTween.Hash("y", thumb_y - 0.05f, "time", 1));
					iTween.MoveTo(thumb2, iTween.Hash("y", thumb_y - 0.05f, "time", 1));
					iTween.MoveTo(thumb3, iTween.Hash("y", thumb_y - 0.05f, "time", 1));
					iTween.MoveTo(thumb4, iTween.Hash("y", thumb_y - 0.05f, "time", 1));
					foreach (Object friend in friendList) {
						GameObject obj = (GameObject)friend;
						iTween.MoveTo(obj, iTween.Hash("y", (obj.GetComponent<EventFriendThumb>().y - 0.05f), "time", 1));
					}
				}
			}
		}
		
		// isWin is set in afterSetDamage; this is where the win sequence starts, at most once.
		if (isWin && !isWon) {
			isWon = true;
			StartCoroutine(bossFadeOut());
			StartCoroutine(resultWinDisp());
		}
		// The shake pauses for 1.5 s after each attack tap so that the attack tweens are not
		// overridden by shake tweens.
		tapTime += Time.deltaTime;
		if (tapTime > 1.5f) {
			shakeFlg = true;
		}
	}

	// 対戦するボタン
	public void tatakauClick() {
		// Taps are ignored until 1.5 s have passed since the last accepted one.
		if (tapTime > 1.5f) {
			if (battleStart) {
				//モーションの始点
				tapTime = 0f;
				shakeFlg = false;
				
				
				if (isAttack) {
					//味方の攻撃
					float moveTime = 0f;
					int shootDmage = 0;
					
					// A member takes part only while its sprite is non-null; CharaClear clears the
					// sprite of a member who has fallen.
					if (leader.GetComponent<SpriteRenderer>().sprite != null) {
						Vector2 leaderPosition = leader.transform.position;
						iTween.MoveTo(leader, iTween.Hash("x", boss.transform.position.x, "y", boss.transform.position.y, "time", 0.2f));
						iTween.MoveTo(leader, iTween.Hash("x", leaderPosition.x, "y", leaderPosition.y, "time", 0.2f, "delay", 0.2f));
						iTween.FadeTo(boss, iTween.Hash("a", 0, "time", 0.05f));
						iTween.FadeTo(boss, iTween.Hash("a", 1, "time", 0.05f, "delay", 0.05f));
						moveTime += 0.2f;
						shootDmage += leaderParam.attack;
					}
					if (thumb1.GetComponent<SpriteRenderer>().sprite != null) {
						Vector2 thumb1Position = thumb1.transform.position;
						// Each attacker starts at the running moveTime delay. For example, with
						// the leader, thumb1 and thumb3 present, the dashes start at 0, 0.2 and
						// 0.4 s, and the damage is the sum of those three attack values.
						iTween.MoveTo(thumb1, iTween.Hash("x", boss.transform.position.x, "y", boss.transform.position.y, "time", 0.2f, "delay", moveTime));
						iTween.MoveTo(thumb1, iTween.Hash("x", thumb1Position.x, "y", thumb1Position.y, "time", 0.2f, "delay", moveTime + 0.2f));
						iTween.FadeTo(boss, iTween.Hash("a", 0, "time", 0.05f, "delay", moveTime));
						iTween.FadeTo(boss, iTween.Hash("a", 1, "time", 0.05f, "delay", moveTime + 0.05f));
						moveTime += 0.2f;
						shootDmage += thumb1Param.attack;
					}
					if (thumb2.GetComponent<SpriteRenderer>().sprite != null) {
						Vector2 thumb2Position = thumb2.transform.position;
						iTween.MoveTo(thumb2, iTween.Hash("x", boss.transform.position.x, "y", boss.transform.position.y, "time", 0.2f, "delay", moveTime));
						iTween.MoveTo(thumb2, iTween.Hash("x", thumb2Position.x, "y", thumb2Position.y, "time", 0.2f, "delay", moveTime + 0.2f));
						iTween.FadeTo(boss, iTween.Hash("a", 0, "time", 0.05f, "delay", moveTime));
						iTween.FadeTo(boss, iTween.Hash("a", 1, "time", 0.05f, "delay", moveTime + 0.05f));
						moveTime += 0.2f;
						shootDmage += thumb2Param.attack;
					}
					if (thumb3.GetComponent<SpriteRenderer>().sprite != null) {
						Vector2 thumb3Position = thumb3.transform.position;
						iTween.MoveTo(thumb3, iTween.Hash("x", boss.transform.position.x, "y", boss.transform.position.y, "time", 0.2f, "delay", moveTime));
						iTween.MoveTo(thumb3, iTween.Hash("x", thumb3Position.x, "y", thumb3Position.y, "time", 0.2f, "delay", moveTime + 0.2f));
						iTween.FadeTo(boss, iTween.Hash("a", 0, "time", 0.05f, "delay", moveTime));
						iTween.FadeTo(boss, iTween.Hash("a", 1, "time", 0.05f, "delay", moveTime + 0.05f));
						moveTime += 0.2f;
						shootDmage += thumb3Param.attack;
					}
					if (thumb4.GetComponent<SpriteRenderer>().sprite != null) {
						Vector2 thumb4Position = thumb4.transform.position;
						iTween.MoveTo(thumb4, iTween.Hash("x", boss.transform.position.x, "y", boss.transform.position.y, "time", 0.2f, "delay", moveTime));
						iTween.MoveTo(thumb4, iTween.Hash("x", thumb4Position.x, "y", thumb4Position.y, "time", 0.2f, "delay", moveTime + 0.2f));
						iTween.FadeTo(boss, iTween.Hash("a", 0, "time", 0.05f, "delay", moveTime));
						iTween.FadeTo(boss, iTween.Hash("a", 1, "time", 0.05f, "delay", moveTime + 0.05f));
						moveTime += 0.2f;
						shootDmage += thumb4Param.attack;
					}
					// The turn flips as soon as the attack is sent; the next accepted tap will be
					// the boss's attack.
					isAttack = false;
					// ダメージをサーバに更新
					ConnectDialog.Instance.ShowDialog();
					// Only the summed damage is sent. The boss's new HP, and any win, come from
					// the server's reply in afterSetDamage.
					HttpApi.Instance.setEventBossDamage(afterSetDamage, event_id, shootDmage);
					
					// Supporters charge after the last party member, at the final moveTime, and
					// add no damage.
					foreach (Object friend in friendList) {
						GameObject obj = (GameObject)friend;
						Vector2 v = obj.transform.position;
						iTween.MoveTo(obj, iTween.Hash("x", boss.transform.position.x, "y", boss.transform.position.y, "time", 0.2f, "delay", moveTime));
						iTween.MoveTo(obj, iTween.Hash("x", v.x, "y", v.y, "time", 0.2f, "delay", moveTime + 0.2f));
					}
				} else {
					// Only the members still alive can be targeted.
					List<GameObject> thumbs = new List<GameObject>();
					
					if (leader.GetComponent<SpriteRenderer>().sprite != null) {
						thumbs.Add(leader);
					}
					if (thumb1.GetComponent<SpriteRenderer>().sprite != null) {
						thumbs.Add(thumb1);
					}
					if (thumb2.GetComponent<SpriteRenderer>().sprite != null) {
						thumbs.Add(thumb2);
					}
					if (thumb3.GetComponent<SpriteRenderer>().sprite != null) {
						thumbs.Add(thumb3);
					}
					if (thumb4.GetComponent<SpriteRenderer>().sprite != null) {
						thumbs.Add(thumb4);
					}
					// ランダムで攻撃
					GameObject selectedObj = thumbs[UnityEngine.Random.Range(0, thumbs.Count)];
					UISlider thumbSlide = null;
					if (selectedObj == leader) {
						thumbSlide = leaderSlide;
					} else if (selectedObj == thumb1) {
						thumbSlide = thumb1Slide;
					} else if (selectedObj == thumb2) {
						thumbSlide = thumb2Slide;
					} else if (selectedObj == thumb3) {
						thumbSlide = thumb3Slide;
					} else if (selectedObj == thumb4) {
						thumbSlide = thumb4Slide;
					}
					
					Vector2 bossPosition = boss.transform.position;
					iTween.MoveTo(boss, iTween.Hash("x", selectedObj.transform.position.x, "y", selectedObj.transform.position.y, "time", 0.2f));
					iTween.MoveTo(boss, iTween.Hash("x", bossPosition.x, "y", bossPosition.y, "time", 0.2f, "delay", 0.2f));
					// Blinks the target five times, with each fade-out and fade-in pair starting
					// 0.1 s after the previous one.
					for (int i = 0; i < 5; i++) {
						iTween.FadeTo(selectedObj, iTween.Hash("a", 0, "time", 0.05f, "delay", 0.1f*(i-1)));
						iTween.FadeTo(selectedObj, iTween.Hash("a", 1, "time", 0.05f, "delay", 0.05f+0.1f*(i-1)));
					}
					
					BattleParam p = selectedObj.GetComponent<BattleParam>();
					// The boss's damage is applied locally and not sent. For example, a target
					// with 300 of 300 HP hit for 120 drops to 180, and its bar shows 0.6.
					p.hp -= bossParam.attack;
					if (thumbSlide != null) {
						p.hp_float -= bossParam.attack;
						thumbSlide.value = p.hp_float / p.max_hp_float;
					}
					// A member at zero or less fades out, and after 1.5 s CharaClear removes its
					// sprite, which takes it out of every later turn.
					if (p.hp <= 0) {
						iTween.FadeTo(selectedObj, iTween.Hash("a", 0, "time", 1f, "delay", 0.5f));
						StartCoroutine(CharaClear(selectedObj));
					}
					isAttack = true;
				}
			}
		}
	}

	/// <summary>
	/// 逃げるボタン。
	/// </summary>
	public void nigeruClick() {
		// Asks for confirmation except on Windows, where the scene is left immediately.
		if (!SystemInfo.operatingSystem.Contains("Windows")) {
			DialogManager.Instance.SetLabel("はい", "いいえ", "OK");
			DialogManager.Instance.ShowSelectDialog("ボスクエストを終了します。よろしいですか？", delegate(bool result) {
				if (result) {
					Application.LoadLevel("StageList");
				} else {
				}
			});
		} else {
			Application.LoadLevel("StageList");
		}
	}
	
	/// <summary>
	/// キャラのクリア処理
	/// </summary>
	private IEnumerator CharaClear(GameObject obj) {
		// The wait lets the 1 s fade-out, which starts after 0.5 s, finish before the sprite is
		// cleared.
		yield return new WaitForSeconds(1.5f);
		obj.GetComponent<SpriteRenderer>().sprite = null;
		// The loss is triggered only when all five slots, including any that never had a card,
		// have no sprite.
		if (leader.GetComponent<SpriteRenderer>().sprite == null && thumb1.GetComponent<SpriteRenderer>().sprite == null && thumb2.GetComponent<SpriteRenderer>().sprite == null && thumb3.GetComponent<SpriteRenderer>().sprite == null && thumb4.GetComponent<SpriteRenderer>().sprite == null) {
			StartCoroutine(resultLoseDisp());
		}
	}
	
	private IEnumerator resultWinDisp() {
		// Both buttons are hidden first so that no further attack or escape can start during the
		// win sequence.
		tatakauButton.SetActive(false);
		nigeruButton.SetActive(false);
		
		yield return new WaitForSeconds(1f);
		
		foreach (Object friend in friendList) {
			GameObject obj = (GameObject)friend;
			// ここでは非アクティブ化
			obj.SetActive(false);
		}

		// Set again after the 1 s wait; nextClick reads it to choose the scene to load after the
		// result.
		isWin = true;

		ConnectDialog.Instance.ShowDialog();
		// The reward reply is handled by afterQuestClear, which fills the item slots and chooses
		// the next result coroutine.
		HttpApi.Instance.getEventQuestClearBonus(afterQuestClear, m_event_quest_id, event_id);
	}
	
	private IEnumerator resultWinDisp1(){
		
		// Leaves the received-card panel on screen for 5 s before switching to the normal clear
		// display.
		yield return new WaitForSeconds(5f);
		StartCoroutine("resultWinDisp2");
		yield return null;
	}
	
	private IEnumerator resultWinDisp2(){
		getCard.SetActive(false);
		clearObj.SetActive(true);
		itemgroup.SetActive(true);
		//初戦とそれ以後ではモーションを変える
		if(firstBattle){
			firstBattle=false;
			resultWin.SetActive(true);
			resultMessage.SetActive(true);
		}else{
			resultWin.SetActive(true);
			TweenPosition.Begin(resultMessage,1f, new Vector3(0,200,0));
		}
		
		yield return null;
	}

	/// <summary>
	/// 敵にダメージ処理。
	/// 敵を倒した後。
	/// </summary>
	private void afterSetDamage(string callback) {
		// The dialog shown in tatakauClick is closed first, so it does not stay open when the
		// reply fails to parse or carries an error.
		ConnectDialog.Instance.CloseDialog();
		var jsonParsed = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if (jsonParsed != null) {
			// An error reply leaves the boss's HP and bar unchanged, although the turn has already
			// passed to the boss.
			if (jsonParsed["error"] == null) {
				var data = jsonParsed["data"] as IDictionary;
				IDictionary d = (IDictionary)data["TEventQuest"];
				bossParam.hp = int.Parse(d["hp"].ToString());
				bossParam.hp_float = float.Parse(d["hp"].ToString());
				bossSlide.value = bossParam.hp_float / bossParam.max_hp_float;
				// The server's HP decides the win. isWin is picked up in Update on the next frame,
				// and the battle and timer stop here so that neither another tap nor the time
				// limit can follow.
				if (bossParam.hp <= 0) {
					iTween.FadeTo(boss, iTween.Hash("a", 0, "time", 1.5f, "delay", 0.05f));
					//シーンストップ
					isWin=true;
					battleStart = false; //シーンストップ
					timerStart = false;
				}
			}
		}
	}

	/// <summary>
	/// クエストクリア後。
	/// </summary>
	/// <param name='callback'>
	/// Callback.
	/// </param>
	private void afterQuestClear(string callback) {
		ConnectDialog.Instance.CloseDialog();
		var jsonParsed = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		// Set only for a received card whose reserv field is "1"; this chooses the 5 s card panel
		// path below.
		bool isCardGet = false;
		if (jsonParsed != null) {
			var data = jsonParsed["data"] as IList;
			int no = 0;
			// Each entry fills one of the three item slots in order. Because the checks run in
			// sequence, a later field in the same entry overwrites the slot's sprite.
			foreach (IDictionary entry in data) {
				IDictionary tEBI = (IDictionary)entry["TEventBossItem"];
				//宝箱
				if (tEBI["treasure_series_id"] != null) {
					// The chest sprite depends on the series, the count and the attribute stored
					// for the user.
					itemList[no].GetComponent<SpriteRenderer>().sprite = TreasureData.getThumbSpriteForNormalSprite(tEBI["treasure_series_id"].ToString(), int.Parse(PlayerPrefs.GetString("muser_zokusei")), int.Parse(tEBI["treasure_num"].ToString()));
				}
				//カード
				if (tEBI["m_card_id"] != null) {
					itemList[no].GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(tEBI["m_card_id"].ToString());
					
					IDictionary mCard = (IDictionary)entry["MCard"];
					CardDownload cardDownload = GameObject.Find("CardDownload").GetComponent<CardDownload>();
					// reserv "1" picks downloadCard and the card panel; any other value picks
					// downloadCardForMaterial and no panel.
					if (mCard["reserv"].ToString() == "1") {
						cardDownload.downloadCard(mCard["id"].ToString(), mCard["image"].ToString());
					} else {
						cardDownload.downloadCardForMaterial(mCard["id"].ToString(), mCard["image"].ToString());
					}
					if (mCard["reserv"].ToString() == "1") {
						getCardImg.GetComponent<UI2DSprite>().sprite2D = CardData.getSpriteForNormalSprite(tEBI["m_card_id"].ToString());
						getCardLabel.GetComponent<UILabel>().text = mCard["name"].ToString();
						getCardComment.GetComponent<UILabel>().text = mCard["comment"].ToString();
						getCardMsg.GetComponent<UILabel>().text = mCard["name"].ToString() + "　推参!!";
						isCardGet = true;
					}
				}
				//コイン
				if (tEBI["coin"] != null) {
					itemList[no].GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Images/Quest/205");
					// 本体側のコイン情報も更新
					int coin = int.Parse(PlayerPrefs.GetString("muser_coin"));
					coin += int.Parse(tEBI["coin"].ToString());
					PlayerPrefs.SetString("muser_coin", coin.ToString());
				}
				//刀精
				if (tEBI["tousei_count"] != null) {
					itemList[no].GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Images/Quest/toseiboy192");
					// 本体側の刀精情報も更新
					int tousei_count = int.Parse(PlayerPrefs.GetString("muser_tousei_count"));
					tousei_count += int.Parse(tEBI["tousei_count"].ToString());
					PlayerPrefs.SetString("muser_tousei_count", tousei_count.ToString());
				}
				no++;
				// At most three entries are read, matching the three slots in itemList.
				if (no >= 3) {
					break;
				}
			}
		}

		// The party and its bars are hidden before the result graphics appear.
		leader.SetActive(false);
		thumb1.SetActive(false);
		thumb2.SetActive(false);
		thumb3.SetActive(false);
		thumb4.SetActive(false);
		leaderSliderObj.SetActive(false);
		thumb1SliderObj.SetActive(false);
		thumb2SliderObj.SetActive(false);
		thumb3SliderObj.SetActive(false);
		thumb4SliderObj.SetActive(false);
		// Started by name; resultWinDisp1 then starts resultWinDisp2 after 5 s, so both paths end
		// in the same display.
		if (isCardGet) {
			getCard.SetActive(true);
			StartCoroutine("resultWinDisp1");
		} else {
			StartCoroutine("resultWinDisp2");
		}
		
		// 特定条件下なので応急処置的にここで非アクティブ化。
		GameObject.Find("timeLabel").SetActive(false);
		GameObject.Find("BossProgressBar").SetActive(false);
	}

	private IEnumerator bossFadeOut() {
		yield return new WaitForSeconds(1f);
		// The boss fades out 1 s after the win is detected in Update.
		iTween.FadeTo(boss, iTween.Hash("a", 0, "time", 1.5f, "delay", 0.05f));
	}

	private IEnumerator resultLoseDisp() {
		tatakauButton.SetActive(false);
		nigeruButton.SetActive(false);
		// Stops further attack taps while the loss result is shown.
		battleStart = false;

		yield return new WaitForSeconds(3f);
		if(firstBattle){
			firstBattle=false;
			resultLose.SetActive(true);
			resultMessage.SetActive(true);
		}else{
			resultLose.SetActive(true);
			TweenPosition.Begin(resultMessage,1f, new Vector3(0,200,0));
		}

		// 選択
		StartCoroutine(retryBattle());
	}

	/// <summary>
	/// 制限時間を過ぎたときの敗北表示。
	/// </summary>
	/// <returns>
	/// The lose disp for time limit.
	/// </returns>
	private IEnumerator resultLoseDispForTimeLimit() {
		yield return new WaitForSeconds(1f);
		foreach (Object friend in friendList) {
			GameObject obj = (GameObject)friend;
			// ここでは非アクティブ化
			obj.SetActive(false);
		}
		// The whole party and bar groups are hidden if they exist. This path offers no continue,
		// only the my-page button after 2 s.
		GameObject thumbs = GameObject.Find("thumbs");
		if (thumbs != null) {
			thumbs.SetActive(false);
		}
		
		GameObject progresses = GameObject.Find("progresses");
		if (progresses != null) {
			progresses.SetActive(false);
		}
		
		//初戦とそれ以後ではモーションを変える
		if(firstBattle){
			firstBattle=false;
			resultLose.SetActive(true);
			resultMessage.SetActive(true);
		}else{
			resultLose.SetActive(true);
			TweenPosition.Begin(resultMessage,1f, new Vector3(0,200,0));
		}
		StartCoroutine(myPageObjActive());
	}
	
	private IEnumerator myPageObjActive() {
		yield return new WaitForSeconds(2f);
		myPageObj.SetActive(true);
	}

	private IEnumerator retryBattle() {
		yield return new WaitForSeconds(3f);
		// HP is read before the dialog opens, and the delegate uses this copy when the player
		// confirms.
		int now_hp = int.Parse(PlayerPrefs.GetString("NOW_HP"));
		DialogManager.Instance.SetLabel("はい", "いいえ", "OK");
		DialogManager.Instance.ShowSelectDialog("コンティニューしますか？\n\n消費体力:" + consume_hp, delegate(bool result) {
			if (result) {
				// For example, with 50 HP and a continue cost of 20, NOW_HP becomes 30 and the
				// battle restarts; with 10 HP the recovery offer appears instead.
				if (now_hp >= consume_hp) {
					now_hp -= consume_hp;
					PlayerPrefs.SetString("NOW_HP", now_hp.ToString());
					retryBattleExec();
				} else {
					hpChargeCheck();
				}
			} else {
				Application.LoadLevel("MyPage");
			};
		});
	}

	private void hpChargeCheck() {
		int touseiCount = int.Parse(PlayerPrefs.GetString("muser_tousei_count"));
		DialogManager.Instance.SetLabel("はい", "いいえ", "OK");
		string message = string.Empty;
		// Both messages are the same except that the owned count is appended only when it is above
		// zero.
		if (touseiCount > 0) {
			message = "体力が不足しています。\n\n刀精を1個使って\n体力を全回復しますか？\n刀精所持数:" + touseiCount;
		} else {
			message = "体力が不足しています。\n\n刀精を1個使って\n体力を全回復しますか？";
		}
		DialogManager.Instance.ShowSelectDialog(message, delegate(bool result) {
			if (result) {
				// Only the new count is sent to the server; the recovery itself is applied in
				// retryBattleExecBefore.
				if (touseiCount > 0) {
					ConnectDialog.Instance.ShowDialog();
					// 刀精の数量変更
					HttpApi.Instance.updateTouseiCount(retryBattleExecBefore, touseiCount - 1);
				} else {
					DialogManager.Instance.ShowSelectDialog("刀精が不足しています。\n\nショップへ移動しますか？", delegate(bool result2) {
						if (result2) {
							Application.LoadLevel("Shop");
						} else {
							Application.LoadLevel("MyPage");
						};
					});
				}
			} else {
				Application.LoadLevel("MyPage");
			};
		});
	}

	private void retryBattleExecBefore(string callback) {
		ConnectDialog.Instance.CloseDialog();
		var jsonParsed = MiniJSON.Json.Deserialize(callback) as Dictionary<string, object>;
		if (jsonParsed != null) {
			if (jsonParsed["error"] == null) {
				var data = jsonParsed["data"] as IDictionary;
				IDictionary mU = (IDictionary)data["MUser"];
				// The count the server returns replaces the local value, rather than a local
				// decrement.
				PlayerPrefs.SetString("muser_tousei_count", mU["tousei_count"].ToString());

				// 刀精の数量変更の成功時に、全回復した体力からコンティニュー分を減らす
				int now_hp = int.Parse(PlayerPrefs.GetString("muser_hp"));
				now_hp -= consume_hp;
				PlayerPrefs.SetString("NOW_HP", now_hp.ToString());

				retryBattleExec();
				return;
			}
		}
		// Any failure shows this message and then reopens the recovery offer, so the player can
		// try again or leave.
		DialogManager.Instance.SetLabel("Yes", "No", "閉じる");
		DialogManager.Instance.ShowSubmitDialog("処理に失敗しました。\nもう一度お試しください。", delegate(bool result) {
			hpChargeCheck();
		});
	}

	private void retryBattleExec() {
		resultLose.SetActive(false);
		// 自分と応援団を戻す
		tatakauButton.SetActive(true);
		nigeruButton.SetActive(true);
		// Moves the result message off screen so that the next result can slide it back in.
		m_TweenPositionMove();
		
		// リーダー取得
		if (mLeaderCard != null) {
			// A zero-time fade instantly restores full opacity after the earlier fades to zero.
			iTween.FadeTo(leader, iTween.Hash("a", 1, "time", 0f));
			leader.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mLeaderCard["id"].ToString());
			leaderParam.attack = int.Parse(tUserLeaderCard["attack"].ToString());
			leaderParam.hp = int.Parse(tUserLeaderCard["defence"].ToString());
			leaderParam.hp_float = float.Parse(tUserLeaderCard["defence"].ToString());
			// Max HP is left as infoGet set it, so a full bar is 1. The boss's HP is not restored,
			// so damage already dealt carries over.
			leaderSlide.value = 1;
		}
		
		// 刀娘1
		if (mCard1 != null) {
			iTween.FadeTo(thumb1, iTween.Hash("a", 1, "time", 0f));
			thumb1.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mCard1["id"].ToString());
			thumb1Param.attack = int.Parse(tUserCard1["attack"].ToString());
			thumb1Param.hp = int.Parse(tUserCard1["defence"].ToString());
			thumb1Param.hp_float = float.Parse(tUserCard1["defence"].ToString());
			thumb1Slide.value = 1;
		}
		
		// 刀娘2
		if (mCard2 != null) {
			iTween.FadeTo(thumb2, iTween.Hash("a", 1, "time", 0f));
			thumb2.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mCard2["id"].ToString());
			thumb2Param.attack = int.Parse(tUserCard2["attack"].ToString());
			thumb2Param.hp = int.Parse(tUserCard2["defence"].ToString());
			thumb2Param.hp_float = float.Parse(tUserCard2["defence"].ToString());
			thumb2Slide.value = 1;
		}
		
		// 刀娘3
		if (mCard3 != null) {
			iTween.FadeTo(thumb3, iTween.Hash("a", 1, "time", 0f));
			thumb3.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mCard3["id"].ToString());
			thumb3Param.attack = int.Parse(tUserCard3["attack"].ToString());
			thumb3Param.hp = int.Parse(tUserCard3["defence"].ToString());
			thumb3Param.hp_float = float.Parse(tUserCard3["defence"].ToString());
			thumb3Slide.value = 1;
		}
		
		// 刀娘4
		if (mCard4 != null) {
			iTween.FadeTo(thumb4, iTween.Hash("a", 1, "time", 0f));
			thumb4.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(mCard4["id"].ToString());
			thumb4Param.attack = int.Parse(tUserCard4["attack"].ToString());
			thumb4Param.hp = int.Parse(tUserCard4["defence"].ToString());
			thumb4Param.hp_float = float.Parse(tUserCard4["defence"].ToString());
			thumb4Slide.value = 1;
		}
		
		// Re-shows the supporters, which is needed after a win or time-limit sequence deactivated
		// them.
		foreach (Object friend in friendList) {
			GameObject obj = (GameObject)friend;
			// ここではアクティブ化
			obj.SetActive(true);
		}

		shakeFlg = true;
		// アタックスタート
		battleStart = true;
		// After a continue, the party always attacks first.
		isAttack = true;
	}

	// ステージクリアしたとき、リトライ時に再びメッセージが下から上がるようにするための処置
	private void m_TweenPositionMove() {
		// from, to and value are all reset so that the tween's stored state starts below the
		// screen; without this, replaying it would start from its last position.
		TweenPosition tpobj = resultMessage.GetComponent<TweenPosition>();
		
		tpobj.from = new Vector3(0,4000);
		tpobj.to = new Vector3(0,200);
		tpobj.value = new Vector3(0,4000);
		TweenPosition.Begin(resultMessage,0.5f, new Vector3(0,4000,0));
	}

	/// <summary>
	/// 戦闘終了後のクリックイベント。
	/// ゲームクリア、ボスを倒せなかったときで振り分け。
	/// </summary>
	public void nextClick() {
		// isWin is true only after the boss's HP reached zero in a server reply.
		if (isWin) {
			Application.LoadLevel("EventBossEnd");
		} else {
			Application.LoadLevel("Quest");
		}
	}

	public void myPageClick() {
		Application.LoadLevel("EventBossResult");
	}

	void timeLabelDisp() {
		// 制限時間は１時間
		TimeSpan enableTime = new TimeSpan(1, 0, 0);
		// Remaining = one hour − (server_time − created). For example, after 45 min 30 s the
		// remaining time is 14:30.
		enable_timespan = server_time - created;
		enable_timespan = enableTime - enable_timespan;
		if (enable_timespan.TotalSeconds >= 0) {
			// Only the minute and second parts are shown, each padded by timeformat.
			timeLabel.text = "残り時間 " + timeformat(enable_timespan.Minutes) + ":" + timeformat(enable_timespan.Seconds);
		} else {
			// When time is up, the battle and timer stop and the time-limit loss sequence runs
			// once, since timerStart no longer calls this method.
			timeLabel.text = "残り時間 00:00";
			timerStart = false;
			battleStart = false;
			StartCoroutine(resultLoseDispForTimeLimit());
		}
	}

	string timeformat(int i) {
		// A "0" is prefixed and the last two characters kept, so 5 becomes "05" and 42 becomes
		// "42".
		string a = "0" + i;
		a = a.Substring(a.Length - 2, 2);
		return a;
	}

	/// <summary>
	/// 応援団に追加
	/// </summary>
	/// <returns>
	/// The add.
	/// </returns>
	/// <param name='card_id'>
	/// Card_id.
	/// </param>
	private Object friendAdd(string card_id) {
		// The loaded asset gets the sprite and base height before Instantiate, so the clone starts
		// with both values.
		GameObject obj = Resources.Load<GameObject>("Images/Quest/bossbattle_friendthumb");
		obj.GetComponent<SpriteRenderer>().sprite = CardData.getThumbSpriteForNormalSprite(card_id);
		Vector3 vector = getRandomLocation();
		obj.GetComponent<EventFriendThumb>().y = vector.y;
		// The clone is placed at the slot position, and its stored y is that slot's height, which
		// the shake oscillates around.
		return Instantiate(obj, vector, Quaternion.identity);
	}

	/// <summary>
	/// 画面の配置可能な角を指定して
	/// 応援団を配置します
	/// </summary>
	/// <returns>
	/// The position.
	/// </returns>
	public Vector3 GetPosition() {
		// Range(0, 2) on ints returns 0 or 1, so x is flipped to the left side about half the
		// time. The resulting x lies between 2 and 2.5 on either side, and y lies between 0 and
		// 3.5.
		float x = UnityEngine.Random.Range(2f, 2.5f);
		int i_x = UnityEngine.Random.Range(0, 2);
		if (i_x == 0) {
			x = x * -1;
		}
		float y = UnityEngine.Random.Range(0.0f, 3.5f);
		return new Vector3(x, y, 0);
	}

	private List<Vector3> friendLocationList = new List<Vector3>();
	/// <summary>
	/// 応援団の画面に収まるように配置可能な場所のリスト
	/// ここから実際に出現できるものが取り出されます
	/// </summary>
	private void vectorListGenerate() {
		// The outer columns at ±2.5 get y = 0, 1, 2 and 3 (8 slots), and the inner columns at ±2
		// get y = 0.5, 1.5 and 2.5 (6 slots), so adjacent heights are staggered.
		for (float i = 0; i <= 3.5f; i += 1f) {
			friendLocationList.Add(new Vector3(2.5f, i, 0));
			friendLocationList.Add(new Vector3(-2.5f, i, 0));
		}
		for (float i = 0.5f; i <= 2.5f; i += 1f) {
			friendLocationList.Add(new Vector3(2f, i, 0));
			friendLocationList.Add(new Vector3(-2f, i, 0));
		}
	}

	/// <summary>
	/// リストからランダムにIndexを抜き出して、そのIndexに従って実際に座標を指定して
	/// 呼び出し元に値を渡します
	/// </summary>
	/// <returns>
	/// The random location.
	/// </returns>
	private Vector3 getRandomLocation() {
		// The chosen slot is removed so that no two supporters share it; once the list is empty,
		// every later call returns (2, 0, 0).
		if (friendLocationList.Count > 0) {
			int index = UnityEngine.Random.Range(0, friendLocationList.Count);
			int num = 0;
			foreach (Vector3 location in friendLocationList) {
				if (num == index) {
					// Returning right after Remove means the foreach enumerator is never advanced
					// on the changed list.
					friendLocationList.Remove(location);
					return location;
				}
				num++;
			}
		}
		return new Vector3(2, 0, 0);
	}
}
