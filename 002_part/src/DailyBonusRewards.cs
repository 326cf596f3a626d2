/// <summary>
/// Daily bonus definition with minimum and maximum coin and brick bonus amounts.
/// </summary>
public class DailyBonusRewards : DefinitionBase {

    public int coinBonusMin;
    public int coinBonusMax;
    public int brickBonusMin;
    public int brickBonusMax;
    public string stringValue;
    public int roundFactor;

}
