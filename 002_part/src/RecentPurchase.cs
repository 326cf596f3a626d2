/*
 * Records a purchase's time and amount, and reports it expired once more seconds have passed than
 * MAXIMUM_PURCHASE_TIME_FRAME allows.
 */
using AGAP;
using LitJson;

public class RecentPurchase : JsonDictionary<RecentPurchase>
{
    public double purhcaseTime;
    public float purchaseAmount;

    public RecentPurchase() { }
    
    public bool isExpired()
    {
        // Both times are server seconds since the epoch, and a gap exactly equal to the limit
        // still counts as recent.
        double sinceThenNow = WebRequestManager.Instance.serverSecondsSinceEpoc - purhcaseTime;
        if (sinceThenNow > GameDataManager.Instance.integerConstants["MAXIMUM_PURCHASE_TIME_FRAME"])
            return  true;
        else
            return false;
    }
}
