/*
 * Drives one store tile for a hat or suit: Initialize binds a HatSuitData and loads its icon, and
 * Refresh switches between a locked layout and an unlocked layout. The unlocked layout shows up to
 * two stat pip bars and colours the price by affordability. It then shows either the upgrade
 * buttons, the finish button or the max-upgrade icon. Button events arrive by name through the
 * OnGUIButton* messages and start coroutines. OnStartUpgrade checks the price, starts the upgrade
 * and then runs updateFinishButtonState, which polls the remaining time every frame and completes
 * the upgrade at zero. Every handler reads the shared item field, which only Initialize sets, so
 * Initialize must run before Refresh or any button event.
 */
using System.Collections;
using System.Collections.Generic;
using AGAP;
using UnityEngine;

public class DravotixStoreHatSuit : StoreItem
{
	
	public TextProcessor title;

	public TextProcessor lockedExplanation;

	
	public TextProcessor upgrade1Label;

	public TextProcessor upgrade2Label;

	public TextProcessor timeText;

	/// <summary>
	/// Pip bar for the primary upgradeable stat, whatever that stat is.
	/// </summary>
	public GUITickBar powerBar;

	/// <summary>
	/// Pip bar for the secondary upgradeable stat; it is hidden when the item has none.
	/// </summary>
	public GUITickBar speedBar;

	
	/// <summary>
	/// The Up and Press labels of each slide-out button both receive the same readable stat name.
	/// </summary>
	public TextProcessor upgrade1UpgradeSlideOutLabelUp;

	public TextProcessor upgrade1UpgradeSlideOutLabelPress;

	public TextProcessor upgrade2UpgradeSlideOutLabelUp;

	public TextProcessor upgrade2UpgradeSlideOutLabelPress;

	public GUIButton upgrade1UpgradeSlideOutButton;

	public GUIButton upgrade2UpgradeSlideOutButton;

	/// <summary>
	/// Swapped onto both price text renderers when the next upgrade costs more than the matching
	/// balance; originalCostMaterial restores them otherwise.
	/// </summary>
	public Material cantAffordMaterial;

	public Material originalCostMaterial;

	public TextProcessor timeRemainingField;

	public Renderer dravotixIcon;

	/// <summary>
	/// Shown only when canBeUpgraded() is false, in place of the upgrade and finish buttons.
	/// </summary>
	public GameObject MaxUgpardeIcon;

	/// <summary>
	/// Price text for the two-stat upgrade button; upgradePriceSingleTextProcessor is for the
	/// single button, and both always receive the same text and material.
	/// </summary>
	public TextProcessor upgradePriceTextProcessor;

	public TextProcessor upgradePriceSingleTextProcessor;

	public GameObject goldIcon;

	public GameObject brickIcon;

	public GameObject goldIconSingle;

	public GameObject brickIconSingle;

	
	/// <summary>
	/// upgradeButton serves items with a secondary stat and upgradeSingleButton serves items
	/// without one; at most one of them is active.
	/// </summary>
	public GUIToggleButton upgradeButton;

	public GUIToggleButton upgradeSingleButton;

	public GUIButton finishButton;

	/// <summary>
	/// Set off while the item is equipped and on otherwise.
	/// </summary>
	public GUIToggleButton equipButton;

	/// <summary>
	/// Panel whose "upgradeClose" animation length decides how long OnStartUpgrade waits before
	/// hiding it.
	/// </summary>
	public GameObject upgradeState;

	public GameObject lockedState;

	public GameObject unlockedState;

	/// <summary>
	/// Null until Initialize accepts a HatSuitData; every other method dereferences it.
	/// </summary>
	private HatSuitData item;

	
	/// <summary>
	/// Rejects anything that is not a HatSuitData, and then item keeps its earlier value. The item
	/// is assigned before Refresh because Refresh reads it. A pending upgrade gets the polling
	/// coroutine; an upgrade that ended while the tile was not shown is completed at once. Parents
	/// are then told to update their pips.
	/// </summary>
	public void Initialize(DravotixStoreData item)
	{
		if (!(item is HatSuitData))
		{
			Debug.LogError("Trying to display something that isn't a Hat or a Suit with the HatSuit prefab");
			return;
		}
		this.item = item as HatSuitData;
		dravotixIcon.material.mainTexture = ResourceManager.Instance.Load("Icons/Dravotix/" + item.iconIdentifier, true) as Texture2D;
		Refresh();
		if (this.item.isWaitingForUpgradeToFinish())
		{
			// Started by name so that tryToFinish's confirm handler can stop it with
			// StopCoroutine("updateFinishButtonState").
			StartCoroutine("updateFinishButtonState");
		}
		else if ((item as HatSuitData).upgradeHasFinished())
		{
			item.OnUpgradeComplete();
		}
		SendMessageUpwards("UpdateDravotixPips", SendMessageOptions.DontRequireReceiver);
	}

	protected override void Refresh()
	{
		title.OnSetText(item.displayName);
		if (item.IsUnlocked())
		{
			displayAsUnlocked();
		}
		else
		{
			displayAsLocked();
		}
	}

	/// <summary>
	/// showPipBars runs first and activates both bars, so updatePipBar2Display can then hide the
	/// secondary parts for single-stat items.
	/// </summary>
	private void displayAsUnlocked()
	{
		lockedState.SetActive(false);
		unlockedState.SetActive(true);
		showPipBars();
		updatePipBar1Display();
		updatePipBar2Display();
		string secondaryUpgradeableStat = item.getSecondaryUpgradeableStat();
		if (item.isEquipped())
		{
			equipButton.setOff();
		}
		else
		{
			equipButton.setOn();
		}
		// Any cost type other than "coins" is compared against the bricks balance. For example, a
		// cost of 500 with 300 coins gets cantAffordMaterial.
		if (item.getNextUpgradeCostType() == "coins")
		{
			if (item.getNextUpgradeCost() > AccountManager.Instance.Coins)
			{
				upgradePriceTextProcessor.renderer.material = cantAffordMaterial;
				upgradePriceSingleTextProcessor.renderer.material = cantAffordMaterial;
			}
			else
			{
				upgradePriceTextProcessor.renderer.material = originalCostMaterial;
				upgradePriceSingleTextProcessor.renderer.material = originalCostMaterial;
			}
			upgradePriceTextProcessor.updateFontForCurrentLanguage();
			upgradePriceSingleTextProcessor.updateFontForCurrentLanguage();
		}
		else
		{
			if (item.getNextUpgradeCost() > AccountManager.Instance.Bricks)
			{
				upgradePriceTextProcessor.renderer.material = cantAffordMaterial;
				upgradePriceSingleTextProcessor.renderer.material = cantAffordMaterial;
			}
			else
			{
				upgradePriceTextProcessor.renderer.material = originalCostMaterial;
				upgradePriceSingleTextProcessor.renderer.material = originalCostMaterial;
			}
			upgradePriceTextProcessor.updateFontForCurrentLanguage();
			upgradePriceSingleTextProcessor.updateFontForCurrentLanguage();
		}
		// Three layouts. When the item is maxed, upgradeState is hidden. While an upgrade is
		// pending, only the finish button shows and upgradeState is left as is, because
		// OnStartUpgrade hides it after its animation. Otherwise the price and the matching
		// upgrade button are shown.
		if (!item.canBeUpgraded())
		{
			upgradeSingleButton.gameObject.SetActive(false);
			upgradeButton.gameObject.SetActive(false);
			finishButton.gameObject.SetActive(false);
			upgradeState.SetActive(false);
			MaxUgpardeIcon.SetActive(true);
		}
		else if (item.isWaitingForUpgradeToFinish())
		{
			upgradeSingleButton.gameObject.SetActive(false);
			upgradeButton.gameObject.SetActive(false);
			finishButton.gameObject.SetActive(true);
			MaxUgpardeIcon.SetActive(false);
		}
		else
		{
			if (secondaryUpgradeableStat != null)
			{
				upgradeButton.gameObject.SetActive(true);
				upgradeSingleButton.gameObject.SetActive(false);
			}
			else
			{
				upgradeButton.gameObject.SetActive(false);
				upgradeSingleButton.gameObject.SetActive(true);
			}
			finishButton.gameObject.SetActive(false);
			string text = item.getNextUpgradeCost().ToString();
			upgradePriceTextProcessor.OnSetTextNoLocalizing(text);
			upgradePriceSingleTextProcessor.OnSetTextNoLocalizing(text);
			string nextUpgradeCostType = item.getNextUpgradeCostType();
			// A cost type that is neither "coins" nor "bricks" leaves all four currency icons
			// hidden.
			goldIcon.SetActive(nextUpgradeCostType == "coins");
			goldIconSingle.SetActive(nextUpgradeCostType == "coins");
			brickIcon.SetActive(nextUpgradeCostType == "bricks");
			brickIconSingle.SetActive(nextUpgradeCostType == "bricks");
			upgradeState.SetActive(true);
			MaxUgpardeIcon.SetActive(false);
		}
	}

	/// <summary>
	/// The third SetPips argument is current + 1 only while this stat is the one being upgraded.
	/// For example, max 5 and current 2 give SetPips(5, 2, 3); otherwise they give SetPips(5, 2,
	/// 0).
	/// </summary>
	private void updatePipBar1Display()
	{
		string primaryUpgradableStat = item.getPrimaryUpgradableStat();
		if (primaryUpgradableStat != null)
		{
			upgrade1Label.OnSetTextNoLocalizing(item.getUserReadableUpgradeStatName(primaryUpgradableStat));
			int maximumStatByString = item.getMaximumStatByString(primaryUpgradableStat);
			int currentStatByString = item.getCurrentStatByString(primaryUpgradableStat);
			if (item.isWaitingForUpgradeToFinish() && item.isCurrentlyUpgrading(primaryUpgradableStat))
			{
				powerBar.SetPips(maximumStatByString, currentStatByString, currentStatByString + 1);
			}
			else
			{
				powerBar.SetPips(maximumStatByString, currentStatByString, 0);
			}
			if (item.canBeUpgraded(primaryUpgradableStat))
			{
				upgrade1UpgradeSlideOutLabelUp.OnSetTextNoLocalizing(item.getUserReadableUpgradeStatName(primaryUpgradableStat));
				upgrade1UpgradeSlideOutLabelPress.OnSetTextNoLocalizing(item.getUserReadableUpgradeStatName(primaryUpgradableStat));
				upgrade1UpgradeSlideOutButton.gameObject.SetActive(true);
				upgrade1UpgradeSlideOutButton.enable();
			}
			else
			{
				// The slide-out button stays visible for a stat that cannot be upgraded further;
				// it is only disabled.
				upgrade1UpgradeSlideOutButton.gameObject.SetActive(true);
				upgrade1UpgradeSlideOutButton.disable();
			}
		}
		else
		{
			upgrade1Label.gameObject.SetActive(false);
			powerBar.gameObject.SetActive(false);
			upgrade1UpgradeSlideOutButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Mirrors updatePipBar1Display for the secondary stat and speedBar, using the same current + 1
	/// rule for a pending upgrade.
	/// </summary>
	private void updatePipBar2Display()
	{
		string secondaryUpgradeableStat = item.getSecondaryUpgradeableStat();
		if (secondaryUpgradeableStat != null)
		{
			upgrade2Label.OnSetTextNoLocalizing(item.getUserReadableUpgradeStatName(secondaryUpgradeableStat));
			int maximumStatByString = item.getMaximumStatByString(secondaryUpgradeableStat);
			int currentStatByString = item.getCurrentStatByString(secondaryUpgradeableStat);
			if (item.isWaitingForUpgradeToFinish() && item.isCurrentlyUpgrading(secondaryUpgradeableStat))
			{
				speedBar.SetPips(maximumStatByString, currentStatByString, currentStatByString + 1);
			}
			else
			{
				speedBar.SetPips(maximumStatByString, currentStatByString, 0);
			}
			if (item.canBeUpgraded(secondaryUpgradeableStat))
			{
				upgrade2UpgradeSlideOutLabelUp.OnSetTextNoLocalizing(item.getUserReadableUpgradeStatName(secondaryUpgradeableStat));
				upgrade2UpgradeSlideOutLabelPress.OnSetTextNoLocalizing(item.getUserReadableUpgradeStatName(secondaryUpgradeableStat));
				upgrade2UpgradeSlideOutButton.gameObject.SetActive(true);
				upgrade2UpgradeSlideOutButton.enable();
			}
			else
			{
				upgrade2UpgradeSlideOutButton.gameObject.SetActive(true);
				upgrade2UpgradeSlideOutButton.disable();
			}
		}
		else
		{
			// An item with no secondary stat falls back to the single upgrade button while an upgrade
			// can be started. This runs after showPipBars has activated both bars, so the hiding here
			// overrides it.
			upgradeSingleButton.gameObject.SetActive(item.canBeUpgraded() && !item.isWaitingForUpgradeToFinish());
			upgradeButton.gameObject.SetActive(false);
			upgrade2Label.gameObject.SetActive(false);
			speedBar.gameObject.SetActive(false);
			upgrade2UpgradeSlideOutButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The locked text names the dravotix that owns the item, looked up in GameDataManager's kreons
	/// by ownedBy. That display name is passed as the single replacement into the "Unlock XXX."
	/// template.
	/// </summary>
	private void displayAsLocked()
	{
		lockedState.SetActive(true);
		unlockedState.SetActive(false);
		hidePipBars();
		// If the owning dravotix is missing, the locked text is left as it was and only an error is
		// logged.
		if (GameDataManager.Instance.kreons.ContainsKey(item.ownedBy))
		{
			DravotixData dravotixData = GameDataManager.Instance.kreons[item.ownedBy];
			lockedExplanation.OnSetTextWithSingleReplace("Unlock XXX.", dravotixData.displayName);
		}
		else
		{
			Debug.LogError("ownedBy dravotix wasn't found");
		}
	}

	/// <summary>
	/// Started by name from OnGUIButtonClicked: true upgrades the primary stat (btn_Power) and
	/// false upgrades the secondary stat (btn_fireRate). Both upgrade toggles are set off before
	/// anything else.
	/// </summary>
	private IEnumerator OnStartUpgrade(bool upgradePrimary)
	{
		upgradeButton.setOff();
		upgradeSingleButton.setOff();
		string upgradeCategory = ((!upgradePrimary) ? item.getSecondaryUpgradeableStat() : item.getPrimaryUpgradableStat());
		// Read before UpgradeStat runs; this value is what HandleCoinOmniture receives.
		int upgradeCost = item.getNextUpgradeCost();
		bool priceIsInCoins = item.getNextUpgradeCostType() == "coins";
		if ((priceIsInCoins && !AccountManager.Instance.CanAffordCoinsCost(upgradeCost)) || (!priceIsInCoins && !AccountManager.Instance.CanAffordBricksCost(upgradeCost)))
		{
			// Either shortfall, in coins or in bricks, opens the treasury on CurrencyType.COINS.
			DravotixStoreMenu.OpenTreasury(CurrencyType.COINS);
		}
		else
		{
			item.UpgradeStat(upgradeCategory);
			HandleCoinOmniture(upgradeCost);
			// Parents refresh first, then this tile's Refresh shows the finish button for the now
			// pending upgrade. updateTimeOnFinish fills the timer before the first polling frame.
			SendMessageUpwards("RefreshItems", SendMessageOptions.DontRequireReceiver);
			Refresh();
			GUIStatusBar statusBar = finishButton.GetComponentInChildren<GUIStatusBar>();
			updateTimeOnFinish(statusBar);
			// Waits for the close animation plus 0.1 s before hiding the panel. A finish confirm
			// during this wait can stop the coroutine by name, and then polling never starts.
			yield return new WaitForSeconds(upgradeState.animation["upgradeClose"].length + 0.1f);
			upgradeState.SetActive(false);
			StartCoroutine("updateFinishButtonState");
		}
	}

	/// <summary>
	/// Polls once per frame until getTimeLeft() reaches zero. It then plays the upgrade sound,
	/// completes the upgrade, refreshes the parents and advances the store tutorial.
	/// </summary>
	private IEnumerator updateFinishButtonState()
	{
		GUIStatusBar statusBar = finishButton.GetComponentInChildren<GUIStatusBar>();
		while (item.getTimeLeft() > 0.0)
		{
			updateTimeOnFinish(statusBar);
			yield return null;
		}
		SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/buyorupgrade", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		item.OnUpgradeComplete();
		SendMessageUpwards("Refresh");
		SendMessageUpwards("UpdateDravotixPips", SendMessageOptions.DontRequireReceiver);
		continueTutorial();
	}

	/// <summary>
	/// getEndTime() is read as Unix seconds and converted from the epoch. Server time in UTC is
	/// then subtracted: an end 90 s past server time gives TotalSeconds 90, which is formatted for
	/// timeText. The status bar separately takes getTimeRemainingFrac().
	/// </summary>
	private void updateTimeOnFinish(GUIStatusBar statusBar)
	{
		System.DateTime d = ComplexGuiUtilities.unixEpoc.AddSeconds(item.getEndTime());
		System.TimeSpan t = default(System.TimeSpan);
		t = d - WebRequestManager.Instance.ServerTime.ToUniversalTime();
		timeText.OnSetTextNoLocalizing(LanguageManager.Instance.convertDoubleSecondsIntoReadableTime(t.TotalSeconds, 4, 4));
		statusBar.updateCompletionStatus(item.getTimeRemainingFrac());
	}

	/// <summary>
	/// Opens a finish-now popup sized by the time left. The confirm handler runs later and may find
	/// this tile destroyed; Unity's overloaded == reports a destroyed component as null.
	/// </summary>
	private void tryToFinish()
	{
		if (!item.isCurrentlyUpgrading())
		{
			Debug.LogError("Not sure why but we are trying to finish an upgrade that isn't started on item: " + item.id);
		}
		else
		{
			FinishNowMenuPopupScript finishNowMenuPopupScript = FinishNowMenuPopupScript.makeNewPopup(item.getTimeLeft());
			finishNowMenuPopupScript.confirmButtonPressed += delegate
			{
				if (this == null)
				{
					Debug.Log("this is null? derp? must have been someone who sat on the finish now screen waiting for the upgrade to finish");
				}
				else
				{
					// Checked again because the polling coroutine may already have completed the
					// upgrade while the popup was open.
					if (item.isCurrentlyUpgrading())
					{
						item.OnUpgradeComplete();
					}
					SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/buyorupgrade", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
					// Both coroutines are stopped by the names they were started with. Otherwise
					// polling would complete the upgrade a second time, or a pending
					// OnStartUpgrade would start polling again.
					StopCoroutine("updateFinishButtonState");
					StopCoroutine("OnStartUpgrade");
					SendMessageUpwards("Refresh");
					if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_6))
					{
						TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_6, true);
					}
					// Only the Hats, Suits and Weapons tabs send the speed-up event; any other tab
					// sends nothing.
					if (DravotixStoreMenu.Instance.currentTabs == "Hats")
					{
						OmnitureUtilities.Instance.OmnitureUIEvent("dravotix_hq_store_speedup_dialog", "hat", item.GetName(), "view", "fireRate,health,power,speed");
					}
					if (DravotixStoreMenu.Instance.currentTabs == "Suits")
					{
						OmnitureUtilities.Instance.OmnitureUIEvent("dravotix_hq_store_speedup_dialog", "suit", item.GetName(), "view", "fireRate,health,power,speed");
					}
					if (DravotixStoreMenu.Instance.currentTabs == "Weapons")
					{
						OmnitureUtilities.Instance.OmnitureUIEvent("dravotix_hq_store_speedup_dialog", "weapon", item.GetName(), "view", "fireRate,health,power,speed");
					}
				}
			};
		}
	}

	/// <summary>
	/// Runs for both preview and info presses and waits until the button's up object is active
	/// again. It then ends the preview and hides the pip bars, whichever of the two started it.
	/// </summary>
	private IEnumerator CheckPreviewState(GUIButton b)
	{
		while (!b.upObj.activeSelf)
		{
			yield return null;
		}
		SendMessageUpwards("OnEndPreview");
		OnEndInfo();
	}

	private void OnStartInfo()
	{
		showPipBars();
		updatePipBar1Display();
		updatePipBar2Display();
	}

	private void OnEndInfo()
	{
		hidePipBars();
	}

	private void showPipBars()
	{
		lockedExplanation.gameObject.SetActive(false);
		upgrade1Label.gameObject.SetActive(true);
		upgrade2Label.gameObject.SetActive(true);
		powerBar.gameObject.SetActive(true);
		speedBar.gameObject.SetActive(true);
	}

	private void hidePipBars()
	{
		lockedExplanation.gameObject.SetActive(true);
		upgrade1Label.gameObject.SetActive(false);
		upgrade2Label.gameObject.SetActive(false);
		powerBar.gameObject.SetActive(false);
		speedBar.gameObject.SetActive(false);
	}

	/// <summary>
	/// Both spellings of the preview button start a preview with this item.
	/// </summary>
	private void OnGUIButtonPressed(GUIButton b)
	{
		switch (b.name)
		{
		case "btn_PREVIEW":
		case "btn_Preview":
			SendMessageUpwards("OnStartPreview", item);
			StartCoroutine(CheckPreviewState(b));
			break;
		case "btn_INFO":
			OnStartInfo();
			StartCoroutine(CheckPreviewState(b));
			break;
		}
	}

	/// <summary>
	/// Only "btn_Preview" is handled here. For either spelling, CheckPreviewState still sends
	/// OnEndPreview once the button returns to its up state.
	/// </summary>
	private void OnGUIButtonUp(GUIButton b)
	{
		switch (b.name)
		{
		case "btn_Preview":
			SendMessageUpwards("OnEndPreview");
			break;
		case "btn_INFO":
			OnEndInfo();
			break;
		}
	}

	private void OnGUIButtonToggleClicked(GUIToggleButton b)
	{
		switch (b.name)
		{
		// Equipping is delegated to a parent through OnUseItem with this item, and the parents are
		// then refreshed. Analytics are sent only on the Hats and Suits tabs, with minLevel as
		// text.
		case "btn_EQUIP":
			SendMessageUpwards("OnUseItem", item);
			SendMessageUpwards("Refresh");
			if (DravotixStoreMenu.Instance.currentTabs == "Hats")
			{
				OmnitureUtilities.Instance.OmnitureGameplayPlayerEvent("equipment", "hat", item.displayName, item.minLevel.ToString(), "equip", string.Empty);
			}
			if (DravotixStoreMenu.Instance.currentTabs == "Suits")
			{
				OmnitureUtilities.Instance.OmnitureGameplayPlayerEvent("equipment", "suit", item.displayName, item.minLevel.ToString(), "equip", string.Empty);
			}
			if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL))
			{
				DestroyTutorialObject("tutorial3");
				DestroyTutorialObject("tutorial4");
			}
			if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_3))
			{
				TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_3, true);
				TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_4, true);
			}
			break;
		// These toggles only advance the tutorial; the upgrade itself starts from btn_Power or
		// btn_fireRate in OnGUIButtonClicked.
		case "btn_UPGRADE":
		case "btn_UPGRADE_single":
			if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL))
			{
				DestroyTutorialObject("tutorial5");
				StartCoroutine("tutorial");
			}
			break;
		}
	}

	/// <summary>
	/// StartCoroutine runs OnStartUpgrade synchronously up to its first yield. When the price is
	/// affordable, UpgradeStat has therefore already run when getEndTime() is read for the
	/// completion notification. When it is not, the notification uses whatever end time the item
	/// already holds.
	/// </summary>
	private void OnGUIButtonClicked(GUIButton b)
	{
		switch (b.name)
		{
		case "btn_fireRate":
		{
			StartCoroutine("OnStartUpgrade", false);
			System.DateTime d = ComplexGuiUtilities.unixEpoc.AddSeconds(item.getEndTime());
			System.TimeSpan t = default(System.TimeSpan);
			t = d - WebRequestManager.Instance.ServerTime.ToUniversalTime();
			Debug.Log("TIME LEFT:" + t.TotalSeconds);
			NotificationManager.Instance.RestartNotification(t.TotalSeconds, NotificationManager.NOTIFICATION_TYPE.UPGRADE_COMPLETE);
			break;
		}
		case "btn_Power":
		{
			if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL))
			{
				PopupManager.Instance.unpauseGame();
				DestroyTutorialObject("tutorial6");
			}
			if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_5))
			{
				TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_5, true);
			}
			StartCoroutine("OnStartUpgrade", true);
			System.DateTime d = ComplexGuiUtilities.unixEpoc.AddSeconds(item.getEndTime());
			System.TimeSpan t = default(System.TimeSpan);
			t = d - WebRequestManager.Instance.ServerTime.ToUniversalTime();
			NotificationManager.Instance.RestartNotification(t.TotalSeconds, NotificationManager.NOTIFICATION_TYPE.UPGRADE_COMPLETE);
			break;
		}
		case "btn_FINISH":
			if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL))
			{
				PopupManager.Instance.unpauseGame();
				DestroyTutorialObject("tutorial7");
			}
			tryToFinish();
			break;
		}
	}

	/// <summary>
	/// Only waits one second; it yields nothing else and changes no state.
	/// </summary>
	private IEnumerator tutorial()
	{
		yield return new WaitForSeconds(1f);
	}

	/// <summary>
	/// Acts only the first time STORE_6 is unseen. It marks that step seen, removes "tutorial7" and
	/// asks the "DravotixStore" object to run its next tutorials.
	/// </summary>
	private void continueTutorial()
	{
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_6))
		{
			TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_6, true);
			DestroyTutorialObject("tutorial7");
			GameObject gameObject = GameObject.Find("DravotixStore");
			if (gameObject)
			{
				gameObject.SendMessage("DravotixStoreTutorials", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// Looks the object up by name and destroys it; a missing object is a no-op.
	/// </summary>
	private void DestroyTutorialObject(string tutorialObject)
	{
		GameObject gameObject = GameObject.Find(tutorialObject);
		if (gameObject)
		{
			Object.Destroy(gameObject);
		}
	}

	/// <summary>
	/// The amount is negated so that a spend is logged as negative: a cost of 250 becomes "-250".
	/// The same six fields go to OmnitureHandler as strings and to UnityAgapPlugin as objects.
	/// Currency is always "kcvi_coins", whatever the cost type. Only the Hats and Suits tabs log
	/// anything.
	/// </summary>
	private void HandleCoinOmniture(int amount)
	{
		amount = -amount;
		Dictionary<string, object> dictionary;
		if (DravotixStoreMenu.Instance.currentTabs == "Hats")
		{
			Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
			dictionary2.Add("Amount", amount.ToString());
			dictionary2.Add("Currency", "kcvi_coins");
			dictionary2.Add("Kingdom", "hat_upgrade_speedup");
			dictionary2.Add("Phylum", item.displayName);
			// Four stats joined with commas, in the order fireRate, energy, health, power.
			dictionary2.Add("Class", item.fireRate + "," + item.energy + "," + item.health + "," + item.power);
			dictionary2.Add("Family", "dravotix_hq_store");
			OmnitureHandler.Instance.logEvent("ztrack_economy", dictionary2);
			dictionary = new Dictionary<string, object>();
			dictionary.Add("Amount", amount.ToString());
			dictionary.Add("Currency", "kcvi_coins");
			dictionary.Add("Kingdom", "hat_upgrade_speedup");
			dictionary.Add("Phylum", item.displayName);
			dictionary.Add("Class", item.fireRate + "," + item.energy + "," + item.health + "," + item.power);
			dictionary.Add("Family", "dravotix_hq_store");
			UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", dictionary);
		}
		else if (DravotixStoreMenu.Instance.currentTabs == "Suits")
		{
			Dictionary<string, string> dictionary3 = new Dictionary<string, string>();
			dictionary3.Add("Amount", amount.ToString());
			dictionary3.Add("Currency", "kcvi_coins");
			dictionary3.Add("Kingdom", "suitt_upgrade_speedup");
			dictionary3.Add("Phylum", item.displayName);
			dictionary3.Add("Class", item.fireRate + "," + item.energy + "," + item.health + "," + item.power);
			dictionary3.Add("Family", "dravotix_hq_store");
			OmnitureHandler.Instance.logEvent("ztrack_economy", dictionary3);
			dictionary = new Dictionary<string, object>();
			dictionary.Add("Amount", amount.ToString());
			dictionary.Add("Currency", "kcvi_coins");
			dictionary.Add("Kingdom", "suitt_upgrade_speedup");
			dictionary.Add("Phylum", item.displayName);
			dictionary.Add("Class", item.fireRate + "," + item.energy + "," + item.health + "," + item.power);
			dictionary.Add("Family", "dravotix_hq_store");
			UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", dictionary);
		}
	}
}
