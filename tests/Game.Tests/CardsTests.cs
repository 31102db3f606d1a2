/*
 * Exercises the card box, the card detail view, card disposal and the card library for player 101,
 * starting from the profile Play leaves after login, with server answers rewritten where a case
 * needs it. Each test moves through scenes with Do, then checks labels, which buttons exist
 * through Shown, saved PlayerPrefs values and the request lines in Output. Ids lists the card ids
 * shown in the scroll view in node order.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Card box and detail, card dispose, card library.
	public class CardsTests
	{
		// The saved profile of player 101, as logging in leaves it.
		static Play Player101(Func<string, string, string> edit = null)
		{
			return new Play(edit).LoggedIn();
		}

		/// <summary>
		/// A path counts as shown only when Lookup finds an object, so a missing button is checked
		/// by negating this.
		/// </summary>
		static bool Shown(string path) { return Player.Lookup(path) != null; }

		[Fact]
		public void CardBoxSortsOpensACardSetsFavouriteAndLeaderAndShowsTheImage()
		{
			using (Play play = Player101().Begin("CardAndTreasure"))
			{
				play.Do("call ClickCardBox", "select SortPullDown LVが高い順", "call OnChangeSortCategory", "call ClickSort");
				// The chosen sort reaches the server as an order clause on the card level.
				Assert.Contains("get_card_list data[MUser][id]=101&data[MCard][order]=TUserCard.level DESC", play.Output);
				// Six owned cards in a box of 50.
				Assert.Equal("6 / 50", play.Label("CardCount"));

				play.Do("click Node#6");
				Assert.Equal("雪の剣士ユキ", play.Label("CharaName"));
				Assert.Equal("110", play.Label("Attack"));
				Assert.True(Shown("ButtonSetFavorite") && Shown("ButtonDispose") && !Shown("ButtonUnSetFavorite"));

				play.Do("call ClickSetFavorite", "dialog yes");
				Assert.Contains("update_user_card_favorite data[TUserCard][id]=1006&data[TUserCard][is_favorite]=1", play.Output);
				// Marking a favourite swaps in the unset button and removes the dispose button, so
				// a favourite cannot be disposed from here.
				Assert.True(Shown("ButtonUnSetFavorite") && Shown("Assert") && !Shown("ButtonDispose"));

				play.Do("call ClickSetLeader", "dialog yes");
				Assert.Contains("dialog: リーダーカードに登録しますか？", play.Output);
				// is_deck_delete is 0 because this leader needs no deck clearing; the next test
				// lowers a_cost to get 1.
				Assert.Contains("update_user_card_leader data[TUserCard][id]=1006&data[TUserCard][m_user_id]=101&data[TUserCard][is_leader]=1&data[Option][is_deck_delete]=0", play.Output);
				Assert.False(Shown("ButtonSetLeader"));

				play.Do("call cardDispClick");
				Assert.Equal("CardDisp", Player.scene);
				play.Do("call cardClick", "call ClickBack");
				// The chosen sort survives the trip through the card display and back.
				Assert.Equal("LVが高い順            ▼", play.Label("SortPullDown"));
				Assert.DoesNotContain("error:", play.Output);
			}
		}

		[Fact]
		public void CardBoxRulesLeaderCostExtendLimitAndCardCount()
		{
			// A leader of higher cost clears the decks first.
			using (Play play = Player101((n, j) => n == "MUsers/get" ? j.Replace("\"a_cost\": \"3\"", "\"a_cost\": \"1\"") : j).Begin("CardBox"))
			{
				// With a_cost cut from 3 to 1 in the profile, making Node#5 leader warns that all
				// decks are cleared and sends is_deck_delete=1.
				play.Do("click Node#5", "call ClickSetLeader", "dialog yes");
				Assert.Contains("一旦全てのデッキをクリアします", play.Output);
				Assert.Contains("data[Option][is_deck_delete]=1", play.Output);
				// next from the leader to a card that may be disposed shows its dispose button again
				play.Do("call ClickBack", "click Node", "call nextClick", "call nextClick", "call nextClick", "call nextClick");
				Assert.Equal("花の精ツバキ", play.Label("CharaName"));
				Assert.True(Shown("ButtonDispose"));
				play.Do("call ClickBack", "click Node", "call nextClick", "call nextClick");
				Assert.True(play.Label("CharaName") == "花の弓使いサクラ" && Shown("ButtonDispose"));
			}
			// The box is extended by one tosei until the server's limit.
			using (Play play = Player101().Begin("CardBox"))
			{
				play.Do("call ClickExtend", "dialog yes", "dialog ok");
				// One extension adds 5 places (50 to 55) and spends one tosei (10 to 9), both
				// saved to PlayerPrefs.
				Assert.Equal("55", PlayerPrefs.GetString("muser_max_card_count"));
				Assert.Equal("9", PlayerPrefs.GetString("muser_tousei_count"));
				Assert.Equal("6 / 55", play.Label("CardCount"));
			}
			// Replacing "200" by "50" lowers the box ceiling to the present size of 50, so the
			// extend is refused before any request.
			using (Play play = Player101((n, j) => n == "Parameters/get" ? j.Replace("\"200\"", "\"50\"") : j).Begin("CardBox"))
			{
				play.Do("call ClickExtend");
				Assert.Contains("dialog: これ以上カードBOXの拡張は行えません。", play.Output);
				Assert.DoesNotContain("max_card_count_update", play.Output);
			}
			// More cards than the box holds: deck edit is refused and the card box opens.
			using (Play play = Player101((n, j) => n == "TUserCards/get_card_count" ? j.Replace("6", "60") : j).Begin("CardAndTreasure"))
			{
				// Every 6 in the count answer becomes 60, above the box size of 50.
				play.Do("call ClickDeckEdit", "dialog ok");
				Assert.Contains("dialog: カードの所持数が、最大数を超えています。", play.Output);
				Assert.Equal("CardBox", Player.scene);
			}
		}

		[Fact]
		public void DisposeShowsTheCoinValueAndCreditsIt()
		{
			using (Play play = Player101().Begin("CardAndTreasure"))
			{
				play.Do("call ClickCardBox", "call backButtonClick", "call ClickCardDispose", "click Node#2");
				// The price check sends zokusei, shinka and level of card 1004.
				Assert.Contains("dispose_check data[zokusei]=2&data[shinka]=1&data[level]=1", play.Output);
				// The 50-coin price is added to the saved 5000, giving the 5050 that is then sent
				// and saved.
				Assert.Equal("売却価格：50コイン\n5000コイン→5050コイン", play.Label("Assert"));

				play.Do("call ClickDispose", "call ClickDisposeOK");
				Assert.Contains("dispose_user_card data[TUserCard][id]=1004&data[MUser][coin]=5050", play.Output);
				Assert.Equal("5050", PlayerPrefs.GetString("muser_coin"));
				Assert.True(Shown("Success View"));
				play.Do("call ClickEnd");
				Assert.Equal("CardDisposeBox", Player.scene);
				Assert.DoesNotContain("error:", play.Output);
			}
		}

		[Fact]
		public void DisposeLeavesOutLeaderAndFavouriteAndGoesBackWhereItCameFrom()
		{
			using (Play play = Player101().Begin("CardBox"))
			{
				// the leader has no dispose button (a favourite neither: see the first test)
				play.Do("click Node");
				Assert.False(Shown("ButtonDispose"));
				// opened from the card box, cancel keeps the card, back returns to the card box
				play.Do("call ClickBack", "click Node#3", "call ClickDispose", "call ClickDispose", "call ClickDisposeCANCEL");
				Assert.True(Shown("Scroll View") && !Shown("Dispose View"));
				play.Do("call ClickBack");
				Assert.Equal("CardBox", Player.scene);

				play.Do("scene CardDisposeBox");
				// Only 1003 to 1006 are listed; 1001 and 1002 are left out as the leader and the
				// favourite.
				Assert.Equal("1003 1004 1005 1006 ", Ids());
				// opened from the dispose box, back returns to the dispose box
				play.Do("click Node", "call ClickBack");
				Assert.Equal("CardDisposeBox", Player.scene);
			}
		}

		static string Ids()
		{
			string ids = "";
			// Looks up Node#1, Node#2 and so on, stopping at the first number with no node. Each
			// id is followed by a space, so four cards give "1003 1004 1005 1006 ".
			for (int i = 1; Player.Lookup("Scroll View/Node#" + i) != null; i++)
				ids += Player.Lookup("Scroll View/Node#" + i).GetComponent<CardNode>().tUserCardId + " ";
			return ids;
		}

		[Fact]
		public void LibraryShowsEveryCardAndOpensOnlyOwnedOnes()
		{
			using (Play play = Player101().Begin("CardBox"))
			{
				play.Do("scene CardLibrary");
				Assert.Contains("get_card_history_list data[TUserCardHistory][m_user_id]=101", play.Output);
				// Card 2 is not owned, so its thumb is the unknown image and clicking it stays in
				// the library.
				Assert.Equal("Images/unknown", Player.Lookup("Node/thumb#2").GetComponent<UI2DSprite>().sprite2D.name);
				play.Do("click Node#2");
				Assert.Equal("CardLibrary", Player.scene);

				play.Do("call ClickKa");
				// ClickKa filters the library by zokusei 3.
				Assert.Contains("data[MCard][zokusei]=3", play.Output);
				play.Do("click Node#6");
				Assert.Equal("CardLibraryDetail", Player.scene);
				Assert.Equal("花の精ツバキ", play.Label("CharaName"));
				Assert.Equal("花", play.Label("Zokusei"));
				Assert.Equal("Images/CardDetail/katananameBG_f", Player.Lookup("CharaNameBG").GetComponent<UI2DSprite>().sprite2D.name);
				play.Do("call ClickBack");
				Assert.Equal("CardLibrary", Player.scene);
				Assert.DoesNotContain("error:", play.Output);
			}
		}
	}
}
