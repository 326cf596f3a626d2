using System.Linq;
using UnityEngine;
using Xunit;

// Missions and levelling up: the HUD's mission queue, the story list and its mission chances, the level-up and unlocks
// screens (a story mission completed by its won fight: InvasionTests).
public class MissionTests
{
	// A player whose account the operator changed (modifications taken at boot), booted.
	static Device Modified(string modifications)
	{
		Device device = new Device();
		device.Queue(modifications);
		return device.Boot();
	}

	// Moved past the first-time tutorial (the SKIP_FTUE reset): the first story missions done, level 5.
	static Device PastTheTutorial()
	{
		Device device = Modified(Device.SkipTutorial);
		Assert.True(device.RunUntil(() => AccountManager.Instance.Level == 5));
		return device;
	}

	static T Shown<T>(Device device) where T : Component
	{
		Assert.True(device.RunUntil(() => Object.FindObjectOfType(typeof(T)) != null));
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
	public void AWonFightThatLevelsUpShowsTheLevelUpScreenAfterTheVictory()
	{
		// The operator sets experience at 99% of the way to the next level.
		using (Device veteran = InvasionTests.Veteran())
		using (Device device = InvasionTests.Restart(veteran, "XP", 99))
		{
			InvasionTests.EnterDistrict(device, "bankDistrict");
			Assert.Equal(5, AccountManager.Instance.Level);
			// A generic invasion from the build HUD's start button; the player's shot kills an enemy and the time runs out.
			Tap(HUD.Instance, "btn_startbattle");
			Zombie enemy = InvasionTests.Fight(device)[0];
			GameObject player = PlayerCharacter.Instance.gameObject;
			enemy.SendMessage("OnTakeDamage", new DamageEvent(DamageEvent.DamageSourceType.PLAYER_WEAPON, "kr_dartGun", 10000f, player, player.transform.position));
			VictoryPopup victory = InvasionTests.Shown<VictoryPopup>(device);
			device.Run(10f);
			Tap(victory, "btn_Finish");
			Assert.Equal(6, AccountManager.Instance.Level);
			LevelUpMenu menu = Shown<LevelUpMenu>(device);
			Assert.Equal("6", menu.levelText.Text);
			device.Run(0.5f);

			// Continue turns to what the level makes available (at most three: kreons, weapons, then buildings); the
			// tables make nothing new at level 6. The next continue closes it.
			Tap(menu, "btn_continue");
			Assert.False(menu.levelDisplayState.activeSelf);
			Assert.True(menu.nowAvailableText.renderer.enabled);
			Assert.Empty(menu.unlockedItemsMount.GetComponentsInChildren<LevelUpUnlock>());
			Tap(menu, "btn_continue");
			device.Run(0.1f);
			Assert.True(menu == null);
		}
	}

	[Fact]
	public void PlayingFromTheStoryListTakesAMissionChanceAtTheStartAndWithNoneOffersARefill()
	{
		using (Device device = Scenes.InDistrict("policeDistrict", map => map.gameHUD = Scenes.Load("ShootingHUD"), PastTheTutorial()))
		{
			CloseUnlocks(device);
			// The HUD's queue holds a button for each challenge dealt.
			int challenges = MissionManager.Instance.MissionsInProgress.Values.Count(m => m.getMissionData().missionType != MissionType.STORY);
			Assert.Equal(GameDataManager.Instance.integerConstants["ACTIVE_MISSIONS_COUNT"], challenges);
			Assert.Equal(challenges, HUD.Instance.missionQueue.GetComponentsInChildren<MissionQueueButton>().Length);

			// The story list's first opening gives the free chances; the district's story mission is the one to play.
			StorySelectItem item = InvasionTests.StoryItem(device);
			Assert.Equal(5, AccountManager.Instance.MissionChance);
			Assert.Equal("5", item.GetComponentInParent<StorySelectPopup>().missionChanceText.Text);
			Assert.True(item.playNewStoryText.gameObject.activeSelf);

			// Each play takes one chance, at the start of its fight (the pre-battle popup's btn_StartBattle); here each fight
			// is lost at once.
			for (int chances = 5; chances > 0; chances--)
			{
				Tap(item, "btn_play");
				Assert.Equal(chances, AccountManager.Instance.MissionChance);
				InvasionTests.Lose(device, InvasionTests.Fight(device)[0]);
				Assert.Equal(chances - 1, AccountManager.Instance.MissionChance);
				item = InvasionTests.StoryItem(device);
			}

			// With none, play offers a refill for bricks and takes nothing; the refill gives five chances for TOKEN_REFILL
			// bricks.
			MapCustomizationHud hud = (MapCustomizationHud)HUD.Instance;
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
			Assert.True(device.RunUntil(() => item == null && Object.FindObjectOfType(typeof(PreBattlePopup)) != null));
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
