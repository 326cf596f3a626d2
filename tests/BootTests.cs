using System.Linq;
using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void BootReachesTheCityWithANewAccount()
	{
		using (Device device = new Device().Boot())
		{
			Assert.True(device.RunUntil(() => Application.loadedLevelName == "cityView"));
			GameDataManager data = GameDataManager.Instance;
			// A new account must start with exactly the constants from the served definitions.
			Assert.Equal(data.integerConstants["STARTING_COINS"], AccountManager.Instance.Coins);
			Assert.Equal(data.integerConstants["INITIAL_BRICKS"], AccountManager.Instance.Bricks);
			Assert.Equal(data.integerConstants["STARTING_TICKETS"], AccountManager.Instance.Tickets);
			Assert.Equal(data.stringConstants["INITIAL_DRAVOTIX"], DravotixManager.Instance.GetCurrentDravotixData().id);
			Assert.Equal(data.stringConstants["INITIAL_MISSION"], MissionManager.Instance.getCurrentStoryMissionID());
			device.Quit();
			Assert.Contains("game_start", device.AnalyticsEvents());
		}
	}
}
