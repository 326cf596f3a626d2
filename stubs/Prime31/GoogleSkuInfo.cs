// Stands in for Prime31's GoogleSkuInfo, a Google Play product's details: its id and its price as the store shows it.
public class GoogleSkuInfo
{
	public string productId;
	public string price;
}
