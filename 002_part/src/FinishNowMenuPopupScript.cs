/*
 * Shows a popup that asks the player to spend bricks, in four variants: a timed speed-up whose
 * price drops as server time passes, a token refill and a mission-chance prompt priced from the
 * TOKEN_REFILL constant, and a bonus prompt that only sets its texts. Each static factory creates
 * the shared prefab and calls the matching setup at once, so Awake has already pointed the static
 * Instance at the new popup. Start later parents the popup under the HUD and starts the tutorial
 * coroutine. On confirm the price is computed again, logged to both analytics services, subtracted
 * from the balance and confirmButtonPressed is invoked. closePopup then moves the tutorial flags
 * on, clears both callbacks and destroys the popup.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// This is a generic popup for the game.
/// </summary>
public class FinishNowMenuPopupScript : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so only the most recently created popup is reachable through it.
    /// </summary>
    private static FinishNowMenuPopupScript instance; 
    /// <summary>
    /// The tutorial coroutine hides this while BUILD_TUTORIAL2 is unseen, so the player then has to
    /// leave through the confirm button.
    /// </summary>
    public GameObject closeBtn;
    /// <summary>
    /// Swapped onto the price label only at setup, and only when the balance can't cover the price.
    /// Nothing here puts the first material back.
    /// </summary>
    public Material cantAffordMaterial;

    /// <summary>
    /// Invoked on confirm after the bricks are deducted, and in the tutorial top-up case.
    /// closePopup sets it to null.
    /// </summary>
    public System.Action confirmButtonPressed;
    /// <summary>
    /// Invoked from the close button, and also when a confirm can't be paid for and the treasury is
    /// opened instead.
    /// </summary>
    public System.Action cancelButtonPressed;

    public TextProcessor mainMessage;
    public TextProcessor buttonPriceDisplay;
    public TextProcessor titleText;
    /// <summary>
    /// Tutorial overlay. The coroutine activates it, then waits until it is destroyed.
    /// </summary>
    public GameObject tutorial1;

    /// <summary>
    /// Price shown on the button, fixed at setup. Confirming charges a fresh getPriceAtThisMoment
    /// result instead of this value.
    /// </summary>
    private int amountToSpend;
    /// <summary>
    /// Server seconds at setUp. getPriceAtThisMoment measures elapsed time from here.
    /// </summary>
    private double timeMenuOpened;
    /// <summary>
    /// Remaining duration that the speed-up skips, as it stood when the popup opened.
    /// </summary>
    private double secondsToChargeFor;
	
	public static FinishNowMenuPopupScript Instance
	{
		get
		{
			return instance;
		}
	}
	void Awake() 
	{
		instance = this;
	}

	// Use this for initialization
	void Start () 
	{
		// Runs after the factory's setup call and needs HUD.Instance to exist.
		this.transform.parent = HUD.Instance.transform;

        // Started by name, so it can also be stopped by name.
        StartCoroutine("tutorials");
    }

	public static FinishNowMenuPopupScript makeNewPopup(double secondsToChargeFor)
	{
		FinishNowMenuPopupScript script;
		
		// Awake runs inside this call, so Instance already refers to this popup before setUp fills
		// it.
		script = ComplexGuiUtilities.createGameObjectAndGetComponent<FinishNowMenuPopupScript>("Prefabs/Menus/finishnow_popup");
        script.setUp(secondsToChargeFor);

        return script;
	}

    public void setUp(double secondsToChargeFor)
	{
        // Set before the price is computed because getPriceAtThisMoment subtracts it. At this
        // point elapsed time is zero, so the price covers the whole duration.
        this.timeMenuOpened = WebRequestManager.Instance.serverSecondsSinceEpoc;
        this.secondsToChargeFor = secondsToChargeFor;
        
        amountToSpend = getPriceAtThisMoment();

        // The XXX placeholder is replaced by the price.
        mainMessage.OnSetTextWithSingleReplace("Finish for XXX bricks?", amountToSpend.ToString());

        buttonPriceDisplay.OnSetTextNoLocalizing(amountToSpend.ToString());
        // Only recolors the label. Confirming is still allowed, and OnGUIButtonClicked decides
        // what happens then.
        if(!AccountManager.Instance.CanAffordBricksCost(amountToSpend))
        {
            buttonPriceDisplay.renderer.material = this.cantAffordMaterial;
        }
        //Update the buttons font to update for moon runes if need be
        buttonPriceDisplay.updateFontForCurrentLanguage();       
    }

    public static FinishNowMenuPopupScript makeTokenPopup()
    {
        FinishNowMenuPopupScript script;

        script = ComplexGuiUtilities.createGameObjectAndGetComponent<FinishNowMenuPopupScript>("Prefabs/Menus/finishnow_popup");
        script.tokenPopupSetup();

        return script;
    }

    public void tokenPopupSetup()
    {
        // A fixed price from the constants table, not based on time.
        amountToSpend = GameDataManager.Instance.integerConstants["TOKEN_REFILL"];

        titleText.OnSetText("Refill?");

        mainMessage.OnSetTextWithSingleReplace("Refill tokens for XXX bricks?", amountToSpend.ToString());

        buttonPriceDisplay.OnSetTextNoLocalizing(amountToSpend.ToString());
        if (!AccountManager.Instance.CanAffordBricksCost(amountToSpend))
        {
            buttonPriceDisplay.renderer.material = this.cantAffordMaterial;
        }
        //Update the buttons font to update for moon runes if need be
        buttonPriceDisplay.updateFontForCurrentLanguage();
    }

    public static FinishNowMenuPopupScript makeMissionChancePopup()
    {
        FinishNowMenuPopupScript script;

        script = ComplexGuiUtilities.createGameObjectAndGetComponent<FinishNowMenuPopupScript>("Prefabs/Menus/finishnow_popup");
        script.missionChancePopupSetup();

        return script;
    }

    public void missionChancePopupSetup()
    {
        // Uses the same TOKEN_REFILL price and "Refill?" title as the refill variant.
        amountToSpend = GameDataManager.Instance.integerConstants["TOKEN_REFILL"];

        titleText.OnSetText("Refill?");

        mainMessage.OnSetTextWithSingleReplace("Spend Bricks?", amountToSpend.ToString());

        buttonPriceDisplay.OnSetTextNoLocalizing(amountToSpend.ToString());
        if (!AccountManager.Instance.CanAffordBricksCost(amountToSpend))
        {
            buttonPriceDisplay.renderer.material = this.cantAffordMaterial;
        }
        //Update the buttons font to update for moon runes if need be
        buttonPriceDisplay.updateFontForCurrentLanguage();
    }

    /// <summary>
    /// Its setup sets only the message and the shown amount. It leaves amountToSpend and the
    /// affordability coloring untouched.
    /// </summary>
    public static FinishNowMenuPopupScript temporaryBonus(string text, int amount)
    {
        FinishNowMenuPopupScript script;

        script = ComplexGuiUtilities.createGameObjectAndGetComponent<FinishNowMenuPopupScript>("Prefabs/Menus/finishnow_popup");
        script.temporaryBonusSetup(text, amount);

        return script;
    }

    public void temporaryBonusSetup(string text, int amount)
    {
        mainMessage.OnSetText(text);
        
        buttonPriceDisplay.OnSetTextNoLocalizing(amount.ToString());
    
    }

    /// <summary>
    /// Computes remaining time as the charged duration minus elapsed server time. For example,
    /// charging 600 s for a popup opened at 1000 and checked at 1090 prices the remaining 510 s.
    /// </summary>
    private int getPriceAtThisMoment()
    {
        double currentTime = WebRequestManager.Instance.serverSecondsSinceEpoc;
        double secondsSinceMenuOpened = currentTime - this.timeMenuOpened;
        
        // Once elapsed time reaches the charged duration the speed-up is free, and
        // GetBrickPriceToSpeedUp is not called.
        if ((this.secondsToChargeFor - secondsSinceMenuOpened) > 0)
        {
            return AccountManager.Instance.GetBrickPriceToSpeedUp(this.secondsToChargeFor - secondsSinceMenuOpened);
        }
        else
        {
            return 0;
        }
    }

	public void OnGUIButtonClicked(GUIButton b)
	{
		// Dispatches on the clicked button's GameObject name. Any name other than these two is
		// ignored.
		switch (b.name)
		{
		case "btn_close":
            if (cancelButtonPressed != null)
            {
                cancelButtonPressed();
            }
            closePopup();
			break;

		case "btn_confirm":
            // Recomputed at click time, so the charge can be lower than the amount the button
            // displays if time has passed.
            int priceToSpend = getPriceAtThisMoment();

            // The affordable path logs, deducts, notifies and closes in that order, so the
            // callback runs after the balance has changed.
            if (AccountManager.Instance.CanAffordBricksCost(priceToSpend))
            {
                CheckBricksOmniture(priceToSpend);

                AccountManager.Instance.UpdateBricks(-priceToSpend, true);

                if (confirmButtonPressed != null)
                {
                    confirmButtonPressed();
                }

                closePopup();
            }
            else if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL))
            {
                // Shortfall to top the balance up to the price, then the full price is taken. For
                // example, a price of 30 with 10 bricks gives 20, which leaves a balance of 0
                // after the spend.
                int priceNeeded = priceToSpend - AccountManager.Instance.Bricks;

                AccountManager.Instance.UpdateBricks(priceNeeded, true);

                CheckBricksOmniture(priceToSpend);
                AccountManager.Instance.UpdateBricks(-priceToSpend, true);

                if (confirmButtonPressed != null)
                {
                    confirmButtonPressed();
                }

                closePopup();
            }
            else
            {
                // Hidden first because Destroy only takes effect at the end of the frame, so the
                // popup would otherwise stay visible over the treasury.
                gameObject.SetActive(false);
                DravotixStoreMenu.OpenTreasury(CurrencyType.BRICKS);

                if (cancelButtonPressed != null)
                {
                    cancelButtonPressed();
                }

                closePopup();
            }
			break;
		}
	}

    /// <summary>
    /// Picks event fields from the open store tab, or else from the HUD tab. The same fields go to
    /// OmnitureHandler as strings and to UnityAgapPlugin as objects. A tab that matches no case
    /// logs nothing.
    /// </summary>
    void CheckBricksOmniture(int bricks)
    {
        // Negated so spends are logged as negative amounts. For example, 25 is logged as "-25".
        bricks = (-bricks);

        // The store takes priority. While it exists the HUD branch is never reached, even if none
        // of the store's tab names match.
        if(DravotixStoreMenu.Instance != null)
        {
            // Tab names are compared exactly and are case-sensitive, as the upper-case "TURRET
            // UPGRADES" case shows.
            if (DravotixStoreMenu.Instance.currentTabs == "Hats")
            {
                OmnitureHandler.Instance.logEvent("ztrack_economy", new System.Collections.Generic.Dictionary<string, string>()
				{
					{"Currency", "kcvi_bricks"},
					{"Amount", bricks.ToString()},
					{"Kingdom", "hat_upgrade_speedup"},
					{"Phylum", GameDataManager.Instance.hats.ToString()},
					{"Family", "dravotix_hq_store"},
					{"Class", "fireRate,health,power,speed"},
					{"Genus", "LOCATION_INFO"}
				});

                UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new System.Collections.Generic.Dictionary<string, object>()
                {
                    {"Currency", "kcvi_bricks"},
                    {"Amount", bricks.ToString()},
                    {"Kingdom", "hat_upgrade_speedup"},
                    {"Phylum", GameDataManager.Instance.hats.ToString()},
                    {"Family", "dravotix_hq_store"},
                    {"Class", "fireRate,health,power,speed"},
                    {"Genus", "LOCATION_INFO"}
                });
            }
            else if (DravotixStoreMenu.Instance.currentTabs == "Suits")
            {
                OmnitureHandler.Instance.logEvent("ztrack_economy", new System.Collections.Generic.Dictionary<string, string>()
				{
					{"Currency", "kcvi_bricks"},
					{"Amount", bricks.ToString()},
					{"Kingdom", "suit_upgrade_speedup"},
					{"Phylum", GameDataManager.Instance.suits.ToString()},
					{"Class", "fireRate,health,power,speed"},
					{"Family", "dravotix_hq_store"},
					{"Genus", "LOCATION_INFO"}
				});
                UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new System.Collections.Generic.Dictionary<string, object>()
                {
                    {"Currency", "kcvi_bricks"},
                    {"Amount", bricks.ToString()},
                    {"Kingdom", "suit_upgrade_speedup"},
                    {"Phylum", GameDataManager.Instance.suits.ToString()},
                    {"Class", "fireRate,health,power,speed"},
                    {"Family", "dravotix_hq_store"},
                    {"Genus", "LOCATION_INFO"}
                });
            }
            else if (DravotixStoreMenu.Instance.currentTabs == "Weapons")
            {
                OmnitureHandler.Instance.logEvent("ztrack_economy", new System.Collections.Generic.Dictionary<string, string>()
				{
					{"Currency", "kcvi_bricks"},
					{"Amount", bricks.ToString()},
				    {"Kingdom", "weapon_upgrade_speedup"},
					{"Phylum", GameDataManager.Instance.weapons.ToString()},
					{"Class", "fireRate,health,power,speed"},
					{"Family", "dravotix_hq_store"},
					{"Genus", "LOCATION_INFO"}
				});
                UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new System.Collections.Generic.Dictionary<string, object>()
                {
                    {"Currency", "kcvi_bricks"},
                    {"Amount", bricks.ToString()},
                    {"Kingdom", "weapon_upgrade_speedup"},
                    {"Phylum", GameDataManager.Instance.weapons.ToString()},
                    {"Class", "fireRate,health,power,speed"},
                    {"Family", "dravotix_hq_store"},
                    {"Genus", "LOCATION_INFO"}
                });
            }

            
            else if(DravotixStoreMenu.Instance.currentTabs == "TURRET UPGRADES")
            {
                // Without a map the family is the store name. With a map it is the current
                // district's data as text.
                if(MapManager.Instance == null)
                {
                    OmnitureHandler.Instance.logEvent("ztrack_economy", new System.Collections.Generic.Dictionary<string, string>()
				    {
					    {"Currency", "kcvi_bricks"},
					    {"Amount", bricks.ToString()},
					    {"Kingdom", "turret_upgrade_speedup | turret_repair_speedup"},
					    {"Phylum", DravotixStoreMenu.Instance.turretName},
					    {"Class", DravotixStoreMenu.Instance.Power},
					    {"Family", "dravotix_hq_store"},
					    {"Genus", "LOCATION_INFO"}
				    });
                    UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new System.Collections.Generic.Dictionary<string, object>()
                    {
                        {"Currency", "kcvi_bricks"},
                        {"Amount", bricks.ToString()},
                        {"Kingdom", "turret_upgrade_speedup | turret_repair_speedup"},
                        {"Phylum", DravotixStoreMenu.Instance.turretName},
                        {"Class", DravotixStoreMenu.Instance.Power},
                        {"Family", "dravotix_hq_store"},
                        {"Genus", "LOCATION_INFO"}
                    });
                }
                else
                {
                    OmnitureHandler.Instance.logEvent("ztrack_economy", new System.Collections.Generic.Dictionary<string, string>()
				    {
					    {"Currency", "kcvi_bricks"},
					    {"Amount", bricks.ToString()},
					    {"Kingdom", "turret_upgrade_speedup | turret_repair_speedup"},
					    {"Phylum", DravotixStoreMenu.Instance.turretName},
					    {"Class", DravotixStoreMenu.Instance.Power},
					    {"Family", MapManager.Instance.getOurDistrictData().ToString()},
					    {"Genus", "LOCATION_INFO"}
				    });
                    UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new System.Collections.Generic.Dictionary<string, object>()
                    {
                        {"Currency", "kcvi_bricks"},
                        {"Amount", bricks.ToString()},
                        {"Kingdom", "turret_upgrade_speedup | turret_repair_speedup"},
                        {"Phylum", DravotixStoreMenu.Instance.turretName},
                        {"Class", DravotixStoreMenu.Instance.Power},
                        {"Family", MapManager.Instance.getOurDistrictData().ToString()},
                        {"Genus", "LOCATION_INFO"}
                    });
                }
            }

            else if (DravotixStoreMenu.Instance.currentTabs == "Kreons")
            {
                // Kreon events send the store's display name as phylum and carry no Class or Genus
                // fields.
                OmnitureHandler.Instance.logEvent("ztrack_economy", new System.Collections.Generic.Dictionary<string, string>()
				{
					{"Currency", "kcvi_bricks"},
					{"Amount", bricks.ToString()},
					{"Kingdom", "Kreons"},
					{"Phylum", DravotixStoreMenu.Instance.dravotixName.Text.ToString()},
					{"Family", "dravotix_hq_store"}
				});
                UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new System.Collections.Generic.Dictionary<string, object>()
                {
                    {"Currency", "kcvi_bricks"},
                    {"Amount", bricks.ToString()},
                    {"Kingdom", "Kreons"},
                    {"Phylum", DravotixStoreMenu.Instance.dravotixName.Text.ToString()},
                    {"Family", "dravotix_hq_store"}
                });
            }
        }
        else if(HUD.Instance != null)
        {
            // From the HUD, only the "repair" tab produces an event.
            if(HUD.Instance.tab == "repair")
            {
                OmnitureHandler.Instance.logEvent("ztrack_economy", new System.Collections.Generic.Dictionary<string, string>()
				{
					{"Currency", "kcvi_bricks"},
					{"Amount", bricks.ToString()},
					{"Kingdom", "building_upgrade_speedup | building_repair_speedup"},
					{"Family", MapManager.Instance.getOurDistrictData().ToString()},
					{"Genus", "LOCATION_INFO"}
				});
                UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new System.Collections.Generic.Dictionary<string, object>()
                {
                    {"Currency", "kcvi_bricks"},
                    {"Amount", bricks.ToString()},
                    {"Kingdom", "building_upgrade_speedup | building_repair_speedup"},
                    {"Family", MapManager.Instance.getOurDistrictData().ToString()},
                    {"Genus", "LOCATION_INFO"}
                });

            }
        }
    }

	/// <summary>
	/// Wrapper for closing this popup.
	/// </summary>
	public void closePopup()
	{
        #region CLOSE TUTORIAL
        // Read before any step, because tutorialState is reset to false at the end of this method.
        // The branches gated on it only run when it was false on entry.
        bool TUTORIALCHECK = AccountManager.Instance.tutorialState;

        // Runs on every close and does nothing if no active object has that name.
        DestroyTutorialObject("rubble_tutorial_1");

        // Tutorial steps apply only when the HUD is a MapCustomizationHud. Only the first matching
        // step in this chain runs.
        if (HUD.Instance as MapCustomizationHud != null)
        {
            if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL2) && TUTORIALCHECK == false)
            {
                Destroy((HUD.Instance as MapCustomizationHud).tutorialStepTurret);
                // Finishing TURRET_TUTORIAL2 also marks TURRET_TUTORIAL as seen.
                TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL2, true);
                TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL, true);
            }
            else if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL))
            {
                SendMessageOptions options;
                options = SendMessageOptions.DontRequireReceiver;

                // Find sees only active objects. The message is dropped without error if no
                // component on the store handles it.
                GameObject go = GameObject.Find("DravotixStore");

                if(go)
                    go.SendMessage("DravotixStoreTutorials", options);
            }
            else if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL) && TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_STORE) && TUTORIALCHECK == false)
            {
                Destroy((HUD.Instance as MapCustomizationHud).tutorialStep7);
                TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL, true);
            }
            else if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL2) && TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_STORE) && TUTORIALCHECK == false)
            {
                Debug.Log("FINISH");
                Destroy((HUD.Instance as MapCustomizationHud).tutorialStepBuild);
                TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL2, true);
            }
        }

        #endregion

        // Closes this popup and clears the callbacks before Destroy so none can fire during
        // teardown.
        cancelButtonPressed = null;
        confirmButtonPressed = null;
        Destroy(gameObject);

        // Still runs after Destroy, because Unity removes the object at the end of the frame.
        AccountManager.Instance.tutorialState = false;
    }

    /// <summary>
    /// Checked once from Start. The close button's hiding is independent of the rest, and at most
    /// one overlay is shown, tested in the same order as closePopup's tutorial steps.
    /// </summary>
    private IEnumerator tutorials()
    {
        if ((TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL2)))
        {
            closeBtn.SetActive(false);
        }

        if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL2))
        {
            // Hides the HUD's own turret hints while the popup's overlay is showing.
            if (HUD.Instance is MapCustomizationHud)
            {
                (HUD.Instance as MapCustomizationHud).tutorialStepTurret.SetActive(false);
                (HUD.Instance as MapCustomizationHud).tutorialStepTurret1.SetActive(false);
            }

            tutorial1.SetActive(true);
            tutorial1.SendMessage("setTutorialDetails", "tutorial_story_49|Popup", SendMessageOptions.DontRequireReceiver);

            // Destroyed Unity objects compare equal to null, so this loop waits until the overlay
            // is destroyed. If the popup is destroyed first, the coroutine ends with it.
            while (tutorial1 != null)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        else if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL))
        {
            tutorial1.SetActive(true);
            tutorial1.SendMessage("setTutorialDetails", "tutorial_story_65|Popup", SendMessageOptions.DontRequireReceiver);

            while (tutorial1 != null)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        else if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL) && TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_STORE))
        {
            tutorial1.SetActive(true);
            tutorial1.SendMessage("setTutorialDetails", "tutorial_story_38|Popup", SendMessageOptions.DontRequireReceiver);

            while (tutorial1 != null)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        else if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL2) && TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_STORE))
        {
            if (HUD.Instance is MapCustomizationHud)
            {
                (HUD.Instance as MapCustomizationHud).tutorialStepBuild.SetActive(false);
                (HUD.Instance as MapCustomizationHud).tutorialStepBuild1.SetActive(false);
            }

            tutorial1.SetActive(true);
            tutorial1.SendMessage("setTutorialDetails", "tutorial_story_44|Popup", SendMessageOptions.DontRequireReceiver);

            while (tutorial1 != null)
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }


    /// <summary>
    /// Static helper. Find only returns an active object, and nothing happens when none matches.
    /// </summary>
    public static void DestroyTutorialObject(string gameObj)
    {
        GameObject gameObjectToDestroy = GameObject.Find(gameObj);

        if (gameObjectToDestroy)
            Destroy(gameObjectToDestroy);
    }

}
