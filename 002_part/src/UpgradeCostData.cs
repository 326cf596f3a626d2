/// <summary>
/// Cost record looked up by id; InstallableData reads time as seconds.
/// </summary>
public class UpgradeCostData : DefinitionBase
{
    public int costCoins;
    public int costBricks;
    public int time;
	public int earnRatePerHealthyBuilding;
    public int maxCapacity;

    public UpgradeCostData() {}
}
