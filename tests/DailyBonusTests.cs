using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DailyBonusTests
{
	// The city view's CityHUD checks the bonus from its Start; the rest of that Start needs the city scene,
	// so the HUD stays disabled and the check is started by name as Start starts it.
	[Fact]
	public void TheDailyBonusFollowsTheStreakAndTheTable()
	{
		using (Device device = new Device().Boot())
		{
			Assert.True(device.RunUntil(() => Application.loadedLevelName == "cityView"));
			TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_FTUE);
			CityHUD hud = new GameObject("CityHUD").AddComponent<CityHUD>();
			hud.enabled = false;
			PlayerStateManager.PersistantData data = PlayerStateManager.Instance.Data;
			double interval = GameDataManager.Instance.floatConstants["DAILY_BONUS_TIME"];
			List<DailyBonusRewards> days = GameDataManager.Instance.dailyBonusRewards.Values.ToList();

			System.Func<double, int, DailyBonusPopup> check = (intervalsAgo, count) =>
			{
				data.dailyRewardCount = count;
				data.lastTimeGivenReward = WebRequestManager.Instance.serverSecondsSinceEpoc - intervalsAgo * interval;
				hud.StartCoroutine("CheckDailyBonus");
				device.Run(1.5f);
				return Object.FindObjectOfType(typeof(DailyBonusPopup)) as DailyBonusPopup;
			};
			// Today's coins: within the row's bounds, on its rounding step, paid in, shown, and kept for the run.
			System.Action<DailyBonusPopup, DailyBonusRewards, int> paid = (popup, row, coinsBefore) =>
			{
				int coins = data.pastRewards.Last();
				Assert.InRange(coins, row.coinBonusMin, row.coinBonusMax);
				Assert.Equal(0, coins % row.roundFactor);
				Assert.Equal(coinsBefore + coins, AccountManager.Instance.Coins);
				Assert.Equal(LanguageManager.Instance.formatIntNumber(coins), popup.coinsText.Text);
				popup.closeButton.SendMessage("OnButtonClicked");
				device.Run(0.2f);
				Assert.Null(Object.FindObjectOfType(typeof(DailyBonusPopup)));
			};

			// Under one interval since the last reward: nothing.
			Assert.Null(check(0.5, 2));
			Assert.Equal(2, data.dailyRewardCount);

			// Between one and two intervals: the streak goes on to the third row.
			data.pastRewards = new List<int> { 110, 220 };
			int coinsBefore = AccountManager.Instance.Coins;
			DailyBonusPopup third = check(1.5, 2);
			Assert.Equal(3, data.dailyRewardCount);
			Assert.Equal(new[] { 110, 220 }, data.pastRewards.Take(2));
			Assert.InRange(data.lastTimeGivenReward, WebRequestManager.Instance.serverSecondsSinceEpoc - 5, WebRequestManager.Instance.serverSecondsSinceEpoc);
			paid(third, days[2], coinsBefore);

			// Over two intervals: the streak starts again at the first row, with an empty run.
			coinsBefore = AccountManager.Instance.Coins;
			DailyBonusPopup restarted = check(3, 3);
			Assert.Equal(1, data.dailyRewardCount);
			Assert.Single(data.pastRewards);
			paid(restarted, days[0], coinsBefore);

			// The last row's bricks (2 to 5, rounded by 10) stay within bounds; the day after it the table starts over.
			int bricksBefore = AccountManager.Instance.Bricks;
			coinsBefore = AccountManager.Instance.Coins;
			paid(check(1.5, days.Count - 1), days[days.Count - 1], coinsBefore);
			Assert.InRange(AccountManager.Instance.Bricks - bricksBefore, days[days.Count - 1].brickBonusMin, days[days.Count - 1].brickBonusMax);
			coinsBefore = AccountManager.Instance.Coins;
			paid(check(1.5, days.Count), days[0], coinsBefore);
			Assert.Equal(days.Count + 1, data.dailyRewardCount);
			Assert.Single(data.pastRewards);
		}
	}
}
