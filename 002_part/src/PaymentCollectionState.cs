using LitJson;
using UnityEngine;

public class PaymentCollectionState : JsonDictionary<PaymentCollectionState>
{
#region fields
	/// <summary>
	/// Used to determine how much money the buildings have collected while away
	/// </summary>
    public double lastCollectionAt;
    
	/// <summary>
	/// Used to determine how much time has passed
	/// </summary>
	public double lastCheck;
	
	public string id;
	
	/// <summary>
	/// How many times we have upgraded the daily cap
	/// </summary>
	public int capUpgrade = 0;
	
	/// <summary>
	/// How many times we have upgraded the income rate
	/// </summary>
	public int earnUpgrade = 0;
	
	/// <summary>
	/// What the name of the save is for the cap
	/// </summary>
	public string capKey;
	
	/// <summary>
	/// What the name of the save is for the income
	/// </summary>
	public string earnKey;
	
	/// <summary>
	/// How much has been payed in the current state (since the last check)
	/// </summary>
	public double payout = 0.0;
	
	/// <summary>
	/// Building count recorded at the last check, kept alongside payout.
	/// </summary>
	public int lastBuildingCount = 0;
#endregion
}
