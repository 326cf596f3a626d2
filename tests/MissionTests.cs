using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Missions and levelling up: the mission-complete popup, the HUD's mission queue, the story list, the level-up and
// unlocks screens.
public class MissionTests
{
	// A player whose account the operator changed (modifications taken at boot), booted.
	static Device Modified(string modifications)
	{
		Device device = new Device();
		string user = SystemInfo.deviceUniqueIdentifier + "@guest";
		ServerDataTests.SignIn(device.Server, user);
		File.WriteAllText(Path.Combine(device.Server.AccountFolder(user), "modifications.json"), modifications);
		return device.Boot();
	}

	// Moved past the first-time tutorial (the SKIP_FTUE reset): the first story missions done, level 5.
	static Device PastTheTutorial()
	{
		Device device = Modified("[{\"name\":\"SKIP_FTUE\",\"value\":true,\"operation\":\"RESET\"}]");
		Assert.True(device.RunUntil(() => AccountManager.Instance.Level == 5));
		return device;
	}

	static T Shown<T>(Device device) where T : Component
	{
		Assert.True(device.RunUntil(() => Object.FindObjectOfType(typeof(T)) != null, 3f));
		return (T)Object.FindObjectOfType(typeof(T));
	}

	static void Tap(Component view, string button)
	{
		view.transform.Find(button).SendMessage("OnButtonClicked");
	}

	// Entering a district shows what the operator's jump unlocked; missions wait while it is open.
	static void CloseUnlocks(Device device)
	{
		Tap(Shown<UnlocksMenu>(device), "btn_continue");
		device.Run(0.1f);
	}

	[Fact]
	public void AStoryMissionWonInAFightShowsItsCompletePopupThenPays()
	{
		using (Device device = Scenes.InDistrict("policeDistrict", null, PastTheTutorial()))
		{
			CloseUnlocks(device);
			// The HUD's queue holds a button for each challenge dealt.
			int challenges = MissionManager.Instance.MissionsInProgress.Values.Count(m => m.getMissionData().missionType != MissionType.STORY);
			Assert.Equal(GameDataManager.Instance.integerConstants["ACTIVE_MISSIONS_COUNT"], challenges);
			Assert.Equal(challenges, HUD.Instance.missionQueue.GetComponentsInChildren<MissionQueueButton>().Length);

			string mission = MissionManager.Instance.getCurrentStoryMission();
			MissionData data = GameDataManager.Instance.missions[mission];
			MissionState state = MissionManager.Instance.getMissionState(mission);
			int coins = AccountManager.Instance.Coins, xp = AccountManager.Instance.Experience;
			int rewardCoins = state.getRewardAmount("COINS"), rewardXp = state.getRewardAmount("XP");
			string unlocked = GameDataManager.Instance.districtUnlockEvents[mission][0];
			Assert.False(MissionManager.Instance.isZoneUnlocked(unlocked));

			// What a won invasion reports (RegimentRunner's ending, before the victory popup).
			MissionManager.Instance.invasionCompleted(MissionManager.Instance.getInvasionForCurrentStoryMission());
			MissionCompleteDisplay popup = Shown<MissionCompleteDisplay>(device);
			Assert.Equal(data.description, popup.displayTitle.Text);
			Assert.Equal(rewardCoins.ToString(), popup.coinField.Text);
			Assert.Equal(rewardXp.ToString(), popup.xpField.Text);
			Assert.Equal(coins, AccountManager.Instance.Coins);

			Assert.True(device.RunUntil(() => popup == null, 10f));
			Assert.True(device.RunUntil(() => MissionManager.Instance.hasCompletedMission(mission), 1f));
			Assert.Equal(coins + rewardCoins, AccountManager.Instance.Coins);
			Assert.Equal(xp + rewardXp, AccountManager.Instance.Experience);
			Assert.Equal(data.nextMission, MissionManager.Instance.getCurrentStoryMission());
			Assert.True(MissionManager.Instance.isZoneUnlocked(unlocked));
			Assert.Contains(unlocked, AccountManager.Instance.enqueuedDistrictUnlocks);
		}
	}

	[Fact]
	public void ALevelUpShowsItsScreenWithWhatTheLevelUnlocks()
	{
		using (Device device = Scenes.InDistrict("bankDistrict"))
		{
			int level = AccountManager.Instance.Level;
			// A lost fight whose kills are worth the next level: its failure popup, as the fight's HUD shows it.
			RegimentRunner.Instance.updateXPGainedDuringInvasion(AccountManager.Instance.LevelUpExperienceRequired);
			FailurePopup failure = ComplexGuiUtilities.createGameObjectAndGetComponent<FailurePopup>("Prefabs/Popups/popup_failure");
			failure.SetInvasionDetails(MapManager.Instance.currentInvasion.invasionId);
			device.Run(0.5f);

			Tap(failure, "btn_Finish");
			Assert.Equal(level + 1, AccountManager.Instance.Level);
			LevelUpMenu menu = Shown<LevelUpMenu>(device);
			Assert.Equal((level + 1).ToString(), menu.levelText.Text);
			device.Run(0.5f);

			// Continue turns to what the level makes available: at most three, kreons, weapons, then buildings.
			Tap(menu, "btn_continue");
			Assert.False(menu.levelDisplayState.activeSelf);
			Assert.True(menu.nowAvailableText.renderer.enabled);
			string[] cards = menu.unlockedItemsMount.GetComponentsInChildren<LevelUpUnlock>().Select(u => u.itemName.Text).ToArray();
			Assert.Equal(new[] { "Blaze Bolt", "Water Cannon", "Clinic" }, cards);

			Tap(menu, "btn_continue");
			device.Run(0.1f);
			Assert.True(menu == null);
		}
	}

	[Fact]
	public void PlayingFromTheStoryListNeedsAMissionChanceAndWithNoneOffersARefill()
	{
		using (Device device = Scenes.InDistrict("policeDistrict", null, PastTheTutorial()))
		{
			CloseUnlocks(device);
			MapCustomizationHud hud = (MapCustomizationHud)HUD.Instance;
			hud.storyStartButton.SendMessage("OnButtonClicked");
			StorySelectPopup list = Shown<StorySelectPopup>(device);
			device.Run(1f);
			// The first opening gives the free chances; the district's story mission is the one to play.
			Assert.Equal(5, AccountManager.Instance.MissionChance);
			Assert.Equal("5", list.missionChanceText.Text);
			StorySelectItem item = list.GetComponentsInChildren<StorySelectItem>().Single();
			Assert.True(item.playNewStoryText.gameObject.activeSelf);

			// Each story fight started spends one (PreBattlePopup's btn_StartBattle). With none, play offers a refill
			// for bricks and takes nothing; the refill gives five chances for TOKEN_REFILL bricks.
			for (int i = 0; i < 5; i++)
				AccountManager.Instance.UpdateMissionChance(-1);
			int bricks = AccountManager.Instance.Bricks;
			Tap(item, "btn_play");
			FinishNowMenuPopupScript refill = Shown<FinishNowMenuPopupScript>(device);
			Assert.Equal(0, AccountManager.Instance.MissionChance);
			Assert.Equal(bricks, AccountManager.Instance.Bricks);
			Assert.False(hud.startBtnPressed);
			device.Run(0.5f);
			Tap(refill, "btn_confirm");
			Assert.Equal(5, AccountManager.Instance.MissionChance);
			Assert.Equal(bricks - GameDataManager.Instance.integerConstants["TOKEN_REFILL"], AccountManager.Instance.Bricks);

			// With a chance, play closes the list and starts the story invasion.
			Tap(item, "btn_play");
			Assert.True(hud.startBtnPressed);
			Assert.True(device.RunUntil(() => list == null, 2f));
		}
	}

	[Fact]
	public void TheUnlocksScreenShowsTheDistrictsThatMissionsUnlockedOnce()
	{
		using (Device device = Scenes.InDistrict("policeDistrict", null, PastTheTutorial()))
		{
			// The operator's jump completed the mission that unlocks the police district.
			string mission = GameDataManager.Instance.districts["policeDistrict"].unlockMission;
			Assert.True(MissionManager.Instance.hasCompletedMission(mission));
			Assert.True(MissionManager.Instance.isZoneUnlocked("policeDistrict"));
			UnlocksMenu unlocks = Shown<UnlocksMenu>(device);
			string[] cards = unlocks.GetComponentsInChildren<StuffUnlocked>().Select(u => u.itemName.Text).ToArray();
			Assert.Contains(GameDataManager.Instance.districts["policeDistrict"].displayName, cards);
			Assert.Empty(AccountManager.Instance.enqueuedDistrictUnlocks);

			Tap(unlocks, "btn_continue");
			device.Run(0.1f);
			Assert.True(unlocks == null);
			Assert.False(AccountManager.Instance.unlocksMutex);
		}
	}

	[Fact]
	public void ExperienceAtTheMaximumLevelChangesNothing()
	{
		// The operator sets the top level of the level table, then adds experience; the fights add theirs as their popups do.
		using (Device device = Modified("[{\"name\":\"LEVEL\",\"value\":20,\"operation\":\"SET\"},{\"name\":\"XP\",\"value\":50,\"operation\":\"ADD\"}]"))
		{
			Assert.True(device.RunUntil(() => AccountManager.Instance.Level == 20));
			Assert.True(AccountManager.Instance.IsAtMaxLevel);
			Assert.Equal(0, AccountManager.Instance.Experience);
			AccountManager.Instance.AddExperience(100);
			AccountManager.Instance.UpdateExperience(true);
			Assert.Equal(20, AccountManager.Instance.Level);
			Assert.Equal(0, AccountManager.Instance.Experience);
		}
	}
}
