/*
 * Drives the my-page screen through whole games and checks what the player is shown and what is
 * saved. Each test builds a fresh Play, optionally rewriting one server answer, and disposes it
 * through using. The first test follows the login bonus, the news and the help requests in the
 * order they appear, then follows the music across scenes. The music is read from Sound's private
 * fields by reflection. The other tests cover the footer's question while a boss fight is
 * suspended, a full card box blocking the gacha, and the invite and ended-event notices.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MyPageTests
	{
		// The profile as registration and login leave it.
		static Play Registered(Func<string, string, string> edit = null)
		{
			// Stamina is set below the saved maximum, so the hp label reads "20 / 30" instead of
			// full.
			Play play = new Play(edit).LoggedIn();
			PlayerPrefs.SetString("NOW_HP", "20");
			return play;
		}

		// The music Sound keeps in the named slot (mainAudio, bossAudio, ...), null when none.
		static AudioSource Music(string slot)
		{
			// The slot field holds a SoundParcel, and its private currentAudio is the source
			// actually playing; an empty slot yields null instead of throwing.
			object parcel = typeof(Sound).GetField(slot, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Sound.Instance);
			return parcel == null ? null : (AudioSource)typeof(SoundParcel).GetField("currentAudio", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(parcel);
		}

		[Fact]
		public void MyPageShowsBonusNewsAndHelpRequestsThenFooterAndMusic()
		{
			using (Play play = Registered().Begin("MyPage"))
			{
				Assert.Equal("20", play.Label("attack"));
				Assert.Equal("20 / 30", play.Label("hp"));
				// The bonus message comes first, and its rewards are already saved: 5000 coins
				// plus 500 gives 5500, and 10 tosei plus 3 gives 13.
				Assert.Equal("月の魔導師ルナ 入手\n刀精：3個\u3000入手\nコイン：500\u3000入手\n", play.Label("Message/MessageScrollView/Text"));
				Assert.Equal("5500", PlayerPrefs.GetString("muser_coin"));
				Assert.Equal("13", PlayerPrefs.GetString("muser_tousei_count"));
				play.Do("call ClickClose Message");
				Assert.Equal("冬のイベント開催", play.Label("Message/Header"));
				Assert.Equal("5500", play.Label("coin"));
				// The newest news time is stored once the news has been shown.
				Assert.Equal("2026-12-10 10:00:00", PlayerPrefs.GetString("m_information_created"));
				// The remaining two notices are closed, after which no Message window is left.
				play.Do("call ClickClose Message", "call ClickClose Message");
				Assert.Null(Player.Lookup("Message"));
				Assert.StartsWith("月の旅人さんから", play.Label("EventBossMessage/MessageScrollView/Text"));
				play.Do("call ClickClose2 EventBossMessage");
				Assert.StartsWith("花守りさんから", play.Label("EventBossMessage/MessageScrollView/Text"));
				// The ids of both help requests shown are saved, each followed by a comma.
				Assert.Equal("301,302,", PlayerPrefs.GetString("event_quest"));
				play.Do("wait 1");
				AudioSource main = Music("mainAudio");
				Assert.True(main.isPlaying && main.loop);
				play.Do("touch other");
				Assert.Equal("Other", Player.scene);
				// The same AudioSource object is still in the slot, so the main music was not
				// restarted by the scene change.
				Assert.Same(main, Music("mainAudio"));
				play.Do("scene BossBattle", "wait 2");
				// A destroyed Unity object compares false, so this checks that the main music was
				// destroyed when the boss music took over.
				Assert.False(main);
				Assert.True(Music("bossAudio").isPlaying);
				play.Do("scene Option", "wait 2");
				Assert.Null(Music("bossAudio"));
				Assert.True(Music("mainAudio").isPlaying);
				// Turning sound off stops the music and stores 1, and returning to MyPage
				// afterwards does not start it again.
				play.Do("toggle ToggleOff on", "call soundOff");
				Assert.False(Music("mainAudio").isPlaying);
				Assert.Equal(1, PlayerPrefs.GetInt("SoundOff"));
				play.Do("touch top", "wait 1");
				Assert.Equal("MyPage", Player.scene);
				Assert.False(Music("mainAudio").isPlaying);
			}
		}

		[Fact]
		public void FooterAsksFirstWhileABossFightIsSuspended()
		{
			using (Play play = Registered())
			{
				// A nonzero value marks a suspended fight; answering no must leave it untouched,
				// and answering yes clears it to 0.
				PlayerPrefs.SetInt("BOSS_BATTLE_SUSPEND_DATA", 1200);
				play.Begin("Other").Do("touch top");
				Assert.Contains("dialog: ボス戦を中断しますか？", play.Output);
				play.Do("dialog no");
				Assert.Equal("Other", Player.scene);
				Assert.Equal(1200, PlayerPrefs.GetInt("BOSS_BATTLE_SUSPEND_DATA"));
				play.Do("touch top", "dialog yes");
				Assert.Equal("MyPage", Player.scene);
				Assert.Equal(0, PlayerPrefs.GetInt("BOSS_BATTLE_SUSPEND_DATA"));
			}
		}

		[Fact]
		public void FullCardBoxKeepsGachaClosed()
		{
			// Every "6" in the card count answer becomes "50", which pushes the count past the
			// maximum, so the gacha sends the player to CardBox instead.
			using (Play play = Registered((name, json) => name == "TUserCards/get_card_count" ? json.Replace("6", "50") : json).Begin("MyPage"))
			{
				play.Do("call GachaClick");
				Assert.Contains("dialog: カードの所持数が、最大数を超えています。", play.Output);
				play.Do("dialog ok");
				Assert.Equal("CardBox", Player.scene);
			}
			// The control case: with the unedited count, the same click opens GachaMenu.
			using (Play play = Registered().Begin("MyPage"))
			{
				play.Do("call GachaClick");
				Assert.Equal("GachaMenu", Player.scene);
			}
		}

		[Fact]
		public void InvitesAndAnEndedEventAreAnnounced()
		{
			// With the event boss hp at 0 in the event answer, the event counts as ended and its
			// result notice is queued.
			using (Play play = Registered((name, json) => name == "TEventQuests/get" ? json.Replace("\"hp\": \"2400\"", "\"hp\": \"0\"") : json))
			{
				PlayerPrefs.SetString("muser_gacha_service", "1");
				PlayerPrefs.SetString("EVENT_ACTIVE", "501");
				// The first three notices are closed; the fourth is the invite notice, which
				// reports two invites and two free rare draws and saves the count.
				play.Begin("MyPage").Do("call ClickClose Message", "call ClickClose Message", "call ClickClose Message");
				Assert.Equal("ユーザーを\n2人招待しました。\n\nレアガチャ無料サービスを\n2回追加します。", play.Label("Message/MessageScrollView/Text"));
				Assert.Equal(2, PlayerPrefs.GetInt("m_information_shotai_id_count"));
				play.Do("call ClickClose Message");
				Assert.Equal("イベントボス戦決着のお知らせ", play.Label("Message/Header"));
				Assert.Equal(1, PlayerPrefs.GetInt("event_quest_flag"));
			}
		}
	}
}
