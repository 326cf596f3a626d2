using UnityEngine;
using Xunit;

// Clearing a rubble from a district's context HUD, entered as the game enters the district.
public class RubbleTests
{
	[Fact]
	public void ClearingARubbleTakesItsCoinsOnceAndRunsItsTimerAfterWhichATapFreesThePlot()
	{
		using (Device device = Scenes.InDistrict("bankDistrict", map => Scenes.Plot(map, "plot_01", Building.BUILDING_TYPE.DEFENSE_BUILDING, "rubble_small")))
		{
			InstallableLocation plot = Scenes.Plot("plot_01");
			InstallableData rubble = plot.currentBuilding.ourData;
			int coins = AccountManager.Instance.Coins;

			// The tap on the plot opens its context HUD; its clear button starts the clearing.
			plot.SendMessage("OnButtonClicked");
			BuildingContextHUD context = BuildMenuTests.Context;
			context.clearRubbleButton.SendMessage("OnButtonClicked");
			device.Run(0.1f);
			context.clearRubbleButton.SendMessage("OnButtonClicked");
			Assert.Equal(coins - rubble.fullRepairCost, AccountManager.Instance.Coins);
			DamagableBuilding building = plot.currentBuilding.GetComponent<DamagableBuilding>();
			Assert.Equal(BuildingState.CLEARING_RUBBLE, building.data.currentBuildingState);
			Assert.InRange(building.TimeUntilRepaired, rubble.fullRepairTime - 1, rubble.fullRepairTime);

			device.Run(rubble.fullRepairTime + 2);
			Assert.Equal(BuildingState.FINISHED_CLEARING, building.data.currentBuildingState);

			// The finish-clearing icon then over the rubble is tapped: the plot is free, for no more coins.
			plot.currentIcon.SendMessage("OnButtonClicked");
			Assert.Equal(Building.BUILDING_TYPE.INSTALLABLE_MOUNT, plot.currentBuilding.ourType);
			Assert.Equal(coins - rubble.fullRepairCost, AccountManager.Instance.Coins);
		}
	}
}
