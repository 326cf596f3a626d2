using System.Linq;
using UnityEngine;
using Xunit;

// Building on a district's plots through the plot's menu (BuyOnSpotMenu), the building's timers and their brick speed-up,
// and moving a building; the district entered as the game enters it.
public class BuildMenuTests
{
	static int Coins { get { return AccountManager.Instance.Coins; } }
	static int Bricks { get { return AccountManager.Instance.Bricks; } }

	static InstallableData Data(string id) { return GameDataManager.Instance.GetInstallableData(id); }

	static System.Collections.Generic.Dictionary<string, string> MapState { get { return PlayerStateManager.Instance.Data.map_state_storage; } }

	static DamagableBuilding Built(string plot) { return Scenes.Plot(plot).currentBuilding.GetComponent<DamagableBuilding>(); }

	// The tap on a free plot, or on one whose building stands, opens its menu, which fills its scroller with a card for
	// each building it offers.
	internal static BuyOnSpotMenuScript Menu(Device device, string plot)
	{
		Scenes.Plot(plot).SendMessage("OnButtonClicked");
		device.Run(1f);
		return (BuyOnSpotMenuScript)Object.FindObjectOfType(typeof(BuyOnSpotMenuScript));
	}

	static string[] Cards(BuyOnSpotMenuScript menu)
	{
		return menu.purchasableItemsScroller.Entries.Select(e => e.GetComponent<InstallableOptionDisplayScript>().installableData.id).ToArray();
	}

	// A card's buy button tapped; the menu closes.
	internal static void Buy(Device device, BuyOnSpotMenuScript menu, string id)
	{
		InstallableOptionDisplayScript card = menu.purchasableItemsScroller.Entries.Select(e => e.GetComponent<InstallableOptionDisplayScript>()).First(c => c.installableData.id == id);
		card.buyButton.SendMessage("OnButtonClicked");
		device.Run(0.5f);
	}

	// A player past the tutorial, as the operator makes one: a RESET that skips it (level 5, every tutorial seen, the
	// starting coins and bricks), then the changes given, taken at the next start; on the server given, or a new one.
	internal static Device Veteran(string then = null, ServerStandIn.StandInServer server = null)
	{
		Device device = new Device(server);
		device.Queue(Device.SkipTutorial);
		if (then == null) return device;
		device.Boot();
		Assert.True(device.RunUntil(() => TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE)));
		device.Queue(then);
		device.Quit();
		Assert.True(device.RunUntil(() => !EngineLoop.RequestsPending));
		return new Device(device);
	}

	// The HQ store shown on the tab given: its treasury when coins or bricks fall short, its turret upgrades from a turret.
	static DravotixStoreMenu Store(Device device, string tab)
	{
		device.Run(1.5f);
		DravotixStoreMenu store = DravotixStoreMenu.Instance;
		Assert.Equal(tab, store.currentTabs);
		Assert.Equal(tab, store.tabs.Single(t => t.button.IsOn).name);
		return store;
	}

	static void Close(Device device, DravotixStoreMenu store)
	{
		store.closeBtn.SendMessage("OnButtonClicked");
		device.Run(0.5f);
		Assert.True(DravotixStoreMenu.Instance == null);
	}

	// The treasury offered, with its packs; the player closes it.
	static void Treasury(Device device)
	{
		DravotixStoreMenu store = Store(device, "TREASURY");
		Assert.All(store.purchasableItemsScroller.Entries, e => Assert.NotNull(e.GetComponent<DravotixStoreTreasury>()));
		Close(device, store);
	}

	// The plot's construction site, shown from the purchase until the finished building comes out of it.
	static bool Site(string plot) { return Scenes.Plot(plot).stateManager.Construction_Site.activeSelf; }

	internal static BuildingContextHUD Context { get { return ((MapCustomizationHud)HUD.Instance).BuildingContextHUD.GetComponent<BuildingContextHUD>(); } }

	// The bank district with the plots given.
	internal static Device Bank(Device device, System.Action<MapManager> plots)
	{
		return Scenes.InDistrict(device, "bankDistrict", plots);
	}

	// Two free plots for turrets.
	static void Turrets(MapManager map)
	{
		Scenes.Plot(map, "plot_01", Building.BUILDING_TYPE.TURRET);
		Scenes.Plot(map, "plot_02", Building.BUILDING_TYPE.TURRET);
	}

	[Fact]
	public void ABuildingBoughtThroughThePlotsMenuIsBuiltAndKeptAcrossARestart()
	{
		// A player past the tutorial whom the operator set back to the bank's third story mission (no challenges, which
		// pay coins, are dealt before the bank's last; the story holds the player at level 3, that of the second turret) and
		// gave coins and that level.
		Device start = Veteran("[{\"name\":\"MISSION\",\"value\":3,\"operation\":\"SET\"},{\"name\":\"COINS\",\"value\":1000,\"operation\":\"ADD\"},{\"name\":\"LEVEL\",\"value\":3,\"operation\":\"SET\"}]");
		using (Device device = Scenes.InDistrict(start, "bankDistrict", Turrets))
		{
			int coins = Coins;
			Buy(device, Menu(device, "plot_01"), "turret_basic");
			Assert.Null(Object.FindObjectOfType(typeof(BuyOnSpotMenuScript)));
			Buy(device, Menu(device, "plot_02"), "turret_lightning");
			Assert.Equal(coins - Data("turret_basic").coinsPrice - Data("turret_lightning").coinsPrice, Coins);
			DamagableBuilding turret = Built("plot_01"), lightning = Built("plot_02");
			Assert.Equal("turret_basic", Scenes.Plot("plot_01").currentBuilding.ourData.id);
			Assert.Equal(BuildingState.CONSTRUCTING, turret.data.currentBuildingState);
			Assert.Equal(BuildingState.CONSTRUCTING, lightning.data.currentBuildingState);

			Assert.True(device.RunUntil(() => turret.IsWorking && lightning.IsWorking));
			Assert.Equal(BuildingState.HEALTHY, turret.data.currentBuildingState);

			device.Quit();
			Assert.True(device.RunUntil(() => !EngineLoop.RequestsPending));
			using (Device again = Scenes.InDistrict(new Device(device), "bankDistrict", Turrets))
			{
				Assert.Equal("turret_basic", Scenes.Plot("plot_01").currentBuilding.ourData.id);
				Assert.Equal("turret_lightning", Scenes.Plot("plot_02").currentBuilding.ourData.id);
				Assert.Equal(BuildingState.HEALTHY, Built("plot_01").data.currentBuildingState);
				Assert.Equal(coins - Data("turret_basic").coinsPrice - Data("turret_lightning").coinsPrice, Coins);
			}
		}
	}

	[Fact]
	public void ARunningTimerIsFinishedWithBricks()
	{
		using (Device device = Scenes.InDistrict(Veteran(), "bankDistrict", map =>
		{
			Scenes.Plot(map, "plot_01", Building.BUILDING_TYPE.TURRET);
			Scenes.Plot(map, "plot_03", Building.BUILDING_TYPE.DEFENSE_BUILDING, "rubble_small");
		}))
		{
			// The bought building's context HUD shows its construction; its finish button offers the speed-up, and once it is
			// paid the turret comes out of its site.
			Buy(device, Menu(device, "plot_01"), "turret_basic");
			Context.finishBuildButton.SendMessage("OnButtonClicked");
			device.Run(0.1f);
			DamagableBuilding turret = Built("plot_01");
			int bricks = Bricks, price = AccountManager.Instance.GetBrickPriceToSpeedUp(turret.TimeUntilRepaired);
			FinishNowMenuPopupScript.Instance.transform.Find("btn_confirm").SendMessage("OnButtonClicked");
			Assert.Equal(bricks - price, Bricks);
			Assert.Equal(BuildingState.HEALTHY, turret.data.currentBuildingState);
			device.Run(0.5f);
			Assert.False(Site("plot_01"));
			// Its finishing smoke plays under the plot until its particles die, then goes.
			GameObject smoke = Scenes.Plot("plot_01").stateManager.transform.Find("FX_STOMP_SMOKE(Clone)").gameObject;
			Assert.True(smoke.GetComponent<ParticleSystem>().IsAlive());
			device.Run(10f);
			Assert.True(smoke.GetComponent<ParticleSystem>() == null);

			// A rubble being cleared: its finish button clears it at once, which frees the plot.
			Scenes.Plot("plot_03").SendMessage("OnButtonClicked");
			Context.clearRubbleButton.SendMessage("OnButtonClicked");
			device.Run(0.1f);
			Context.rubbleFinishButton.SendMessage("OnButtonClicked");
			device.Run(0.1f);
			bricks = Bricks;
			price = AccountManager.Instance.GetBrickPriceToSpeedUp(Built("plot_03").TimeUntilRepaired);
			FinishNowMenuPopupScript.Instance.transform.Find("btn_confirm").SendMessage("OnButtonClicked");
			Assert.Equal(bricks - price, Bricks);
			Assert.Equal(Building.BUILDING_TYPE.INSTALLABLE_MOUNT, Scenes.Plot("plot_03").currentBuilding.ourType);
			Assert.Equal("installable_mount", MapState["bankDistrict:plot_03:InstallableLocation"]);
		}
	}

	[Fact]
	public void APlotOffersItsTypeAndItsBuildingCostsOnlyWhatThePlayerCanPay()
	{
		using (Device device = Bank(Veteran("[{\"name\":\"COINS\",\"value\":1000,\"operation\":\"SET\"},{\"name\":\"BRICKS\",\"value\":0,\"operation\":\"SET\"}]"), map =>
		{
			Scenes.Plot(map, "plot_01", Building.BUILDING_TYPE.DEFENSE_BUILDING);
			Scenes.Plot(map, "plot_02", Building.BUILDING_TYPE.SUPPLY_BUILDING);
			Scenes.Plot(map, "plot_03", Building.BUILDING_TYPE.TURRET);
		}))
		{
			// Each plot's menu offers the buildings of its type, on that type's tab.
			BuyOnSpotMenuScript menu = Menu(device, "plot_03");
			Assert.Equal(new[] { "turret_basic", "turret_lightning" }, Cards(menu));
			Assert.Equal("Turrets", menu.tabs.Single(t => t.button.IsOn).name);
			menu.transform.Find("CloseButton").SendMessage("OnButtonClicked");
			device.Run(0.5f);
			menu = Menu(device, "plot_02");
			Assert.Equal(new[] { "bldg_supplyDepot" }, Cards(menu));
			menu.transform.Find("CloseButton").SendMessage("OnButtonClicked");
			device.Run(0.5f);
			menu = Menu(device, "plot_01");
			Assert.Equal(new[] { "bldg_vault", "bldg_clinic" }, Cards(menu));
			Assert.Equal("DefenseBuildings", menu.tabs.Single(t => t.button.IsOn).name);

			// Too few coins: nothing is bought or taken, the treasury is offered.
			int coins = Coins;
			Assert.True(coins < Data("bldg_vault").coinsPrice);
			Buy(device, menu, "bldg_vault");
			Assert.Equal(coins, Coins);
			Assert.Equal(Building.BUILDING_TYPE.INSTALLABLE_MOUNT, Scenes.Plot("plot_01").currentBuilding.ourType);
			Treasury(device);
			Buy(device, menu, "bldg_clinic");
			InstallableData clinic = Data("bldg_clinic");
			Assert.Equal(coins - clinic.coinsPrice, Coins);

			// Too few bricks to finish the construction: nothing is taken, the treasury is offered.
			Context.finishBuildButton.SendMessage("OnButtonClicked");
			device.Run(0.1f);
			FinishNowMenuPopupScript.Instance.transform.Find("btn_confirm").SendMessage("OnButtonClicked");
			Assert.Equal(0, Bricks);
			DamagableBuilding building = Built("plot_01");
			Assert.Equal(BuildingState.CONSTRUCTING, building.data.currentBuildingState);
			Assert.True(Site("plot_01"));
			Treasury(device);
			// The timer runs out: the clinic comes out of its site.
			Assert.True(device.RunUntil(() => building.data.currentBuildingState == BuildingState.HEALTHY));
			device.Run(3f);
			Assert.False(Site("plot_01"));
			Assert.True(building.gameObject.activeInHierarchy);

			// A half-wrecked building: its repair costs the not-destroyed share of the full cost for the damage taken, and
			// runs its timer; a second repair the coins left don't cover takes nothing.
			building.SendMessage("OnTakeDamage", new DamageEvent(DamageEvent.DamageSourceType.ENEMY_NORMAL, "enemy", clinic.health / 2f, building.gameObject, Vector3.zero));
			float discount = GameDataManager.Instance.floatConstants["BUILDING_NOT_DESTROYED_DISCOUNT"];
			int repair = Mathf.CeilToInt(clinic.fullRepairCost * (1 - discount) / 2f);
			coins = Coins;
			Scenes.Plot("plot_01").SendMessage("OnButtonClicked");
			Context.transform.Find("BuildingContext/btn_repair").SendMessage("OnButtonClicked");
			Assert.Equal(coins - repair, Coins);
			Assert.Equal(BuildingState.REPAIRING, building.data.currentBuildingState);
			Assert.InRange(building.TimeUntilRepaired, clinic.fullRepairTime * (1 - discount) / 2f - 1, clinic.fullRepairTime * (1 - discount) / 2f);
			Assert.True(device.RunUntil(() => building.data.currentBuildingState == BuildingState.HEALTHY));

			building.SendMessage("OnTakeDamage", new DamageEvent(DamageEvent.DamageSourceType.ENEMY_NORMAL, "enemy", clinic.health / 2f, building.gameObject, Vector3.zero));
			coins = Coins;
			Assert.True(coins < repair);
			Scenes.Plot("plot_01").SendMessage("OnButtonClicked");
			Context.transform.Find("BuildingContext/btn_repair").SendMessage("OnButtonClicked");
			Assert.Equal(coins, Coins);
			Assert.True(building.IsDamaged);
			Treasury(device);

			// Sold from its context HUD, answered Yes: the plot is free, and the map state says so.
			Context.removeButton.SendMessage("OnButtonClicked");
			device.Run(0.1f);
			((YesNoPopupMenuScript)Object.FindObjectOfType(typeof(YesNoPopupMenuScript))).transform.Find("YesButton").SendMessage("OnButtonClicked");
			Assert.Equal(Building.BUILDING_TYPE.INSTALLABLE_MOUNT, Scenes.Plot("plot_01").currentBuilding.ourType);
			Assert.Equal("installable_mount", MapState["bankDistrict:plot_01:InstallableLocation"]);
		}
	}

	[Fact]
	public void AMovedBuildingIsKeptUnderItsNewPlotACancelledMoveLeavesItAndATurretIsUpgradedTwiceInTheHQStore()
	{
		using (Device device = Bank(Veteran("[{\"name\":\"COINS\",\"value\":1000,\"operation\":\"ADD\"}]"), map =>
		{
			Turrets(map);
			Scenes.Plot(map, "plot_03", Building.BUILDING_TYPE.DEFENSE_BUILDING);
		}))
		{
			Buy(device, Menu(device, "plot_01"), "turret_basic");
			Building turret = Scenes.Plot("plot_01").currentBuilding;
			Assert.True(device.RunUntil(() => Built("plot_01").IsWorking));

			// The move starts from the menu of the turret's plot; another type's plot doesn't take it, a free turret plot does.
			Menu(device, "plot_01").transform.Find("btn_move").SendMessage("OnButtonClicked");
			device.Run(0.5f);
			Assert.NotNull(CancelPopupPrefab.Instance);
			Scenes.Plot("plot_03").SendMessage("OnButtonClicked");
			Assert.Same(turret, Scenes.Plot("plot_01").currentBuilding);
			Scenes.Plot("plot_02").SendMessage("OnButtonClicked");
			device.Run(0.1f);
			Assert.Same(turret, Scenes.Plot("plot_02").currentBuilding);
			Assert.Same(Scenes.Plot("plot_02").installableRoot, turret.transform.parent);
			Assert.Equal(Building.BUILDING_TYPE.INSTALLABLE_MOUNT, Scenes.Plot("plot_01").currentBuilding.ourType);
			Assert.Equal("turret_basic", MapState["bankDistrict:plot_02:InstallableLocation"]);
			Assert.Contains("\"currentBuildingState\":" + (int)BuildingState.HEALTHY, MapState["bankDistrict:plot_02:DamagableBuilding"]);
			Assert.Equal("installable_mount", MapState["bankDistrict:plot_01:InstallableLocation"]);
			Assert.DoesNotContain("bankDistrict:plot_01:DamagableBuilding", MapState.Keys);
			Assert.True(CancelPopupPrefab.Instance == null);

			// The move is over: a tap on a free plot opens its menu again.
			Menu(device, "plot_01").transform.Find("CloseButton").SendMessage("OnButtonClicked");
			device.Run(0.5f);
			Assert.Same(turret, Scenes.Plot("plot_02").currentBuilding);

			// A cancelled move reopens the menu on the building, which stays where it was.
			Menu(device, "plot_02").transform.Find("btn_move").SendMessage("OnButtonClicked");
			device.Run(0.5f);
			CancelPopupPrefab.Instance.transform.Find("btn_cancel").SendMessage("OnButtonClicked");
			device.Run(1f);
			BuyOnSpotMenuScript reopened = (BuyOnSpotMenuScript)Object.FindObjectOfType(typeof(BuyOnSpotMenuScript));
			reopened.transform.Find("CloseButton").SendMessage("OnButtonClicked");
			device.Run(0.5f);
			Menu(device, "plot_01").transform.Find("CloseButton").SendMessage("OnButtonClicked");
			device.Run(0.5f);
			Assert.Same(turret, Scenes.Plot("plot_02").currentBuilding);
			Assert.Equal("turret_basic", MapState["bankDistrict:plot_02:InstallableLocation"]);
			Assert.Equal("installable_mount", MapState["bankDistrict:plot_01:InstallableLocation"]);

			// A turret's upgrade button opens the HQ store on its turret upgrades, where an upgrade takes its coins and runs
			// its timer, and finishing it takes the bricks for the time left.
			Scenes.Plot("plot_02").SendMessage("OnButtonClicked");
			Context.turretUpgradeButton.SendMessage("OnButtonClicked");
			DravotixStoreMenu store = Store(device, "TURRET UPGRADES");
			InstallableOptionDisplayScript card = store.purchasableItemsScroller.Entries.Select(e => e.GetComponent<InstallableOptionDisplayScript>()).First(c => c.installableData.id == "turret_basic");
			UpgradeCostData cost = GameDataManager.Instance.upgradeCosts["weapon_turret_01"];
			int coins = Coins;
			card.upgradeButton.SendMessage("OnButtonClicked");
			device.Run(0.5f);
			UpgradeStats stats = PlayerStateManager.Instance.Data.turret_upgrades["turret_basic"];
			Assert.Equal(coins - cost.costCoins, Coins);
			Assert.True(card.finishButton.gameObject.activeSelf);
			Assert.InRange(stats.TimeLeft, cost.time - 10, cost.time);
			int bricks = Bricks, price = AccountManager.Instance.GetBrickPriceToSpeedUp(stats.TimeLeft);
			card.finishButton.SendMessage("OnButtonClicked");
			device.Run(0.1f);
			FinishNowMenuPopupScript.Instance.transform.Find("btn_confirm").SendMessage("OnButtonClicked");
			device.Run(0.5f);
			Assert.Equal(bricks - price, Bricks);
			Assert.Equal(1, stats.power);
			Assert.False(card.finishButton.gameObject.activeSelf);

			// The card's upgrade button is back: a second upgrade in a row takes its coins and runs its timer.
			coins = Coins;
			card.upgradeButton.SendMessage("OnButtonClicked");
			device.Run(0.5f);
			Assert.Equal(coins - GameDataManager.Instance.upgradeCosts["weapon_turret_02"].costCoins, Coins);
			Assert.True(card.finishButton.gameObject.activeSelf);
			Close(device, store);
			// Closed again at once, before the store has hidden the scene behind it, it still closes.
			Scenes.Plot("plot_02").SendMessage("OnButtonClicked");
			Context.turretUpgradeButton.SendMessage("OnButtonClicked");
			device.Run(0.1f);
			Close(device, DravotixStoreMenu.Instance);

			// A damaged building isn't moved: the menu says so instead, under the building's name.
			turret.SendMessage("OnTakeDamage", new DamageEvent(DamageEvent.DamageSourceType.ENEMY_NORMAL, "enemy", Data("turret_basic").health / 2f, turret.gameObject, Vector3.zero));
			Menu(device, "plot_02").transform.Find("btn_move").SendMessage("OnButtonClicked");
			Assert.True(CancelPopupPrefab.Instance == null);
			GenericNoticePopupMenu notice = (GenericNoticePopupMenu)Object.FindObjectOfType(typeof(GenericNoticePopupMenu));
			Assert.Equal("Dart Turret is Damaged", notice.titleTextMesh.GetComponent<TextMesh>().text);
		}
	}
}
