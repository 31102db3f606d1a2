/*
 * Drives the status-divide screen by handler name and checks the three pull-down labels, the
 * request in Play.Output and the values saved in PlayerPrefs. A sent split clears the points and
 * moves to MyPage. A reply carrying an error leaves the scene, hp and points unchanged.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StatusDivideTests
	{
		/// <summary>
		/// Points are stored after LoggedIn and before the caller's Begin, so the screen reads them
		/// when it starts; edit rewrites a named server reply.
		/// </summary>
		static Play WithPoints(int points, Func<string, string, string> edit = null)
		{
			Play play = new Play(edit).LoggedIn();
			PlayerPrefs.SetInt("NEXT_LEVEL_UP_POINT", points);
			return play;
		}

		/// <summary>
		/// Gives the hp, attack and defence picks in the form "2 1 0".
		/// </summary>
		static string Points(Play play) { return play.Label("HpPullDown") + " " + play.Label("attackPullDown") + " " + play.Label("deffencePullDown"); }

		[Fact]
		public void PointsAreSpreadAndSentFromTheHeaderButton()
		{
			using (Play play = WithPoints(5).Begin("StatusDivide"))
			{
				Assert.Equal("5", play.Label("dividestatus"));
				Assert.Equal("ステータスを5追加できます", play.Label("explain"));
				Assert.Equal("\n20", play.Label("attackLabel"));
				play.Do("call autoClick");
				// All 5 points spread as 2 + 2 + 1.
				Assert.Equal("2 2 1", Points(play));
				play.Do("call okClick", "dialog yes");
				Assert.Contains("server: POST /api/MUsers/status_divide id=101&hp=2&a_cost=2&d_cost=1", play.Output);
				Assert.Equal("32", PlayerPrefs.GetString("muser_hp"));
				Assert.Equal("22", PlayerPrefs.GetString("muser_a_cost"));
				Assert.Equal("16", PlayerPrefs.GetString("muser_d_cost"));
				Assert.Equal(0, PlayerPrefs.GetInt("NEXT_LEVEL_UP_POINT"));
				Assert.Equal("MyPage", Player.scene);
				Assert.Null(Player.Lookup("ButtonStatusDivide"));
				play.Do("call statusClick");
				Assert.Equal("MyPage", Player.scene);
			}
		}

		[Fact]
		public void SpendingMoreThanThePointsOrBelowZeroIsRefused()
		{
			using (Play play = WithPoints(3, (name, json) => name == "MUsers/status_divide" ? json.Replace("\"error\": null", "\"error\": \"x\"") : json).Begin("StatusDivide"))
			{
				// Hp, hp and attack use all 3 points, so the later defence and hp presses change
				// nothing.
				play.Do("call HpPlusOnChange", "call HpPlusOnChange", "call AttackPlusOnChange", "call DeffencePlusOnChange", "call HpPlusOnChange");
				Assert.Equal("2 1 0", Points(play));
				play.Do("select HpPullDown 3", "call hpPullDownChange");
				Assert.Equal("3 0 0", Points(play));
				play.Do("select deffencePullDown 3", "call deffencePullDownChange");
				Assert.Equal("0 0 3", Points(play));
				// Hp is already 0, so only defence drops, from 3 to 2.
				play.Do("call HpMinusOnChange", "call DeffenceMinusOnChange");
				Assert.Equal("0 0 2", Points(play));
				play.Do("call DeffencePlusOnChange");
				play.Do("call okClick", "dialog no");
				Assert.DoesNotContain("status_divide", play.Output);
				// The edited reply holds an error, so hp keeps its 30 and the 3 points stay.
				play.Do("call okClick", "dialog yes");
				Assert.Contains("status_divide id=101&hp=0&a_cost=0&d_cost=3", play.Output);
				Assert.Equal("StatusDivide", Player.scene);
				Assert.Equal("30", PlayerPrefs.GetString("muser_hp"));
				Assert.Equal(3, PlayerPrefs.GetInt("NEXT_LEVEL_UP_POINT"));
			}
		}
	}
}
