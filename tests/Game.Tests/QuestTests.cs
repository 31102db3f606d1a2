/*
 * Plays quests and event boss fights from a prepared login state and checks both the requests
 * posted to the server and the values saved afterwards. Player101 saves the profile, seeds the
 * random source, sets the level bounds and points every image key at a one-byte file, then selects
 * quest 1, stage 1. Each test rewrites server answers, such as boss hp, attack, time limits and
 * percentages, to force wins, losses, level-ups, event finds and errors. Several tests open more
 * than one game in a row, each with its own Play, to compare outcomes.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Quest (Quest, StageList, Stage, BossAppear, FriendListForBattle, BossBattle) and
	// event boss (EventBossAppear, EventBossBattle, EventBossResult, EventBossEnd).
	public class QuestTests
	{
		// Player 101 as login and the download screen leave him: profile, full stamina, level bounds, images.
		static Play Player101(Func<string, string, string> edit = null)
		{
			Play p = new Play(edit).LoggedIn();
			// A fixed seed makes the random draws the same on every run, so the damage and drops
			// asserted below repeat.
			UnityEngine.Random.source = new System.Random(7);
			// With the current level's exp spanning 100 to 200, a gain that reaches 200 is a
			// level-up.
			PlayerPrefs.SetInt("NEXT_LEVEL_EXP", 200);
			PlayerPrefs.SetInt("PREVIOUS_LEVEL_EXP", 100);
			string blank = Path.Combine(p.dataDir, "blank.png");
			// The image keys need a path to an existing file, so one single-byte file serves
			// quests 1 to 6 and every image kind.
			File.WriteAllBytes(blank, new byte[] { 0 });
			for (int i = 1; i <= 6; i++)
			{
				foreach (string key in new[] { "MCardThumb", "MZakoImage", "MBossImage", "MBackgroundImage", "MTreasuerThumb1zokusei1num" })
					PlayerPrefs.SetString(key + i, blank);
			}
			// This selects the quest, stage and background that the Stage, BossAppear and
			// BossBattle screens read when a test begins there directly.
			PlayerPrefs.SetString("PlayQuestId", "1");
			PlayerPrefs.SetInt("PlayQuestNum", 1);
			PlayerPrefs.SetInt("PlayStageNum", 1);
			PlayerPrefs.SetInt("PlayStageBackground", 1);
			return p;
		}

		/// <summary>
		/// Returns the fill of the named progress bar, from 0 to 1.
		/// </summary>
		static float Slider(string name) { return Player.Lookup(name).GetComponent<UISlider>().value; }

		[Fact]
		public void Quest_PlayAStageThenBeatTheBossWithAFriendsCard()
		{
			// The boss hp drops from 3000 to 700, so the fight ends after the single attack made
			// with the friend's card.
			using (Play p = Player101((n, j) => n == "MQuests/get_info_before_boss_battle" ? j.Replace("\"hp\": \"3000\"", "\"hp\": \"700\"") : j))
			{
				p.Begin("Quest");
				Assert.Equal("2：月夜の森", p.Label("QuestNode/questName#2"));
				p.Do("click tryButton");
				Assert.Equal("StageList", Player.scene);
				Assert.Equal("1-5 竜の巣前", p.Label("StageNode/StageName#5"));
				Assert.Equal("1-LASTSTAGE 氷の竜", p.Label("BossNode/StageName"));

				// One stage wave takes stamina from the full 30 down to 28 and brings the saved
				// exp to 130.
				p.Do("click StageNode/tryButton", "wait 1", "call battleClick", "wait 1");
				Assert.Equal("Stage", Player.scene);
				Assert.Contains("server: POST /api/MQuests/get_stage_info id=101&quest_id=1&stage_num=1", p.Output);
				Assert.Equal("28", PlayerPrefs.GetString("NOW_HP"));
				Assert.Equal("130", PlayerPrefs.GetString("muser_exp"));

				p.Do("call backButtonClick", "click BossNode/tryButton", "dialog yes");
				Assert.Equal("BossAppear", Player.scene);
				Assert.Equal("氷の竜", p.Label("bossName"));
				Assert.Equal("攻撃力:400", p.Label("BattleUserPlayerSideNode/attack"));

				p.Do("call friendCallClick");
				// Calling the friend list brings the saved stamina to 23.
				Assert.Equal("23", PlayerPrefs.GetString("NOW_HP"));
				Assert.Equal("ニックネーム:花守り", p.Label("FriendNodeForBattle/nickname#2"));
				p.Do("click okbutton", "wait 2", "call tatakauClick", "wait 4");
				Assert.Equal("BossBattle", Player.scene);
				// A clear posts the element and quest, saves the rewards, and refills stamina to
				// 30.
				Assert.Contains("server: POST /api/MQuests/set_quest_clear id=101&zokusei=1&m_quest_id=1", p.Output);
				Assert.Equal("5500", PlayerPrefs.GetString("muser_coin"));
				Assert.Equal("11", PlayerPrefs.GetString("muser_tousei_count"));
				Assert.Equal("30", PlayerPrefs.GetString("NOW_HP"));
				p.Do("call nextClick");
				Assert.Equal("Quest", Player.scene);
				Assert.DoesNotContain("error:", p.Output);
			}
		}

		[Fact]
		public void TooLittleStaminaIsRefusedOrRecoveredWithTosei()
		{
			using (Play p = Player101())
			{
				// With 1 stamina and no tosei, the stage is refused and the player stays on
				// StageList.
				PlayerPrefs.SetString("NOW_HP", "1");
				PlayerPrefs.SetString("muser_tousei_count", "0");
				p.Begin("StageList").Do("click StageNode/tryButton", "dialog yes");
				Assert.Contains("dialog: 刀精が不足しています。", p.Output);
				Assert.Equal("StageList", Player.scene);
			}
			using (Play p = Player101())
			{
				PlayerPrefs.SetString("NOW_HP", "1");
				p.Begin("StageList").Do("click StageNode/tryButton", "dialog yes");
				// With the profile's 10 tosei, one is spent, the server is told 9, and stamina
				// refills to 30.
				Assert.Contains("server: POST /api/MUsers/tousei_count_update id=101&tousei_count=9", p.Output);
				Assert.Equal("30", PlayerPrefs.GetString("NOW_HP"));
				Assert.Equal("9", PlayerPrefs.GetString("muser_tousei_count"));
				Assert.Equal("StageList", Player.scene);
			}
			using (Play p = Player101())
			{
				// A maximum stamina of 4 is too low for the boss, whatever the current value.
				PlayerPrefs.SetString("muser_hp", "4");
				PlayerPrefs.SetString("NOW_HP", "4");
				p.Begin("StageList").Do("click BossNode/tryButton", "dialog yes");
				Assert.Contains("dialog: 最大体力が不足しています。", p.Output);
				Assert.Equal("StageList", Player.scene);
			}
		}

		[Fact]
		public void LastZakoLevelsUpThenClearsTheStage_RunningOutOfStaminaResumesIt()
		{
			// The stage answer becomes uncleared with 4 zako taken, so the next win takes the
			// fifth one.
			using (Play p = Player101((n, j) => n == "MQuests/get_stage_info" ? j.Replace("\"is_clear\": \"1\",\n   \"zako_get_count\": \"5\"", "\"is_clear\": \"0\",\n   \"zako_get_count\": \"4\"") : j))
			{
				PlayerPrefs.SetString("muser_exp", "195");
				PlayerPrefs.SetString("NOW_HP", "10");
				p.Begin("Stage").Do("wait 1", "call battleClick", "wait 1");
				// Exp goes from 195 to 205 with this win, which crosses NEXT_LEVEL_EXP 200, so a
				// level_up to level 6 is posted with zako count 5 instead of a plain win.
				Assert.Contains("server: POST /api/MUsers/level_up id=101&exp=205&level=6&m_stage_id=1&zako_get_count=5", p.Output);
				Assert.Equal("ステータスが3追加できます", p.Label("statusdivideLabel"));
				// The level-up raises the upper bound to 300, refills stamina and offers 3 status
				// points.
				Assert.Equal(300, PlayerPrefs.GetInt("NEXT_LEVEL_EXP"));
				Assert.Equal("30", PlayerPrefs.GetString("NOW_HP"));

				p.Do("call continueButtonClick", "wait 1");
				// Continuing after the level-up posts the stage clear with the same exp.
				Assert.Contains("server: POST /api/MQuests/set_stage_clear id=101&exp=205&m_stage_id=1", p.Output);
				Assert.Equal(6, PlayerPrefs.GetInt("NEXT_LEVEL_UP_POINT"));
			}
			using (Play p = Player101())
			{
				// With 2 stamina the run stops: progress is saved as a resume with 6 zako, and
				// answering yes refills stamina while staying on Stage.
				PlayerPrefs.SetString("NOW_HP", "2");
				p.Begin("Stage").Do("wait 1", "call battleClick", "wait 1");
				Assert.Contains("server: POST /api/MQuests/set_stage_resume id=101&exp=130&m_stage_id=1&zako_get_count=6", p.Output);
				Assert.Contains("dialog: 体力が不足しています。", p.Output);
				p.Do("dialog yes");
				Assert.Equal("30", PlayerPrefs.GetString("NOW_HP"));
				Assert.Equal("Stage", Player.scene);
			}
		}

		[Fact]
		public void EventBossFoundOnAStageStopsTheWave()
		{
			// Both the event find and the stage item are raised to 100 percent; the event boss
			// wins, and no item request is made.
			using (Play p = Player101((n, j) => n == "Parameters/get" ? j.Replace("\"EVENT_PERCENT\": \"20\"", "\"EVENT_PERCENT\": \"100\"").Replace("\"STAGE_ITEM_1_PERCENT\": \"10\"", "\"STAGE_ITEM_1_PERCENT\": \"100\"") : j))
			{
				// Quest number 2 is the one sent in the event query.
				PlayerPrefs.SetInt("PlayQuestNum", 2);
				p.Begin("Stage").Do("wait 1", "call battleClick", "wait 1", "call battleClick", "wait 1", "call battleClick", "wait 3");
				Assert.Contains("server: POST /api/MEventQuests/get id=101&quest_num=2", p.Output);
				Assert.Equal("月の大蛇を見つけた！", p.Label("bossLabel1"));
				Assert.Equal("501", PlayerPrefs.GetString("EVENT_ACTIVE"));
				Assert.DoesNotContain("get_stage_item", p.Output);
				p.Do("call battleButtonClick");
				Assert.Equal("EventBossAppear", Player.scene);
			}
		}

		[Fact]
		public void BossScreensReadTheDeckListWhateverItsOrder()
		{
			// The deck list answer is passed through UserBattleTests.UserFirst, and both boss
			// screens must still show attack 400.
			Func<string, string, string> edit = (n, j) => n == "TUserDecks/get_list_with_leader" ? UserBattleTests.UserFirst(j) : j;
			using (Play p = Player101(edit))
			{
				p.Begin("BossAppear");
				Assert.Equal("攻撃力:400", p.Label("BattleUserPlayerSideNode/attack"));
			}
			using (Play p = Player101(edit))
			{
				PlayerPrefs.SetString("EVENT_ACTIVE", "501");
				p.Begin("EventBossAppear");
				Assert.Equal("攻撃力:400", p.Label("BattleUserPlayerSideNode/attack"));
			}
		}

		[Fact]
		public void BossBattleLossOffersAContinue_SuspendedFightResumesWithTheBossHpLeft()
		{
			// The boss hp becomes 9000 and its attack 999, so ten rounds end in a loss and a
			// continue is offered.
			using (Play p = Player101((n, j) => n == "MQuests/get_info_before_boss_battle" ? j.Replace("\"hp\": \"3000\",\n   \"attack\": \"120\"", "\"hp\": \"9000\",\n   \"attack\": \"999\"") : j))
			{
				p.Begin("BossBattle");
				for (int i = 0; i < 10; i++) p.Do("wait 2", "call tatakauClick");
				p.Do("wait 8");
				Assert.Contains("dialog: コンティニューしますか？", p.Output);
				p.Do("dialog yes");
				// Accepting the continue leaves stamina at 25 and the attack button back, with no
				// clear posted.
				Assert.Equal("25", PlayerPrefs.GetString("NOW_HP"));
				Assert.NotNull(Player.Lookup("tatakauButton"));
				Assert.DoesNotContain("set_quest_clear", p.Output);
			}
			// The tosei for the continue is refused: the player is told and asked again.
			using (Play p = Player101((n, j) => n == "MQuests/get_info_before_boss_battle" ? j.Replace("\"hp\": \"3000\",\n   \"attack\": \"120\"", "\"hp\": \"9000\",\n   \"attack\": \"999\"") : n == "MUsers/tousei_count_update" ? "{\"error\": \"busy\", \"data\": null}" : j))
			{
				// With 2 stamina, the second yes asks for the tosei, which the edited answer
				// refuses; after ok, no returns the player to StageList.
				PlayerPrefs.SetString("NOW_HP", "2");
				p.Begin("BossBattle");
				for (int i = 0; i < 10; i++) p.Do("wait 2", "call tatakauClick");
				p.Do("wait 8", "dialog yes", "dialog yes");
				Assert.Contains("dialog: 処理に失敗しました。", p.Output);
				p.Do("dialog ok", "dialog no");
				Assert.Equal("StageList", Player.scene);
			}
			using (Play p = Player101())
			{
				// A saved suspend value with low stamina: backing out of ItemList reopens
				// BossBattle with the bar at 0.2, and winning resets the value to 0.
				PlayerPrefs.SetInt("BOSS_BATTLE_SUSPEND_DATA", 600);
				PlayerPrefs.SetString("NOW_HP", "2");
				p.Begin("ItemList").Do("call backClick");
				Assert.Equal("BossBattle", Player.scene);
				Assert.Equal(0.2f, Slider("BossProgressBar"), 3);
				p.Do("dialog yes", "wait 2", "call tatakauClick", "wait 4");
				Assert.Contains("server: POST /api/MQuests/set_quest_clear", p.Output);
				Assert.Equal(0, PlayerPrefs.GetInt("BOSS_BATTLE_SUSPEND_DATA"));
			}
		}

		[Fact]
		public void EventBoss_FightWinRewardsAndDamageRanking()
		{
			using (Play p = Player101())
			{
				PlayerPrefs.SetString("EVENT_ACTIVE", "501");
				p.Begin("EventBossAppear");
				Assert.Equal("月の大蛇", p.Label("bossName"));
				Assert.Equal("花の精ツバキ", p.Label("item1-1"));
				Assert.Equal("コイン200枚", p.Label("item4-1"));
				// With 3 stamina, the first attempt only recovers, and the fight starts on the
				// second click with stamina at 25.
				PlayerPrefs.SetString("NOW_HP", "3");
				p.Do("call bossBattleClick", "dialog yes", "dialog yes");
				Assert.Equal("EventBossAppear", Player.scene);
				Assert.Contains("dialog: 体力を回復しました。", p.Output);
				p.Do("dialog ok", "call bossBattleClick", "dialog yes");
				Assert.Equal("EventBossBattle", Player.scene);
				Assert.Equal("25", PlayerPrefs.GetString("NOW_HP"));
				Assert.Equal(0.48f, Slider("BossProgressBar"), 3);

				p.Do("wait 2", "call tatakauClick", "wait 8");
				// A win posts the damage dealt and then asks for the clear bonus; coins reach 6000
				// and tosei 12.
				Assert.Contains("server: POST /api/TEventQuests/set_damage t_event_quest_id=501&id=101&damage=620", p.Output);
				Assert.Contains("server: POST /api/TEventQuests/get_clear_bonus id=101&zokusei=1&m_event_quest_id=1&t_event_quest_id=501", p.Output);
				Assert.Equal("花の精ツバキ　推参!!", p.Label("getCardMsg"));
				Assert.Equal("6000", PlayerPrefs.GetString("muser_coin"));
				Assert.Equal("12", PlayerPrefs.GetString("muser_tousei_count"));

				p.Do("call nextClick");
				Assert.Equal("EventBossEnd", Player.scene);
				Assert.Equal("月の大蛇を倒した！", p.Label("bossLabel"));
				// Ranking rows are read by index, showing the ranks and the rewards for the listed
				// players.
				Assert.Equal("2位", p.Label("EventBossResultNode/label1#3"));
				Assert.Equal("4位", p.Label("EventBossResultNode/label1#4"));
				Assert.Equal("刀精2個　獲得", p.Label("EventBossResultNode/item2#3"));
				Assert.Equal("コイン200枚　獲得", p.Label("EventBossResultNode/item1#5"));
				// Ending the event clears EVENT_ACTIVE.
				Assert.Equal("", PlayerPrefs.GetString("EVENT_ACTIVE"));
				Assert.DoesNotContain("error:", p.Output);
			}
		}

		[Fact]
		public void EventBossOutcomeFollowsTheBossHpAndTheTimeLimit()
		{
			// Every event answer reports the boss at 0 hp, so EventBossAppear skips the fight and
			// shows the won result with its bonus.
			Func<string, string, string> bossDown = (n, j) => n.StartsWith("TEventQuests/") ? j.Replace("\"hp\": \"2400\"", "\"hp\": \"0\"") : j;
			using (Play p = Player101(bossDown))
			{
				PlayerPrefs.SetString("EVENT_ACTIVE", "501");
				p.Begin("EventBossAppear");
				Assert.Equal("EventBossResult", Player.scene);
				Assert.Equal("月の大蛇を倒した！", p.Label("bossLabel"));
				Assert.Equal("6000", PlayerPrefs.GetString("muser_coin"));
				p.Do("call nextClick");
				Assert.Equal("EventBossEnd", Player.scene);
			}
			// With the boss still alive, the result is a loss: no bonus is asked for and the
			// active event is cleared.
			using (Play p = Player101())
			{
				PlayerPrefs.SetString("EVENT_ACTIVE", "501");
				p.Begin("EventBossResult");
				Assert.NotNull(Player.Lookup("ResultLose"));
				Assert.DoesNotContain("get_clear_bonus", p.Output);
				Assert.Equal("", PlayerPrefs.GetString("EVENT_ACTIVE"));
			}
			// The time limit is cut from 02:00:00 to 01:00:00, so a few seconds of waiting run the
			// clock down to 00:00 and lose the fight.
			using (Play p = Player101((n, j) => n == "TEventQuests/get_info_before_boss_battle" ? j.Replace("02:00:00", "01:00:00") : j))
			{
				PlayerPrefs.SetString("EVENT_ACTIVE", "501");
				p.Begin("EventBossBattle").Do("wait 4");
				Assert.Equal("残り時間 00:00", p.Label("timeLabel"));
				Assert.NotNull(Player.Lookup("ResultLose"));
				p.Do("call myPageClick");
				Assert.Equal("EventBossResult", Player.scene);
			}
		}
	}
}
