/*
 * Creates a brick-cost confirmation popup, shows the cost, and charges bricks on confirm.
 * `makeNewPopup` loads the prefab and calls `setUp` at once; `Start` later reparents it under the
 * HUD. Confirm recomputes the price with `getPriceAtThisMoment` and then either deducts bricks and
 * runs the confirm callback, or opens the brick treasury and runs the cancel callback. Every path
 * ends in `closePopup`, which advances at most one tutorial step, drops both callbacks and
 * destroys the popup.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Asks the player to confirm a brick spend. Only the most recent instance is tracked, and
/// closePopup destroys the popup it is called on.
/// </summary>
public class CostBricksPopupScript : MonoBehaviour
{
    /// <summary>
    /// Assigned in `Awake`, so it is overwritten each time a popup is created.
    /// </summary>
    private static CostBricksPopupScript instance;

    public GameObject closeBtn;
    public TextProcessor mainMessage;
    public TextProcessor buttonPriceDisplay;
    public TextProcessor titleText;

    public Material cantAffordMaterial;

    /// <summary>
    /// Callers subscribe after `makeNewPopup` returns; `closePopup` sets both to null.
    /// </summary>
    public Action confirmButtonPressed;
    public Action cancelButtonPressed;
    private int amountToSpend;
    public GameObject tutorial1;
    public static CostBricksPopupScript Instance
    {
        get
        {
            return instance;
        }
    }

    private void Awake()
    {
        instance = this;

    }

    private void Start()
    {
        // `Start` runs after `makeNewPopup` has already called `setUp`, so the popup is filled in
        // before it is reparented.
        transform.parent = HUD.Instance.transform;
    }

    private double timeMenuOpened;
    private double secondsToChargeFor;

    public static CostBricksPopupScript makeNewPopup(int cost)
    {
        var go = ComplexGuiUtilities.createGameObjectAndGetComponent<CostBricksPopupScript>("Prefabs/Menus/costBricks_popup");
        Debug.Log(go.ToString());
        go.setUp(cost);
        return go;
    }

    public void setUp(int secondsToChargeFor)
    {
        amountToSpend = secondsToChargeFor;

        // The `XXX` in the message is replaced by the cost, formatted by the language manager.
        mainMessage.OnSetTextWithSingleReplace("This item costs XXX bricks, are you sure?", LanguageManager.Instance.formatIntNumber(amountToSpend));
        buttonPriceDisplay.OnSetTextNoLocalizing(amountToSpend.ToString());

        // The price label is only tinted here; confirm still checks affordability again.
        if (!AccountManager.Instance.CanAffordBricksCost(amountToSpend))
        {
            buttonPriceDisplay.renderer.material = cantAffordMaterial;
        }

		buttonPriceDisplay.updateFontForCurrentLanguage();
    }

    /// <summary>
    /// Remaining seconds are `secondsToChargeFor` minus the server time elapsed since
    /// `timeMenuOpened`. When positive they are converted to bricks; otherwise the price is zero.
    /// For example, 300 seconds with 120 elapsed prices the remaining 180 seconds.
    /// </summary>
    private int getPriceAtThisMoment()
    {
        var millisecondsPassed = WebRequestManager.Instance.serverSecondsSinceEpoc - timeMenuOpened;

        var priceHereAndNow = secondsToChargeFor - millisecondsPassed;
        if (priceHereAndNow > 0)
        {
            return AccountManager.Instance.GetBrickPriceToSpeedUp(priceHereAndNow);
        }
        return 0;
    }

    #region GUI

    public void OnGUIButtonClicked(GUIButton b)
    {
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
                // Priced at the moment of the click with `getPriceAtThisMoment`, not from
                // `amountToSpend`.
                var bricks = getPriceAtThisMoment();
                if (AccountManager.Instance.CanAffordBricksCost(bricks))
                {
                    // Logged with the negative amount before the deduction is applied.
                    CheckBricksOmniture(-bricks);
                    AccountManager.Instance.UpdateBricks(-bricks);

                    if (confirmButtonPressed != null)
                    {
                        confirmButtonPressed();
                    }
                    closePopup();
                }
                else
                {
                    // Hidden first so it doesn't show over the treasury during the frame before
                    // `closePopup`'s `Destroy` takes effect.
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
    /// Reports the spend only while the store is open on its `SuperItems` tab, sending the same
    /// fields to two analytics services.
    /// </summary>
    private void CheckBricksOmniture(int bricks)
    {
        if (DravotixStoreMenu.Instance != null && DravotixStoreMenu.Instance.currentTabs == "SuperItems")
        {
            

            //============== OMNITURE PERSISTENT ========================
            OmnitureHandler.Instance.logEvent("ztrack_economy", new System.Collections.Generic.Dictionary<string, string>() {
                {"Currency", "kcvi_bricks"},
                {"Amount", bricks.ToString() },
                {"Kingdom", "consumable"},
                {"Phylum", "super_item"},
                {"Class", SuperItemEffectTypes.COIN_BONUS.ToString() + "," +SuperItemEffectTypes.BUILDINGS_NO_DESTRUCTION.ToString() + "," +SuperItemEffectTypes.XP_BONUS.ToString()} ,
                {"Family", "dravotix_hq_store"}
            });

            //============== AGAP EVENT ================================
            UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new System.Collections.Generic.Dictionary<string, object>() {
                {"Currency", "kcvi_bricks"},
                {"Amount", bricks.ToString()},
                {"Kingdom", "consumable"},
                {"Phylum", "super_item"},
                {"Class", SuperItemEffectTypes.COIN_BONUS.ToString() + "," + SuperItemEffectTypes.BUILDINGS_NO_DESTRUCTION.ToString() + "," +SuperItemEffectTypes.XP_BONUS.ToString()},
                {"Family", "dravotix_hq_store"}
            });
        }
    }
    #endregion

    public void closePopup()
    {
		// Captured first because the last line of this method resets `tutorialState` to false.
		bool curState = AccountManager.Instance.tutorialState;
		DestroyTutorialObject("rubble_tutorial_1");
        // The else-if chain handles at most one tutorial step per close: the first unseen one
        // whose conditions hold.
        if ((HUD.Instance as MapCustomizationHud) != null)
        {
            if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL2) && !curState)
            {
                Destroy(((MapCustomizationHud)HUD.Instance).tutorialStepTurret);
                TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL2, true);
                TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL, true);
            }
            else if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL))
            {
                GameObject store = GameObject.Find("DravotixStore");
                if(store)
                {
                    store.SendMessage("DravotixStoreTutorials", SendMessageOptions.DontRequireReceiver);
                }
            }
            else if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL) && TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_STORE) && !curState)
            {
                Destroy(((MapCustomizationHud)HUD.Instance).tutorialStep7);
                TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL, true);
            }
            else if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL2) && TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_STORE) && !curState)
            {
                Debug.Log("FINISH");
                Destroy(((MapCustomizationHud)HUD.Instance).tutorialStepBuild);
                TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL2, true);
            }
        }

        // Cleared so a lingering reference to this popup can't fire the callbacks again.
        cancelButtonPressed = null;
        confirmButtonPressed = null;
        // `Destroy` is deferred to the end of the frame, so the reset below still runs.
        Destroy(gameObject);
        AccountManager.Instance.tutorialState = false;
    }
    
    /// <summary>
    /// While `AFTER_STORE` is unseen, picks the first unseen step from `TURRET_TUTORIAL2`,
    /// `STORE_TUTORIAL`, `RUBBLE_TUTORIAL` and `BUILD_TUTORIAL2`. It shows `tutorial1` with that
    /// step's text and waits until `tutorial1` is destroyed. The turret and build steps also hide
    /// the HUD's own markers for that step.
    /// </summary>
    private IEnumerator tutorials()
    {   
        if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE))
        {
            // During the first-time flow the close button is hidden, so the player can only
            // confirm.
            closeBtn.SetActive(false);
        }
        if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_STORE))
        {
            if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL2))
            {
                if((HUD.Instance as MapCustomizationHud) != null)
                {
                    ((MapCustomizationHud)HUD.Instance).tutorialStepTurret.SetActive(false);
                    ((MapCustomizationHud)HUD.Instance).tutorialStepTurret1.SetActive(false);
                }
                tutorial1.SetActive(true);
                tutorial1.SendMessage("setTutorialDetails", "tutorial_story_49|Popup", SendMessageOptions.DontRequireReceiver);
                while(tutorial1 != null)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            else if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL))
            {
                tutorial1.SetActive(true);
                tutorial1.SendMessage("setTutorialDetails", "tutorial_story_65|Popup", SendMessageOptions.DontRequireReceiver);
                while(tutorial1 != null)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            else if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL))
            {
                tutorial1.SetActive(true);
                tutorial1.SendMessage("setTutorialDetails", "tutorial_story_38|Popup", SendMessageOptions.DontRequireReceiver);
                while(tutorial1 != null)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            else if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL2))
            {
                if((HUD.Instance as MapCustomizationHud) != null)
                {
                    ((MapCustomizationHud)HUD.Instance).tutorialStepBuild.SetActive(false);
                    ((MapCustomizationHud)HUD.Instance).tutorialStepBuild1.SetActive(false);
                }
                tutorial1.SetActive(true);
                tutorial1.SendMessage("setTutorialDetails", "tutorial_story_44|Popup", SendMessageOptions.DontRequireReceiver);
                while(tutorial1 != null)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }

    /// <summary>
    /// Finds the object by name and destroys it; does nothing if no such object is active.
    /// </summary>
    public static void DestroyTutorialObject(string gameObj)
    {
        GameObject tut = GameObject.Find(gameObj);
        if(tut)
        {
            Destroy(tut);
        }
    }
}
