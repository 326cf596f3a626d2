/*
 * Runs the coin-paid rubble-clearing popup for one building. `init` takes the building, finds its
 * `DamagableBuilding` child and its `InstallableLocation` ancestor, and highlights that location.
 * It shows the coin cost, which `Awake` read earlier. If clearing is already under way,
 * `updateFinishButtonState` polls the remaining time until it runs out, then closes the popup and
 * reopens the building menu. Otherwise the clear button charges coins and starts that same
 * polling. A separate coroutine runs two tutorial steps in order; each step waits until the
 * matching button handler destroys its tutorial object.
 */
using UnityEngine;
using System.Collections;

public class ClearRubblePopup : MonoBehaviour
{
		/// <summary>
		/// Set in `Awake`, so it always refers to the most recently created popup.
		/// </summary>
		private static ClearRubblePopup instance;
		
        public GameObject finishedButton;
        public GameObject clearButton;
        public TextProcessor clearCostText;
		public TextProcessor timeText;
		public GUIStatusBar finishTimeStatusBar;
        public GameObject tutorial1;
        public GameObject tutorial2;
        public GameObject tutorial11;
        public GameObject tutorial21;
        public GameObject tutorial3;

        private Building currentBuilding;
        private DamagableBuilding currentDamagableBuilding;
        private InstallableLocation parentInstallableLocation;
        private int clearCost;
		
		public static ClearRubblePopup Instance
		{
			get
			{
				return instance;
			}
		}

    private void Awake()
    {
        // Read once per popup, before `init` runs; both the cost label and the coin deduction use
        // this value.
        clearCost = (GameDataManager.Instance.integerConstants["RUBBLE_CLEAR_COST"]);
		instance = this;
    }
		
    public void init(Building currentBuilding)
    {
        this.currentBuilding = currentBuilding;
        currentDamagableBuilding = this.currentBuilding.GetComponentInChildren<DamagableBuilding>();
        // Kept so `closePopup` can remove the highlight that `init` adds to this location.
        parentInstallableLocation = ComplexGuiUtilities.GetComponentInAncestors<InstallableLocation>(this.currentBuilding);

        if (parentInstallableLocation != null)
        {
            parentInstallableLocation.addSelectionHighlight();
        }

        clearCostText.OnSetTextNoLocalizing(clearCost.ToString());

        // An already-running clear goes straight to the progress view; any other case, including a
        // building with no `DamagableBuilding`, shows the clear button.
        if (currentDamagableBuilding != null && currentDamagableBuilding.isClearingRubble())
        {
            StartCoroutine("updateFinishButtonState");
        }
        else
        {
            finishedButton.gameObject.SetActive(false);
            clearButton.gameObject.SetActive(true);
        }
        StartCoroutine("tutorials");
    }

    private IEnumerator updateFinishButtonState()
    {
        finishedButton.gameObject.SetActive(true);
        clearButton.gameObject.SetActive(false);

        // Resolved before the loop because the loop can end with `currentBuilding` destroyed, and
        // the menu is opened on this location afterwards.
        InstallableLocation curInstallableLocation = ComplexGuiUtilities.GetComponentInAncestors<InstallableLocation>(currentBuilding);
        while (currentBuilding != null && currentDamagableBuilding.TimeUntilRepaired > 0)
        {
            // The bar gets the fraction of time still remaining, so it shrinks toward zero; for
            // example, 30 of 120 seconds left gives 0.25.
            finishTimeStatusBar.updateCompletionStatus((float)(currentDamagableBuilding.TimeUntilRepaired / currentDamagableBuilding.TotalTimeToRepair));
            timeText.OnSetTextNoLocalizing(LanguageManager.Instance.convertDoubleSecondsIntoReadableTime(currentDamagableBuilding.TimeUntilRepaired, 2, 4));
            yield return new WaitForSeconds(.3f);
        }

        // `Destroy` in `closePopup` takes effect at the end of the frame, so the building menu
        // still opens after it.
        closePopup();
        curInstallableLocation.OpenBuildingMenu();
    }

    public void OnGUIButtonPressed(GUIButton b)
    {
        switch (b.name)
        {
            // The blocker closes the popup on press, whereas the action buttons are handled on
            // click.
            case "blocker":
                closePopup();
                break;
        }
    }

    public void OnGUIButtonClicked(GUIButton b)
    {
        switch (b.name)
        {
            case "btn_clearrubble":

                    // If the player can't afford it, only the coin treasury opens; no coins move
                    // and the popup stays as it is.
                    if (AccountManager.Instance.CanAffordCoinsCost(clearCost))
                    {
                        AccountManager.Instance.UpdateCoins(-clearCost);
                        currentDamagableBuilding.OnStartRubbleClear();
                        StartCoroutine("updateFinishButtonState");
                        // Destroying `tutorial1` releases the first wait in `tutorials`, which
                        // then moves to the second step.
                        if(tutorial1)
                        {
                            Destroy(tutorial1);
                        }
                    }
                    else
                    {
                        DravotixStoreMenu.OpenTreasury(CurrencyType.COINS);
                    }
                break;
            case "btn_finish":

                // The clear is finished and the popup closed only if the player confirms in the
                // new popup; cancelling leaves this popup open.
                FinishNowMenuPopupScript.makeNewPopup(currentDamagableBuilding.TimeUntilRepaired).confirmButtonPressed 
                    += () =>
                    {
                        currentDamagableBuilding.FinishClear();
                        closePopup();
                    };
                // Destroying `tutorial2` ends the second wait in `tutorials`.
                if(tutorial2)
                {
                    Destroy(tutorial2);
                }
                break;
      
        }
    }

    private void closePopup()
    {
        if (parentInstallableLocation != null)
        {
            parentInstallableLocation.removeSelectionHightlight();
        }
        Destroy(gameObject);
        // When the rubble tutorial is done but the build tutorial is not, the HUD's
        // `tutorialStep7` object is removed as well.
        if(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL))
        {
            Destroy(((MapCustomizationHud)HUD.Instance).tutorialStep7);
        }
    }

    private IEnumerator tutorials()
    {   
        // Runs only for a player who hasn't seen the rubble tutorial. Each step shows its target
        // object plus a text object, and removes the text once the target is gone.
        if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL))
        {
            tutorial1.SetActive(true);
            tutorial11.SetActive(true);
            tutorial11.SendMessage("setTutorialDetails", "tutorial_story_17|Popup", SendMessageOptions.DontRequireReceiver);
            // After `Destroy`, Unity's overloaded null check reports the object as null, which
            // ends this wait.
            while(tutorial1 != null)
            {
                yield return new WaitForEndOfFrame();
            }
            Destroy(tutorial11);

            tutorial2.SetActive(true);
            tutorial21.SetActive(true);
            tutorial21.SendMessage("setTutorialDetails", "tutorial_story_18|Popup", SendMessageOptions.DontRequireReceiver);
            while(tutorial2 != null)
            {
                yield return new WaitForEndOfFrame();
            }
            Destroy(tutorial21);
        }
    }
}
