/*
 * Drives the card evolution screens by typed commands, the same way a player taps and picks. Each
 * test can replace the server's JSON reply by endpoint name. It then checks the printed output,
 * screen labels, the current scene and saved prefs. Each Do runs its commands in order, and each
 * command settles before the next.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using static Game.Tests.CardUpgradeTests;

namespace Game.Tests
{
	public class CardEvolutionTests
	{
		[Fact]
		public void EvolveWithTheSameCharacterShowsAnimationAndFetchesTheNewCard()
		{
			using (Play play = Start())
			{
				// a look at the upgrade screen first leaves it kept, with its own GroupingCheck
				play.Do("scene CardUpgradeBox", "click Node", "call SelectUpgradeCard", "scene CardEvolutionBox", "click Node");
				Assert.Equal("LV： 5", play.Label("EvolutionNode/level"));
				Assert.Equal(new[] { "1006" }, Materials());

				play.Do("toggle Toggle on", "call GroupingCheck");
				Assert.Equal("CardEvolutionConform", Player.scene);
				play.Do("call ClickEvolution");
				// The evolution request carries the base card 1001 and the single material 1006
				// picked on the first screen.
				Assert.Contains("server: POST /api/TUserCards/evolution_user_card data[id]=1001&data[materials][0]=1006", play.Output);
				Assert.Contains("== scene CardEvolutionAnimation", play.Output);
				Assert.Equal(1, PlayerPrefs.GetInt("MCard2"));
				Assert.Equal("CardEvolutionBox", Player.scene);

				// after a look at the upgrade screen from the card detail, evolution opens its own card's detail
				play.Do("scene CardBox", "click Node", "call ClickUpGrade", "call SelectUpgradeCard", "call ClickEvolution", "call cardDetailClick");
				Assert.Equal("雪の剣士ユキ", play.Label("CharaName"));
			}
		}

		[Fact]
		public void SameCharacterEvolutionNeedsOneToThreeMaterialsAndShowsServerRefusal()
		{
			using (Play play = Start((name, json) =>
				name == "TUserCards/get_card_list" ? MoreCards(json, "1007", "1008", "1009") :
				name == "TUserCards/evolution_user_card" ? "{\"error\": \"進化できませんでした。\", \"data\": null}" : json))
			{
				play.Do("scene CardEvolutionBox", "click Node", "call GroupingCheck");
				Assert.Contains("dialog: 進化素材が不足しています。", play.Output);
				Assert.Equal("CardEvolution", Player.scene);

				// Turns on four toggles, then the fourth one again; the assert below expects the
				// fourth to stay off, so at most three materials are taken.
				play.Do("dialog ok", "toggle Toggle on", "toggle Toggle#2 on", "toggle Toggle#3 on", "toggle Toggle#4 on", "toggle Toggle#4 on");
				Assert.False(Player.Lookup("Toggle#4").GetComponent<UIToggle>().value);
				play.Do("call GroupingCheck", "call ClickEvolution");
				Assert.Contains("evolution_user_card data[id]=1001&data[materials][0]=1006&data[materials][1]=1007&data[materials][2]=1008", play.Output);
				Assert.DoesNotContain("data[materials][3]", play.Output);
				Assert.Contains("dialog: 進化できませんでした。", play.Output);
				Assert.Equal("CardEvolution", Player.scene);
			}
		}

		[Fact]
		public void CombinationShowsMissingMaterialsAndRefuses()
		{
			using (Play play = Start((name, json) =>
			{
				// The combination names five material ids, and the first listed card's MCard gets
				// shinka "4"; with these replies the screen shows AbnormalEvolution in place of
				// NormalEvolution.
				if (name == "MCards/get_evolution_combination")
					return "{\"error\": null, \"data\": {\"MEvolutionCombination\": {\"material1_id\": \"3\", \"material2_id\": \"4\", \"material3_id\": \"5\", \"material4_id\": \"6\", \"material5_id\": \"2\"}}}";
				if (name != "TUserCards/get_card_list") return json;
				JsonNode root = JsonNode.Parse(json);
				root["data"][0]["MCard"]["shinka"] = "4";
				return root.ToJsonString();
			}))
			{
				play.Do("scene CardEvolutionBox", "click Node");
				// card 3 is a favourite, card 2 is not owned
				string[] cards = Player.Lookup("Scroll View").transform.Cast<Transform>().Select(t => t.GetComponent<CardNode>().mCardId).ToArray();
				Assert.Equal(new[] { "4", "5", "6", "3", "2" }, cards);
				Assert.Equal("この素材が不足しています。", play.Label("UpgradeNode/attackCost#4"));
				Assert.NotNull(Player.Lookup("AbnormalEvolution"));
				Assert.Null(Player.Lookup("NormalEvolution"));

				// The fourth pick is again refused, and confirming with the materials still
				// missing brings the shortage dialog and keeps the screen on CardEvolution.
				play.Do("toggle Toggle on", "toggle Toggle#2 on", "toggle Toggle#3 on", "toggle Toggle#4 on", "call GroupingCheck");
				Assert.False(Player.Lookup("Toggle#4").GetComponent<UIToggle>().value);
				Assert.Contains("dialog: 進化素材が不足しています。", play.Output);
				Assert.Equal("CardEvolution", Player.scene);
			}
		}
	}
}
