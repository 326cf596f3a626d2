using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The city HUD's HQ store (its tabs, kreons, items, upgrades and the treasury), the golden-ticket spin and the collections wheel.
public class StoreTests
{
	// The city view's scene objects these jobs use: the main camera, and CityHUD with the buttons that open the HQ store,
	// the golden-ticket spin and the collections wheel. Its Start needs the whole city scene, so it stays off; the ticket
	// count reaches the golden-ticket button as Start hooks it.
	static CityHUD City(Device device)
	{
		Assert.True(device.RunUntil(() => Application.loadedLevelName == "cityView"));
		new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
		CityHUD hud = new GameObject("CityHUD").AddComponent<CityHUD>();
		hud.enabled = false;
		hud.guiObjectsToDisableWhileMenuIsOpen = new List<GameObject>();
		foreach (string name in new[] { "btn_dravotixHQ", "btn_goldenticket", "btn_collections" })
			FirstScene.Child(hud.gameObject, name).AddComponent<GUIButton>();
		hud.goldenTicketButton = hud.transform.Find("btn_goldenticket").gameObject;
		hud.ticketCountIndicator = FirstScene.Text(hud.goldenTicketButton, "count");
		hud.ticketsUpdated(AccountManager.Instance.Tickets);
		AccountManager.Instance.ticketsUpdated += hud.ticketsUpdated;
		return hud;
	}

	// The operator's changes to this device's account, taken at its next start (README).
	static Device Booted(string changes)
	{
		Device device = new Device();
		string user = SystemInfo.deviceUniqueIdentifier + "@guest";
		ServerDataTests.SignIn(device.Server, user);
		File.WriteAllText(Path.Combine(device.Server.AccountFolder(user), "modifications.json"), changes);
		return device.Boot();
	}

	static void Tap(GameObject button)
	{
		Assert.True(button.activeInHierarchy, button.name + " is hidden");
		button.SendMessage("OnButtonClicked");
	}

	static DravotixStoreMenu Store(Device device, CityHUD hud)
	{
		Tap(hud.transform.Find("btn_dravotixHQ").gameObject);
		device.Run(2.5f); // the first tab fills a second after the store opens, a card a frame or two
		return DravotixStoreMenu.Instance;
	}

	static void Tab(Device device, DravotixStoreMenu store, string name)
	{
		Tap(store.tabs.First(t => t.name == name).button.gameObject);
		device.Run(1.5f);
	}

	static T Card<T>(DravotixStoreMenu store, Func<T, bool> which) where T : StoreItem
	{
		return store.purchasableItemsScroller.Entries.Select(e => e.GetComponent<T>()).First(which);
	}

	[Fact]
	public void AKreonBoughtInTheHQStoreTakesItsCoinsAndCanBeUsed()
	{
		using (Device device = Booted("[{\"name\":\"LEVEL\",\"value\":2,\"operation\":\"SET\"},{\"name\":\"COINS\",\"value\":2000,\"operation\":\"ADD\"}]"))
		{
			DravotixStoreMenu store = Store(device, City(device));
			DravotixData blaze = GameDataManager.Instance.kreons["kr_blaze"];
			int coins = AccountManager.Instance.Coins;
			Assert.True(coins >= blaze.unlockCoins);
			DravotixStoreItem card = Card<DravotixStoreItem>(store, c => c.title.Text == blaze.displayName);

			Tap(card.unlockButton.gameObject);
			Assert.Equal(coins - blaze.unlockCoins, AccountManager.Instance.Coins);
			Assert.Equal(LanguageManager.Instance.formatIntNumber(AccountManager.Instance.Coins), store.currentCoins.Text);
			Assert.True(DravotixManager.Instance.IsUnlocked("kr_blaze"));
			Assert.False(card.unlockButton.gameObject.activeSelf);

			Tap(card.useButton.gameObject);
			Assert.Equal("kr_blaze", DravotixManager.Instance.GetCurrentDravotixData().id);
			Assert.Equal(blaze.displayName, store.dravotixName.Text);
		}
	}

	[Fact]
	public void APackBoughtOnItsTreasuryCardIsCreditedOnlyWhenTheServerHasItPaid()
	{
		using (Device device = new Device().Boot())
		{
			DravotixStoreMenu store = Store(device, City(device));
			Tab(device, store, "TREASURY");
			GenericNoticePopupMenu notice = (GenericNoticePopupMenu)UnityEngine.Object.FindObjectOfType(typeof(GenericNoticePopupMenu));
			Assert.Equal("Bricks Cost Money", notice.titleTextMesh.Text);
			Func<bool> answered = () => StoreManager.onRedeemed == null && StoreManager.onNotRedeemed == null;

			foreach (string id in new[] { "bricks_small", "coins_small" })
			{
				TreasuryData pack = GameDataManager.Instance.treasury[id];
				Func<int> balance = () => pack.currencyType == CurrencyType.COINS ? AccountManager.Instance.Coins : AccountManager.Instance.Bricks;
				int before = balance();
				DravotixStoreTreasury card = Card<DravotixStoreTreasury>(store, c => c.title.Text == pack.displayName);
				Assert.Equal(pack.localizedPriceDisplay, card.purchasePrice.Text);

				// Billing answers unpaid; a purchase the store completes but the server has unpaid is not redeemed.
				Tap(card.buyButton.gameObject);
				Assert.True(answered());
				GoogleIAB.TestCompletePurchase(Purchase("unpaid-" + id, pack), "signature");
				Tap(card.buyButton.gameObject);
				Assert.True(device.RunUntil(answered));
				Assert.Equal(before, balance());

				device.Server.MarkPurchasePaid("paid-" + id, pack.amount);
				GoogleIAB.TestCompletePurchase(Purchase("paid-" + id, pack), "signature");
				Tap(card.buyButton.gameObject);
				Assert.True(device.RunUntil(answered));
				device.Run(1f);
				Assert.Equal(before + pack.amount, balance());
			}
		}
	}

	[Fact]
	public void AGoldenTicketSpinUnlocksALockedKreonThenShowsTheStore()
	{
		using (Device device = new Device().Boot())
		{
			CityHUD hud = City(device);
			List<string> locked = GameDataManager.Instance.kreons.Keys.Where(id => !DravotixManager.Instance.IsUnlocked(id)).ToList();
			Assert.Equal(1, AccountManager.Instance.Tickets);
			Tap(hud.goldenTicketButton);
			device.Run(0.5f);
			SpinIt_Menu spin = (SpinIt_Menu)UnityEngine.Object.FindObjectOfType(typeof(SpinIt_Menu));
			Assert.Equal("1", spin.tickedCountFieldTextProcessor.Text);

			Tap(spin.spinitButton.gameObject);
			Assert.True(device.RunUntil(() => DravotixStoreMenu.Instance != null));
			Assert.Equal(0, AccountManager.Instance.Tickets);
			string won = DravotixManager.Instance.GetCurrentDravotixData().id;
			Assert.Contains(won, locked);
			Assert.True(DravotixManager.Instance.IsUnlocked(won));
			device.Run(0.5f);
			Assert.True(spin == null);
			Assert.False(hud.goldenTicketButton.activeSelf);
		}
	}

	[Fact]
	public void TheCollectionsWheelRefillsTokensForBricksThenASpinTakesOneAndPaysItsPrize()
	{
		using (Device device = new Device().Boot())
		{
			CityHUD hud = City(device);
			Tap(hud.transform.Find("btn_collections").gameObject);
			device.Run(0.5f);
			TokenPopup wheel = (TokenPopup)UnityEngine.Object.FindObjectOfType(typeof(TokenPopup));
			Assert.Equal(17, wheel.scroller.NumberOfEntries);
			Assert.True(wheel.cantAffordText.gameObject.activeSelf);

			// No tokens: the button offers a refill of ten for TOKEN_REFILL bricks.
			int bricks = AccountManager.Instance.Bricks, refill = GameDataManager.Instance.integerConstants["TOKEN_REFILL"];
			Assert.Equal(0, AccountManager.Instance.Tokens);
			Tap(wheel.tokenBtn);
			device.Run(0.5f);
			FinishNowMenuPopupScript popup = (FinishNowMenuPopupScript)UnityEngine.Object.FindObjectOfType(typeof(FinishNowMenuPopupScript));
			Tap(popup.transform.Find("btn_confirm").gameObject);
			Assert.Equal(10, AccountManager.Instance.Tokens);
			Assert.Equal(bricks - refill, AccountManager.Instance.Bricks);
			Assert.Equal("x10", wheel.tokenAmount.Text);
			device.Run(0.5f);

			// Each spin takes a token and pays what the wheel shows (a free spin spins again without one).
			Dictionary<string, int> progress = PlayerStateManager.Instance.Data.tokenDravotixProgress;
			for (int tokens = 9; tokens >= 0; tokens--)
			{
				int coins = AccountManager.Instance.Coins, pieces = progress.Values.Sum();
				bricks = AccountManager.Instance.Bricks;
				Tap(wheel.tokenBtn);
				Assert.Equal(tokens, AccountManager.Instance.Tokens);
				Assert.True(device.RunUntil(() => wheel.tokenBtn.activeSelf));
				device.Run(1f);
				int paid = wheel.shouldUnlockCoin || wheel.shouldUnlockBrick || wheel.iconAlreadyUnlocked ? int.Parse(wheel.coinIncreaseAmount) : 0;
				Assert.Equal(coins + (wheel.shouldUnlockBrick ? 0 : paid), AccountManager.Instance.Coins);
				Assert.Equal(bricks + (wheel.shouldUnlockBrick ? paid : 0), AccountManager.Instance.Bricks);
				if (wheel.shouldUnlockCoin || wheel.shouldUnlockBrick)
					Assert.Equal("+" + paid, (wheel.shouldUnlockCoin ? wheel.coinText : wheel.brickText).GetComponentInChildren<TextMesh>().text);
				if (wheel.shouldActivate)
					Assert.NotEmpty(AccountManager.Instance.getActiveSuperConsumableIds());
				Assert.Equal(pieces + (wheel.shouldUnlockIcon && !wheel.iconAlreadyUnlocked ? 1 : 0), progress.Values.Sum());
				if (wheel.shouldUnlockIcon)
				{
					TokenPopupItem row = wheel.scroller.Entries.Select(e => e.GetComponent<TokenPopupItem>()).Single(r => r.itemID == wheel.dravotixID);
					Assert.Equal(progress[wheel.dravotixID] + "/" + row.totalCost, row.itemProgress.Text);
					Assert.True(row.itemIcons.Single(icon => icon.iconName == wheel.dravotixIconToUnlock).checkMark.activeSelf);
				}
			}
		}
	}

	static string Purchase(string orderId, TreasuryData pack)
	{
		return "{\"orderId\":\"" + orderId + "\",\"packageName\":\"game.package\",\"productId\":\"" + pack.productIdentifier
			+ "\",\"purchaseTime\":1700000000000,\"purchaseState\":0}";
	}
}
