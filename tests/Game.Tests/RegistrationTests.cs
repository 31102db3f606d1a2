/*
 * Walks a new player through registration, choosing an element and the first gacha, and checks how
 * bad names and invite codes are refused. Each test opens a fresh game at the scene under test and
 * rewrites a server answer where a refusal or error is needed. Name and invite-code length are
 * checked before any request is sent; taken names and unknown invite players come from the
 * validate_check answer.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RegistrationTests
	{
		/// <summary>
		/// Returns the text currently held by the named input field.
		/// </summary>
		static string Input(string name) { return Player.Lookup(name).GetComponent<UIInput>().value; }

		[Fact]
		public void NewPlayerRegistersPicksAnElementAndSeesTheFirstCard()
		{
			using (Play play = new Play().Begin("FirstTimeTop"))
			{
				play.Do("call ClickStart");
				// The id field starts out filled with a suggested name.
				Assert.Equal("sakura2026", Input("InputUserId"));
				play.Do("input InputUserId tester01", "call ClickOk");
				Assert.Equal("UserConform", Player.scene);
				Assert.Contains("tester01", play.Label("NavThumMsg1"));
				play.Do("call ClickOk");
				// Registration posts an empty id with the nickname, then saves the id 101 from the
				// answer and starts stamina at 20.
				Assert.Contains("server: POST /api/MUsers/regist data[MUser][id]=&data[MUser][nickname]=tester01", play.Output);
				Assert.Equal("101", PlayerPrefs.GetString("muser_id"));
				Assert.Equal("20", PlayerPrefs.GetString("NOW_HP"));
				Assert.Contains("テスト勇者様", play.Label("NavThumMsg1"));
				// Choosing Setsu sends element 1 with the profile and with the first normal gacha.
				play.Do("call ClickOk", "call SelectBySetsu", "call ClickDecision");
				Assert.Contains("data[MUser][zokusei]=1&", play.Output);
				Assert.Contains("server: POST /api/MSeasonGachas/try_first_gacha data[id]=101&data[zokusei]=1", play.Output);
				Assert.Equal("FirstNormalGachaAnimation", Player.scene);
				// The tap opens the doors; the end of their tween starts the cut effect.
				play.Do("touch", "wait 3");
				Assert.Equal("雪の剣士ユキ", play.Label("CharaName"));
				Assert.Equal("雪の剣士ユキ　推参!!", play.Label("gotCardMsg"));
				Assert.Equal("白銀の剣を操る剣士。", play.Label("gotCardComment"));
				play.Do("call ClickExit");
				Assert.Equal("MyPage", Player.scene);
				Assert.DoesNotContain("error:", play.Output);
			}
		}

		[Fact]
		public void NamesAndInviteCodesAreRefusedAsUserRegistSays()
		{
			// Taken turns every true in the validate_check answer into false, so any name counts
			// as already used.
			using (Play play = new Play(Taken).Begin("UserRegist"))
			{
				// Five characters fail the length rule on the client, so validate_check is never
				// called.
				play.Do("input InputUserId abcde", "call ClickOk");
				Assert.Contains("dialog: 名前は6文字以上入力してください", play.Output);
				Assert.DoesNotContain("validate_check", play.Output);
				play.Do("dialog ok", "input InputUserId tester01", "call ClickOk");
				Assert.Contains("dialog: ユーザーIDが重複しております。", play.Output);
				Assert.Equal("UserRegist", Player.scene);
			}
			using (Play play = new Play().Begin("UserRegist"))
			{
				// The name is accepted, but a three-character invite code fails its own length
				// rule.
				play.Do("input InputUserId tester01", "input InputInviteId abc", "call ClickOk");
				Assert.Contains("dialog: 招待IDは6文字以上入力してください", play.Output);
				play.Do("dialog ok", "input InputInviteId ABC123", "call ClickOk");
				// The invite check reads a free name as an unknown player.
				Assert.Contains("validate_check id=&nickname=ABC123&", play.Output);
				Assert.Contains("dialog: 招待IDに指定されたユーザーIDは見つかりませんでした。", play.Output);
				// The invite code is saved even though the player it names is not found.
				Assert.Equal("ABC123", PlayerPrefs.GetString("muser_shoutai_user_id"));
				Assert.Equal("UserRegist", Player.scene);
			}
		}

		/// <summary>
		/// Rewrites only the validate_check answer and passes all others through unchanged.
		/// </summary>
		static string Taken(string name, string json) { return name == "MUsers/validate_check" ? json.Replace("true", "false") : json; }

		[Fact]
		public void RegistrationErrorRestartsAndFreeRareDrawIsUsedFirst()
		{
			// A registration error clears nothing into muser_id, and ok returns the player to
			// UserRegist to start again.
			using (Play play = new Play((name, json) => name == "MUsers/regist" ? json.Replace("\"error\": null", "\"error\": {\"message\": \"x\"}") : json))
			{
				PlayerPrefs.SetString("muser_nickname", "tester01");
				play.Begin("UserConform").Do("call ClickOk");
				Assert.Contains("dialog: エラーが発生しました、初めからやり直してください", play.Output);
				Assert.Equal("", PlayerPrefs.GetString("muser_id"));
				play.Do("dialog ok");
				Assert.Equal("UserRegist", Player.scene);
			}
			// Two free rare draws at login make the element choice lead to the first rare gacha;
			// afterwards the saved count is 1, one less than before.
			using (Play play = new Play((name, json) => name == "MUsers/login_update" ? json.Replace("\"gacha_service\": \"0\"", "\"gacha_service\": \"2\"") : json))
			{
				play.Begin("ZokuseiSetting").Do("call SelectByKa");
				Assert.NotNull(Player.Lookup("KaDetails"));
				play.Do("call ClickDecision");
				Assert.Contains("try_first_rare_gacha data[id]=101&data[gacha_service]=0&data[tousei_count]=2&data[zokusei]=1", play.Output);
				Assert.Equal("RareGachaAnimation", Player.scene);
				Assert.Equal("1", PlayerPrefs.GetString("muser_gacha_service"));
				Assert.Equal("花の精ツバキ", play.Label("CharaName"));
			}
		}
	}
}
