using System.Linq;
using UnityEngine;
using Xunit;

// The city overview, entering a district in build mode, and the coins that a district's buildings pay out.
public class CityTests
{
	static PaymentCollectionState Payout { get { return PlayerStateManager.Instance.Data.lastCollectionTime["bankDistrict"]; } }

	static double SecondsToNotice { get { return PlayerStateManager.Instance.Data.endNotificationTime - WebRequestManager.Instance.serverSecondsSinceEpoc; } }

	// A player past the tutorial whom the operator set back to the bank's second story mission (no challenges, which pay
	// coins, are dealt before the bank's last).
	static Device InTheBankStory()
	{
		return BuildMenuTests.Veteran("[{\"name\":\"MISSION\",\"value\":2,\"operation\":\"SET\"}]");
	}

	// The bank district with a vault on its plot (what the buy button hands the plot), counted by the district's payout.
	static Device WithVault()
	{
		Device device = Scenes.InDistrict(InTheBankStory(), "bankDistrict", map => Scenes.Plot(map, "plot_01", Building.BUILDING_TYPE.DEFENSE_BUILDING));
		Scenes.Plot("plot_01").installBuilding(GameDataManager.Instance.GetInstallableData("bldg_vault"), true, true);
		Assert.True(device.RunUntil(() => Payout.lastBuildingCount == 1));
		return device;
	}

	// The phone put away for some hours: the server's clock moves on, and the game asks it the time when it comes back.
	static void Away(Device device, double hours)
	{
		EngineLoop.SendPause(true);
		device.Server.Advance(hours * 3600);
		EngineLoop.SendPause(false);
	}

	[Fact]
	public void TheCityLeadsIntoTheBankDistrictInBuildModeAndBack()
	{
		using (Device device = Scenes.InCity(InTheBankStory()))
		{
			Scenes.Holds("Level_1_Bank", () => Scenes.District("bankDistrict", null));
			CityHUD city = (CityHUD)HUD.Instance;
			// One indicator per district, in the district's colour.
			Assert.True(device.RunUntil(() => city.unpinnedRoot.childCount == GameDataManager.Instance.districts.Count));
			Assert.Equal(GameDataManager.Instance.districts.Values.Select(d => "btn_Location" + d.displayColour),
				city.unpinnedRoot.Cast<Transform>().Select(t => t.name));

			// The story button shows the current story mission's district, the bank, open.
			city.storyButton.SendMessage("OnButtonClicked");
			CityDistrictIndicator bank = Assert.Single(city.unpinnedRoot.GetComponentsInChildren<CityDistrictIndicator>());
			Assert.Equal("btn_LocationBLUE", bank.name);
			Assert.True(bank.unlockedIcon.activeSelf && !bank.lockState.activeSelf);

			// A finger dragged across the city puts the highlight away; the story button brings it back.
			foreach (Vector2 at in new[] { new Vector2(100, 100), new Vector2(300, 100) })
			{
				Input.touches = new[] { new Touch { fingerId = 1, position = at, phase = at.x == 100 ? TouchPhase.Began : TouchPhase.Moved } };
				device.Run(0.05f);
			}
			Input.touches = new Touch[0];
			Assert.False(bank.gameObject.activeSelf);
			city.storyButton.SendMessage("OnButtonClicked");
			Assert.True(bank.gameObject.activeSelf);

			// Its tap flies through the bank's tunnel into the district, in build mode with its HUD; citizens wander there.
			bank.SendMessage("OnButtonClicked");
			Assert.True(AccountManager.Instance.isTunnelAnimator);
			Assert.True(device.RunUntil(() => HUD.Instance is MapCustomizationHud && !AccountManager.Instance.isTunnelAnimator));
			Assert.Equal("Level_1_Bank", Application.loadedLevelName);
			Assert.Equal(MapMode.Building, MapManager.Instance.CurrentMapMode);
			Assert.True(MapManager.Instance.mainCamera.gameObject.activeSelf);
			Assert.Null(Object.FindObjectOfType(typeof(TunnelAnimator)));
			NavMeshAgent[] citizens = Object.FindObjectsOfType(typeof(CitizenDravotix)).Select(c => ((CitizenDravotix)c).GetComponent<NavMeshAgent>()).ToArray();
			Assert.InRange(citizens.Length, 1, GameDataManager.Instance.districts["bankDistrict"].citizensMax);
			Assert.All(citizens, c => Assert.True(c.hasPath));

			HUD.Instance.transform.Find("btn_cityView").SendMessage("OnButtonClicked");
			Assert.True(device.RunUntil(() => HUD.Instance is CityHUD && Application.loadedLevelName == "cityView"));
		}
	}

	[Fact]
	public void TheCoinIconOverTheMainBuildingPaysTheHoursPassedOnce()
	{
		using (Device device = WithVault())
		{
			int coins = AccountManager.Instance.Coins;
			Away(device, 3);
			DamagableBuilding_Special main = MapManager.Instance.specialBuilding;
			Assert.True(device.RunUntil(() => main.coinIcon != null));
			GameObject icon = main.coinIcon;
			Assert.Same(HUD.Instance.transform, icon.transform.parent);

			// One vault at 20 coins an hour for 3 hours (and the minutes the game ran on).
			icon.SendMessage("OnButtonClicked");
			Assert.InRange(AccountManager.Instance.Coins - coins, 60, 61);
			Assert.Equal(0, Payout.payout);
			coins = AccountManager.Instance.Coins;
			icon.SendMessage("OnButtonClicked");
			Assert.Equal(coins, AccountManager.Instance.Coins);
			Assert.True(device.RunUntil(() => icon == null));
		}
	}

	[Fact]
	public void ALockedDistrictIsRefusedWithItsReason()
	{
		using (Device device = new Device())
		{
			// The operator skips the player's first-time tutorial (up to the sixth mission); the game takes it at its start.
			device.Queue(Device.SkipTutorial);
			Scenes.InCity(device);
			CityHUD city = (CityHUD)HUD.Instance;
			Assert.True(device.RunUntil(() => city.unpinnedRoot.childCount == GameDataManager.Instance.districts.Count));

			// A mission in the still locked mansion district, picked from the challenge list (MissionQueue), shows its
			// indicator, locked; its tap says why and goes nowhere.
			city.showHighlightForSpot("mansionDistrict");
			CityDistrictIndicator mansion = Assert.Single(city.unpinnedRoot.GetComponentsInChildren<CityDistrictIndicator>());
			Assert.True(mansion.lockState.activeSelf && !mansion.unlockedIcon.activeSelf);
			mansion.SendMessage("OnButtonClicked");
			device.Run(0.1f);
			GenericNoticePopupMenu notice = PopupManager.Instance.ActivePopup.GetComponent<GenericNoticePopupMenu>();
			Assert.Equal("Zone Locked", notice.titleTextMesh.GetComponent<TextMesh>().text);
			Assert.False(AccountManager.Instance.isTunnelAnimator);
			device.Run(3);
			Assert.Same(city, HUD.Instance);
		}
	}

	[Fact]
	public void ThePayoutStopsAtItsCapacityWhichBricksRaise()
	{
		using (Device device = WithVault())
		{
			int coins = AccountManager.Instance.Coins, bricks = AccountManager.Instance.Bricks;
			UpgradeCostData level0 = GameDataManager.Instance.upgradeCosts["district1_upgrade0"], level1 = GameDataManager.Instance.upgradeCosts["district1_upgrade1"];
			// 12 hours at 20 an hour would be 240: the payout holds 200.
			Away(device, 12);
			Assert.True(device.RunUntil(() => Payout.payout == level0.maxCapacity));

			// The main building's tap opens the payout menu; its collect button pays what it holds, once.
			MapManager.Instance.specialBuilding.ClickableArea.SendMessage("OnButtonClicked");
			PayOutMenuScript menu = ((MapCustomizationHud)HUD.Instance).PayOutMenu.GetComponent<PayOutMenuScript>();
			Assert.True(menu.isMenuUp);
			device.Run(1);
			menu.collectionButton.SendMessage("OnButtonClicked");
			Assert.Equal(coins + level0.maxCapacity, AccountManager.Instance.Coins);
			menu.collectionButton.SendMessage("OnButtonClicked");
			Assert.Equal(coins + level0.maxCapacity, AccountManager.Instance.Coins);
			Assert.Equal(0, Payout.payout);

			// The capacity upgrade takes its bricks through the cost popup; the payout then holds more, and earns faster.
			menu.upgradeButton.SendMessage("OnButtonClicked");
			CostBricksPopupScript.Instance.transform.Find("btn_confirm").SendMessage("OnButtonClicked");
			Assert.Equal(bricks - level1.costBricks, AccountManager.Instance.Bricks);
			Assert.Equal(new[] { "district1_upgrade1", "district1_upgrade1" }, new[] { Payout.capKey, Payout.earnKey });
			Away(device, 24);
			Assert.True(device.RunUntil(() => Payout.payout == level1.maxCapacity));

			// The next level takes the last 10 bricks; the one after, with too few, takes none and opens the HQ store's treasury.
			menu.upgradeButton.SendMessage("OnButtonClicked");
			CostBricksPopupScript.Instance.transform.Find("btn_confirm").SendMessage("OnButtonClicked");
			menu.upgradeButton.SendMessage("OnButtonClicked");
			Assert.True(device.RunUntil(() => DravotixStoreMenu.Instance != null));
			Assert.Equal(0, AccountManager.Instance.Bricks);
			Assert.Equal("district1_upgrade2", Payout.capKey);
			device.Run(2.5f);
			Assert.Equal("TREASURY", Assert.Single(DravotixStoreMenu.Instance.tabs, t => t.button.IsOn).name);
			Assert.All(DravotixStoreMenu.Instance.purchasableItemsScroller.Entries, e => Assert.NotNull(e.GetComponent<DravotixStoreTreasury>()));
		}
	}

	[Fact]
	public void TheBuildingBonusNoticeIsDueWhenThePayoutIsFull()
	{
		using (Device device = WithVault())
		{
			// Back in the city (where the daily bonus offered first is closed), the bank's coin icon pays and the notice is
			// set for when the next level's capacity (400) fills at its rate (30 an hour) from one vault.
			Scenes.Holds("cityView", () => Scenes.City());
			HUD.Instance.transform.Find("btn_cityView").SendMessage("OnButtonClicked");
			Assert.True(device.RunUntil(() => HUD.Instance is CityHUD));
			CityHUD city = (CityHUD)HUD.Instance;
			InvasionTests.Shown<DailyBonusPopup>(device).closeButton.SendMessage("OnButtonClicked");
			int coins = AccountManager.Instance.Coins;
			Away(device, 3);
			Assert.True(device.RunUntil(() => city.locationGoldMount.childCount == 1));
			city.locationGoldMount.GetChild(0).SendMessage("OnButtonClicked");
			Assert.InRange(AccountManager.Instance.Coins - coins, 60, 61);
			Assert.InRange(SecondsToNotice, 400 * 3600 / 30 - 1, 400 * 3600 / 30);

			// The payout menu's collect button in the district sets it the same way.
			Scenes.Holds("Level_1_Bank", () => Scenes.District("bankDistrict", map => Scenes.Plot(map, "plot_01", Building.BUILDING_TYPE.DEFENSE_BUILDING)));
			SceneManager.Instance.OnLoadScene("Level_1_Bank");
			Assert.True(device.RunUntil(() => HUD.Instance is MapCustomizationHud && HUD.Instance.gameObject.activeInHierarchy));
			Away(device, 5);
			Assert.True(device.RunUntil(() => Payout.payout >= 100));
			MapManager.Instance.specialBuilding.ClickableArea.SendMessage("OnButtonClicked");
			device.Run(1);
			((MapCustomizationHud)HUD.Instance).PayOutMenu.GetComponent<PayOutMenuScript>().collectionButton.SendMessage("OnButtonClicked");
			Assert.InRange(SecondsToNotice, 400 * 3600 / 30 - 1, 400 * 3600 / 30);
		}
	}
}
