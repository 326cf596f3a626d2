/// <summary>
/// Two currencies; COINS is 0, so a default value means coins.
/// </summary>
public enum CurrencyType
{
	COINS, BRICKS
}
