/*
 * Covers the friend screens and the treasure box for player 101. Profile logs in with
 * max_friend_count and tousei_count overridden and is shared with TreasureTests; FullList prepares
 * a player whose friend limit of 2 is already reached and opens a random search. Tests send taps
 * and dialog answers through Do and check labels, the scene, PlayerPrefs and the request lines in
 * Output, rewriting server answers to empty, null or changed data where a case needs it.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class FriendsTests
	{
		// The saved profile of player 101, as logging in leaves it.
		internal static Play Profile(Play play, string maxFriends = "20", string tousei = "10")
		{
			return play.LoggedIn(("max_friend_count", maxFriends), ("tousei_count", tousei));
		}

		[Fact]
		public void ListApproveDeleteSearchAndRequest()
		{
			using (Play play = Profile(new Play()))
			{
				play.Begin("Friend").Do("call listClick");
				// Two friends against a limit of 20.
				Assert.Equal("2 / 20", play.Label("FriendCount"));
				Assert.Equal("ニックネーム:花守り", play.Label("nickname#2"));
				play.Do("click delbutton#2", "dialog yes", "call notApprovalTabClick");
				Assert.Equal("2", play.Label("NotApprovalCount"));
				play.Do("click okbutton", "dialog yes", "dialog ok");
				Assert.Equal("Friend", Player.scene);
				play.Do("call friendIdSeachClick", "input InputPref 星読み", "call searchButtonClick");
				Assert.Equal("Lv:7", play.Label("level"));
				play.Do("call okButtonClick", "dialog ok", "call friendRandomSeachClick", "click okbutton#2");
				Assert.Equal("ニックネーム:灯籠", play.Label("nickname"));
				play.Do("call okButtonClick", "dialog ok");
				Assert.Equal("Friend", Player.scene);
				// The requests are checked at the end in the order the taps made them: delete 202,
				// approve 203, search, then two requests.
				string o = play.Output;
				Assert.Contains("TFriends/delete_friend id=101&friend_user_id=202", o);
				Assert.Contains("TFriends/approval_friend id=101&friend_user_id=203", o);
				Assert.Contains("MUsers/find_nickname nickname=星読み", o);
				Assert.Contains("TFriends/request_friend id=101&friend_user_id=205", o);
				Assert.Contains("TFriends/request_friend id=101&friend_user_id=206", o);
			}
			// No pending requests: the no-friends hint stays off beside the two friends.
			using (Play play = Profile(new Play((name, json) => name == "TFriends/get_not_approval" ? "{\"error\": null, \"data\": []}" : json)))
			{
				play.Begin("Friend").Do("call listClick");
				Assert.Null(Player.Lookup("NaviSerif"));
			}
		}

		static Play FullList(string tousei, string ceiling = "50")
		{
			// The limit is set to 2, the number of friends already held, and any "50" in the
			// parameters is replaced by the given ceiling.
			Play play = Profile(new Play((name, json) => name == "Parameters/get" ? json.Replace("\"50\"", "\"" + ceiling + "\"") : json), "2", tousei);
			return play.Begin("Friend").Do("call friendRandomSeachClick");
		}

		[Fact]
		public void FullListOffersTheLimitRaiseForOneTosei()
		{
			using (Play play = FullList("10").Do("dialog yes"))
			{
				// The request carries 7, the overridden limit of 2 plus 5, and tosei going from 10
				// to 9.
				Assert.Contains("MUsers/max_friend_count_update id=101&max_friend_count=7&tousei_count=9", play.Output);
				Assert.Equal("25", PlayerPrefs.GetString("muser_max_friend_count"));
				Assert.Equal("9", PlayerPrefs.GetString("muser_tousei_count"));
				play.Do("dialog ok", "call friendRandomSeachClick");
				Assert.Equal("FriendRandomSearch", Player.scene);
			}
			// With no tosei, yes goes to the shop instead of raising the limit.
			using (Play play = FullList("0").Do("dialog yes"))
			{
				Assert.Equal("Shop", Player.scene);
				Assert.DoesNotContain("max_friend_count_update", play.Output);
			}
			// A ceiling of 2 equals the present limit, so the dialog says no further raise is
			// possible.
			using (Play play = FullList("10", "2"))
				Assert.Contains("dialog: フレンド数が上限に達しています。これ以上フレンド上限数の拡張は行えません。", play.Output);
		}

		[Fact]
		public void SearchRefusesEmptyOwnAndUnknownNames()
		{
			using (Play play = Profile(new Play((name, json) => name == "MUsers/find_nickname" ? "{\"error\": null, \"data\": null}" : json)))
			{
				// An empty search and a search for the player's own nickname are refused on the
				// device; find_nickname is not sent for either.
				play.Begin("FriendIDSearch").Do("call searchButtonClick", "input InputPref テスト勇者", "call searchButtonClick", "dialog ok");
				Assert.Contains("dialog: 自分自身です。", play.Output);
				Assert.DoesNotContain("find_nickname", play.Output);
				play.Do("input InputPref 誰か", "call searchButtonClick");
				Assert.Contains("dialog: 存在しないユーザです。", play.Output);
			}
		}

		[Fact]
		public void PendingTabTakenBeforeTheFriendsArriveKeepsTheFriendList()
		{
			using (Play play = Profile(new Play()))
			{
				// The list loads, and its tab is tapped before the replies come in.
				play.Begin("Friend");
				// FriendList is loaded directly and given one frame, so its requests are in flight
				// when the tabs are tapped.
				Application.LoadLevel("FriendList");
				Player.Frame();
				play.Do("call notApprovalTabClick", "call friendTabClick");
				Assert.Equal("2 / 20", play.Label("FriendCount"));
				Assert.Equal("ニックネーム:花守り", play.Label("nickname#2"));
				Assert.DoesNotContain("error:", play.Output);
			}
		}
	}

	public class TreasureTests
	{
		[Fact]
		public void SeriesPiecesTrapGiftAndTrade()
		{
			using (Play play = FriendsTests.Profile(new Play()))
			{
				play.Begin("TreasureBox");
				// Six treasures held out of six.
				Assert.Equal("お宝所持数:6/6", play.Label("Owned"));
				Assert.Equal("未達成", play.Label("Completed#2"));
				play.Do("click TreasureNode#3");
				Assert.Contains("get_treasure_series data[TUserTreasure][m_user_id]=101&data[TUserTreasure][m_series_id]=2", play.Output);
				Assert.Equal("月の章", play.Label("Series"));
				play.Do("call ClickTreasureDetail Treasure4");
				Assert.Equal("所持数:2", play.Label("StockTreasure"));
				Assert.Equal("仕掛けた罠:1", play.Label("SetTrap"));
				// Setting a trap moves the trap count from 1 to 2 and spends one tosei, leaving 9.
				play.Do("call ClickSetTrap", "dialog yes", "dialog ok", "call ClickTreasureDetail Treasure4");
				Assert.Contains("treasure_set_trap data[TUserTreasure][id]=502", play.Output);
				Assert.Equal("仕掛けた罠:2", play.Label("SetTrap"));
				Assert.Equal("刀精:9", play.Label("StockKey"));
				play.Do("call ClickGift", "click okbutton#2", "dialog ok");
				Assert.Contains("treasure_pleasant data[take][user_id]=202&data[give][user_id]=101&data[treasure_id]=2", play.Output);
				Assert.Equal("TreasureBox", Player.scene);
				play.Do("click Scroll View/TreasureNode", "call ClickGetCard");
				Assert.Contains("treasure_change_card data[MSeries][id]=1&data[MUser][id]=101&data[MCard][id]=1", play.Output);
				Assert.Equal("GachaAnimation", Player.scene);
				// From a battle, the treasure box opened via the selection returns to TreasureBox
				// on back.
				play.Do("scene Battle", "click SelectTreasureNode", "touch card", "call ClickTreasureBox", "click Scroll View/TreasureNode#2", "call ClickBack");
				Assert.Equal("TreasureBox", Player.scene);
			}
		}

		[Fact]
		public void IncompleteSetNoToseiAndFullCardBoxAreRefused()
		{
			// Blanking treasure 506's row leaves the series incomplete, and every 6 in the card
			// count becomes 51, above the box of 50.
			Func<string, string, string> edit = (name, json) =>
				name == "TUserTreasures/get_treasure_series" ? json.Replace("\"id\": \"506\", \"m_user_id\": \"101\", \"m_treasure_id\": \"6\", \"num\": \"1\"", "\"id\": null, \"m_user_id\": null, \"m_treasure_id\": null, \"num\": null")
				: name == "TUserCards/get_card_count" ? json.Replace("6", "51") : json;
			using (Play play = FriendsTests.Profile(new Play(edit), tousei: "0"))
			{
				play.Begin("TreasureBox").Do("click TreasureNode#2");
				// An incomplete series shows no button to trade it for a card.
				Assert.Null(Player.Lookup("OtakaraButton"));
				play.Do("call ClickTreasureDetail Treasure6");
				// Treasure 6 is no longer held, so neither gift nor trap is offered.
				Assert.Null(Player.Lookup("ButtonGift"));
				Assert.Null(Player.Lookup("ButtonSetTrap"));
				play.Do("call ClickBack", "call ClickTreasureDetail Treasure1");
				Assert.NotNull(Player.Lookup("ButtonGift"));
				// Treasure 1 can be gifted, but with no tosei there is no trap button.
				Assert.Null(Player.Lookup("ButtonSetTrap"));
				play.Do("call ClickBack", "call ClickGetCard", "dialog ok");
				Assert.Contains("dialog: カードの所持数が、最大数を超えています。", play.Output);
				Assert.DoesNotContain("treasure_change_card", play.Output);
				Assert.Equal("CardBox", Player.scene);
			}
		}
	}
}
