// Stands in for Prime31's GooglePurchase, a Google Play purchase, as the game's copy has it: built from the purchase
// JSON and its signature. Public fields and a parameterless constructor, so that LitJson saves and loads it.
using System;
using LitJson;

public class GooglePurchase
{
	public enum GooglePurchaseState { Purchased, Canceled, Refunded }

	public string packageName;
	public string orderId;
	public string productId;
	public long purchaseTime;
	public GooglePurchaseState purchaseState;
	public string originalJson;
	public string signature;

	public GooglePurchase()
	{
	}

	public GooglePurchase(string json, string signature)
	{
		JsonData data = JsonMapper.ToObject(json);
		packageName = Field(data, "packageName");
		orderId = Field(data, "orderId");
		productId = Field(data, "productId");
		if (Field(data, "purchaseTime") != null)
		{
			purchaseTime = long.Parse(Field(data, "purchaseTime"));
		}
		if (Field(data, "purchaseState") != null)
		{
			purchaseState = (GooglePurchaseState)Enum.Parse(typeof(GooglePurchaseState), Field(data, "purchaseState"));
		}
		originalJson = json;
		this.signature = signature;
	}

	private static string Field(JsonData data, string name)
	{
		return data.ContainsKey(name) && data[name] != null ? data[name].ToString() : null;
	}
}
