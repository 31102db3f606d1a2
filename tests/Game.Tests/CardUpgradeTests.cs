/*
 * Drives the card upgrade screens through Play, a scripted session for player 101 whose server
 * answers can be rewritten by an edit function that takes the endpoint name and its JSON. Each
 * test starts in the card box, sends taps and calls in order with Do, then checks the scene,
 * labels and the request lines echoed into Output. MoreCards widens the owned card list by cloning
 * one entry, and Materials reads the offered material ids in the order the scroll view holds them.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class CardUpgradeTests
	{
		// Player 101 after opening the card box, which fetched the owned cards' images.
		internal static Play Start(Func<string, string, string> edit = null)
		{
			return new Play(edit).LoggedIn().Begin("CardBox");
		}

		// The owned card list with copies of card 1006 (same character) under the given ids.
		internal static string MoreCards(string json, params string[] ids)
		{
			// Every id passed in adds one card, so three ids turn the six owned cards into nine.
			JsonNode root = JsonNode.Parse(json);
			JsonArray data = root["data"].AsArray();
			foreach (string id in ids)
			{
				// Index 5 is the sixth entry, the card the comment above names as 1006. DeepClone
				// is needed because a JsonNode can belong to only one parent, so adding the same
				// node again would throw.
				JsonNode card = data[5].DeepClone();
				card["TUserCard"]["id"] = id;
				data.Add(card);
			}
			return root.ToJsonString();
		}

		internal static string[] Materials()
		{
			// Children are read in transform order, so the array follows the on-screen order of
			// the material list.
			return Player.Lookup("Scroll View").transform.Cast<Transform>().Select(t => t.GetComponent<CardNode>().tUserCardId).ToArray();
		}

		/// <summary>
		/// Splitting gives one more piece than there are occurrences: "a-b-c" split on "-" gives
		/// three pieces, so the count is 2.
		/// </summary>
		static int Count(string text, string part) { return text.Split(part).Length - 1; }

		[Fact]
		public void UpgradeWithTwoMaterialsShowsPreviewAnimationAndNewLevel()
		{
			using (Play play = Start())
			{
				// Ticking the first and third toggles on card 1001 picks materials 1003 and 1005,
				// as the request below shows; GroupingCheck sends the check and opens the confirm
				// scene.
				play.Do("scene CardUpgradeBox", "click Node", "toggle Toggle on", "toggle Toggle#3 on", "call GroupingCheck");
				Assert.Equal("CardUpgradeConform", Player.scene);
				Assert.Contains("server: POST /api/TUserCards/before_upgrade_check data[id]=1001&data[materials][0]=1003&data[materials][1]=1005", play.Output);
				Assert.Equal("5", play.Label("nowLevel"));
				Assert.Equal("6", play.Label("afterLevel"));
				Assert.Equal("510", play.Label("afterExp"));

				play.Do("call ClickUpgrade");
				Assert.Contains("server: POST /api/TUserCards/upgread_user_card data[id]=1001&data[materials][0]=1003&data[materials][1]=1005", play.Output);
				Assert.Equal("CardUpgradeAnimation", Player.scene);

				play.Do("call ClickExit");
				// Exit returns to the upgrade screen, where the card shows its new level and the
				// four candidates are listed again.
				Assert.Equal("LV： 6", play.Label("UpgradeNode/level"));
				Assert.Equal(new[] { "1003", "1004", "1005", "1006" }, Materials());
				play.Do("toggle Toggle on", "call GroupingCheck");
				// nowExp now holds the 510 that the preview gave as afterExp.
				Assert.Equal("510", play.Label("nowExp"));
				play.Do("call SelectUpgradeCard");
				Assert.Equal("CardUpgradeBox", Player.scene);
			}
		}

		[Fact]
		public void MaterialsLeaveOutLeaderFavouriteAndTheCardAndStopAtFive()
		{
			// Three more copies of the 1006 entry make six candidate materials, one more than the
			// limit of five.
			using (Play play = Start((name, json) => name == "TUserCards/get_card_list" ? MoreCards(json, "1007", "1008", "1009") : json))
			{
				play.Do("scene CardUpgradeBox", "click Node#3");
				// 1001, 1002 and the chosen 1006 are absent; the test name gives these as the
				// leader, the favourite and the card itself.
				Assert.Equal(new[] { "1003", "1004", "1005", "1007", "1008", "1009" }, Materials());

				// With nothing ticked, the check stays on CardUpgrade.
				play.Do("call GroupingCheck");
				Assert.Equal("CardUpgrade", Player.scene);

				const string limit = "dialog: 一回の強化で選択可能な素材カードは最大5枚までです。";
				// The sixth tick is refused with a single limit dialog, and its toggle is put back
				// off.
				play.Do("toggle Toggle on", "toggle Toggle#2 on", "toggle Toggle#3 on", "toggle Toggle#4 on", "toggle Toggle#5 on", "toggle Toggle#6 on");
				Assert.Equal(1, Count(play.Output, limit));
				Assert.False(Player.Lookup("Toggle#6").GetComponent<UIToggle>().value);

				// Still five after the refusal: refused again, and fits once one is unticked.
				play.Do("dialog ok", "toggle Toggle#6 on");
				Assert.Equal(2, Count(play.Output, limit));
				// Unticking the first toggle (1003) frees a place, so the sixth tick now passes
				// with no new dialog, and the request carries exactly five materials without 1003.
				play.Do("dialog ok", "toggle Toggle off", "toggle Toggle#6 on", "call GroupingCheck");
				Assert.Equal(2, Count(play.Output, limit));
				Assert.Contains("before_upgrade_check data[id]=1006&data[materials][0]=1004&data[materials][1]=1005&data[materials][2]=1007&data[materials][3]=1008&data[materials][4]=1009", play.Output);
				Assert.DoesNotContain("data[materials][5]", play.Output);
			}
		}

		[Fact]
		public void UpgradeWithNoCardGoesBackAndIsNotKeptPastTheNextVisit()
		{
			using (Play play = new Play().LoggedIn())
			{
				// With no card chosen, the screen returns to the scene saved under
				// CardUpgradeBackScene.
				PlayerPrefs.SetString("CardUpgradeBackScene", "CardUpgradeBox");
				play.Begin("CardUpgrade");
				Assert.Equal("CardUpgradeBox", Player.scene);
				play.Do("click Node");
				Assert.Equal("CardUpgrade", Player.scene);
				// No second CardUpgrade object exists, so the earlier visit left nothing behind.
				Assert.Null(Player.Lookup("CardUpgrade#2"));
			}
		}

		[Fact]
		public void CardAtTopLevelGetsNoMaterialsAndClearedDeckIsToldOnExit()
		{
			// Turning every level 5 into 10 makes the card top level, so the empty display shows
			// instead of a material group.
			using (Play play = Start((name, json) => name == "TUserCards/get_card_list" ? json.Replace("\"level\": \"5\"", "\"level\": \"10\"") : json))
			{
				play.Do("scene CardUpgradeBox", "click Node");
				Assert.NotNull(Player.Lookup("emptyDisp"));
				Assert.Null(Player.Lookup("ShowGroup"));
				Assert.Equal(2, Count(play.Output, "get_card_list"));
				play.Do("call SelectUpgradeCard");
				Assert.Equal("CardUpgradeBox", Player.scene);
			}
			// Turning false into true in the upgrade answer reports a deck cleared for cost, which
			// raises the dialog on exit.
			using (Play play = Start((name, json) => name == "TUserCards/upgread_user_card" ? json.Replace("false", "true") : json))
			{
				play.Do("scene CardUpgradeBox", "click Node", "toggle Toggle on", "call GroupingCheck", "call ClickUpgrade", "call ClickExit");
				Assert.Contains("dialog: コストオーバーした為、クリアしたデッキがあります。", play.Output);
				Assert.Equal("CardUpgradeAnimation", Player.scene);
				play.Do("dialog ok");
				Assert.Equal("CardUpgrade", Player.scene);
				// DeckDeleteAlert reads 0 once the dialog is acknowledged.
				Assert.Equal(0, PlayerPrefs.GetInt("DeckDeleteAlert"));
			}
		}
	}
}
