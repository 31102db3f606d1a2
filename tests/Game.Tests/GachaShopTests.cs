/*
 * Tests the gacha draws and the shop for player 101. Player101 logs in with coin, tousei,
 * free-ticket (gacha_service) and age overridden and sets the current stamina NOW_HP to 5. Each
 * test sends taps and dialog answers through Do and checks the requests in Output, saved
 * PlayerPrefs, scene and labels; some cases rewrite a server answer to null data, an error or a
 * higher card count to reach a refusal.
 */
using Soomla.Store;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Gacha and shop: the player 101 as login saved him.
	public class GachaShopTests
	{
		static Play Player101(Play play, string coin = "5000", string tousei = "10", string ticket = "0", string age = "2")
		{
			play.LoggedIn(("coin", coin), ("tousei_count", tousei), ("gacha_service", ticket), ("age", age));
			PlayerPrefs.SetString("NOW_HP", "5");
			return play;
		}

		static int Count(string text, string part) { return text.Split(part).Length - 1; }

		[Fact]
		public void CoinDrawSpends100CoinsAndTheTapRevealsTheCard()
		{
			using (Play p = Player101(new Play()).Begin("GachaMenu"))
			{
				p.Do("call ClickGacha", "dialog yes");
				// The draw sends the full 5000, and 100 coins are then taken off the saved value,
				// giving 4900.
				Assert.Contains("server: POST /api/MSeasonGachas/try_gacha data[id]=101&data[coin]=5000", p.Output);
				Assert.Equal("GachaAnimation", Player.scene);
				Assert.Equal("4900", PlayerPrefs.GetString("muser_coin"));
				Assert.Null(p.Label("gotCardComment"));
				// The cut effect is hidden until the reveal shows it.
				Player.Lookup("effect").SetActive(false);
				p.Do("touch");
				Assert.NotNull(Player.Lookup("effect"));
				Assert.Equal("花の弓使いサクラ", p.Label("CharaName"));
				Assert.Equal("花びらと共に矢を放つ。", p.Label("gotCardComment"));
				p.Do("call ClickExit");
				Assert.Equal("GachaMenu", Player.scene);
				Assert.Equal("4900", p.Label("coin"));
			}
		}

		[Fact]
		public void TicketGoesBeforeToseiThenToseiDrawsTakeFive()
		{
			using (Play p = Player101(new Play(), ticket: "1").Begin("GachaMenu"))
			{
				p.Do("call ClickRareGacha", "dialog yes");
				// The one ticket is used before tosei: gacha_service 1 and tousei 0 are sent, and
				// the saved tousei stays at 10.
				Assert.Contains("try_rare_gacha data[id]=101&data[gacha_service]=1&data[tousei_count]=0", p.Output);
				Assert.Equal(("0", "10"), (PlayerPrefs.GetString("muser_gacha_service"), PlayerPrefs.GetString("muser_tousei_count")));
				p.Do("touch");
				Assert.Equal(("花の精ツバキ　推参!!", "赤い椿の精。"), (p.Label("gotCardMsg"), p.Label("gotCardComment")));
				p.Do("call ClickExit", "call ClickRareGacha", "dialog yes", "call ClickExit", "call ClickEventGacha", "dialog yes");
				Assert.Contains("try_rare_gacha data[id]=101&data[gacha_service]=0&data[tousei_count]=10", p.Output);
				// The tousei sent is the balance before the draw, 10 for the rare draw and 5 for
				// the event draw, which leaves 0.
				Assert.Contains("try_season_gacha data[id]=101&data[gacha_service]=0&data[tousei_count]=5", p.Output);
				Assert.Equal("0", PlayerPrefs.GetString("muser_tousei_count"));
			}
		}

		[Fact]
		public void DrawsAreRefusedOnTooFewCoinsOrToseiAFullBoxOrAFailedDraw()
		{
			using (Play p = Player101(new Play(), coin: "99", tousei: "4").Begin("GachaMenu"))
			{
				// 99 coins is one short of the 100 a draw costs, and 4 tosei one short of 5; each
				// draw is refused before any try_ request.
				p.Do("call ClickGacha", "dialog ok", "call ClickRareGacha", "dialog no", "call ClickEventGacha", "dialog no");
				Assert.Contains("dialog: コインが足りません。", p.Output);
				Assert.Equal(2, Count(p.Output, "dialog: 刀精が足りません。"));
				Assert.DoesNotContain("try_", p.Output);
				p.Do("call ClickRareGacha", "dialog yes");
				Assert.Equal("Shop", Player.scene);
			}
			// Every 6 in the count becomes 50, filling the box of 50.
			using (Play p = Player101(new Play((name, json) => name == "TUserCards/get_card_count" ? json.Replace("6", "50") : json)).Begin("GachaMenu"))
			{
				p.Do("call ClickGacha", "dialog ok");
				Assert.Contains("dialog: カードの所持数が、最大数を超えています。", p.Output);
				Assert.Contains("== scene CardBox", p.Output);
			}
			using (Play p = Player101(new Play((name, json) => name == "MSeasonGachas/try_gacha" ? "{\"error\": null, \"data\": null}" : json)).Begin("GachaMenu"))
			{
				// Null draw data fails each attempt with no coin taken, so the saved 5000 stays.
				p.Do("call ClickGacha", "dialog yes", "dialog ok", "call ClickGacha", "dialog yes");
				Assert.Equal(2, Count(p.Output, "dialog: 処理に失敗しました。"));
				Assert.Equal("5000", PlayerPrefs.GetString("muser_coin"));
			}
			// A failed card count refuses each draw and leaves the buttons live.
			using (Play p = Player101(new Play((name, json) => name == "TUserCards/get_card_count" ? "{\"error\": \"x\", \"data\": null}" : json)).Begin("GachaMenu"))
			{
				// Each of the three buttons still responds after a failure and gets its own
				// failure dialog.
				p.Do("call ClickGacha", "dialog ok", "call ClickRareGacha", "dialog ok", "call ClickEventGacha");
				Assert.Equal(3, Count(p.Output, "dialog: 処理に失敗しました。"));
			}
		}

		[Fact]
		public void ShopRecoversStaminaAsksTheAgeOnceAndTheStoreRefusesUnpaid()
		{
			using (Play p = Player101(new Play(), age: "").Begin("Shop"))
			{
				// Recovery spends one tosei and refills NOW_HP from 5 to 30.
				p.Do("call staminaClick", "dialog yes");
				Assert.Contains("server: POST /api/MUsers/tousei_count_update id=101&tousei_count=9", p.Output);
				Assert.Equal(("30", "9"), (PlayerPrefs.GetString("NOW_HP"), PlayerPrefs.GetString("muser_tousei_count")));
				// The blank age makes the shop ask; over20Click sends age=20 and saves 2.
				p.Do("dialog ok", "call shopClick", "call over20Click");
				Assert.Contains("server: POST /api/MUsers/update_age id=101&age=20", p.Output);
				Assert.Equal("2", PlayerPrefs.GetString("muser_age"));
				Assert.Equal("ItemList", Player.scene);
				p.Do("call buyClick tosei6");
				Assert.Contains("dialog: 購入できませんでした。", p.Output);
				// The unpaid purchase sends no second tousei_count_update.
				Assert.Equal(1, Count(p.Output, "tousei_count_update"));
				// Reopening the shop goes straight to ItemList, so the age is asked only once.
				p.Do("dialog ok", "scene Shop", "call shopClick");
				Assert.Equal("ItemList", Player.scene);
			}
		}

		[Fact]
		public void APaidPackIsCreditedWithItsCountWomanPacksToTheirOwnCount()
		{
			using (Play p = Player101(new Play()).Begin("ItemList"))
			{
				// Raising the store's purchase events by hand stands for two paid packs; each
				// sends its own count with payment=1, the woman pack under tousei_woman_count.
				StoreEvents.OnMarketPurchase(Tosei.TOSEI_6_PACK, "", null);
				StoreEvents.OnMarketPurchase(Tosei.TOSEI_WOMAN_12_PACK, "", null);
				Player.Settle();
				Assert.Contains("tousei_count_update id=101&tousei_count=6&payment=1", p.Output);
				Assert.Contains("tousei_count_update id=101&tousei_woman_count=12&payment=1", p.Output);
				Assert.Equal(2, Count(p.Output, "dialog: 刀精を購入しました。"));
			}
		}

		[Fact]
		public void ShopExtensionsStopAtTheParameterLimitsAndNeedTosei()
		{
			using (Play p = Player101(new Play(), tousei: "0").Begin("Shop"))
			{
				p.Do("call cardClick", "dialog yes", "dialog no", "call friendClick", "dialog yes", "dialog no", "call staminaClick", "dialog yes", "dialog no");
				// All three extensions are refused with the shop question, and no update request
				// is sent.
				Assert.Equal(3, Count(p.Output, "dialog: 刀精が足りません。\nショップに行きますか？"));
				Assert.DoesNotContain("_update", p.Output);
			}
			using (Play p = Player101(new Play()).Begin("Shop"))
			{
				p.Do("call cardClick", "dialog yes", "dialog ok");
				Assert.Contains("max_card_count_update data[MUser][id]=101&data[MUser][max_card_count]=55&data[MUser][tousei_count]=9", p.Output);
				Assert.Equal(("55", "9"), (PlayerPrefs.GetString("muser_max_card_count"), PlayerPrefs.GetString("muser_tousei_count")));
				// Setting the saved limits to the ceilings, 200 cards and 50 friends, makes both
				// further extensions refused.
				PlayerPrefs.SetString("muser_max_card_count", "200");
				PlayerPrefs.SetString("muser_max_friend_count", "50");
				p.Do("call cardClick", "dialog ok", "call friendClick", "dialog ok");
				Assert.Contains("dialog: これ以上カードBOXの拡張は行えません。", p.Output);
				Assert.Contains("dialog: これ以上フレンド上限数の拡張は行えません。", p.Output);
				Assert.DoesNotContain("max_friend_count_update", p.Output);
			}
		}
	}
}
