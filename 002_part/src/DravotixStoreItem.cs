/*
 * Drives one store card for a character, weapon or item. Initialize stores the data and loads the
 * icon textures. Refresh then works out a single locked flag and sets materials, stat pips,
 * buttons, price and lock texts from it. Button handlers unlock, equip, preview or upgrade the
 * entry, charge the account, send analytics events, notify parents through SendMessageUpwards and
 * redraw the card. A weapon upgrade runs as the OnStartUpgrade coroutine, which polls the
 * remaining time each frame, completes the upgrade and restores the upgrade controls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DravotixStoreItem : StoreItem
{
    public TextProcessor title;
    public TextProcessor unlockPriceTextProcessor;
    public TextProcessor unlockDescription;
    public TextProcessor upgradePriceTextProcessor;
    public GameObject priceBox;
    public GUIButton unlockButton;
    public GUIButton previewButton;
    public GUIButton useButton;
    public GUIButton upgradeButton;
    public GUIButton finishButton;
    public GameObject upgradeState;
    public Renderer dravotixIcon;
    public GameObject goldIcon;
    public GameObject brickIcon;
    public GameObject bg;
    public GameObject bgGrey;
    public GUITickBar powerBar;
    public GUITickBar speedBar;
    public GameObject coin;
    public GameObject brick;
    public TextProcessor description;
    public GameObject greyBlock;
    public GameObject greyPeg;
    public GameObject lockedState;
    public GameObject unlockedState;
    public GameObject levelLockedIcon;
    public TextProcessor levelLockText;
    /// <summary>
    /// Refresh swaps these onto the price text renderers: cantAffordMaterial when the account lacks
    /// the funds, originalCostMaterial otherwise.
    /// </summary>
    public Material cantAffordMaterial;
    public Material originalCostMaterial;

    /// <summary>
    /// Refresh and the button handlers read this without null checks, so Initialize must run before
    /// them.
    /// </summary>
    private DravotixStoreData item;

    /// <summary>
    /// Weapons and items load icons from a folder named after their type; characters always use the
    /// "Dravotix" folder. Ends with Refresh, so calling Initialize again fully redraws the card.
    /// </summary>
    public void Initialize(DravotixStoreData item)
    {
        this.item = item;
        if (finishButton != null)
            finishButton.gameObject.SetActive(false);
        string iconPath = (item.Type == StoreType.Weapon || item.Type == StoreType.Item) ? item.Type.ToString() : "Dravotix";
        dravotixIcon.material.mainTexture = ResourceManager.Instance.Load("Icons/" + iconPath + "/" + item.iconIdentifier, true) as Texture2D;
        if(mysteryIcon != null)
        {
            if(item.Type == StoreType.Dravotix)
            {
                // Characters share one placeholder head icon; other types append "_m" to their own
                // icon name, e.g. identifier axe loads "Icons/Weapon/axe_m".
                mysteryIcon.material.mainTexture = ResourceManager.Instance.Load("Icons/" + iconPath + "/heads/locked_dravotix_icon", true) as Texture2D;
            }
            else
            {
                mysteryIcon.material.mainTexture = ResourceManager.Instance.Load("Icons/" + iconPath + "/" + item.iconIdentifier + "_m", true) as Texture2D;
            }

        }
        Refresh();
    }

    /// <summary>
    /// Every call rebuilds the whole card from item and account state, so it can follow any change
    /// to either.
    /// </summary>
    protected override void Refresh()
    {
        bool isLocked;
        // A character is locked when it is not unlocked yet and either needs an unlock event or
        // has a price. E.g. with an empty unlockEvent and both costs 0 it counts as unlocked;
        // costing 500 coins, it is locked.
        if (item is DravotixData)
        {
            DravotixData dravotix = item as DravotixData;
            isLocked = !DravotixManager.Instance.IsUnlocked(dravotix.id) && (!string.IsNullOrEmpty(dravotix.unlockEvent) || !(item.unlockBricks == 0 && item.unlockCoins == 0));
        }   
        else
        {
            // Other entries are locked when the current character build cannot use them and they
            // have a nonzero coin or brick price.
            isLocked = !item.CanUse(DravotixManager.Instance.GetCurrentDravotixBuild().character_id) && !(item.unlockBricks == 0 && item.unlockCoins == 0);
        }

        title.OnSetText(item.displayName);

        if (item.Type == StoreType.Weapon && item is PrimaryWeaponData)
            isLocked = false;

        if (isLocked)
        {
            // The material is picked from affordability, and the language font is then reapplied
            // after the swap.
            if (!AccountManager.Instance.CanAfford(item))
                unlockPriceTextProcessor.GetComponent<Renderer>().material = cantAffordMaterial;
			else unlockPriceTextProcessor.GetComponent<Renderer>().material = originalCostMaterial;
			
            unlockPriceTextProcessor.updateFontForCurrentLanguage();
        }
        else if (item is WeaponData)
        {
            WeaponData weapon = item as WeaponData;
            // For unlocked weapons, the upgrade price is unaffordable if either its coin or its
            // brick part exceeds the balance. With no next price, the normal material is used.
            if (weapon.NextUpgradePrice != null && (weapon.NextUpgradePrice.costCoins > AccountManager.Instance.Coins || weapon.NextUpgradePrice.costBricks > AccountManager.Instance.Bricks))
                upgradePriceTextProcessor.GetComponent<Renderer>().material = cantAffordMaterial;
            else upgradePriceTextProcessor.GetComponent<Renderer>().material = originalCostMaterial;
            upgradePriceTextProcessor.updateFontForCurrentLanguage();
        }   

        // The equipped character cannot be previewed or used again, so preview is hidden and use
        // is disabled; other entries get both back.
        if (previewButton != null && item is DravotixData && DravotixManager.Instance.GetCurrentDravotixBuild().character_id == item.id)
        {
            previewButton.gameObject.SetActive(false);
            if (useButton != null)
                useButton.disable();
        }
        else
        {
            if (previewButton != null)
                previewButton.gameObject.SetActive(true);
            if (useButton != null)
                useButton.enable();
        }

        int power = 0;

        // Characters fill the power bar from health and the speed bar from speed. Weapons pass
        // maxUpgrades and power to the power bar. Other types leave both bars untouched.
        if (item.Type == StoreType.Dravotix)
        {
            power = item.health;

            if (powerBar != null)
                powerBar.SetPips(power);

            if (speedBar != null)
                speedBar.SetPips(item.speed);
        }
        else if (item.Type == StoreType.Weapon)
        {
            power = item.power;
            WeaponData weapon = item as WeaponData;
            if (powerBar != null)
                powerBar.SetPips(weapon.maxUpgrades, power);
        }

        // Locked entries show the mystery icon instead of the real one and hide preview; locked
        // weapons also switch to the grey background.
        if (isLocked)
        {
            if (unlockedState != null)
                unlockedState.SetActive(false);
            if (lockedState != null)
                lockedState.SetActive(true);
            if (item.Type == StoreType.Dravotix)
            {
                previewButton.gameObject.SetActive(false);
            }
            else if (item.Type == StoreType.Weapon)
            {
                previewButton.gameObject.SetActive(false);
                bg.SetActive(false);
                bgGrey.SetActive(true);
            }
            dravotixIcon.GetComponent<Renderer>().enabled = false;
            mysteryIcon.gameObject.SetActive(true);
        }
        else
        {
            lockedState.SetActive(false);
            dravotixIcon.GetComponent<Renderer>().enabled = true;
            // A positive TimeLeft restarts the progress coroutine, after stopping any earlier one
            // started by name, so only one loop runs. A negative TimeLeft means the end time has
            // passed, so the upgrade is completed here.
            if (item.Type == StoreType.Weapon)
            {
                WeaponData weapon = item as WeaponData;
                if (weapon.upgradedStats.TimeLeft > 0)
                {
                    StopCoroutine("OnStartUpgrade");
                    StartCoroutine("OnStartUpgrade", weapon.upgradedStats.upgradingStat);
                }
                else if (weapon.upgradedStats.TimeLeft < 0)
                {
					SendMessageUpwards("UpdateDravotixPips", SendMessageOptions.DontRequireReceiver);
                    weapon.OnUpgradeComplete();
                }
				
                bg.SetActive(true);
                bgGrey.SetActive(false);
                previewButton.gameObject.SetActive(true);
                UpdateUpgradeCost();
            }
            StartCoroutine("FadeToBlue");
        }

        // Both currency icons are cleared first; the locked branch below turns on at most one of
        // them.
        goldIcon.SetActive(false);
        brickIcon.SetActive(false);

        if (description != null)
        {
            description.OnSetText(item.description);
        }

        if (isLocked)
        {
            if (item.Type == StoreType.Dravotix || item.Type == StoreType.Weapon)
            {
                // Unlock is shown only if ShowUnlock allows it and is enabled only if CanUnlock
                // holds.
                unlockButton.gameObject.SetActive(item.ShowUnlock());
                priceBox.SetActive(true);
                if (item.CanUnlock())
                {
                    unlockButton.enable();
                } 
                else
                {
                    unlockButton.disable();
                }
            }

            if (useButton)
            {
                useButton.gameObject.SetActive(false);
            }

            // Coins take priority over bricks for the icon, e.g. 100 coins and 5 bricks shows only
            // gold. A price of 0 in both hides the price box.
            if (item.unlockCoins > 0)
                goldIcon.SetActive(true);
            else if(item.unlockBricks > 0)
                brickIcon.SetActive(true);
            else
			{
                priceBox.SetActive(false);
			}
        }
        else
        {
            if (item.Type == StoreType.Dravotix || item.Type == StoreType.Weapon)
            {
                unlockButton.gameObject.SetActive(false);
                priceBox.SetActive(false);
            }

            if (useButton)
            {
                useButton.gameObject.SetActive(true);
            }
        }

        // The unlock price is formatted for the current language and is set without localizing the
        // text.
        if (item.Type == StoreType.Dravotix || item.Type == StoreType.Weapon)
        {
            unlockPriceTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(item.UnlockPrice));
        }

        // Locked characters with an unlock description show that text instead of the price and
        // level lock. A text_unlock child must exist under levelLockText's parent, because the
        // result of Find is used directly.
        if(isLocked && item is DravotixData && !string.IsNullOrEmpty( (item as DravotixData).unlockDescription))
        {
            DravotixData dravotix = item as DravotixData;
            if (levelLockedIcon != null)
                levelLockedIcon.SetActive(true);

            if (levelLockText != null)
            {
                unlockPriceTextProcessor.gameObject.SetActive(false);
                levelLockText.transform.parent.Find("text_unlock").gameObject.SetActive(false);
                levelLockText.gameObject.SetActive(false);
                unlockDescription.gameObject.SetActive(true);
                unlockDescription.OnSetText(dravotix.unlockDescription);
            }
                
            if (upgradeButton != null)
                upgradeButton.gameObject.SetActive(false);
            
            if(unlockedState != null)
                unlockedState.SetActive(false);

            if(unlockButton != null)
                unlockButton.gameObject.SetActive(false);
        }
        else if (AccountManager.Instance.Level < item.minLevel && isLocked)
        {
            if (levelLockedIcon != null)
                levelLockedIcon.SetActive(true);

            if (levelLockText != null)
                levelLockText.OnSetTextWithSingleReplace("(Level XXX)", item.minLevel.ToString());
            
            if(unlockDescription != null)
                unlockDescription.gameObject.SetActive(false);
            
            if (upgradeButton != null)
                upgradeButton.gameObject.SetActive(false);
            
            if(unlockedState != null)
                unlockedState.SetActive(false);
            
            if(unlockButton != null)
                unlockButton.gameObject.SetActive(false);
        }
        else
        {
            if (levelLockedIcon != null)
                levelLockedIcon.SetActive(false);
        }
        // Primary weapons are drawn as the grey, non-previewable default, with the title built
        // from the "XXX (default)" template.
        if (item.Type == StoreType.Weapon && item is PrimaryWeaponData)
        {
            bg.SetActive(false);
            bgGrey.SetActive(true);
            previewButton.gameObject.SetActive(false);
            title.OnSetTextWithSingleReplace("XXX (default)", item.displayName);
            isLocked = false;
        }      
        if (HUD.Instance != null)
        {
            HUD.Instance.updateDravotixIcon();
        }
    }

    /// <summary>
    /// Upgrades are maxed once power plus speed reaches maxUpgrades, e.g. 3 + 2 with a maximum of
    /// 5; the price is then blanked, the button disabled and both icons hidden. Otherwise the cost
    /// comes from upgradeCosts under the item's upgrade id, and a brick cost above 0 wins: 200
    /// coins and 5 bricks shows the brick icon and "5".
    /// </summary>
    private void UpdateUpgradeCost()
    {
        WeaponData weapon = item as WeaponData;
        if (weapon.upgradedStats.power + weapon.upgradedStats.speed >= weapon.maxUpgrades)
        {
            upgradePriceTextProcessor.OnSetTextNoLocalizing(string.Empty);
            upgradeButton.disable();
            coin.SetActive(false);
            brick.SetActive(false);
        }
        else
        {
            string upgradeId = item.GetUpgradeId();
            int coinCost = GameDataManager.Instance.upgradeCosts[upgradeId].costCoins;
            int brickCost = GameDataManager.Instance.upgradeCosts[upgradeId].costBricks;
            if (brickCost > 0)
            {
                coin.SetActive(false);
                brick.SetActive(true);
                upgradePriceTextProcessor.OnSetTextNoLocalizing(brickCost.ToString());
            }
            else
            {
                coin.SetActive(true);
                brick.SetActive(false);
                upgradePriceTextProcessor.OnSetTextNoLocalizing(coinCost.ToString());
            }
        }
    }

    /// <summary>
    /// Matches the button by GameObject name, accepting both spellings of preview. A parent is told
    /// to start previewing item, and CheckPreviewState later ends the preview.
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
            default:
                break;
        }
    }
    /// <summary>
    /// After 0.3 seconds, hides the grey peg and block, but only when both are assigned.
    /// </summary>
    private IEnumerator FadeToBlue()
    {
        yield return new WaitForSeconds(.3f);
        if (greyPeg != null && greyBlock != null)
        {
            greyPeg.SetActive(false);
            greyBlock.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the finish button in place of the upgrade controls. Each frame, the progress bar gets
    /// TimeProgressed divided by TotalTime (30 of 120 seconds gives 0.25), and the countdown is the
    /// end date minus server time. Once TimeLeft is no longer positive, the upgrade is completed,
    /// and the bars, cost and controls are restored.
    /// </summary>
    private IEnumerator OnStartUpgrade(string upgradeStat)
    {
        finishButton.gameObject.SetActive(true);
        upgradeState.SetActive(false);
        upgradeButton.gameObject.SetActive(false);
        finishButton.gameObject.SetActive(true);
        powerBar.SetPips(item.power, item.power + 1);

        WeaponData weapon = item as WeaponData;
        GUIStatusBar statusBar = finishButton.GetComponentInChildren<GUIStatusBar>();
        TextProcessor timeText = finishButton.transform.Find("cost_finish").GetComponent<TextProcessor>();
        // upgradeEndTime counts seconds since unixEpoc. The end date is fixed once, while the loop
        // reads the live server time.
        System.DateTime upgradeEndDate = ComplexGuiUtilities.unixEpoc.AddSeconds(weapon.upgradedStats.upgradeEndTime);
        System.TimeSpan timeLeft = new System.TimeSpan();
        while (weapon.upgradedStats.TimeLeft > 0)
        {
            statusBar.updateCompletionStatus((float)(weapon.upgradedStats.TimeProgressed / weapon.upgradedStats.TotalTime));
            timeLeft = upgradeEndDate - WebRequestManager.Instance.ServerTime.ToUniversalTime();
            timeText.OnSetTextNoLocalizing(LanguageManager.Instance.convertDoubleSecondsIntoReadableTime(timeLeft.TotalSeconds));
            yield return null;
        }
        item.OnUpgradeComplete();
        if (powerBar != null)
        {
            powerBar.SetPips(item.power,0);
        }

        if (speedBar != null)
        {
            speedBar.SetPips(item.speed,0);
        }
		
		weapon.upgradedStats.upgradeEndTime = 0;
		weapon.upgradedStats.upgradeStartTime = 0;
		
        UpdateUpgradeCost();
        upgradeState.SetActive(true);
        upgradeButton.gameObject.SetActive(true);
        finishButton.gameObject.SetActive(false);

        SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/buyorupgrade", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);

		SendMessageUpwards("UpdateDravotixPips", SendMessageOptions.DontRequireReceiver);

    }

    /// <summary>
    /// Polls each frame until the button's upObj is active again, then tells a parent the preview
    /// has ended.
    /// </summary>
    private IEnumerator CheckPreviewState(GUIButton b)
    {
        while (!b.upObj.activeSelf)
        {
            yield return null;
        }
        SendMessageUpwards("OnEndPreview");
    }

    /// <summary>
    /// The upgrade completes, plays its sound and redraws the card only when the popup is
    /// confirmed.
    /// </summary>
    private void tryToFinish()
    {
        WeaponData weapon = item as WeaponData;
        FinishNowMenuPopupScript popup = FinishNowMenuPopupScript.makeNewPopup(weapon.upgradedStats.TimeLeft);

        popup.confirmButtonPressed += () =>
        {
            SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/buyorupgrade", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
            item.OnUpgradeComplete();
            Refresh();
        };
    }

    private void OnGUIButtonClicked(GUIButton b)
    {
        switch (b.name)
        {
            case "btn_FINISH":
                tryToFinish();
                break;
            case "btn_UNLOCK":
                // Below the minimum level the click returns at once, which skips the tab labels,
                // refreshes and tutorial updates that follow.
                if (AccountManager.Instance.Level < item.minLevel)
                    return;

                // When affordable, the spend is logged, the effect and sound play, and both prices
                // are deducted as negatives, e.g. 300 coins becomes UpdateCoins(-300).
                if (AccountManager.Instance.CanAfford(item))
                {
                    HandleCoinOmniture(item.unlockCoins);
                    StartCoroutine("UnlockFX");
                    SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/unlock", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
                    AccountManager.Instance.UpdateCoins(item.unlockCoins * (-1));
                    AccountManager.Instance.UpdateBricks(item.unlockBricks * (-1));
                    if (item.CanUnlock())
                    {
                        // Weapons switch to their unlocked state; other entries hide unlock and
                        // price and show use.
                        DravotixManager.Instance.Unlock(item);
                        if (item.Type == StoreType.Weapon)
                        {
                            unlockedState.SetActive(true);
                            lockedState.SetActive(false);
                        }
                        else
                        {
                            unlockButton.gameObject.SetActive(false);
                            if (useButton)
                            {
                                useButton.gameObject.SetActive(true);
                            }

                            priceBox.SetActive(false);
                        }


                        //LogKreonsUnlockedOmniture
                        if (item.Type == StoreType.Dravotix)
                        {
                            // The event records coins as negative UnlockPrice and bricks as
                            // negative unlockBricks, plus the list of unlocked characters or
                            // weapons.
                            List<string> kreons_unlocked = PlayerStateManager.Instance.GetDataMapper().kreons_unlocked();
                            string newUnlockDravotix = item.GetName();
                            Dictionary<string, object> qos_param_dict = new Dictionary<string, object>
                                {
                                    { "unlock_method", "in_store" },
                                    { "coins", -item.UnlockPrice },
                                    { "bricks", -item.unlockBricks },
                                    { "kreons_unlocked", kreons_unlocked },
                                    { "dravotix_name", newUnlockDravotix }
                                };

                            UnityAgapPlugin.Instance.SendGeneralEvent("dravotix_unlocked", qos_param_dict);
                        }
                        else
                        {
                            List<string> weapons_unlocked = PlayerStateManager.Instance.GetDataMapper().weapons_unlocked();
                            string newUnlockWeapon = item.GetName(); 

                            Dictionary<string, object> qos_weapon_param_dict = new Dictionary<string, object>
                                {
                                    { "inventory_type", "weapon" },
                                    { "coins", -item.UnlockPrice },
                                    { "bricks", -item.unlockBricks },
                                    { "weapons_unlocked", weapons_unlocked },
                                    { "inventory_item", newUnlockWeapon }
                                };

                            UnityAgapPlugin.Instance.SendGeneralEvent("inventory_unlocked", qos_weapon_param_dict);
                        }
                    }

                    SendMessageUpwards("RefreshItems", SendMessageOptions.DontRequireReceiver);

                    Initialize(item);
                }
                else
                {
                    // Opens the treasury on coins when there is a coin price, otherwise on bricks,
                    // e.g. 0 coins and 10 bricks opens bricks.
                    CurrencyType currencyType = (item.unlockCoins > 0) ? CurrencyType.COINS : CurrencyType.BRICKS;
                    DravotixStoreMenu.OpenTreasury(currencyType);
                }
                // These steps run whether or not the unlock happened. STORE_1 is marked seen on
                // the first pass; after that, STORE_7 is.
                if (item.Type == StoreType.Dravotix)
                {
                    NewLabelDisplayManager.Instance.setDisplayOfNewLabelForUI(NewLocationUILabels.DRAVOTIX_STORE_TAB_HATS, true);
                    NewLabelDisplayManager.Instance.setDisplayOfNewLabelForUI(NewLocationUILabels.DRAVOTIX_STORE_TAB_SUITS, true);
                }
                SendMessageUpwards("Refresh");
                DestroyTutorialObject("tutorial10");
                DestroyTutorialObject("tutorial0");
                if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_1))
                {
                    TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_1, true);
                }
                else
                {
                    TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_7, true);
                }

                break;
            // Use and equip share one path: the parent equips the item, refreshes and plays the
            // character animation.
            case "btn_USE":
            case "btn_EQUIP":
                SendMessageUpwards("OnUseItem", item);
                SendMessageUpwards("Refresh");
                SendMessageUpwards("playCharacterAnimationWhenChosen");
                if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL))
                {
                    DestroyTutorialObject("tutorial3");
                    DestroyTutorialObject("tutorial1");
                }
                if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_2))
                {
                    TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_2, true);
                }
                break;
            case "btn_UPGRADE":
                // Only the coin cost of the next upgrade is checked, and the upgrade always
                // targets power. An end time 120 seconds past server time schedules the completion
                // notification 120 seconds ahead.
                if (AccountManager.Instance.CanAffordCoinsCost(GameDataManager.Instance.upgradeCosts[item.GetUpgradeId()].costCoins))
                {
                    item.UpgradeStat("power");
                    SendMessageUpwards("RefreshItems", SendMessageOptions.DontRequireReceiver);
                    StartCoroutine("OnStartUpgrade","power");

                    DateTime upgradeEndDate = ComplexGuiUtilities.unixEpoc.AddSeconds(((WeaponData)item).upgradedStats.upgradeEndTime);
                    System.TimeSpan timeLeft = new System.TimeSpan();
                    timeLeft = upgradeEndDate - WebRequestManager.Instance.ServerTime.ToUniversalTime();
                    NotificationManager.Instance.RestartNotification(timeLeft.TotalSeconds, NotificationManager.NOTIFICATION_TYPE.UPGRADE_COMPLETE);
                }
                else
                {
                    DravotixStoreMenu.OpenTreasury(CurrencyType.COINS);
                }
                break;
        }
    }

    /// <summary>
    /// GameObject.Find matches active objects by name; when nothing is found, this does nothing.
    /// </summary>
    private void DestroyTutorialObject(string tutorialObject)
    {
        GameObject tutorial = GameObject.Find(tutorialObject);
        if (tutorial)
        {
            GameObject.Destroy(tutorial);
        }
    }		

    /// <summary>
    /// Logs only on the Kreons and Weapons tabs, sending identical fields to both analytics
    /// handlers. The amount is negated, so a 300-coin unlock logs "-300". On Weapons, Class joins
    /// speed, fire rate, health and power, e.g. "2,1,3,4".
    /// </summary>
    private void HandleCoinOmniture(int amount)
    {
        amount = amount * (-1);
        if (DravotixStoreMenu.Instance.currentTabs == "Kreons")
        {
            OmnitureHandler.Instance.logEvent ("ztrack_economy", new Dictionary <string, string>
            {
                {"Amount", amount.ToString()},
                {"Currency", "kcvi_coins"},
                {"Kingdom", "dravotix"},
                {"Phylum", item.displayName},
                {"Family", "dravotix_hq_store"}
            });
            // qos_logging
            UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new Dictionary<string, object> { 
                    { "Amount", amount.ToString() },
                    { "Currency", "kcvi_coins" },
                    { "Kingdom", "dravotix" },
                    { "Phylum", item.displayName },
                    { "Family", "dravotix_hq_store" }
                });
        }
        else if (DravotixStoreMenu.Instance.currentTabs == "Weapons")
        {
            OmnitureHandler.Instance.logEvent ("ztrack_economy", new Dictionary <string, string>
            {
                {"Amount", amount.ToString()},
                {"Kingdom", "weapon_upgrade_speedup"},
                {"Phylum", item.displayName},
                {"Class", item.speed+ "," + item.fireRate + "," + item.health + "," + item.power},
                {"Family", "dravotix_hq_store"}
            });
            // qos_logging
            UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new Dictionary<string, object> { 
                    { "Amount", amount.ToString() },
                    { "Kingdom", "weapon_upgrade_speedup" },
                    { "Phylum", item.displayName },
                    { "Class", item.speed+ "," + item.fireRate + "," + item.health + "," + item.power },
                    { "Family", "dravotix_hq_store" }
                });
        }
    }

}
