/*
 * Carries one redemption result: error text, redeemed flag, currency type and amount.
 */
using AGAP;

public class RedemptionResponse {

	public string error;
	public bool redeemed;
	public string type;
	[AGAPData]
	public float amount = -1;

	public override string ToString () {
		return "{error: \"" + error + "\", redeemed: \"" + redeemed + "\", type: \"" + type + "\", amount: \"" + amount + "\"}";
	}
	
}
