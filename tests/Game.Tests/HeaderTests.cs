/*
 * Checks stamina regeneration: StaminaAfter saves max HP 30, a current value, kaifuku 2 and a last
 * charge time, then adds a Common component and reads back the NOW_HP it leaves.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class HeaderTests
	{
		static string StaminaAfter(int nowHp, TimeSpan since)
		{
			using (new Play())
			{
				PlayerPrefs.SetString("muser_hp", "30");
				PlayerPrefs.SetString("NOW_HP", nowHp.ToString());
				PlayerPrefs.SetString("muser_kaifuku", "2");
				PlayerPrefs.SetString("LastHpChargeTime", (DateTime.Now - since).ToString());
				new GameObject("Common").AddComponent<Common>();
				return PlayerPrefs.GetString("NOW_HP");
			}
		}

		[Fact]
		public void StaminaGrowsByKaifukuForEachWholeMinuteCappedAtMaxHp()
		{
			// 7.5 minutes counts as 7 whole minutes, so 10 + 7 × 2 = 24; 20 minutes would give 50
			// and is capped at 30; 50 seconds adds nothing.
			Assert.Equal("24", StaminaAfter(10, TimeSpan.FromSeconds(7 * 60 + 30)));
			Assert.Equal("30", StaminaAfter(10, TimeSpan.FromMinutes(20)));
			Assert.Equal("10", StaminaAfter(10, TimeSpan.FromSeconds(50)));
		}
	}
}
