/*
 * Plays user battles from the battle top through the standby screen, fight and result, checking
 * server requests in Play.Output, labels, the last scene and the stored coins. ToStandby gives
 * each test the same start: a logged-in player, card image paths for ids 1 to 6, a coin amount,
 * then the clicks that aim at the first treasure. Edit functions passed to Play rewrite one named
 * server reply to force traps, errors, missing decks or a reordered deck list. Winning sends a
 * steal request, while a loss or trap sends a trap request instead.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class UserBattleTests
	{
		// From the battle top to the standby screen: series 1, its first piece, the first opponent.
		static Play ToStandby(Play p, string coin = "5000")
		{
			p.LoggedIn();
			// The card images the loading screen and the draws have saved.
			string image = Path.Combine(p.dataDir, "card.png");
			// One empty file is written, and its path is stored as both the thumbnail and the
			// normal image of every card id from 1 to 6.
			File.WriteAllBytes(image, new byte[0]);
			for (int id = 1; id <= 6; id++)
			{
				PlayerPrefs.SetString("MCardThumb" + id, image);
				PlayerPrefs.SetString("MCardNormal" + id, image);
			}
			PlayerPrefs.SetString("muser_coin", coin);
			// Picks the first treasure node, opens Treasure1, aims at it and opens the opponent
			// screen.
			return p.Begin("Battle").Do("click SelectTreasureNode", "call ClickTreasureDetail Treasure1", "call ClickTargetting", "click BattleUserNode");
		}

		/// <summary>
		/// Removes the first two entries of the reply's data list.
		/// </summary>
		static string NoDecks(string json)
		{
			var answer = (IDictionary)MiniJSON.Json.Deserialize(json);
			((IList)answer["data"]).RemoveAt(0);
			((IList)answer["data"]).RemoveAt(0);
			return MiniJSON.Json.Serialize(answer);
		}

		// The deck list with its MUser and leader entries first, before the decks.
		internal static string UserFirst(string json)
		{
			var answer = (IDictionary)MiniJSON.Json.Deserialize(json);
			var list = (IList)answer["data"];
			// Moves the last entry to the front twice, so [A, B, C, D] becomes [D, A, B, C] and
			// then [C, D, A, B], keeping the moved pair in order.
			for (int n = 0; n < 2; n++)
			{
				object last = list[list.Count - 1];
				list.RemoveAt(list.Count - 1);
				list.Insert(0, last);
			}
			return MiniJSON.Json.Serialize(answer);
		}

		[Fact]
		public void AimsAtATreasureBeatsAnOpponentAndWinsIt()
		{
			using (Play p = ToStandby(new Play()))
			{
				Assert.Contains("server: POST /api/TUserDecks/get_random_user data[m_user_id]=101&data[treasure_id]=1", p.Output);
				Assert.Equal("名前：月影の剣豪", p.Label("BattleUserEnemySideNode/nickname"));
				Assert.Equal("攻撃力:400", p.Label("BattleUserPlayerSideNode/attack"));
				Assert.Equal("雪の宝白の札", p.Label("TreasureName"));

				p.Do("call ClickBattleStart", "wait 20");
				Assert.Contains("server: POST /api/TUserTreasures/treasure_steal data[take][user_id]=101&data[give][user_id]=201&data[treasure_id]=1", p.Output);
				// The battle takes 100 coins, so 5000 becomes 4900.
				Assert.Equal("4900", PlayerPrefs.GetString("muser_coin"));

				p.Do("call ClickPush");
				Assert.Equal("UserBattleSelectResult", DeckEditTests.LastScene(p));
				Assert.Equal("雪の宝白の札", p.Label("GotTreasureName"));
				Assert.Equal("2/6", p.Label("SelectTreasureNode/Count"));
				Assert.DoesNotContain("error:", p.Output);
			}
		}

		[Fact]
		public void AWeakerDeckOrATrapLosesAndTheTrapIsUsed()
		{
			using (Play p = ToStandby(new Play()))
			{
				p.Do("select DeckPullDown 2:攻撃デッキ2", "call SelectDeck", "call ClickBattleStart", "wait 20");
				// The second deck loses, so a trap request is sent instead of a steal.
				Assert.Contains("treasure_use_trap2 data[id]=101&data[user_id]=201&data[treasure_id]=1", p.Output);
				Assert.DoesNotContain("treasure_steal", p.Output);
				p.Do("call ClickPush");
				Assert.Equal("UserBattleSelectTreasure", DeckEditTests.LastScene(p));
			}
			// trap_num 1 makes the first deck, which won above, lose too.
			using (Play p = ToStandby(new Play((name, json) => name == "TUserTreasures/get_treasure_data" ? json.Replace("\"trap_num\": \"0\"", "\"trap_num\": \"1\"") : json)))
			{
				p.Do("call ClickBattleStart", "wait 20");
				Assert.Contains("treasure_use_trap2", p.Output);
				Assert.DoesNotContain("treasure_steal", p.Output);
			}
		}

		[Fact]
		public void AFailedTreasureLookupEndsTheBattleWithoutAWin()
		{
			// The lookup reply becomes an error with null data.
			using (Play p = ToStandby(new Play((name, json) => name == "TUserTreasures/get_treasure_data" ? "{\"error\": \"not found\", \"data\": null}" : json)))
			{
				p.Do("call ClickBattleStart", "wait 20");
				Assert.Contains("dialog: 処理に失敗しました。", p.Output);
				Assert.Equal("UserBattleSelectTreasure", DeckEditTests.LastScene(p));
				Assert.DoesNotContain("treasure_steal", p.Output);
				// Nothing is charged when the lookup fails.
				Assert.Equal("5000", PlayerPrefs.GetString("muser_coin"));
			}
		}

		[Fact]
		public void TooFewCoinsNoDeckOrNoTreasureAreRefused()
		{
			// 99 coins is under the 100 the first test sees taken, so the start is refused.
			using (Play p = ToStandby(new Play(), "99"))
			{
				p.Do("call ClickBattleStart");
				Assert.Contains("dialog: コインが足りません", p.Output);
				Assert.Equal("UserBattleStandby", DeckEditTests.LastScene(p));
			}
			// zokusei 3 in place of 1 changes the shown icon and attack, and NoDecks leaves deck
			// change with nothing to offer.
			using (Play p = ToStandby(new Play((name, json) => name == "TUserDecks/get_list_with_leader" ? NoDecks(json.Replace("\"zokusei\": \"1\"", "\"zokusei\": \"3\"")) : json)))
			{
				Assert.Equal("攻撃力:150", p.Label("BattleUserPlayerSideNode/attack"));
				Assert.Equal("Images/UserBattle/iconhana", Player.Lookup("BattleUserPlayerSideNode/attribute").GetComponent<UI2DSprite>().sprite2D.name);
				p.Do("call ClickDeckChange");
				Assert.Contains("dialog: 変更するデッキがありません。", p.Output);
			}
			// Replace turns every 2 in the count reply into 0, and Battle then ends on MyPage.
			using (Play p = new Play((name, json) => name == "TUserTreasures/get_count" ? json.Replace("2", "0") : json))
			{
				p.Begin("Battle");
				Assert.Equal("MyPage", DeckEditTests.LastScene(p));
			}
		}

		[Fact]
		public void TheDeckListMayBeginWithTheUserAndLeaderEntries()
		{
			// With the MUser and leader entries first, the attack and the losing second deck stay
			// the same and no dialog appears.
			using (Play p = ToStandby(new Play((name, json) => name == "TUserDecks/get_list_with_leader" ? UserFirst(json) : json)))
			{
				Assert.Equal("攻撃力:400", p.Label("BattleUserPlayerSideNode/attack"));
				p.Do("select DeckPullDown 2:攻撃デッキ2", "call SelectDeck", "call ClickBattleStart", "wait 20");
				Assert.Contains("treasure_use_trap2", p.Output);
				Assert.DoesNotContain("dialog:", p.Output);
			}
		}
	}
}
