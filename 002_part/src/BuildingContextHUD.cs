/*
 * Runs the context menu for one selected map building. `init` reads the building's type and its
 * `DamagableBuilding` state, then turns on one of three panels (rubble clearing, building, or
 * turret) with the buttons that fit that state. The `updateFinishButtonState` coroutine polls the
 * remaining time each frame to drive progress bars and timer texts, then closes the menu once the
 * time runs out. Clicks are dispatched by `GUIButton` name: they spend coins, start clears or
 * repairs, or open finish-now popups whose confirm delegates send analytics and complete the work.
 * `init` must run before any click, since every handler dereferences `currentBuilding`,
 * `currentDamagableBuilding` and `parentInstallableLocation`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildingContextHUD : MonoBehaviour
{
	public GameObject finishedButton;

	public GameObject clearButton;

	public TextProcessor clearCostText;

	public TextProcessor timeText;

	public Material originalCostMaterial;

	public Material cantAffordMaterial;

	public GUIStatusBar finishTimeStatusBar;

	public GameObject tutorial1;

	public GameObject tutorial2;

	public GameObject tutorial11;

	public GameObject tutorial21;

	private Building currentBuilding;

	private DamagableBuilding currentDamagableBuilding;

	public InstallableLocation parentInstallableLocation;

	/// <summary>
	/// Set from the `RUBBLE_CLEAR_COST` constant in `Awake`, then overwritten by `init` with the
	/// selected building's `fullRepairCost`. It is used by the affordability check in `Refresh`, by
	/// the charge in `btn_clearrubble`, and by `clearCostText`.
	/// </summary>
	private int clearCost;

	public GameObject ClearRubble;

	public GameObject BuildingContext;

	public GameObject TurretContext;

	public GameObject repairFinishButton;

	public GameObject clearRubbleButton;

	public GameObject rubbleFinishButton;

	public GameObject finishBuildButton;

	public GameObject removeButton;

	public Vector3 originPosition;

	public Vector3 displayPosition;

	public TextProcessor displayText;

	/// <summary>
	/// Set to true by every click in `OnGUIButtonClicked`; nothing in this class resets it.
	/// </summary>
	public bool buttonPressed;

	public TextProcessor timeTextRepair;

	public TextProcessor timeTextConstruct;

	public TextProcessor clearRubbleCost;

	public GUIStatusBar finishRepairTimeStatusBar;

	public GUIStatusBar finishConstructionTimeStatusBar;

	public GameObject finishTurretRepair;

	/// <summary>
	/// `CloseTheMenu` only plays the outro and clears the highlight while this is true, and it
	/// always leaves it false afterwards.
	/// </summary>
	public bool isContextUp;

	private MapCustomizationHud myParentHud;

	public TextProcessor infoPopupText;

	/// <summary>
	/// Holds "repair" once the repair button has been clicked; nothing else in this class writes
	/// it.
	/// </summary>
	public string currentTab;

	/// <summary>
	/// `Refresh` disables this button when the targeted plot holds the building this menu already
	/// shows, and enables it for any other building.
	/// </summary>
	public GUIButton greyify;

	public GUIButton turretUpgradeButton;

	/// <summary>
	/// `tinyYellows` is the parent of the `icon_*` children that the info popup lays out in a row.
	/// </summary>
	public GameObject tinyYellowsParent;

	public GameObject tinyYellows;

	public GUIButton turretRemoveButton;

	public GameObject supplyDropText;

	public GameObject largeInfoPopup;

	public TextProcessor largeInfoPopupText;

	public GameObject smallInfoPopup;

	public TextProcessor smallInfoPopupText;

	private void Awake()
	{
		// This value is only a default until `init` replaces it with the chosen building's own
		// repair cost.
		clearCost = GameDataManager.Instance.integerConstants["RUBBLE_CLEAR_COST"];
	}

	private void Start()
	{
		// The cast yields null if the current HUD is not a `MapCustomizationHud`; the `btn_repair`
		// handler later reads `myParentHud` without checking.
		myParentHud = HUD.Instance as MapCustomizationHud;
		UnityEngine.Object[] foundLocations = UnityEngine.Object.FindObjectsOfType(typeof(InstallableLocation)) as InstallableLocation[];
		InstallableLocation[] locations = (InstallableLocation[])foundLocations;
		// Registers this menu as the `contextHUD` of every building already installed when `Start`
		// runs. Buildings placed after this point are not registered here.
		foreach (InstallableLocation installableLocation in locations)
		{
			if (installableLocation.currentBuilding != null)
			{
				installableLocation.currentBuilding.GetComponent<Building>().contextHUD = this;
			}
		}
	}

	/// <summary>
	/// Re-evaluates the parts of the menu that depend on outside state: which plot is targeted and
	/// the player's coin balance. When no plot is targeted, `greyify` keeps whatever state it had
	/// before.
	/// </summary>
	public void Refresh()
	{
		if (MapManager.Instance.targetedPlot != null)
		{
			Building componentInChildren = MapManager.Instance.targetedPlot.GetComponentInChildren<Building>();
			if (componentInChildren != null && currentBuilding != null && componentInChildren.transform == currentBuilding.transform)
			{
				greyify.disable();
			}
			else
			{
				greyify.enable();
			}
		}
		// Swaps the cost label's material so the price shows in the can't-afford style whenever
		// the player has fewer coins than `clearCost`.
		if (AccountManager.Instance.CanAffordCoinsCost(clearCost))
		{
			clearRubbleCost.renderer.material = originalCostMaterial;
		}
		else
		{
			clearRubbleCost.renderer.material = cantAffordMaterial;
		}
		clearRubbleCost.updateFontForCurrentLanguage();
	}

	/// <summary>
	/// Rebuilds the whole menu for the given building. It is called on selection and again after
	/// repair actions to reflect the new state. The blocks below run in order and can overwrite
	/// each other. For example, a non-turret building in `REPAIRING` passes both the `REPAIRING`
	/// block and the general-building block, and ends with `repairFinishButton` on and
	/// `removeButton` off.
	/// </summary>
	public void init(Building currentBuilding)
	{
		(HUD.Instance as MapCustomizationHud).missionObjectiveDisplay.Hide();
		this.currentBuilding = currentBuilding;
		// Replaces the constant-based default from `Awake`, so the rubble charge and the label
		// both use this building's `fullRepairCost`.
		clearCost = currentBuilding.ourData.fullRepairCost;
		currentDamagableBuilding = this.currentBuilding.GetComponentInChildren<DamagableBuilding>();
		parentInstallableLocation = ComplexGuiUtilities.GetComponentInAncestors<InstallableLocation>(this.currentBuilding);
		// A null display name clears the label without localizing, instead of passing null on.
		if (currentBuilding.ourData.displayName != null)
		{
			displayText.OnSetText(currentBuilding.ourData.displayName);
		}
		else
		{
			displayText.OnSetTextNoLocalizing(string.Empty);
		}
		// All three panels are switched off first, so only the branches below decide which one is
		// visible.
		ClearRubble.SetActive(false);
		BuildingContext.SetActive(false);
		TurretContext.SetActive(false);
		// The rubble panel appears for rubble-type buildings and for anything currently clearing
		// rubble. While clearing, the finish button is shown; otherwise the clear button is shown
		// and the finish button hidden.
		if (this.currentBuilding.ourData.buildingType == Building.BUILDING_TYPE.RUBBLE_START || currentDamagableBuilding.data.currentBuildingState == BuildingState.CLEARING_RUBBLE)
		{
			ClearRubble.SetActive(true);
			if (currentDamagableBuilding.data.currentBuildingState == BuildingState.CLEARING_RUBBLE)
			{
				rubbleFinishButton.SetActive(true);
			}
			else
			{
				clearRubbleButton.SetActive(true);
				rubbleFinishButton.SetActive(false);
			}
			clearRubbleCost.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(currentBuilding.ourData.fullRepairCost));
		}
		if (currentDamagableBuilding.data.currentBuildingState == BuildingState.CONSTRUCTING)
		{
			BuildingContext.SetActive(true);
			finishBuildButton.SetActive(true);
			repairFinishButton.SetActive(false);
			removeButton.SetActive(false);
		}
		if (currentDamagableBuilding.data.currentBuildingState == BuildingState.REPAIRING)
		{
			BuildingContext.SetActive(true);
			finishBuildButton.SetActive(false);
			repairFinishButton.SetActive(true);
			removeButton.SetActive(false);
		}
		// Ordinary buildings (not turrets, `NONE` or rubble) that are not clearing, constructing
		// or just finished constructing get the building panel with a remove button. A repair in
		// progress swaps the remove button for the finish-repair button.
		if (this.currentBuilding.ourType != Building.BUILDING_TYPE.TURRET && this.currentBuilding.ourType != Building.BUILDING_TYPE.NONE && this.currentBuilding.ourType != Building.BUILDING_TYPE.RUBBLE_START && currentDamagableBuilding.data.currentBuildingState != BuildingState.CLEARING_RUBBLE && currentDamagableBuilding.data.currentBuildingState != BuildingState.CONSTRUCTING && currentDamagableBuilding.data.currentBuildingState != BuildingState.FINISHED_CONSTRUCTING)
		{
			BuildingContext.SetActive(true);
			removeButton.SetActive(true);
			finishBuildButton.SetActive(false);
			repairFinishButton.SetActive(false);
			if (currentDamagableBuilding.data.currentBuildingState == BuildingState.REPAIRING)
			{
				removeButton.SetActive(false);
				finishBuildButton.SetActive(false);
				repairFinishButton.SetActive(true);
			}
		}
		// Turrets outside construction get the turret panel. Remove and upgrade stay disabled
		// until the `AFTER_STORE` tutorial step has been seen. A turret under repair is shown with
		// the building panel's finish-repair button instead of the turret panel.
		if (this.currentBuilding.ourType == Building.BUILDING_TYPE.TURRET && currentDamagableBuilding.data.currentBuildingState != BuildingState.CONSTRUCTING && currentDamagableBuilding.data.currentBuildingState != BuildingState.FINISHED_CONSTRUCTING)
		{
			TurretContext.SetActive(true);
			if (!TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_STORE))
			{
				turretRemoveButton.disable();
				turretUpgradeButton.disable();
			}
			if (currentDamagableBuilding.data.currentBuildingState == BuildingState.REPAIRING)
			{
				TurretContext.SetActive(false);
				BuildingContext.SetActive(true);
				finishBuildButton.SetActive(false);
				repairFinishButton.SetActive(true);
				removeButton.SetActive(false);
			}
			else
			{
				finishTurretRepair.SetActive(false);
			}
		}
		if (parentInstallableLocation != null)
		{
			parentInstallableLocation.addSelectionHighlight();
		}
		clearCostText.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(clearCost));
		// `&&` binds tighter than `||`, so this reads as (non-null and clearing rubble) or
		// `CONSTRUCTING`. Any constructing building therefore starts the timer coroutine in this
		// first branch.
		if (currentDamagableBuilding != null && currentDamagableBuilding.isClearingRubble() || currentDamagableBuilding.data.currentBuildingState == BuildingState.CONSTRUCTING)
		{
			StartCoroutine("updateFinishButtonState");
		}
		else if (currentDamagableBuilding != null && currentDamagableBuilding.data.currentBuildingState == BuildingState.CONSTRUCTING)
		{
			StartCoroutine("updateFinishButtonState");
		}
		else if (currentDamagableBuilding != null && currentDamagableBuilding.data.currentBuildingState == BuildingState.REPAIRING)
		{
			// Unity refuses to start a coroutine on an inactive object. The repair timer is
			// therefore only started while this menu is active in the hierarchy, which is not the
			// case while `FinishRepair` has it hidden.
			if (base.gameObject.activeInHierarchy)
			{
				StartCoroutine("updateFinishButtonState");
			}
		}
		else
		{
			// With no timed work in progress, no finish button is needed and the clear button is
			// offered.
			finishedButton.gameObject.SetActive(false);
			clearButton.gameObject.SetActive(true);
		}
		Refresh();
		DestroyTutorialObject("repairTutorial4");
		// The rubble tutorial sequence runs as a coroutine because it waits for tutorial objects
		// to be destroyed by later clicks.
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_TURRET) && base.gameObject.activeInHierarchy)
		{
			StartCoroutine("tutorials");
		}
		// Unity's object-to-bool test is false for destroyed objects, so each tutorial step is
		// destroyed at most once here.
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.MID_TURRET) && (HUD.Instance as MapCustomizationHud).tutorialStep6)
		{
			UnityEngine.Object.Destroy((HUD.Instance as MapCustomizationHud).tutorialStep6);
		}
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.MID_BUILDING2) && (HUD.Instance as MapCustomizationHud).tutorialStep8)
		{
			UnityEngine.Object.Destroy((HUD.Instance as MapCustomizationHud).tutorialStep8);
		}
		// A building whose rubble is already cleared has nothing to act on, so the menu closes
		// right after being set up.
		if (currentDamagableBuilding.data.currentBuildingState == BuildingState.FINISHED_CLEARING)
		{
			Debug.Log("No more buttons, rubble is done");
			CloseTheMenu();
		}
	}

	/// <summary>
	/// Started by string name everywhere so that `CleanUp` can stop it with
	/// `StopCoroutine(string)`, which only stops coroutines started by name. It shows the correct
	/// finish button, then updates progress once per frame until the work's time runs out.
	/// </summary>
	private IEnumerator updateFinishButtonState()
	{
		if (currentDamagableBuilding.data.currentBuildingState == BuildingState.CLEARING_RUBBLE)
		{
			finishedButton.gameObject.SetActive(true);
			clearButton.gameObject.SetActive(false);
		}
		if (currentDamagableBuilding.data.currentBuildingState == BuildingState.CONSTRUCTING)
		{
			repairFinishButton.SetActive(false);
		}
		// Runs until the remaining time reaches zero or the building reference is gone. The state
		// is re-checked each pass, so only the bar and text for the current state are updated.
		while (currentBuilding != null && currentDamagableBuilding.TimeUntilRepaired > 0.0)
		{
			if (currentDamagableBuilding.data.currentBuildingState == BuildingState.CLEARING_RUBBLE)
			{
				// Progress is the completed fraction of the total time. For example, 30 s left of
				// 120 s gives 1 − 30/120 = 0.75.
				finishTimeStatusBar.updateCompletionStatus((float)(1.0 - currentDamagableBuilding.TimeUntilRepaired / currentDamagableBuilding.TotalTimeToRepair));
				timeText.OnSetTextNoLocalizing(LanguageManager.Instance.convertDoubleSecondsIntoReadableTime(currentDamagableBuilding.TimeUntilRepaired, 2, 4));
			}
			if (currentDamagableBuilding.data.currentBuildingState == BuildingState.CONSTRUCTING)
			{
				finishConstructionTimeStatusBar.updateCompletionStatus((float)(1.0 - currentDamagableBuilding.TimeUntilRepaired / currentDamagableBuilding.TotalTimeToRepair));
				timeTextConstruct.OnSetTextNoLocalizing(LanguageManager.Instance.convertDoubleSecondsIntoReadableTime(currentDamagableBuilding.TimeUntilRepaired, 2, 4));
			}
			if (currentDamagableBuilding.data.currentBuildingState == BuildingState.REPAIRING)
			{
				finishRepairTimeStatusBar.updateCompletionStatus((float)(1.0 - currentDamagableBuilding.TimeUntilRepaired / currentDamagableBuilding.TotalTimeToRepair));
				timeTextRepair.OnSetTextNoLocalizing(LanguageManager.Instance.convertDoubleSecondsIntoReadableTime(currentDamagableBuilding.TimeUntilRepaired, 2, 4));
			}
			// A zero-second wait resumes on a later frame, so the bar refreshes roughly every
			// frame without blocking.
			yield return new WaitForSeconds(0f);
		}
		// Waits half a second once the time is up, then closes the menu.
		yield return new WaitForSeconds(0.5f);
		Debug.Log(currentDamagableBuilding.data.currentBuildingState);
		CloseTheMenu();
	}

	/// <summary>
	/// Handles press events, which are separate from the click events in `OnGUIButtonClicked`.
	/// "blocker" dismisses the popup. "btn_info" shows either the large popup with drop icons or
	/// the small text-only popup.
	/// </summary>
	public void OnGUIButtonPressed(GUIButton b)
	{
		switch (b.name)
		{
		case "blocker":
			closePopup();
			break;
		case "btn_info":
			// Does nothing until a building with data has been set by `init` and the popup text is
			// wired.
			if (currentBuilding == null || currentBuilding.ourData == null || infoPopupText == null)
			{
				break;
			}
			largeInfoPopup.SetActive(false);
			smallInfoPopup.SetActive(false);
			// Only non-rubble buildings with a drop resource use the large popup; every other
			// building gets the small one.
			if (currentBuilding.ourType != Building.BUILDING_TYPE.RUBBLE_START && currentBuilding.ourData.dropResource != null)
			{
				largeInfoPopup.SetActive(true);
				largeInfoPopupText.OnSetText(currentBuilding.ourData.description);
				// `GetComponentsInChildren` includes `tinyYellows` itself, so the parent's
				// position and renderer are reset along with every icon. All icons start hidden at
				// the origin before the matching ones are placed.
				Transform[] componentsInChildren = tinyYellows.GetComponentsInChildren<Transform>();
				Transform[] iconTransforms = componentsInChildren;
				foreach (Transform transform in iconTransforms)
				{
					transform.localPosition = Vector3.zero;
				}
				Renderer[] childRenderers = tinyYellows.GetComponentsInChildren<Renderer>();
				Renderer[] iconRenderers = childRenderers;
				foreach (Renderer renderer in iconRenderers)
				{
					renderer.enabled = false;
				}
				// Looks up the drop table for this building's drop resource key. Each entry is a
				// candidate for one icon.
				List<DroppableData> droppables = GameDataManager.Instance.droppables[currentBuilding.ourData.dropResource];
				List<string> shownResources = new List<string>();
				float iconSpacing = 30f;
				for (int k = 0; k < droppables.Count; k++)
				{
					// Skips entries that supply nothing, entries without a positive weight (`!(w >
					// 0)` also rejects NaN), and resources already shown. Each resource therefore
					// gets at most one icon.
					if (droppables[k].supplyType == SUPPLY_TYPE.NOTHING || !(droppables[k].weight > 0f) || shownResources.Contains(droppables[k].resource))
					{
						continue;
					}
					// The resource is counted before the switch. A resource name with no matching
					// case still takes a slot, leaving a gap in the row.
					shownResources.Add(droppables[k].resource);
					switch (droppables[k].resource)
					{
					case "SpeedBoost":
					{
						GameObject icon = tinyYellows.transform.Find("icon_rocket").gameObject;
						// X position is the shown count times the spacing, taken after adding. The
						// first icon sits at 30 and the second at 60.
						icon.transform.localPosition = new Vector3((float)shownResources.Count * iconSpacing, 0f, 0f);
						icon.renderer.enabled = true;
						break;
					}
					case "HealthDrop":
					{
						GameObject icon = tinyYellows.transform.Find("icon_health").gameObject;
						icon.transform.localPosition = new Vector3((float)shownResources.Count * iconSpacing, 0f, 0f);
						icon.renderer.enabled = true;
						break;
					}
					case "WeaponDrop":
					{
						GameObject icon = tinyYellows.transform.Find("icon_weapon").gameObject;
						icon.transform.localPosition = new Vector3((float)shownResources.Count * iconSpacing, 0f, 0f);
						icon.renderer.enabled = true;
						break;
					}
					case "EnergyDrop":
					{
						GameObject icon = tinyYellows.transform.Find("icon_energy").gameObject;
						icon.transform.localPosition = new Vector3((float)shownResources.Count * iconSpacing, 0f, 0f);
						icon.renderer.enabled = true;
						break;
					}
					case "StarPower":
					{
						GameObject icon = tinyYellows.transform.Find("icon_star").gameObject;
						icon.transform.localPosition = new Vector3((float)shownResources.Count * iconSpacing, 0f, 0f);
						icon.renderer.enabled = true;
						break;
					}
					case "CoinMagnet":
					{
						GameObject icon = tinyYellows.transform.Find("icon_magnet").gameObject;
						icon.transform.localPosition = new Vector3((float)shownResources.Count * iconSpacing, 0f, 0f);
						icon.renderer.enabled = true;
						break;
					}
					case "DoubleDamage":
					{
						GameObject icon = tinyYellows.transform.Find("icon_damage").gameObject;
						icon.transform.localPosition = new Vector3((float)shownResources.Count * iconSpacing, 0f, 0f);
						icon.renderer.enabled = true;
						break;
					}
					case "Stealth":
					{
						GameObject icon = tinyYellows.transform.Find("icon_stealth").gameObject;
						icon.transform.localPosition = new Vector3((float)shownResources.Count * iconSpacing, 0f, 0f);
						icon.renderer.enabled = true;
						break;
					}
					}
				}
			}
			else
			{
				smallInfoPopup.SetActive(true);
				smallInfoPopupText.OnSetText(currentBuilding.ourData.description);
			}
			break;
		}
	}

	/// <summary>
	/// Stops the timer coroutine; this works because it was started by name.
	/// </summary>
	public void CleanUp()
	{
		StopCoroutine("updateFinishButtonState");
	}

	/// <summary>
	/// Handles clicks by `GUIButton` name. Every handler assumes `init` has set the current
	/// building, its `DamagableBuilding` and its location.
	/// </summary>
	public void OnGUIButtonClicked(GUIButton b)
	{
		buttonPressed = true;
		switch (b.name)
		{
		case "btn_clearrubble":
			// A paid clear charges `clearCost`, starts the clear and its timer, replays the intro
			// animation, and schedules a completion notification for the remaining time.
			// Destroying `tutorial1` releases the wait loop in `tutorials`.
			if (AccountManager.Instance.CanAffordCoinsCost(clearCost))
			{
				AccountManager.Instance.UpdateCoins(-clearCost, true);
				currentDamagableBuilding.OnStartRubbleClear();
				StartCoroutine("updateFinishButtonState");
				base.animation.Play("context_menu_intro");
				parentInstallableLocation.ShiftToClearing();
				if (tutorial1)
				{
					UnityEngine.Object.Destroy(tutorial1);
				}
				NotificationManager.Instance.RestartNotification(currentDamagableBuilding.TimeUntilRepaired, NotificationManager.NOTIFICATION_TYPE.REPAIR_COMPLETE);
			}
			else if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL))
			{
				// During the build tutorial, a player who cannot afford the clear pays all
				// remaining coins, bringing the balance to zero. The clear still starts, but no
				// notification is scheduled.
				AccountManager.Instance.UpdateCoins(-AccountManager.Instance.Coins, true);
				currentDamagableBuilding.OnStartRubbleClear();
				StartCoroutine("updateFinishButtonState");
				base.animation.Play("context_menu_intro");
				parentInstallableLocation.ShiftToClearing();
				if (tutorial1)
				{
					UnityEngine.Object.Destroy(tutorial1);
				}
			}
			else
			{
				// Outside the tutorial, a player who cannot afford the clear is sent to the coin
				// treasury instead.
				DravotixStoreMenu.OpenTreasury(CurrencyType.COINS);
			}
			break;
		case "btn_finishclearing":
		{
			InstallableLocation curInstallableLocation = ComplexGuiUtilities.GetComponentInAncestors<InstallableLocation>(currentBuilding);
			// The popup opens with the remaining time, but the delegate reads `TimeUntilRepaired`
			// again on confirm. The price and event therefore reflect the time at that moment.
			FinishNowMenuPopupScript.makeNewPopup(currentDamagableBuilding.TimeUntilRepaired).confirmButtonPressed += delegate
			{
				double timeUntilRepaired = currentDamagableBuilding.TimeUntilRepaired;
				int brickPrice = AccountManager.Instance.GetBrickPriceToSpeedUp(timeUntilRepaired);
				// Unity's bool test guards against the building component having been destroyed
				// while the popup was open; the menu still closes either way.
				if (currentDamagableBuilding)
				{
					Dictionary<string, object> speedupArguments = new Dictionary<string, object>
					{
						{
							"location",
							parentInstallableLocation.LocationName
						},
						{
							"district",
							parentInstallableLocation.MapName
						},
						{
							"bricks",
							brickPrice
						},
						{
							"speedup_name",
							currentBuilding.ourData.displayName
						},
						{
							"speedup_time",
							currentDamagableBuilding.TimeUntilRepaired
						},
						{
							"speedup_type",
							"rubble"
						}
					};
					Dictionary<string, object> arguments = speedupArguments;
					UnityAgapPlugin.Instance.SendGeneralEvent("construction_speedup", arguments);
					currentDamagableBuilding.FinishClear();
					currentDamagableBuilding.CompleteClear();
				}
				CloseTheMenu();
				AccountManager.Instance.tutorialState = true;
			};
			// Both tutorial objects are destroyed at click time, not on confirm. This lets the
			// `tutorials` coroutine pass its second wait loop.
			if (tutorial2)
			{
				UnityEngine.Object.Destroy(tutorial2);
				UnityEngine.Object.Destroy(tutorial21);
			}
			break;
		}
		case "btn_upgrade":
		{
			// Opens the store prefab and points it at the turret-upgrades tab.
			GameObject gameObject = ComplexGuiUtilities.createGameObjectFromResources(ResourceManager.Instance.Load("Prefabs/Menus/DravotixStore", true));
			gameObject.GetComponent<DravotixStoreMenu>().tabToGotoOnOpen = "TURRET UPGRADES";
			gameObject.GetComponent<DravotixStoreMenu>().GoToTurret();
			break;
		}
		case "btn_finishbuilding":
		{
			InstallableLocation curInstallableLocation = ComplexGuiUtilities.GetComponentInAncestors<InstallableLocation>(currentBuilding);
			FinishNowMenuPopupScript.makeNewPopup(currentDamagableBuilding.TimeUntilRepaired).confirmButtonPressed += delegate
			{
				double timeUntilRepaired = currentDamagableBuilding.TimeUntilRepaired;
				int brickPrice = AccountManager.Instance.GetBrickPriceToSpeedUp(timeUntilRepaired);
				Dictionary<string, object> speedupArguments = new Dictionary<string, object>
				{
					{
						"location",
						parentInstallableLocation.LocationName
					},
					{
						"district",
						parentInstallableLocation.MapName
					},
					{
						"bricks",
						brickPrice
					},
					{
						"speedup_name",
						currentBuilding.ourData.displayName
					},
					{
						"speedup_time",
						timeUntilRepaired
					}
				};
				Dictionary<string, object> arguments2 = speedupArguments;
				// The analytics type depends on what the parent location accepts, not on the
				// building itself.
				if (curInstallableLocation.acceptableBuildingType == Building.BUILDING_TYPE.TURRET)
				{
					arguments2.Add("speedup_type", "turret_construction");
				}
				else
				{
					arguments2.Add("speedup_type", "building_construction");
				}
				UnityAgapPlugin.Instance.SendGeneralEvent("construction_speedup", arguments2);
				currentDamagableBuilding.CompleteBuildingRepairs();
				currentDamagableBuilding.CompleteBuildingRepairs();
				CloseTheMenu();
				AccountManager.Instance.tutorialState = true;
				// Finishing construction marks `TURRET_TUTORIAL` seen, and also `BUILD_TUTORIAL`
				// once `MID_BUILDING2` has been seen.
				TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL, true);
				if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.MID_BUILDING2) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL))
				{
					TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL, true);
				}
			};
			break;
		}
		case "btn_delete":
		{
			// This handler always shows the must-repair-first notice; it does not check the
			// building's state.
			GenericNoticePopupMenu.makeNewPopupNoLocalizing(LanguageManager.Instance.getCurrentLanguageStringFromKeyWithSingleLocalizedReplace("loc_XXX_is_Damaged", currentBuilding.ourData.localizationKey), LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("You must repair the building before you can delete it."), LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("OK"), GenericNoticePopupMenu.BUTTON_COLOR.GREEN);
			break;
		}
		case "btn_move":
		{
			GenericNoticePopupMenu.makeNewPopupNoLocalizing(LanguageManager.Instance.getCurrentLanguageStringFromKeyWithSingleLocalizedReplace("loc_XXX_is_Damaged", currentBuilding.ourData.localizationKey), LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Before you can move the building you must repair it."), LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("OK"), GenericNoticePopupMenu.BUTTON_COLOR.GREEN);
			break;
		}
		case "btn_remove":
		{
			YesNoPopupMenuScript yesNoPopupMenuScript = YesNoPopupMenuScript.makeNewPopupNoLocalizing(LanguageManager.Instance.getCurrentLanguageStringFromEnglishStringWithReplace("Delete XXX ?", currentBuilding.ourData.displayName), LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Are you sure you want to delete this building?"), LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Yes"), LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("No"));
			// All the work happens only on Yes. The building is destroyed, the map's building list
			// refreshed and the menu closed. The building count is updated three seconds later,
			// and player state is saved.
			yesNoPopupMenuScript.yesButtonPressed += delegate
			{
				string text = OmnitureUtilities.Instance.districtNumberFromName(MapManager.Instance.name);
				if (currentBuilding.ourType == Building.BUILDING_TYPE.TURRET)
				{
					OmnitureUtilities.Instance.OmnitureUIEvent("building_remove_dialog", text, currentBuilding.transform.parent.name, "view", currentBuilding.name);
				}
				else
				{
					OmnitureUtilities.Instance.OmnitureUIEvent("building_remove_dialog", text, currentBuilding.transform.parent.name, "view", currentBuilding.name);
				}
				currentBuilding.GetComponentInChildren<DamagableBuilding>().DestroyBuilding();
				MapManager.Instance.updateBuldingsList();
				CloseTheMenu();
				StartCoroutine(delayedBuildingCountUpdate());
				PlayerStateManager.Instance.Save();
			};
			break;
		}
		case "btn_repair":
		{
			// A repair already in progress goes to the finish-now popup. Otherwise the current
			// repair cost is charged and the repair and its timer start, or the treasury opens if
			// coins fall short.
			currentTab = "repair";
			DestroyTutorialObject("repairTutorial5");
			if (myParentHud.repairTutorial3 != null && myParentHud.repairTutorial3.activeInHierarchy)
			{
				UnityEngine.Object.Destroy(myParentHud.repairTutorial3);
			}
			if (currentDamagableBuilding.data.currentBuildingState == BuildingState.REPAIRING)
			{
				FinishRepair();
			}
			else
			{
				int currentRepairCost = currentDamagableBuilding.getCurrentRepairCost();
				if (AccountManager.Instance.CanAffordCoinsCost(currentRepairCost))
				{
					AccountManager.Instance.UpdateCoins(-currentRepairCost, true);
					repairFinishButton.gameObject.SetActive(true);
					currentDamagableBuilding.OnStartRepair();
					StartCoroutine("updateFinishButtonState");
					if (currentBuilding.ourData.buildingType == Building.BUILDING_TYPE.TURRET)
					{
						finishTurretRepair.SetActive(true);
					}
				}
				else
				{
					DravotixStoreMenu.OpenTreasury(CurrencyType.COINS);
				}
			}
			// Re-runs `init` so the panels match the state the repair just moved to.
			init(currentBuilding);
			break;
		}
		case "btn_finish":
			// Only repairs or clears in progress can be finished. `FinishRepair` has just hidden
			// this object, so the `init` that follows skips its `activeInHierarchy`-guarded steps.
			if (currentDamagableBuilding.data.currentBuildingState == BuildingState.REPAIRING || currentDamagableBuilding.data.currentBuildingState == BuildingState.CLEARING_RUBBLE)
			{
				FinishRepair();
				init(currentBuilding);
			}
			break;
		case "btn_finishrepair":
			if (currentDamagableBuilding.data.currentBuildingState == BuildingState.REPAIRING || currentDamagableBuilding.data.currentBuildingState == BuildingState.CLEARING_RUBBLE)
			{
				FinishRepair();
			}
			// Closes the menu whether or not anything was finished.
			CloseTheMenu();
			break;
		}
	}

	public IEnumerator delayedBuildingCountUpdate()
	{
		// Waits three seconds before recounting buildings after a removal.
		yield return new WaitForSeconds(3f);
		Debug.Log("delayed update Count");
		MapManager.Instance.updateBuildingCount();
	}

	/// <summary>
	/// The popup is closed first, then the timer stopped, then the highlight removed and the
	/// location cleared, so a later close cannot touch it again. The highlight is removed twice
	/// here, since `closePopup` also removes it.
	/// </summary>
	public void CloseTheMenu()
	{
		if (isContextUp)
		{
			closePopup();
			CleanUp();
			if (parentInstallableLocation != null)
			{
				parentInstallableLocation.GetComponent<InstallableLocation>().removeSelectionHightlight();
				parentInstallableLocation = null;
			}
			base.animation.Play("context_menu_outro");
		}
		isContextUp = false;
	}

	private void closePopup()
	{
		if (parentInstallableLocation != null)
		{
			parentInstallableLocation.removeSelectionHightlight();
		}
		// Between the rubble and build tutorial steps, closing the popup destroys tutorial step 7.
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL))
		{
			UnityEngine.Object.Destroy((HUD.Instance as MapCustomizationHud).tutorialStep7);
		}
	}

	/// <summary>
	/// Runs the rubble tutorial once step `TURRET_TUTORIAL2` and `AFTER_STORE` have been seen but
	/// `RUBBLE_TUTORIAL` has not. It shows `tutorial1`, then `tutorial2`, each until a click
	/// destroys it.
	/// </summary>
	private IEnumerator tutorials()
	{
		if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL2) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL) && TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_STORE))
		{
			(HUD.Instance as MapCustomizationHud).tutorialStep7.SetActive(false);
			(HUD.Instance as MapCustomizationHud).tutorialStep71.SetActive(false);
			if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.MID_RUBBLE))
			{
				tutorial1.SetActive(true);
				tutorial11.SetActive(true);
				// `DontRequireReceiver` keeps `SendMessage` from raising an error when no
				// component handles `setTutorialDetails`.
				tutorial11.SendMessage("setTutorialDetails", "tutorial_story_36|MapCustHud", SendMessageOptions.DontRequireReceiver);
				// Unity's `== null` is true once the object is destroyed, so this waits for
				// `btn_clearrubble` to destroy `tutorial1`.
				while (tutorial1 != null)
				{
					yield return new WaitForEndOfFrame();
				}
				UnityEngine.Object.Destroy(tutorial11);
				// Step `MID_RUBBLE` is marked seen only after the player has started the clear, so
				// the first prompt is skipped on later runs.
				TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.MID_RUBBLE, true);
			}
			tutorial2.SetActive(true);
			tutorial21.SetActive(true);
			tutorial21.SendMessage("setTutorialDetails", "tutorial_story_37|MapCustHud", SendMessageOptions.DontRequireReceiver);
			while (tutorial2 != null)
			{
				yield return new WaitForEndOfFrame();
			}
			UnityEngine.Object.Destroy(tutorial21);
		}
	}

	/// <summary>
	/// `GameObject.Find` only returns active objects by name, so inactive tutorial objects are left
	/// alone.
	/// </summary>
	public static void DestroyTutorialObject(string gameObj)
	{
		GameObject gameObject = GameObject.Find(gameObj);
		if (gameObject)
		{
			UnityEngine.Object.Destroy(gameObject);
		}
	}

	/// <summary>
	/// Hides this menu while the finish-now popup is open; both confirm and cancel make it visible
	/// again. The remaining time is captured when the popup opens, so the brick price and the event
	/// use that value even if the player confirms later.
	/// </summary>
	private void FinishRepair()
	{
		DamagableBuilding componentInChildren = currentBuilding.GetComponentInChildren<DamagableBuilding>();
		if (componentInChildren == null)
		{
			Debug.LogError("Not sure how we got here but we are in FinishRepair and our building doesn't have a DamagableBuilding on it.");
			return;
		}
		double repairTimeRemaining = componentInChildren.TimeUntilRepaired;
		base.gameObject.SetActive(false);
		FinishNowMenuPopupScript finishNowMenuPopupScript = FinishNowMenuPopupScript.makeNewPopup(componentInChildren.TimeUntilRepaired);
		finishNowMenuPopupScript.confirmButtonPressed += delegate
		{
			InstallableLocation componentInAncestors = ComplexGuiUtilities.GetComponentInAncestors<InstallableLocation>(currentBuilding);
			int brickPrice = AccountManager.Instance.GetBrickPriceToSpeedUp(repairTimeRemaining);
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("location", componentInAncestors.LocationName);
			dictionary.Add("district", componentInAncestors.MapName);
			dictionary.Add("bricks", brickPrice);
			dictionary.Add("speedup_name", currentBuilding.ourData.displayName);
			dictionary.Add("speedup_time", repairTimeRemaining);
			Dictionary<string, object> arguments = dictionary;
			// The analytics type comes from the parent location's accepted building type.
			if (componentInAncestors.acceptableBuildingType == Building.BUILDING_TYPE.TURRET)
			{
				arguments.Add("speedup_type", "turret_repair");
			}
			else
			{
				arguments.Add("speedup_type", "building_repair");
			}
			UnityAgapPlugin.Instance.SendGeneralEvent("construction_speedup", arguments);
			Debug.LogWarning("FAST FORWARDING");
			string text = OmnitureUtilities.Instance.districtNumberFromName(MapManager.Instance.name);
			if (currentBuilding.ourType == Building.BUILDING_TYPE.TURRET)
			{
				OmnitureUtilities.Instance.OmnitureUIEvent("district_speedup_dialog", text, currentBuilding.transform.parent.name, "view", "turret_repair");
			}
			else
			{
				OmnitureUtilities.Instance.OmnitureUIEvent("district_speedup_dialog", text, currentBuilding.transform.parent.name, "view", "building_repair");
			}
			base.gameObject.SetActive(true);
			repairFinishButton.gameObject.SetActive(false);
			// `BroadcastMessage` calls `OnFinishRepair` on every component in the building's
			// hierarchy that defines it.
			currentBuilding.BroadcastMessage("OnFinishRepair");
		};
		finishNowMenuPopupScript.cancelButtonPressed += delegate
		{
			base.gameObject.SetActive(true);
		};
	}

	/// <summary>
	/// Waits three seconds, then rebuilds the menu for the same building.
	/// </summary>
	private IEnumerator delayedInit()
	{
		yield return new WaitForSeconds(3f);
		init(currentBuilding);
	}
}
