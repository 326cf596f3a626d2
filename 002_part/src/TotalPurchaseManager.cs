/*
 * Caps recent spending kept in the player's saved state. purchasedItem records the server time and
 * amount. canPurchaseItem first drops expired records, then sums the rest and compares against the
 * MAXIMUM_PURCHASE_AMOUNT constant. Both paths save the player state.
 */
using UnityEngine;

public class TotalPurchaseManager : MonoBehaviour {
	private static TotalPurchaseManager _instance;

	public bool enforcePurchaseRuleInEditor = false;

	public static TotalPurchaseManager Instance {
		get {
			return TotalPurchaseManager._instance;
		}
	}
	
	void Awake() {
		_instance = this;
	}
	
	public void purchasedItem( float effectivePriceAmount ) {

		RecentPurchase purchase = new RecentPurchase();
		purchase.purhcaseTime = WebRequestManager.Instance.serverSecondsSinceEpoc;
		purchase.purchaseAmount = effectivePriceAmount;

		PlayerStateManager.Instance.Data.recentPurchases.Add( purchase );
		PlayerStateManager.Instance.Save();
	}

	public bool canPurchaseItem( float effectivePriceAmount ) {
		clearOutOldPurchases();
		float totalPurchased = computeTotalRecentPurchases();
		// The comparison is strict: with a cap of 100 and 60 already spent, a 40 purchase is
		// refused but 39.99 passes.
		return ( totalPurchased + effectivePriceAmount ) < GameDataManager.Instance.floatConstants[ "MAXIMUM_PURCHASE_AMOUNT" ];
	}

	void clearOutOldPurchases() {
		// The loop walks backwards so RemoveAt does not shift entries still waiting to be checked.
		for( int i = PlayerStateManager.Instance.Data.recentPurchases.Count - 1; i >= 0; --i ) {
			if( PlayerStateManager.Instance.Data.recentPurchases[ i ].isExpired() ) {
				PlayerStateManager.Instance.Data.recentPurchases.RemoveAt( i );
			}
		}

		PlayerStateManager.Instance.Save();
	}

	float computeTotalRecentPurchases() {
		float totalPurchases = 0;
		foreach( RecentPurchase purchase in PlayerStateManager.Instance.Data.recentPurchases ) {
			totalPurchases += purchase.purchaseAmount;
		}

		return totalPurchases;
	}
}
