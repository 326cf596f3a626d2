/*
 * Drives the city HUD's HQ store, treasury, golden-ticket spin and collections wheel by tapping
 * buttons on a booted device, then checks balances and what the UI shows. Most tests start from
 * Booted, which queues account changes on the device's server before boot and waits until they are
 * applied. Store, Tab, Card and Wheel open a view and find a card by its title. Finish pays off a
 * running timer with bricks. Each tap is followed by Run or RunUntil because views fill and prizes
 * land over later frames, and most checks compare a balance read before a tap with the balance
 * after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The city HUD's HQ store (its tabs, kreons, items, upgrades and the treasury), the golden-ticket spin and the collections wheel.
public class StoreTests
{
	// A new player's device, booted to the city with the operator's changes to the account (README), such as ("COINS", 500, "ADD").
	static Device Booted(params (string name, int value, string operation)[] changes)
	{
		// Hands a fresh, unbooted Device to the overload below, so tests that first prepare a
		// device (such as serving altered tables) go through the same queue-then-boot path.
		return Booted(new Device(), changes);
	}

	static Device Booted(Device device, params (string name, int value, string operation)[] changes)
	{
		// Builds a JSON array with one object per change, e.g. ("COINS", 500, "ADD") gives
		// [{"name":"COINS","value":500,"operation":"ADD"}]. Queue returns a file path, and the
		// wait below uses that file's disappearance as the sign that the server took it.
		string queue = device.Queue("[" + string.Join(",", changes.Select(c =>
			"{\"name\":\"" + c.name + "\",\"value\":" + c.value + ",\"operation\":\"" + c.operation + "\"}")) + "]");
		// The changes are queued before InCity boots the device, so they are already waiting on
		// the server when the game starts.
		Scenes.InCity(device);
		// The game takes the changes whenever their answer arrives.
		Assert.True(device.RunUntil(() => !File.Exists(queue) && !EngineLoop.RequestsPending));
		return device;
	}

	static void Tap(GameObject button)
	{
		// A hidden button fails the test here instead of receiving a message that no player could
		// have sent.
		Assert.True(button.activeInHierarchy, button.name + " is hidden");
		button.SendMessage("OnButtonClicked");
	}

	/// <summary>
	/// The cast throws if any HUD other than the city's is up, so this is only usable while the
	/// city HUD is shown.
	/// </summary>
	static CityHUD City { get { return (CityHUD)HUD.Instance; } }

	static DravotixStoreMenu Store(Device device)
	{
		// Transform.Find with a bare name only searches the HUD's direct children.
		Tap(City.transform.Find("btn_dravotixHQ").gameObject);
		device.Run(2.5f); // the first tab fills a second after the store opens, a card a frame or two
		return DravotixStoreMenu.Instance;
	}

	static void Tab(Device device, DravotixStoreMenu store, string name)
	{
		// First throws if no tab has this name; the wait afterwards lets the tab's cards fill.
		Tap(store.tabs.First(t => t.name == name).button.gameObject);
		device.Run(1.5f);
	}

	static T Card<T>(DravotixStoreMenu store, Func<T, bool> which) where T : StoreItem
	{
		// Each entry's T component is handed to the predicate, and an entry without one gives
		// null, so the current tab must list only cards of type T.
		return store.purchasableItemsScroller.Entries.Select(e => e.GetComponent<T>()).First(which);
	}

	[Fact]
	public void AKreonBoughtInTheHQStoreTakesItsCoinsAndCanBeUsed()
	{
		using (Device device = Booted(("LEVEL", 2, "SET"), ("COINS", 2000, "ADD")))
		{
			DravotixStoreMenu store = Store(device);
			// Each tab lists its cards (TURRET UPGRADES lists building cards, the building screens' views).
			foreach (KeyValuePair<string, Type> tab in new Dictionary<string, Type> { { "Weapons", typeof(DravotixStoreItem) },
				{ "Hats", typeof(DravotixStoreHatSuit) }, { "Suits", typeof(DravotixStoreHatSuit) }, { "Items", typeof(DravotixStoreConsumableItem) },
				{ "SuperItems", typeof(DravotixStoreSuperConsumableItem) }, { "TREASURY", typeof(DravotixStoreTreasury) }, { "Kreons", typeof(DravotixStoreItem) } })
			{
				Tab(device, store, tab.Key);
				Assert.NotEmpty(store.purchasableItemsScroller.Entries);
				// Every entry on the tab must carry the card type paired with that tab, and no tab
				// may be empty.
				Assert.All(store.purchasableItemsScroller.Entries, e => Assert.NotNull(e.GetComponent(tab.Value)));
			}
			DravotixData blaze = GameDataManager.Instance.kreons["kr_blaze"];
			int coins = AccountManager.Instance.Coins;
			Assert.True(coins >= blaze.unlockCoins);
			DravotixStoreItem card = Card<DravotixStoreItem>(store, c => c.title.Text == blaze.displayName);

			Tap(card.unlockButton.gameObject);
			Assert.Equal(coins - blaze.unlockCoins, AccountManager.Instance.Coins);
			// The expected label is built with the same LanguageManager number formatting the
			// store uses, so the check is not tied to one digit grouping.
			Assert.Equal(LanguageManager.Instance.formatIntNumber(AccountManager.Instance.Coins), store.currentCoins.Text);
			Assert.True(DravotixManager.Instance.IsUnlocked("kr_blaze"));
			// Once bought, the card hides its own unlock button.
			Assert.False(card.unlockButton.gameObject.activeSelf);

			Tap(card.useButton.gameObject);
			Assert.Equal("kr_blaze", DravotixManager.Instance.GetCurrentDravotixData().id);
			Assert.Equal(blaze.displayName, store.dravotixName.Text);
		}
	}

	[Fact]
	public void APackBoughtOnItsTreasuryCardIsCreditedOnceAndOnlyWhenTheServerHasItPaid()
	{
		using (Device device = Scenes.InCity())
		{
			DravotixStoreMenu store = Store(device);
			Tab(device, store, "TREASURY");
			// Opening the treasury first shows a notice popup, and the test reads its title.
			GenericNoticePopupMenu notice = (GenericNoticePopupMenu)UnityEngine.Object.FindObjectOfType(typeof(GenericNoticePopupMenu));
			Assert.Equal("Bricks Cost Money", notice.titleTextMesh.Text);
			// Both StoreManager callbacks being null means no purchase is waiting for an answer.
			// The test uses this as "the store has finished with the last tap".
			Func<bool> answered = () => StoreManager.onRedeemed == null && StoreManager.onNotRedeemed == null;

			foreach (string id in new[] { "bricks_small", "coins_small" })
			{
				TreasuryData pack = GameDataManager.Instance.treasury[id];
				// The currency is chosen by the pack's type, so the same loop works for the bricks
				// pack and the coins pack.
				Func<int> balance = () => pack.currencyType == CurrencyType.COINS ? AccountManager.Instance.Coins : AccountManager.Instance.Bricks;
				int before = balance();
				DravotixStoreTreasury card = Card<DravotixStoreTreasury>(store, c => c.title.Text == pack.displayName);
				Assert.Equal(pack.localizedPriceDisplay, card.purchasePrice.Text);

				// Billing answers unpaid; a purchase the store completes but the server has unpaid is not redeemed.
				Tap(card.buyButton.gameObject);
				// With no completed purchase behind it, the first tap leaves neither callback set.
				Assert.True(answered());
				// A completed purchase whose order id the server has not marked paid: after the
				// tap is handled, the balance must still equal before.
				GoogleIAB.TestCompletePurchase(Purchase("unpaid-" + id, pack), "signature");
				Tap(card.buyButton.gameObject);
				Assert.True(device.RunUntil(answered));
				Assert.Equal(before, balance());

				// Paid: credited; reported again, the order is not redeemed twice.
				device.Server.MarkPurchasePaid("paid-" + id, pack.amount);
				// The same paid order is reported twice. After both passes the balance is before +
				// pack.amount, so it was credited only once.
				for (int i = 0; i < 2; i++)
				{
					GoogleIAB.TestCompletePurchase(Purchase("paid-" + id, pack), "signature");
					Tap(card.buyButton.gameObject);
					Assert.True(device.RunUntil(answered));
					// The extra second gives the credit time to land after the callbacks clear.
					device.Run(1f);
					Assert.Equal(before + pack.amount, balance());
				}
			}

			// An order paid later is credited by the check for unredeemed purchases made at load, and it alone.
			TreasuryData bricks = GameDataManager.Instance.treasury["bricks_small"];
			// Coins are read too, because the coins pack's unpaid order stays unpaid and must not
			// be credited by the check below.
			int had = AccountManager.Instance.Bricks, coins = AccountManager.Instance.Coins;
			// The bricks order reported earlier as unpaid becomes paid only now.
			// CheckForUnredeemedPurchases must add exactly bricks.amount to the bricks and leave
			// the already-credited paid orders alone.
			device.Server.MarkPurchasePaid("unpaid-bricks_small", bricks.amount);
			StoreManager.Instance.CheckForUnredeemedPurchases();
			Assert.True(device.RunUntil(() => AccountManager.Instance.Bricks != had));
			Assert.Equal(had + bricks.amount, AccountManager.Instance.Bricks);
			Assert.Equal(coins, AccountManager.Instance.Coins);
		}
	}

	[Fact]
	public void AGoldenTicketSpinAboveTheTopKreonLevelUnlocksALockedKreonThenShowsTheStore()
	{
		using (Device device = Booted(("LEVEL", 8, "SET")))
		{
			CityHUD hud = City;
			// Locked kreons are listed before the spin, so the prize can be checked to be one that
			// was locked.
			List<string> locked = GameDataManager.Instance.kreons.Keys.Where(id => !DravotixManager.Instance.IsUnlocked(id)).ToList();
			// The booted account starts with one ticket; the test does not set that.
			Assert.Equal(1, AccountManager.Instance.Tickets);
			Assert.Equal("1", hud.ticketCountIndicator.Text);
			Tap(hud.goldenTicketButton);
			device.Run(0.5f);
			SpinIt_Menu spin = (SpinIt_Menu)UnityEngine.Object.FindObjectOfType(typeof(SpinIt_Menu));
			Assert.Equal("1", spin.tickedCountFieldTextProcessor.Text);

			Tap(spin.spinitButton.gameObject);
			// The spin ends by opening the store, so the test waits for its instance instead of a
			// fixed time.
			Assert.True(device.RunUntil(() => DravotixStoreMenu.Instance != null));
			Assert.Equal(0, AccountManager.Instance.Tickets);
			string won = DravotixManager.Instance.GetCurrentDravotixData().id;
			Assert.Contains(won, locked);
			Assert.True(DravotixManager.Instance.IsUnlocked(won));
			device.Run(0.5f);
			// Unity's overloaded == makes a destroyed component compare equal to null, so this
			// checks that the spin menu was destroyed.
			Assert.True(spin == null);
			// With no tickets left, the city hides the golden-ticket button.
			Assert.False(hud.goldenTicketButton.activeSelf);
		}
	}

	[Fact]
	public void TheCollectionsWheelRefillsTokensForBricksThenASpinTakesOneAndPaysItsPrize()
	{
		using (Device device = Scenes.InCity())
		{
			TokenPopup wheel = Wheel(device);
			Assert.Equal(17, wheel.scroller.NumberOfEntries);
			Assert.True(wheel.cantAffordText.gameObject.activeSelf);

			// No tokens: the button offers a refill of ten for TOKEN_REFILL bricks.
			int bricks = AccountManager.Instance.Bricks, refill = GameDataManager.Instance.integerConstants["TOKEN_REFILL"];
			Assert.Equal(0, AccountManager.Instance.Tokens);
			Tap(wheel.tokenBtn);
			device.Run(0.5f);
			FinishNowMenuPopupScript popup = (FinishNowMenuPopupScript)UnityEngine.Object.FindObjectOfType(typeof(FinishNowMenuPopupScript));
			// The popup's confirm button is found by its child name.
			Tap(popup.transform.Find("btn_confirm").gameObject);
			Assert.Equal(10, AccountManager.Instance.Tokens);
			Assert.Equal(bricks - refill, AccountManager.Instance.Bricks);
			Assert.Equal("x10", wheel.tokenAmount.Text);
			device.Run(0.5f);

			// Each spin takes a token and pays what the wheel shows (a free spin spins again without one).
			Dictionary<string, int> progress = PlayerStateManager.Instance.Data.tokenDravotixProgress;
			// Ten spins, with the loop variable being the token count expected after each tap,
			// from 9 down to 0; the token is taken at the tap itself, before the wheel settles.
			for (int tokens = 9; tokens >= 0; tokens--)
			{
				int coins = AccountManager.Instance.Coins, pieces = progress.Values.Sum();
				bricks = AccountManager.Instance.Bricks;
				Tap(wheel.tokenBtn);
				Assert.Equal(tokens, AccountManager.Instance.Tokens);
				// The token button hides while the wheel spins and shows again when it stops; the
				// following second lets the prize land.
				Assert.True(device.RunUntil(() => wheel.tokenBtn.activeSelf));
				device.Run(1f);
				// A coin prize, brick prize or already-unlocked icon pays coinIncreaseAmount, and
				// anything else pays 0. For example, a brick prize showing "25" adds 25 bricks and
				// no coins, while an already-unlocked icon showing "25" adds 25 coins.
				int paid = wheel.shouldUnlockCoin || wheel.shouldUnlockBrick || wheel.iconAlreadyUnlocked ? int.Parse(wheel.coinIncreaseAmount) : 0;
				Assert.Equal(coins + (wheel.shouldUnlockBrick ? 0 : paid), AccountManager.Instance.Coins);
				Assert.Equal(bricks + (wheel.shouldUnlockBrick ? paid : 0), AccountManager.Instance.Bricks);
				if (wheel.shouldUnlockCoin || wheel.shouldUnlockBrick)
					Assert.Equal("+" + paid, (wheel.shouldUnlockCoin ? wheel.coinText : wheel.brickText).GetComponentInChildren<TextMesh>().text);
				if (wheel.shouldActivate)
					Assert.NotEmpty(AccountManager.Instance.getActiveSuperConsumableIds());
				// Only an icon not yet unlocked adds a piece to the progress total; a repeated
				// icon pays coins instead.
				Assert.Equal(pieces + (wheel.shouldUnlockIcon && !wheel.iconAlreadyUnlocked ? 1 : 0), progress.Values.Sum());
				if (wheel.shouldUnlockIcon)
				{
					// Single requires exactly one row for the won kreon.
					TokenPopupItem row = wheel.scroller.Entries.Select(e => e.GetComponent<TokenPopupItem>()).Single(r => r.itemID == wheel.dravotixID);
					// The row shows progress as "count/total", e.g. 2 pieces of a 4-piece row
					// reads "2/4".
					Assert.Equal(progress[wheel.dravotixID] + "/" + row.totalCost, row.itemProgress.Text);
					Assert.True(row.itemIcons.Single(icon => icon.iconName == wheel.dravotixIconToUnlock).checkMark.activeSelf);
				}
			}
		}
	}

	// The wheel's last piece of a row completes it, four pieces for e08: its big icon shows, and the wheel opens again
	// with every row. The tables served here make the wheel give only e08's pieces.
	[Fact]
	public void ARowCompletedOnTheWheelShowsItsBigIconAndTheWheelOpensAgain()
	{
		Device wheelOfE08 = new Device();
		// Each served table's text goes through this replacement. With Multiline, ^ matches every
		// row start. For collections rows not starting with DRAVOTIX, and dravotix_enemy_collect
		// rows for any id other than e08, the number after the captured prefix is set to 0, and
		// "$1,0" keeps that prefix.
		Device.ServeTables(wheelOfE08.Server, (name, text) => Regex.Replace(text,
			@"^((collections,(?!DRAVOTIX)\w+)|(dravotix_enemy_collect,(?!e08)\w+,\d+,\w+)),\d+", "$1,0", RegexOptions.Multiline));
		// 100 bricks pay for the refills the loop buys whenever tokens run out.
		using (Device device = Booted(wheelOfE08, ("BRICKS", 100, "SET")))
		{
			TokenPopup wheel = Wheel(device);
			TokenPopupItem row = wheel.scroller.Entries.Select(e => e.GetComponent<TokenPopupItem>()).Single(r => r.itemID == "e08");
			for (int spins = 0; !row.checkMark.activeSelf; spins++)
			{
				// Capping at 40 spins makes a wheel that never completes the row fail the test
				// instead of looping forever.
				Assert.InRange(spins, 0, 40);
				if (AccountManager.Instance.Tokens == 0)
				{
					Tap(wheel.tokenBtn);
					device.Run(0.5f);
					// The refill popup is reached here through its static instance rather than by
					// searching the scene.
					Tap(FinishNowMenuPopupScript.Instance.transform.Find("btn_confirm").gameObject);
				}
				Tap(wheel.tokenBtn);
				Assert.True(device.RunUntil(() => wheel.tokenBtn.activeSelf));
				device.Run(1f);
			}
			Assert.Equal(4, PlayerStateManager.Instance.Data.tokenDravotixProgress["e08"]);
			Assert.True(row.mainIconUnlocked.activeSelf);

			// The wheel is closed with its btn_X child, and Wheel then fetches the newly opened
			// popup.
			Tap(wheel.transform.Find("btn_X").gameObject);
			device.Run(0.5f);
			wheel = Wheel(device);
			Assert.Equal(17, wheel.scroller.NumberOfEntries);
			// The reopened wheel's token label must match the tokens left over from the spins.
			Assert.Equal("x" + AccountManager.Instance.Tokens, wheel.tokenAmount.Text);
			Assert.True(wheel.scroller.Entries.Single(e => e.GetComponent<TokenPopupItem>().itemID == "e08").GetComponent<TokenPopupItem>().checkMark.activeSelf);
		}
	}

	static TokenPopup Wheel(Device device)
	{
		Tap(City.transform.Find("btn_collections").gameObject);
		device.Run(0.5f);
		// FindObjectOfType returns null when no wheel popup is up, so callers get null if the tap
		// opened nothing.
		return (TokenPopup)UnityEngine.Object.FindObjectOfType(typeof(TokenPopup));
	}

	[Fact]
	public void WithTooLittleTheStoreAndTheWheelTakeNothingAndOfferTheTreasury()
	{
		// One brick is too few for a refill or any priced item, and zero tickets hides the
		// golden-ticket spin.
		using (Device device = Booted(("LEVEL", 2, "SET"), ("BRICKS", 1, "SET"), ("TICKETS", 0, "SET")))
		{
			CityHUD hud = City;
			int coins = AccountManager.Instance.Coins;
			// Both the store's tab name and the on-state of its buttons are checked; Single also
			// throws unless exactly one tab button is on.
			Func<DravotixStoreMenu, bool> onTreasury = store => store.currentTabs == "TREASURY" && store.tabs.Single(t => t.button.IsOn).name == "TREASURY";

			// No ticket: no golden-ticket spin.
			Assert.False(hud.goldenTicketButton.activeSelf);

			// No token and too few bricks for a refill: the wheel closes and the store opens on its treasury.
			TokenPopup wheel = Wheel(device);
			Tap(wheel.tokenBtn);
			device.Run(0.5f);
			// Confirming the refill with one brick closes the wheel and opens the store on its
			// treasury instead of charging.
			Tap(((FinishNowMenuPopupScript)UnityEngine.Object.FindObjectOfType(typeof(FinishNowMenuPopupScript))).transform.Find("btn_confirm").gameObject);
			// The same wait Store uses for the first tab to fill.
			device.Run(2.5f);
			Assert.True(wheel == null);
			Assert.Equal(0, AccountManager.Instance.Tokens);
			Assert.Equal(1, AccountManager.Instance.Bricks);
			DravotixStoreMenu store = DravotixStoreMenu.Instance;
			Assert.True(onTreasury(store));
			Assert.All(store.purchasableItemsScroller.Entries, e => Assert.NotNull(e.GetComponent<DravotixStoreTreasury>()));

			// A kreon dearer than the coins held: not bought, the treasury shown.
			Tab(device, store, "Kreons");
			// The account's coins must be fewer than Blaze Bolt's price for this step to show
			// refusal.
			Tap(Card<DravotixStoreItem>(store, c => c.title.Text == "Blaze Bolt").unlockButton.gameObject);
			Assert.Equal(coins, AccountManager.Instance.Coins);
			Assert.False(DravotixManager.Instance.IsUnlocked("kr_blaze"));
			Assert.True(onTreasury(store));

			// A super item dearer than the bricks held: not started, the treasury shown.
			Tab(device, store, "SuperItems");
			Tap(Card<DravotixStoreSuperConsumableItem>(store, c => c.title.Text == "Minion Extractor").buyButton.gameObject);
			Assert.Empty(AccountManager.Instance.getActiveSuperConsumableIds());
			Assert.Equal(1, AccountManager.Instance.Bricks);
			Assert.True(onTreasury(store));

			// An item dearer than the bricks held can't be bought: its button is greyed and does nothing.
			Tab(device, store, "Items");
			DravotixStoreConsumableItem molotov = Card<DravotixStoreConsumableItem>(store, c => c.title.Text == "Fire Bottle");
			Assert.True(molotov.buyButton.isDisabled());
			// Tap only checks that the button is active, so a greyed button still receives the
			// click, and the counts show it did nothing.
			Tap(molotov.buyButton.gameObject);
			Assert.Equal(0, AccountManager.Instance.GetCurrentCount("item_molotov"));
			Assert.Equal(1, AccountManager.Instance.Bricks);
		}
	}

	[Fact]
	public void ItemsBoughtInTheStoreAreEquippedTwoAtATime()
	{
		using (Device device = Scenes.InCity())
		{
			DravotixStoreMenu store = Store(device);
			Tab(device, store, "Items");
			// Cards are matched by the item's display name from the served item data.
			Func<string, DravotixStoreConsumableItem> card =
				id => Card<DravotixStoreConsumableItem>(store, c => c.title.Text == GameDataManager.Instance.items[id].displayName);
			List<string> equipped = AccountManager.Instance.EquippedConsumables;
			// The account starts with these two items in its two slots.
			Assert.Equal(new[] { "item_firstAid", "item_grenade" }, equipped);

			// Bought for coins or for bricks, each at its price.
			int coins = AccountManager.Instance.Coins, bricks = AccountManager.Instance.Bricks;
			Tap(card("item_energyDrink").buyButton.gameObject);
			Tap(card("item_molotov").buyButton.gameObject);
			Assert.Equal(coins - GameDataManager.Instance.items["item_energyDrink"].unlockCoins, AccountManager.Instance.Coins);
			Assert.Equal(bricks - GameDataManager.Instance.items["item_molotov"].unlockBricks, AccountManager.Instance.Bricks);
			Assert.Equal("1", card("item_molotov").currentCountField.Text);

			// Both slots taken: a third item can't be equipped until one is taken off.
			Tap(card("item_energyDrink").equipButton.gameObject);
			Assert.Equal(new[] { "item_firstAid", "item_grenade" }, equipped);
			// Tapping an equipped item's button takes it off, and the next item equipped is
			// appended, giving grenade then energy drink.
			Tap(card("item_firstAid").equipButton.gameObject);
			Tap(card("item_energyDrink").equipButton.gameObject);
			Assert.Equal(new[] { "item_grenade", "item_energyDrink" }, equipped);
			Tap(card("item_molotov").equipButton.gameObject);
			Assert.Equal(new[] { "item_grenade", "item_energyDrink" }, equipped);
			// The store's consumable buttons must show the same ids in the same order as the
			// account.
			Assert.Equal(equipped, store.consumableButtons.Select(b => b.currentConsumable.id));
		}
	}

	[Fact]
	public void UpgradesTakeTheirCostRunTheirTimerAndFinishForBricks()
	{
		using (Device device = Booted(("BRICKS", 100, "SET")))
		{
			DravotixStoreMenu store = Store(device);
			Tab(device, store, "Hats");
			// The predicate accepts any card, so the first hat card is used, and its state is read
			// from the hat_rookie data.
			DravotixStoreHatSuit hat = Card<DravotixStoreHatSuit>(store, c => true);
			HatData rookieHat = GameDataManager.Instance.hats["hat_rookie"];
			UpgradeCostData cost = GameDataManager.Instance.upgradeCosts["hat_suit_01"];
			// A row that names bricks beside coins is paid as the card shows it, in coins.
			cost.costBricks = 5;
			int coins = AccountManager.Instance.Coins;
			Tap(hat.upgradeButton.gameObject);
			Tap(hat.upgrade1UpgradeSlideOutButton.gameObject);
			device.Run(1.5f);
			Assert.Equal(coins - cost.costCoins, AccountManager.Instance.Coins);
			Assert.Equal(100, AccountManager.Instance.Bricks);
			Assert.True(hat.finishButton.gameObject.activeSelf && !hat.upgradeState.activeSelf);
			// The lower bound of time - 10 allows for seconds that passed between starting the
			// upgrade and reading it.
			Assert.InRange(rookieHat.getTimeLeft(), cost.time - 10, cost.time);
			Assert.Equal(0, rookieHat.getCurrentStatByString("health"));
			Finish(device, hat.finishButton, rookieHat.getTimeLeft());
			Assert.Equal(1, rookieHat.getCurrentStatByString("health"));
			Assert.False(hat.finishButton.gameObject.activeSelf);

			Tab(device, store, "Weapons");
			DravotixStoreItem bat = Card<DravotixStoreItem>(store, c => c.title.Text == "Baseball Bat");
			cost = GameDataManager.Instance.upgradeCosts["weapon_turret_01"];
			coins = AccountManager.Instance.Coins;
			Tap(bat.upgradeButton.gameObject);
			device.Run(0.5f);
			Assert.Equal(coins - cost.costCoins, AccountManager.Instance.Coins);
			Assert.True(bat.finishButton.gameObject.activeSelf);
			// The same UpgradeStats object is read again after the finish to see its power rise to
			// 1.
			UpgradeStats stats = PlayerStateManager.Instance.Data.weapon_upgrades["kr_bat"];
			Assert.InRange(stats.TimeLeft, cost.time - 10, cost.time);
			Finish(device, bat.finishButton, stats.TimeLeft);
			Assert.Equal(1, stats.power);
			Assert.False(bat.finishButton.gameObject.activeSelf);

			// A super item for bricks, once confirmed, runs for its duration, shown on the city's HUD.
			Tab(device, store, "SuperItems");
			SuperItem extractor = GameDataManager.Instance.superItems["kr_minionExtractor"];
			DravotixStoreSuperConsumableItem super = Card<DravotixStoreSuperConsumableItem>(store, c => c.title.Text == extractor.displayName);
			int bricks = AccountManager.Instance.Bricks;
			Tap(super.buyButton.gameObject);
			device.Run(0.5f);
			// A bricks super item asks for confirmation in a cost popup before anything is
			// charged.
			Tap(((CostBricksPopupScript)UnityEngine.Object.FindObjectOfType(typeof(CostBricksPopupScript))).transform.Find("btn_confirm").gameObject);
			device.Run(0.5f);
			Assert.Equal(bricks - extractor.unlockBricks, AccountManager.Instance.Bricks);
			Assert.InRange(AccountManager.Instance.superConsumableTimeRemaining("kr_minionExtractor"), extractor.duration - 10, extractor.duration);
			Assert.True(super.finishObjectBase.activeSelf);
			Assert.False(super.buyButton.gameObject.activeSelf);
			// Exactly one super item display must appear under the city HUD's mount.
			Assert.Single(City.superItemsMount.GetComponentsInChildren<CityHUDSuperItemDisplay>());
		}
	}

	// The finish button offers to end the timer for bricks by the time left; confirmed, it takes them.
	static void Finish(Device device, GUIButton finish, double timeLeft)
	{
		// The expected price is computed before the tap from the time left given by the caller,
		// and the popup must show exactly that figure.
		int bricks = AccountManager.Instance.Bricks, price = AccountManager.Instance.GetBrickPriceToSpeedUp(timeLeft);
		Tap(finish.gameObject);
		device.Run(0.5f);
		FinishNowMenuPopupScript popup = (FinishNowMenuPopupScript)UnityEngine.Object.FindObjectOfType(typeof(FinishNowMenuPopupScript));
		Assert.Equal(price.ToString(), popup.buttonPriceDisplay.Text);
		Tap(popup.transform.Find("btn_confirm").gameObject);
		device.Run(0.5f);
		Assert.Equal(bricks - price, AccountManager.Instance.Bricks);
	}

	static string Purchase(string orderId, TreasuryData pack)
	{
		// A receipt JSON for the billing test hook. The order id is what the server matches
		// against orders marked paid, and the product id ties the receipt to the pack.
		return "{\"orderId\":\"" + orderId + "\",\"packageName\":\"game.package\",\"productId\":\"" + pack.productIdentifier
			+ "\",\"purchaseTime\":1700000000000,\"purchaseState\":0}";
	}
}
