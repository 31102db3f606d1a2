/*
 * Tests the Other menu and the pages it opens, the sound option, and taking over an account by
 * nickname and password. The other tests start from player 101's saved profile with a known
 * transfer password and stamina below full. The take-over tests start with no saved profile, so
 * they can show that the id is written only after the player confirms. Server answers are
 * rewritten per game to force card-list and login errors.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class OtherTests
	{
		// The saved profile of player 101, as login leaves it, with the password saved at registration.
		static void LoggedIn(Play p)
		{
			// The hikitugi field replaces the server's value, so the password page must show
			// pw101.
			p.LoggedIn(("hikitugi", "pw101"));
			PlayerPrefs.SetString("NOW_HP", "25");
		}

		static bool MusicPlaying()
		{
			// Reads the AudioSource on the object named Sound directly, rather than through the
			// slots that MyPageTests reaches by reflection.
			return Player.Lookup("Sound").GetComponent<AudioSource>().isPlaying;
		}

		[Fact]
		public void OtherMenuOpensNewsOptionAndPagesAndComesBack()
		{
			using (Play p = new Play())
			{
				LoggedIn(p);
				p.Begin("Other").Do("call informationClick");
				// Opening the news posts the player's id, and the rows are then found by label
				// path with a #n index.
				Assert.Contains("server: POST /api/MInformations/get id=101", p.Output);
				Assert.Equal("レアガチャ更新", p.Label("InformationNode/title#2"));
				Assert.Equal("2026-12-01 10:00:00", p.Label("InformationNode/date#3"));
				Assert.Equal("ご利用ありがとうございます。", p.Label("InformationNode/contents#3"));
				// Each pass first returns from the page opened before it, starting with the news,
				// so every page is checked for its way back; the last page opened stays current
				// afterwards.
				foreach (string page in new[] { "informationClick", "optionClick", "riyoukiyakuClick", "sikinClick", "tokuteishouClick" })
				{
					p.Do("call ClickBackToOther");
					Assert.Equal("Other", Player.scene);
					p.Do("call " + page);
				}
				Assert.Equal("TokuteiShoutorihiki", Player.scene);
				// Erase returns to whatever scene this key names, here Option.
				PlayerPrefs.SetString("CommingSoonBack", "Option");
				p.Do("scene CommingSoon", "call Erase");
				Assert.Equal("Option", Player.scene);
				Assert.DoesNotContain("error:", p.Output);
			}
		}

		[Fact]
		public void SoundOffIsSavedShownAgainAndObeyedByTheMusic()
		{
			using (Play p = new Play())
			{
				LoggedIn(p);
				p.Begin("Option");
				Assert.True(MusicPlaying());
				p.Do("toggle ToggleOff on", "call soundOff");
				Assert.Equal(1, PlayerPrefs.GetInt("SoundOff"));
				Assert.False(MusicPlaying());
				p.Do("call ClickBackToOther", "call optionClick");
				// After leaving and reopening Option, the toggle shows the saved off state.
				Assert.True(Player.Lookup("ToggleOff").GetComponent<UIToggle>().value);
				p.Do("toggle ToggleOff off", "call soundOff");
				Assert.Equal(0, PlayerPrefs.GetInt("SoundOff"));
				Assert.True(MusicPlaying());
			}
		}

		[Fact]
		public void TransferMenuShowsTheIdAndPassword()
		{
			using (Play p = new Play())
			{
				LoggedIn(p);
				p.Begin("Other").Do("call hikitugiClick", "call ClickInformation");
				Assert.Equal("DataTransferInformation", Player.scene);
				p.Do("call ClickBackToMenu", "call ClickIDChecker");
				// The id page shows the nickname on a line of its own, and the password page shows
				// the value saved by LoggedIn.
				Assert.Contains("\nテスト勇者\n", p.Label("password"));
				p.Do("call ClickBackToMenu", "call ClickPasswordChecker");
				Assert.Contains("\npw101\n", p.Label("password"));
				p.Do("call ClickBackToMenu", "call ClickBackToOther");
				Assert.Equal("Other", Player.scene);
			}
		}

		[Fact]
		public void TakingOverAnAccountDownloadsItsCardsAndSavesItsProfile()
		{
			using (Play p = new Play())
			{
				// The id and password typed into the two inputs are passed by name to
				// ClickDataTransfer, and they reach the server as the nickname and the hikitugi
				// value.
				p.Begin("DataTransfer").Do("input userId テスト勇者", "input password pass101", "call ClickDataTransfer userId password");
				Assert.Contains("server: POST /api/MUsers/hikitugi_regist data[MUser][nickname]=テスト勇者&data[MUser][hikitugi]=pass101", p.Output);
				Assert.Equal("DataTransferConform", Player.scene);
				// The card list is fetched with the id that the take-over answer returned, before
				// the player confirms.
				Assert.Contains("server: POST /api/TUserCards/get_card_list data[MUser][id]=101", p.Output);
				// reserv 1 is a regular card (normal and alpha images), others are material (normal only).
				Assert.Equal(1, PlayerPrefs.GetInt("MCard3"));
				Assert.NotEqual("", PlayerPrefs.GetString("MCardAlpha1"));
				Assert.Equal("", PlayerPrefs.GetString("MCardAlpha3"));
				// Nothing from the profile is saved on the confirm screen; muser_id stays empty
				// until OK is pressed.
				Assert.Equal("", PlayerPrefs.GetString("muser_id"));
				p.Do("call ClickOK");
				Assert.Equal("MyPage", Player.scene);
				Assert.Equal("101", PlayerPrefs.GetString("muser_id"));
				// The password the player typed is saved, and stamina starts at the profile's full
				// 30.
				Assert.Equal("pass101", PlayerPrefs.GetString("muser_hikitugi"));
				Assert.Equal("0", PlayerPrefs.GetString("muser_gacha_service"));
				Assert.Equal("30", PlayerPrefs.GetString("NOW_HP"));
				Assert.Equal(2, PlayerPrefs.GetInt("NEXT_LEVEL_UP_POINT"));
				// Card 3, taken over as a material, is fetched whole as the prize of its treasure series.
				p.Do("scene TreasureBox", "click TreasureNode#3");
				// Visiting the treasure node of card 3's series fills in its missing alpha image.
				Assert.NotEqual("", PlayerPrefs.GetString("MCardAlpha3"));
			}
		}

		[Fact]
		public void ACardListErrorStillLetsTheTakeOverFinish()
		{
			// The card list answer becomes an error with no data, and the take-over must still
			// print no error and save the id after OK.
			using (Play p = new Play((name, json) => name == "TUserCards/get_card_list" ? "{\"error\": \"x\", \"data\": null}" : json))
			{
				p.Begin("DataTransfer").Do("input userId テスト勇者", "input password pass101", "call ClickDataTransfer userId password");
				Assert.DoesNotContain("error:", p.Output);
				p.Do("call ClickOK");
				Assert.Equal("MyPage", Player.scene);
				Assert.Equal("101", PlayerPrefs.GetString("muser_id"));
			}
		}

		[Fact]
		public void AWrongIdOrPasswordIsRefused()
		{
			// A failed take-over keeps the player on DataTransfer with a message, and the card
			// list is never requested.
			using (Play p = new Play((name, json) => name == "MUsers/hikitugi_regist" ? "{\"error\": \"not found\", \"data\": null}" : json))
			{
				p.Begin("DataTransfer").Do("input userId someone", "input password wrong", "call ClickDataTransfer userId password");
				Assert.Equal("DataTransfer", Player.scene);
				Assert.Equal("ユーザーIDまたはパスワードが\n違っています。", p.Label("textDetail"));
				Assert.DoesNotContain("get_card_list", p.Output);
				// Back from DataTransfer leads to UserRegist.
				p.Do("call ClickBack");
				Assert.Equal("UserRegist", Player.scene);
			}
		}
	}
}
