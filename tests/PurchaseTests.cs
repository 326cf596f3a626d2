using System;
using UnityEngine;
using Xunit;

public class PurchaseTests
{
	[Fact]
	public void ATreasuryPackIsCreditedOnceAndOnlyWhenTheServerHasItPaid()
	{
		using (Device device = new Device().Boot())
		{
			Assert.True(device.RunUntil(() => Application.loadedLevelName == "cityView"));
			TreasuryData pack = GameDataManager.Instance.treasury["bricks_small"];
			DravotixStoreTreasury row = TreasuryRow(pack);
			int bricks = AccountManager.Instance.Bricks;
			Func<bool> answered = () => StoreManager.onRedeemed == null && StoreManager.onNotRedeemed == null;

			// Billing answers unpaid: the purchase fails at once.
			row.buyButton.SendMessage("OnButtonClicked");
			Assert.True(answered());
			Assert.Equal(bricks, AccountManager.Instance.Bricks);

			// The store completes the purchase, but the server has the order unpaid: not redeemed.
			GoogleIAB.TestCompletePurchase(Purchase("order-1", pack), "signature-1");
			row.buyButton.SendMessage("OnButtonClicked");
			Assert.False(answered());
			Assert.True(device.RunUntil(answered));
			Assert.Equal(bricks, AccountManager.Instance.Bricks);

			// Paid: the store screen credits the pack; reported again, the order is not redeemed twice.
			device.Server.MarkPurchasePaid("order-2", pack.amount);
			for (int i = 0; i < 2; i++)
			{
				GoogleIAB.TestCompletePurchase(Purchase("order-2", pack), "signature-2");
				row.buyButton.SendMessage("OnButtonClicked");
				Assert.True(device.RunUntil(answered));
				Assert.Equal(bricks + pack.amount, AccountManager.Instance.Bricks);
			}

			// The first order paid later: the check for unredeemed purchases (as at load) credits it, and it alone.
			device.Server.MarkPurchasePaid("order-1", pack.amount);
			StoreManager.Instance.CheckForUnredeemedPurchases();
			Assert.True(device.RunUntil(() => AccountManager.Instance.Bricks != bricks + pack.amount));
			Assert.Equal(bricks + 2 * pack.amount, AccountManager.Instance.Bricks);
		}
	}

	static string Purchase(string orderId, TreasuryData pack)
	{
		return "{\"orderId\":\"" + orderId + "\",\"packageName\":\"game.package\",\"productId\":\"" + pack.productIdentifier
			+ "\",\"purchaseTime\":1700000000000,\"purchaseState\":0}";
	}

	// One row of the store's treasury page, as the store menu's prefab holds it.
	static DravotixStoreTreasury TreasuryRow(TreasuryData pack)
	{
		GameObject row = new GameObject("store_item_treasury");
		DravotixStoreTreasury item = row.AddComponent<DravotixStoreTreasury>();
		item.title = FirstScene.Text(row, "title");
		item.purchasePrice = FirstScene.Text(row, "price");
		item.description = FirstScene.Text(row, "description");
		item.dravotixIcon = FirstScene.Child(row, "icon").AddComponent<MeshRenderer>();
		item.coinIcon = FirstScene.Child(row, "coinIcon");
		item.brickIcon = FirstScene.Child(row, "brickIcon");
		item.buyButton = FirstScene.Child(row, "btn_BUY1").AddComponent<GUIButton>();
		item.Initialize(pack);
		return item;
	}
}
