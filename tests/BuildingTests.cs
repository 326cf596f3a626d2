using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The build job on one plot of the bank district: what the plot takes, and what GameStateManager's map state keeps of it.
public class BuildingTests
{
	const string Key = "bankDistrict:plot_01:";

	// The objects the district scene holds for one plot: the map root named after the district (its Start, which turns
	// the district to build mode with the HUDs and cameras, is left out) and a plot that takes defence buildings.
	static InstallableLocation District()
	{
		GameObject map = new GameObject("bankDistrict");
		MapManager manager = map.AddComponent<MapManager>();
		manager.enabled = false;
		manager.mainCamera = new GameObject("Main Camera").AddComponent<Camera>();
		InstallableLocation plot = new GameObject("plot_01").AddComponent<InstallableLocation>();
		plot.transform.parent = map.transform;
		plot.acceptableBuildingType = Building.BUILDING_TYPE.DEFENSE_BUILDING;
		plot.emptyNode = (GameObject)Resources.Load("Prefabs/Installables/installable_mount");
		plot.installableRoot = new GameObject("installableRoot").transform;
		plot.installableRoot.parent = plot.transform;
		return plot;
	}

	// Booted into the city view, where the district scenes are loaded on top.
	static Device CityView()
	{
		Device device = new Device().Boot();
		Assert.True(device.RunUntil(() => Application.loadedLevelName == "cityView"));
		return device;
	}

	static Dictionary<string, string> MapState { get { return PlayerStateManager.Instance.Data.map_state_storage; } }

	[Fact]
	public void APlotTakesOnlyItsOwnTypeAndTheMapStateKeepsWhatItHolds()
	{
		using (Device device = CityView())
		{
			InstallableLocation plot = District();
			device.Run(0.1f);
			Assert.Equal(Building.BUILDING_TYPE.INSTALLABLE_MOUNT, plot.currentBuilding.ourType);
			Assert.DoesNotContain(Key + "InstallableLocation", MapState.Keys);

			// What the buy button hands the plot (BuyOnSpotMenuScript.OnInstallBuilding).
			Building mount = plot.currentBuilding;
			plot.installBuilding(GameDataManager.Instance.GetInstallableData("turret_basic"), true, true);
			Assert.Same(mount, plot.currentBuilding);
			Assert.DoesNotContain(Key + "InstallableLocation", MapState.Keys);

			InstallableData vault = GameDataManager.Instance.GetInstallableData("bldg_vault");
			plot.installBuilding(vault, true, true);
			Assert.Equal("bldg_vault", plot.currentBuilding.ourData.id);
			Assert.Same(plot.installableRoot, plot.currentBuilding.transform.parent);
			Assert.Equal("bldg_vault", MapState[Key + "InstallableLocation"]);
			Assert.Contains("\"startingHealth\":" + vault.health, MapState[Key + "DamagableBuilding"]);
			device.Run(0.1f);
			Assert.Single(plot.installableRoot.GetComponentsInChildren<Building>());

			// The district loaded again puts back what the map state says.
			Object.Destroy(plot.transform.parent.gameObject);
			plot = District();
			device.Run(0.1f);
			Assert.Equal("bldg_vault", plot.currentBuilding.ourData.id);
			Assert.Same(plot, plot.currentBuilding.GetComponent<DamagableBuilding>().ourParentInstallable);
		}
	}

	[Fact]
	public void SellingFreesThePlotAndTheMapStateSaysSo()
	{
		using (Device device = CityView())
		{
			InstallableLocation plot = District();
			device.Run(0.1f);
			plot.installBuilding(GameDataManager.Instance.GetInstallableData("bldg_vault"), true, true);
			Assert.Contains(Key + "DamagableBuilding", MapState.Keys);

			// BuildingMenu's Sell, answered Yes.
			plot.sellBuilding();
			Assert.Equal(Building.BUILDING_TYPE.INSTALLABLE_MOUNT, plot.currentBuilding.ourType);
			Assert.Equal("installable_mount", MapState[Key + "InstallableLocation"]);
			Assert.DoesNotContain(Key + "DamagableBuilding", MapState.Keys);
			device.Run(0.1f);
			Assert.Empty(plot.installableRoot.GetComponentsInChildren<DamagableBuilding>());

			// A retry after an invasion (FailurePopup) ReInits the plots from the map state, not from the scene.
			plot.installBuilding(GameDataManager.Instance.GetInstallableData("bldg_vault"), false, false);
			plot.ReInit();
			Assert.Equal(Building.BUILDING_TYPE.INSTALLABLE_MOUNT, plot.currentBuilding.ourType);
		}
	}
}
