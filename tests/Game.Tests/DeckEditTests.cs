/*
 * Checks the deck editor for player 101: renaming decks, removing and setting cards in slots,
 * copying decks into free slots and refusing a card above the attack cost. Player101 logs in with
 * a_cost overridden, 20 by default, and LastScene finds the latest screen from the scene lines
 * Play writes to Output, skipping the footer that loads alongside each screen.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class DeckEditTests
	{
		static Play Player101(Play p, string aCost = "20")
		{
			return p.LoggedIn(("a_cost", aCost));
		}

		// The last screen loaded (the footer is loaded beside each one).
		internal static string LastScene(Play p)
		{
			// Scene lines read "== scene Name", and Substring(9) drops that nine-character prefix;
			// with no scene line the array is empty and indexing it throws.
			string[] scenes = System.Array.FindAll(p.Output.Split('\n'), l => l.StartsWith("== scene ") && l != "== scene Footer");
			return scenes[scenes.Length - 1].Substring(9);
		}

		[Fact]
		public void OpensADeckRemovesACardAndSetsAnotherInASlot()
		{
			// The card list's answer starts with the entry holding MUser.
			using (Play p = Player101(new Play((name, json) => name == "TUserCards/get_card_list_for_deck" ? json.Replace("\"data\": [", "\"data\": [{\"MUser\": {\"id\": \"101\"}},") : json)))
			{
				p.Begin("DeckEdit");
				Assert.Equal("雪月の陣", Player.Lookup("deckName1").GetComponent<UIInput>().value);
				Assert.Equal("攻撃デッキ2", Player.Lookup("deckName2").GetComponent<UIInput>().value);

				p.Do("input deckName2 速攻", "call attackDeckName2Change", "call attack1Edit");
				Assert.Contains("server: POST /api/TUserDecks/update_name id=101&type=1&num=2&name=速攻", p.Output);
				// The deck's cards use 9 of the 20 a_cost.
				Assert.Equal("攻撃コスト 9/20", p.Label("costLabel"));
				Assert.Equal("攻撃力:400 防御力:320", p.Label("powerLabel"));

				// The slot 2 delete and the slot 3 set are sent only after decideButton and yes,
				// as the two requests below show.
				p.Do("call del2ButtonClick", "dialog yes", "call set3ButtonClick");
				Assert.Equal("雪の剣士ユキ", p.Label("cardname#3"));
				p.Do("click decideButton", "dialog yes");
				Assert.Contains("TUserDecks/delete_card id=101&type=1&num=1&delete_column_name=t_user_card2", p.Output);
				Assert.Contains("TUserDecks/set_card id=101&type=1&num=1&tuser_card_id=1004&set_column_name=t_user_card3", p.Output);
				Assert.Equal("DeckEditDetail", LastScene(p));

				p.Do("call backAttackButtonClick");
				Assert.Equal("DeckEdit", LastScene(p));

				// A deleted deck's blank card opens that deck for editing.
				p.Do("call attack1Delete", "dialog yes", "call deckCardClick attack1-1");
				Assert.Equal("DeckEditDetail", LastScene(p));

				// A deck edit from a battle screen, left by the footer: the deck list forgets the battle.
				p.Do("scene UserBattleStandby", "call ClickDeckEdit", "touch card", "call ClickDeckEdit", "call attack1Edit", "call backAttackButtonClick");
				Assert.Equal("DeckEdit", LastScene(p));
			}
		}

		[Fact]
		public void CopyTakesTheFirstFreeSlotAndIsRefusedWhenAllAreTaken()
		{
			using (Play p = Player101(new Play()))
			{
				// Copies go to the lowest free slot: 3, then 4, then 5, while slots 1 and 2 hold
				// the original decks.
				p.Begin("DeckEdit").Do("call attack1Copy", "dialog yes", "call attack2Copy", "dialog yes", "call attack1Copy", "dialog yes");
				Assert.Contains("copy id=101&type=1&base_num=1&copy_num=3", p.Output);
				Assert.Contains("copy id=101&type=1&base_num=2&copy_num=4", p.Output);
				Assert.Contains("copy id=101&type=1&base_num=1&copy_num=5", p.Output);

				p.Do("call attack1Copy");
				Assert.Contains("dialog: デッキの数が上限に達しています。", p.Output);
				// Deleting deck 2 frees slot 2, so the next copy lands there.
				p.Do("dialog ok", "call attack2Delete", "dialog yes", "call attack1Copy", "dialog yes");
				Assert.Contains("copy id=101&type=1&base_num=1&copy_num=2", p.Output);

				p.Do("call changeDiffenceButton", "call deffence1Copy");
				// The defence side is full as well, so its copy is refused at once.
				Assert.EndsWith("dialog: デッキの数が上限に達しています。 [閉じる]", p.Output.TrimEnd());
			}
		}

		[Fact]
		public void ACardOverTheCostLimitIsNotSet()
		{
			using (Play p = Player101(new Play(), "11"))
			{
				p.Begin("DeckEdit").Do("call attack1Edit", "call set3ButtonClick", "click decideButton");
				Assert.Contains("dialog: コストを超えてしまう為、設定できません。", p.Output);
				Assert.DoesNotContain("set_card", p.Output);

				// Only the saved muser_a_cost is raised, with no new login, so the next decide
				// reads the limit from PlayerPrefs.
				PlayerPrefs.SetString("muser_a_cost", "12");
				p.Do("dialog ok", "click decideButton", "dialog yes");
				Assert.Contains("set_card", p.Output);
			}
		}
	}
}
