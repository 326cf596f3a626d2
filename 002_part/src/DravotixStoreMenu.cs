/*
 * Runs a store popup in which the player browses tabs of purchasable content beside a rendered
 * character built from the current build. Opening (OnPopupAdded) selects a start tab, builds the
 * preview character, resumes the store tutorial and, after a short delay, turns the main camera
 * off; closing turns cameras back on and broadcasts Refresh. Each tab change goes through
 * OnTabChanged, which filters game data, sorts it by shopOrder and passes it to the base
 * PopulateStore. Preview and use messages change the displayed build and recompute the health and
 * speed pip bars from the character, hat and suit stats. Awake stores a static instance, which
 * OpenTreasury reuses or creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DravotixStoreMenu : StoreMenuBase
{
    /// <summary>
    /// Set in Awake to the most recently awakened menu; OpenTreasury reads it through Instance to
    /// choose between reusing a menu and building one from the prefab.
    /// </summary>
    private static DravotixStoreMenu instance;
    public static DravotixStoreMenu Instance { get { return instance; } }

    /// <summary>
    /// Parent of the preview character made in setUpDravotixForDisplay, which resets its local
    /// position, rotation and scale under this mount.
    /// </summary>
    public Transform characterMount;
    /// <summary>
    /// Parent of the turret created in OnStartPreview(InstallableData); the turret is placed at its
    /// origin and turned 180 degrees about Y.
    /// </summary>
    public Transform turretMount;
    /// <summary>
    /// OnPopupAdded sets its depth one below the popup camera, so it renders before the menu, and
    /// setUpDravotixForDisplay hands it to the TouchRotator for raycasts.
    /// </summary>
    public Camera characterCamera;
    public Material characterInMenuMaterial;
    /// <summary>
    /// Preview character instance: created on the first OnConfigureDravotix and reconfigured in
    /// place after that; it stays null if the build's character has no data.
    /// </summary>
    private GameObject currentDravotix;
    /// <summary>
    /// Within this class only setUpDravotixForDisplay assigns it, so it keeps the character that
    /// first created the preview even after the arrows switch characters.
    /// </summary>
    public DravotixData currentDravotixData;
    public GUITickBar hpBar;
    public GUITickBar speedBar;
    public TextProcessor dravotixName;
    /// <summary>
    /// Shown only while the Items tab is current; Refresh fills button i with equipped consumable i
    /// and clears the remaining buttons.
    /// </summary>
    public List<ConsumableButton> consumableButtons;
    public List<ConsumableButton> weaponButtons;

    /// <summary>
    /// Refresh enables both arrow buttons only when more than one kreon is unlocked.
    /// </summary>
    public GUIButton leftButton;
    public GUIButton rightButton;

    /// <summary>
    /// PopulateStore receives !initialized, so only the first population of the Kreons tab passes
    /// true; every later pass passes false.
    /// </summary>
    private bool initialized = false;

    /// <summary>
    /// Set by OpenTreasury for bricks and used by OnPopulateComplete, which clears it and
    /// tabOpenOverrided and then scrolls to the bricks entry.
    /// </summary>
    public bool scrollToBricks = false;

    /// <summary>
    /// Ordered tutorial step objects that executeTutorial activates one after another. A null
    /// entry, whether set here or a destroyed object, marks a step as passed.
    /// </summary>
    public List<GameObject> tutorials1;
    public List<GameObject> tutorials2;

    /// <summary>
    /// Index into tutorials1 of the next step to show; tutorialStoryCount is the number added to
    /// "tutorial_story_" for that step. The two advance together, and at every resume point in
    /// DravotixStoreTutorials the story number equals 53 plus the index.
    /// </summary>
    private int tutorialListCount = 0;
    private int tutorialStoryCount = 53;

    /// <summary>
    /// Switched on by DravotixStoreTutorials while the store tutorial is unseen; buttonBlocker3 is
    /// optional and is null-checked there.
    /// </summary>
    public GameObject buttonBlocker;
    public GameObject buttonBlocker2;
    public GameObject buttonBlocker3;

    public string turretName = "";
    public string Power = "";
    /// <summary>
    /// Last tab name passed to OnTabChanged; the arrow handlers compare it with "Weapons" to decide
    /// whether the weapon list must be rebuilt for the new character.
    /// </summary>
    public string currentTabs = "";
    private string unlockedName = "";

    public GameObject closeBtn;

    /// <summary>
    /// Tab that OnPopupAdded opens, unless tabOpenOverrided is already set, as OpenTreasury does.
    /// </summary>
    public string tabToGotoOnOpen = "Kreons";

    /// <summary>
    /// Turret shown instead of the character during an installable preview; OnStartPreview creates
    /// one only when none exists, and OnEndPreview destroys it.
    /// </summary>
    Building currentPreviewTurret;

    bool executing = false;
    new void Awake()
    {
        // Records this component as the static instance read by Instance.
        instance = this;
    }

    /// <summary>
    /// Camera of a popup that was active when OpenTreasury created this menu; it is turned off then
    /// and turned back on once in OnClose, then cleared.
    /// </summary>
    Camera popupCameraToEnableOnClose = null;
    /// <summary>
    /// Main camera found by startHideOfSceneView; it stays null if the menu closes before that
    /// delay ends, so OnClose checks it before enabling.
    /// </summary>
    Camera sceneCamera;

    protected override void OnPopupAdded()
    {
        // Requires a Camera on the parent. A depth one lower makes the character camera draw
        // first, so the popup is drawn over the character.
        Camera parentCamera = transform.parent.GetComponent<Camera>();

        characterCamera.depth = parentCamera.depth - 1;
        characterCamera.enabled = true;

        // Skipped when OpenTreasury has already picked the tab. ChangeTab runs even if no tab
        // button matched tabToGotoOnOpen.
        if (!tabOpenOverrided)
        {
            foreach (Tabs tab in tabs)
            {
                if (tab.name == tabToGotoOnOpen)
                {
                    tab.button.setOn();
                    break;
                }
            }

            ChangeTab(tabToGotoOnOpen);
        }

        // The preview character must exist before the tutorials and the Refresh inside
        // OnConfigureDravotix run, because both rely on currentDravotix and the pip bars.
        OnConfigureDravotix(DravotixManager.Instance.GetCurrentDravotixBuild());

        // Passes true because the menu has just opened; tab changes later pass false.
        playCharacterAnimationForTab(tabToGotoOnOpen, true);

        // May call OnTabChanged again to resume a partly seen tutorial, and starts the repeating
        // executeTutorial.
        DravotixStoreTutorials();

        // Disables the main camera after a delay instead of at once.
        StartCoroutine(startHideOfSceneView());

        // These names are appended each time OnPopupAdded runs; playCharacterAnimationWhenChosen
        // picks one of them at random.
        characterAnimations.Add("player_shop_new_dravotix_1");
        characterAnimations.Add("player_shop_new_dravotix_2");
        characterAnimations.Add("player_shop_new_dravotix_3");

        // Purchase items are requested only while StoreManager reports it has not finished
        // loading.
        if(!StoreManager.Instance.doneLoading) StoreManager.Instance.GetPurchaseItems();
    }

    IEnumerator startHideOfSceneView()
    {
        // The main camera is looked up only after 0.35 seconds and then turned off; OnClose turns
        // it on again if this step has run.
        yield return new WaitForSeconds(0.35f);
        sceneCamera = Camera.mainCamera;
        sceneCamera.enabled = false;
    }

    public void GoToTurret()
    {
        // The name must match the "TURRET UPGRADES" case in OnTabChanged exactly, including case
        // and spaces.
        ChangeTab("TURRET UPGRADES");
    }

    protected override void OnClose()
    {
        if (sceneCamera != null) sceneCamera.enabled = true;

        if (popupCameraToEnableOnClose != null)
        {
            popupCameraToEnableOnClose.enabled = true;
            popupCameraToEnableOnClose = null;
        }

        // Closing while the store tutorial is unseen marks it seen, removes the remaining tutorial
        // objects and calls the HUD's after-tutorial step, so the tutorial does not restart on the
        // next open.
        if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL))
        {
            DestroyTutorialObject("tutorial11");

            TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL, true);

            if (HUD.Instance is MapCustomizationHud)
            {
                Destroy((HUD.Instance as MapCustomizationHud).lastTutorial);
            }

            HUD.Instance.AfterStoreTutorial();
        }
        // Refresh goes to every object under the grandparent; DontRequireReceiver lets objects
        // without a Refresh method ignore it.
        this.transform.parent.parent.BroadcastMessage("Refresh", SendMessageOptions.DontRequireReceiver);

        if (HUD.Instance as MapCustomizationHud != null)
        {
            HUD.Instance.gameObject.BroadcastMessage("Refresh", SendMessageOptions.DontRequireReceiver);
        }
    }

    void StringReceiver(string turretName)
    {
        this.turretName = turretName;
    }

    void StringReceiver2(string Power)
    {
        this.Power = Power;
    }

    /// <summary>
    /// Disables every tab button except the one named btn_Treasury. It checks the static Instance
    /// but iterates this menu's own tabs, and does nothing when no instance exists.
    /// </summary>
    public void disableButtonsExceptTreasury()
    {
        if (Instance != null)
            foreach (Tabs tab in tabs)
            {
                if (!tab.button.name.Equals("btn_Treasury"))
                {
                    tab.button.disable();
                }
            }
    }

    protected override void OnTabChanged(string tabName)
    {
        // Stored before populating, so the arrow handlers see the tab that is now open.
        currentTabs = tabName;

        switch (tabName)
        {
            case "Kreons":
                NewLabelDisplayManager.Instance.unsetDisplayOfNewLabelForUI(NewLocationUILabels.DRAVOTIX_STORE_TAB_KREONS);
                // A kreon is listed if it is unlocked, or if the player's level is at least its
                // minLevel minus SHOP_VIS_LEVELS_KREONS and it is Unlockable; && binds tighter
                // than ||, so Unlockable is checked only for locked kreons. Example: minLevel 10,
                // constant 3, level 7 gives 7 >= 7, so it is shown if Unlockable.
                PopulateStore<DravotixData>(
                        GameDataManager.Instance.kreons.Values
                            .Where(x => {
                                return DravotixManager.Instance.IsUnlocked(x.id) ||
                                AccountManager.Instance.Level >= (x.minLevel - GameDataManager.Instance.integerConstants["SHOP_VIS_LEVELS_KREONS"]) && x.Unlockable();
                            })
                            .OrderBy(dravotix => dravotix.shopOrder)
                        .ToList(),
                    !initialized);

                initialized = true;

                OmnitureUtilities.Instance.OmnitureUIEvent("dravotix_hq_store", tabName, "view");
                break;

            case "Weapons":
                NewLabelDisplayManager.Instance.unsetDisplayOfNewLabelForUI(NewLocationUILabels.DRAVOTIX_STORE_TAB_WEAPONS);

                // The weapon list depends on the current character's primary weapon, so it is
                // rebuilt from the build each time.
                RefreshWeapons();

                DestroyTutorialObject("tutorial9");
                break;

            case "Hats":
                NewLabelDisplayManager.Instance.unsetDisplayOfNewLabelForUI(NewLocationUILabels.DRAVOTIX_STORE_TAB_HATS);

                // Only hats whose ownedBy character is unlocked are listed; suits below use the
                // same rule.
                PopulateStore<HatData>(
                        GameDataManager.Instance.hats.Values.Where(x => DravotixManager.Instance.IsUnlocked(x.ownedBy))
                            .OrderBy(hat => hat.shopOrder)
                        .ToList(),
                    false);

                DestroyTutorialObject("tutorial2");
                break;

            case "Items":
                NewLabelDisplayManager.Instance.unsetDisplayOfNewLabelForUI(NewLocationUILabels.DRAVOTIX_STORE_TAB_ITEMS);

                PopulateStore<ConsumableData>(
                        GameDataManager.Instance.items.Values
                            .OrderBy(item => item.shopOrder)
                        .ToList(),
                    false);
                break;

            case "Suits":
                NewLabelDisplayManager.Instance.unsetDisplayOfNewLabelForUI(NewLocationUILabels.DRAVOTIX_STORE_TAB_SUITS);

                PopulateStore<SuitData>(
                        GameDataManager.Instance.suits.Values.Where(x => DravotixManager.Instance.IsUnlocked(x.ownedBy))
                            .OrderBy(suit => suit.shopOrder)
                        .ToList(),
                    false);
                break;
            case "SuperItems":
                NewLabelDisplayManager.Instance.unsetDisplayOfNewLabelForUI(NewLocationUILabels.DRAVOTIX_STORE_TAB_SUPER_ITEMS);

                PopulateStore<SuperItem>(
                        GameDataManager.Instance.superItems.Values
                            .OrderBy(superItem => superItem.shopOrder)
                        .ToList(),
                    false);
                break;

            case "TREASURY":
                NewLabelDisplayManager.Instance.unsetDisplayOfNewLabelForUI(NewLocationUILabels.DRAVOTIX_STORE_TAB_TREASURY);

                // The money warning appears once; the flag is saved at once, so it does not appear
                // again on later visits.
                if (!PlayerStateManager.Instance.Data.hasSeenTreasuryWarning)
                {
                    GenericNoticePopupMenu.makeNewPopup("Bricks Cost Money",
                                                        "Please note bricks and coins purchased here cost real money.",
                                                        "OK",
                                                        GenericNoticePopupMenu.BUTTON_COLOR.GREEN);
                    PlayerStateManager.Instance.Data.hasSeenTreasuryWarning = true;
                    PlayerStateManager.Instance.Save();
                }

                PopulateStore<TreasuryData>(
                        GameDataManager.Instance.treasury.Values
                            .OrderBy(treasure => treasure.shopOrder)
                        .ToList(),
                    false);
                break;
            case "TURRET UPGRADES":

                NewLabelDisplayManager.Instance.unsetDisplayOfNewLabelForUI(NewLocationUILabels.DEFENSE_STORE_TURRETS);

                // Turrets use the SHOP_VIS_LEVELS_BUILDINGS window, which works like the kreon
                // level check but without an unlock test.
                PopulateStore<InstallableData>(
                        GetBuildings(Building.BUILDING_TYPE.TURRET)
                            .Where(x => AccountManager.Instance.Level >= (x.minLevel - GameDataManager.Instance.integerConstants["SHOP_VIS_LEVELS_BUILDINGS"]))
                            .OrderBy(installable => installable.shopOrder)
                        .ToList(),
                    false);
                break;
            default:
                break;
        }

        // Runs after every tab change, unknown names included; the consumable buttons are visible
        // only when the base CurrentTab is "Items".
        foreach (ConsumableButton go in consumableButtons)
        {
            go.gameObject.SetActive(CurrentTab == "Items");
        }

        // Passes false, so the tab's animation plays without the just-opened flag.
        playCharacterAnimationForTab(tabName, false);
    }

    private void playCharacterAnimationForTab(string tabName, bool menuJustOpened)
    {
        MotionAnimator animation = GetComponentInChildren<MotionAnimator>();
        // Does nothing when no MotionAnimator is found under this menu.
        if (animation == null)
        {
            return;
        }

        // Kreons, the empty name used after a chosen-character animation, and every other tab use
        // this default; only Hats and Suits have their own.
        string animationToPlay = "player_shop_kreons";
        if(tabName == "Hats"){ animationToPlay = "player_shop_hats"; }
        if(tabName == "Suits"){ animationToPlay = "player_shop_suits"; }

        animation.setCurrentAnimation(animationToPlay, menuJustOpened);
    }

    /// <summary>
    /// Lazy filter over all installables by building type. Turrets are yielded as new
    /// InstallableData objects built from the stored entries; other types yield the stored
    /// instances themselves.
    /// </summary>
    private IEnumerable<InstallableData> GetBuildings(Building.BUILDING_TYPE newBuildingCategory)
    {
        foreach (KeyValuePair<string, InstallableData> curInstallableData in GameDataManager.Instance.installables)
        {
            if (curInstallableData.Value.buildingType == newBuildingCategory)
            {
                if (newBuildingCategory == Building.BUILDING_TYPE.TURRET)
                {
                    yield return new InstallableData(curInstallableData.Value);
                }
                else
                {
                    yield return curInstallableData.Value;
                }
            }
        }
    }

    private void RefreshWeapons()
    {
        // The list starts with the current character's primary weapon wrapped as
        // PrimaryWeaponData. The final order comes from the shopOrder sort below, and because
        // OrderBy is stable, ties keep the primary weapon ahead.
        List<WeaponData> newWeaponList = new List<WeaponData>();

        DravotixBuild dravotixBuild = DravotixManager.Instance.GetCurrentDravotixBuild();
        DravotixData dravotixData = GameDataManager.Instance.GetDravotixData(dravotixBuild.character_id);

        //Need to get the primary weapon of the first dravotix, always in 1st position
        newWeaponList.Add(new PrimaryWeaponData(GameDataManager.Instance.weapons[dravotixData.primaryWeapon]));

        foreach (WeaponData weaponData in GameDataManager.Instance.weapons.Values)
        {
            //Don't want to show the primary weapons here
            if (weaponData.weaponType == WeaponStats.WEAPON_TYPE.SECONDARY && AccountManager.Instance.Level >= (weaponData.minLevel - GameDataManager.Instance.integerConstants["SHOP_VIS_LEVELS_WEAPONS"]))
                newWeaponList.Add(new WeaponData(weaponData));
        }

        PopulateStore<WeaponData>(
                newWeaponList
                    .OrderBy(weapon => weapon.shopOrder)
                .ToList(),
            false);
    }

    protected override void Refresh()
    {
        if (CurrentTab == "Items")
        {
            // Example: with 3 buttons and 2 equipped consumables, buttons 0 and 1 get those items
            // and button 2 gets null.
            for (int i = 0; i < consumableButtons.Count; i++)
            {
                if (i < AccountManager.Instance.EquippedConsumables.Count)
                {
                    consumableButtons[i].setCurrentItem(AccountManager.Instance.EquippedConsumables[i]);
                }
                else
                {
                    consumableButtons[i].setCurrentItem(null);
                }
            }
        }

        // Switching characters needs at least two unlocked kreons.
        if (DravotixManager.Instance.UnlockedKreons > 1)
        {
            leftButton.enable();
            rightButton.enable();
        }
        else
        {
            leftButton.disable();
            rightButton.disable();
        }

        // The pips are updated before the base refresh runs.
        UpdateDravotixPips();

        base.Refresh();
    }

    /// <summary>
    /// Opens the store on the treasury tab, creating the menu from its prefab when no instance
    /// exists; for bricks it also asks for a scroll once the tab is populated.
    /// </summary>
    public static void OpenTreasury(CurrencyType currencyType)
    {
        List<Tabs> activeTabs = null;

        if (Instance == null)
        {
            DravotixStoreMenu newInstance = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Menus/DravotixStore").GetComponent<DravotixStoreMenu>();

            // If another popup is active, its camera is turned off and kept so OnClose can turn it
            // back on.
            if (PopupManager.Instance.ActivePopup != null)
            {
                Instance.popupCameraToEnableOnClose = PopupManager.Instance.ActivePopup.transform.parent.camera;
                Instance.popupCameraToEnableOnClose.enabled = false;
            }

            // Set before ChangeTab, so OnPopupAdded skips the default tab and OnPopulateComplete
            // knows a forced open is pending.
            newInstance.tabOpenOverrided = true;
            activeTabs = newInstance.tabs;
            newInstance.ChangeTab("TREASURY");

            if (currencyType == CurrencyType.BRICKS)
            {
                Debug.Log("buy brick!");
                newInstance.scrollToBricks = true;
            }
        }
        else
        {
            activeTabs = Instance.tabs;
            Instance.tabOpenOverrided = true;
            Instance.ChangeTab("TREASURY");


            if (currencyType == CurrencyType.BRICKS)
            {
                Debug.Log("buy brick!");
                Instance.scrollToBricks = true;
            }
        }

        // Sets only the TREASURY tab button on and every other one off, to match the forced tab.
        foreach (Tabs tab in activeTabs)
        {
            if (tab.name == "TREASURY")
            {
                tab.button.setOn();
            }
            else
            {
                tab.button.setOff();
            }
        }
    }

    void ScrollToBricks()
    {
        // Jumps to the fixed scroller entry index 4 of the treasury list, which is sorted by
        // shopOrder.
        base.purchasableItemsScroller.OnScrollToIndex(4);
    }

    /// <summary>
    /// Filled pips are the character's base stat and the maximum is base plus hat plus suit.
    /// Example: health 3, hat +1, suit +2 gives SetPips(3, 6).
    /// </summary>
    void UpdateDravotixPips()
    {
        DravotixData dravotixData = DravotixManager.Instance.GetCurrentDravotixData();
        HatData hatData = DravotixManager.Instance.GetCurrentHatData();
        SuitData suitData = DravotixManager.Instance.GetCurrentSuitData();

        int curMaxHP = dravotixData.health + hatData.getCurrentStatByString("health") + suitData.getCurrentStatByString("health");
        int curMaxSpeed = dravotixData.speed + hatData.getCurrentStatByString("speed") + suitData.getCurrentStatByString("speed");

        hpBar.SetPips(dravotixData.health, curMaxHP);
        speedBar.SetPips(dravotixData.speed, curMaxSpeed);
    }

    protected override void OnPopulateComplete()
    {
        // Acts only during a forced open that asked for bricks; otherwise tabOpenOverrided stays
        // set.
        if (tabOpenOverrided)
        {
            if (scrollToBricks)
            {
                tabOpenOverrided = false;
                scrollToBricks = false;
                ScrollToBricks();
            }
        }
    }

    /// <summary>
    /// Applies the item to the DravotixManager, rebuilds the preview from the resulting build, then
    /// sends OnForceReturnZero to all children.
    /// </summary>
    void OnUseItem(DravotixStoreData d)
    {
        d.Apply(DravotixManager.Instance);
        OnConfigureDravotix(DravotixManager.Instance.GetCurrentDravotixBuild());

        BroadcastMessage("OnForceReturnZero", SendMessageOptions.DontRequireReceiver);
    }

    void OnConfigureDravotix(DravotixBuild build)
    {
        // The first call creates the preview; later calls reconfigure the same object.
        if (currentDravotix == null)
        {
            currentDravotix = setUpDravotixForDisplay(build);
        }
        else
        {
            currentDravotix.GetComponent<PlayerConfig>().ConfigureDravotix(build);
        }

        DravotixData dravotixData = GameDataManager.Instance.GetDravotixData(build.character_id);

        dravotixName.OnSetText(dravotixData.displayName);

        // Null means nothing is being previewed, so the bars show only current totals.
        showPipBarForItems(null);

        // Updates the arrow buttons and pips for the new build.
        Refresh();
    }

    /// <summary>
    /// Hides every renderer on the preview character, which must already exist. A second call while
    /// a turret is shown hides the renderers again but keeps the first turret and name.
    /// </summary>
    void OnStartPreview(InstallableData d)
    {
        Renderer[] rs = currentDravotix.GetComponentsInChildren<Renderer>();

        foreach (Renderer r in rs)
        {
            r.enabled = false;
        }

        if (currentPreviewTurret == null)
        {
            currentPreviewTurret = Building.CreateBuilding(d, turretMount);

            Transform parent = turretMount;
            Transform trans = currentPreviewTurret.transform;
            trans.parent = parent;

            trans.localPosition = Vector3.zero;
            trans.localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);

            dravotixName.OnSetText(d.displayName);

            // Plays the outro on the stats panel that holds the pip bars.
            hideDravotixPipBars();
        }
    }

    void OnStartPreview(DravotixStoreData d)
    {
        // Preview changes only the displayed PlayerConfig; OnEndPreview undoes it by reconfiguring
        // from the saved build.
        d.Preview(currentDravotix.GetComponent<PlayerConfig>());

        if (d is DravotixData)
        {
            DravotixData dravotixData = d as DravotixData;

            dravotixName.OnSetText(dravotixData.displayName);
        }

        showPipBarForItems(d);

        // Same child reset broadcast as after using an item.
        BroadcastMessage("OnForceReturnZero", SendMessageOptions.DontRequireReceiver);
    }

    void OnEndPreview()
    {
        // Once Unity has destroyed the turret, the field compares equal to null, which lets the
        // next turret preview create a new one.
        if (currentPreviewTurret != null)
        {
            Destroy(currentPreviewTurret.gameObject);

            showDravotixPipBars();
        }

        Renderer[] rs = currentDravotix.GetComponentsInChildren<Renderer>();

        foreach (Renderer r in rs)
        {
            r.enabled = true;
        }

        // Restores the character from the saved build, undoing any preview change, and shows its
        // renderers again.
        DravotixBuild dravotixBuild = DravotixManager.Instance.GetCurrentDravotixBuild();

        currentDravotix.GetComponent<PlayerConfig>().ConfigureDravotix(dravotixBuild);

        DravotixData dravotixData = GameDataManager.Instance.GetDravotixData(dravotixBuild.character_id);

        dravotixName.OnSetText(dravotixData.displayName);

        showPipBarForItems(null);
    }

    /// <summary>
    /// Shows current totals as the maximum and the totals with the previewed item as the added
    /// value; hats and suits change only their own slot.
    /// </summary>
    void showPipBarForItems(DravotixStoreData previewItem)
    {
        DravotixData currentDravotixData = DravotixManager.Instance.GetCurrentDravotixData();
        HatData currentHat = DravotixManager.Instance.GetCurrentHatData();
        SuitData currentSuit = DravotixManager.Instance.GetCurrentSuitData();

        int hpStatMax =  currentDravotixData.health + currentHat.getCurrentStatByString("health") + currentSuit.getCurrentStatByString("health");
        int speedStatMax =  currentDravotixData.speed + currentHat.getCurrentStatByString("speed") + currentSuit.getCurrentStatByString("speed");

        int hpStatToAdd = 0;
        int speedStatToAdd = 0;

        // No preview item: both added values stay 0.
        if (previewItem == null)
        {
            hpStatToAdd = 0;
            speedStatToAdd = 0;
        }
        else if (previewItem is DravotixData)
        {
            DravotixData dravotixToPreview = previewItem as DravotixData;

            DravotixBuild dravotixBuild = DravotixManager.Instance.GetCurrentDravotixBuild();

            HatData hatToUse = currentHat;

            // If the current build has no hat, the preview uses the previewed character's default
            // hat; otherwise the current hat is kept. Suits follow the same rule. Example: health
            // 4, default hat +1, current suit +2 gives hpStatToAdd 7.
            if(string.IsNullOrEmpty(dravotixBuild.hat_id))
            {
                hatToUse = dravotixToPreview.getDefaultHat();
            }

            SuitData suitToUse = currentSuit;

            if(string.IsNullOrEmpty(dravotixBuild.suit_id))
            {
                suitToUse = dravotixToPreview.getDefaultSuit();
            }

            hpStatToAdd = dravotixToPreview.health + hatToUse.getCurrentStatByString("health") + suitToUse.getCurrentStatByString("health");
            speedStatToAdd = dravotixToPreview.speed + hatToUse.getCurrentStatByString("speed") + suitToUse.getCurrentStatByString("speed");
        }
        else if (previewItem is HatData)
        {
            HatData hatToPreview = previewItem as HatData;

            // A previewed hat replaces only the hat term; the character and suit stay the current
            // ones.
            hpStatToAdd = currentDravotixData.health + hatToPreview.getCurrentStatByString("health") + currentSuit.getCurrentStatByString("health");
            speedStatToAdd = currentDravotixData.speed + hatToPreview.getCurrentStatByString("speed") + currentSuit.getCurrentStatByString("speed");
        }
        else if (previewItem is SuitData)
        {
            SuitData suitToPreview = previewItem as SuitData;

            hpStatToAdd = currentDravotixData.health + currentHat.getCurrentStatByString("health") + suitToPreview.getCurrentStatByString("health");
            speedStatToAdd = currentDravotixData.speed + currentHat.getCurrentStatByString("speed") + suitToPreview.getCurrentStatByString("speed");
        }

        // Current total is passed as both the filled count and the maximum; the third argument
        // carries the preview total.
        hpBar.SetPips(hpStatMax, hpStatMax, hpStatToAdd);
        speedBar.SetPips(speedStatMax, speedStatMax, speedStatToAdd);

        // STORE_6 is marked seen as soon as any hat or suit upgrade is recorded, whatever is being
        // previewed.
        if (PlayerStateManager.Instance.Data.hat_suit_upgrades.Count > 0)
        {
            TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_6, true);
        }
    }

    public void RefreshItems()
    {
        // Sends Refresh to each scroller entry; entries without that method are skipped.
        foreach (GameObject item in purchasableItemsScroller.Entries)
        {
            item.SendMessage("Refresh", SendMessageOptions.DontRequireReceiver);
        }
    }

    void hideDravotixPipBars()
    {
        hpBar.transform.parent.animation.Play("stats_ani_outro");
    }

    void showDravotixPipBars()
    {
        // The intro clip's speed is multiplied by 1.5 on each call, so it grows with every turret
        // preview: after two calls it is 2.25 times the original.
        hpBar.transform.parent.gameObject.animation["stats_ani_intro"].speed *= 1.5f;
        hpBar.transform.parent.animation.Play("stats_ani_intro");
    }

    /// <summary>
    /// Builds the menu copy of the character from its prefab for the given build; returns null,
    /// after logging, when the character ID has no data.
    /// </summary>
    GameObject setUpDravotixForDisplay(DravotixBuild build)
    {
        DravotixData data = GameDataManager.Instance.GetDravotixData(build.character_id);

        currentDravotixData = data;

        if (data == null)
        {
            // With no data for the ID, null is returned and currentDravotix stays null, so the next
            // configure will try to create it again.
            Debug.LogError("derp, the dravotix ID: " + build.character_id + " doesn't have data associated with it. Typo in the definitions or something?");
            return null;
        }

        GameObject instance = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Characters/PlayerCharacter_Menu");

        instance.transform.parent = characterMount;

        //Reset it's transforms since it would probably have random values on it.
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
        instance.transform.localScale = Vector3.one;

        PlayerConfig playerConfig = instance.GetComponent<PlayerConfig>();

        playerConfig.ConfigureDravotix(build);

        // The MotionAnimator is removed from the menu copy and the legacy Animation plays
        // player_menu_idle; that clip must exist or idleAnim.name throws.
        MotionAnimator animator = instance.GetComponent<MotionAnimator>();

        if (animator != null)
        {
            Destroy(animator);
        }

        Animation animation = instance.GetComponent<Animation>();

        if (animation != null)
        {
            AnimationClip idleAnim = animation.GetClip("player_menu_idle");
            animation.Play(idleAnim.name);
        }

        // A TouchRotator must be present under the prefab; it raycasts through the character
        // camera.
        TouchRotator objectRotator = instance.GetComponentInChildren<TouchRotator>();
        objectRotator.rayCastingCamera = characterCamera;

        return instance;
    }

    protected override void OnGUIButtonClicked(GUIButton b)
    {
        switch (b.name)
        {
            case "btn_rightArrow":
                // This animation starts before the build changes. When it finishes, it logs
                // dravotixName.Text, which is the name set by OnConfigureDravotix below.
                StartCoroutine(playCharacterAnimationWhenChosen());
                // Steps forward until a shopVisible character is found; at least one must be
                // shopVisible and every step must have data, or the loop does not end or throws.
                DravotixBuild build = DravotixManager.Instance.GetNextDravotix();
                while (! GameDataManager.Instance.GetDravotixData(build.character_id).shopVisible)
                {
                    build = DravotixManager.Instance.GetNextDravotix();
                }
                OnConfigureDravotix(build);

                // Weapons depend on the selected character, so the open weapon tab is rebuilt.
                if (currentTabs == "Weapons")
                {
                    RefreshWeapons();
                }

                BroadcastMessage("OnForceReturnZero", SendMessageOptions.DontRequireReceiver);
                break;
            case "btn_leftArrow":
                StartCoroutine(playCharacterAnimationWhenChosen());
                // Reuses the build variable declared in the right-arrow case and steps backward
                // with the same shopVisible rule.
                build = DravotixManager.Instance.GetPrevDravotix();
                while (! GameDataManager.Instance.GetDravotixData(build.character_id).shopVisible)
                {
                    build = DravotixManager.Instance.GetPrevDravotix();
                }
                OnConfigureDravotix(build);

                if (currentTabs == "Weapons")
                {
                    RefreshWeapons();
                }

                BroadcastMessage("OnForceReturnZero", SendMessageOptions.DontRequireReceiver);
                break;
            default:
                // All other buttons, tab buttons included, go to the base handler.
                base.OnGUIButtonClicked(b);
                break;
        }
    }

    /// <summary>
    /// Filled by OnPopupAdded; must not be empty when an arrow is pressed, since an index is drawn
    /// from it.
    /// </summary>
    public List<string> characterAnimations;

    private IEnumerator playCharacterAnimationWhenChosen()
    {
        // Searched by name across the whole scene; the coroutine ends quietly if it is missing.
        GameObject characterAnimation = GameObject.Find("player_character_hp");

        if (characterAnimation == null)
        {
            yield break;
        }

        // The integer Random.Range excludes its maximum, so any index from 0 to Count - 1 can be
        // picked.
        string animationName = characterAnimations[UnityEngine.Random.Range(0, characterAnimations.Count)];

        characterAnimation.animation.CrossFade(animationName);

        // Waits for the clip's length, then returns to the default animation by passing an empty
        // tab name.
        yield return new WaitForSeconds(characterAnimation.animation[animationName].length);

        playCharacterAnimationForTab(string.Empty, false);

        // Reports the selection with the name shown at that moment, which OnConfigureDravotix has
        // set by then.
        OmnitureUtilities.Instance.OmnitureGameplayPlayerEvent("dravotix",
                                                               dravotixName.Text,
                                                               string.Empty,
                                                               string.Empty,
                                                               "select",
                                                               string.Empty);
    }

    /// <summary>
    /// Runs only while the store tutorial is unseen. It finds the last STORE_n step seen whose next
    /// step is not, then sets the index and story number, nulls the previous entry as a resume
    /// marker and may open a tab directly. Example: STORE_3 seen and STORE_4 not gives Hats, index
    /// 7, entry 6 nulled and story 60.
    /// </summary>
    private void DravotixStoreTutorials()
    {
        if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL))
        {
            closeBtn.SetActive(false);

            buttonBlocker.SetActive(true);
            buttonBlocker2.SetActive(true);

            if (buttonBlocker3)
            {
                buttonBlocker3.SetActive(true);
            }

            if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_1) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_2))
            {
                tutorialListCount = 1;
                tutorials1[0] = null;
                tutorialStoryCount = 54;
            }
            else if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_2) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_3))
            {
                tutorialListCount = 2;
                tutorials1[1] = null;
                tutorialStoryCount = 55;
            }
            else if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_3) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_4))
            {
                OnTabChanged("Hats");
                tutorialListCount = 7;
                tutorials1[6] = null;
                tutorialStoryCount = 60;
            }
            else if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_4) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_5))
            {
                OnTabChanged("Hats");
                tutorialListCount = 9;
                tutorials1[8] = null;
                tutorialStoryCount = 62;
            }
            else if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_5) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_6))
            {
                OnTabChanged("Hats");
                tutorialListCount = 11;
                tutorials1[10] = null;
                tutorialStoryCount = 64;
            }
            else if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_6) && TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_7))
            {
                OnTabChanged("Hats");
                tutorialListCount = 13;
                tutorials1[12] = null;
                tutorialStoryCount = 66;
            }
            else if (TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_7))
            {
                OnTabChanged("Weapons");
                tutorialListCount = 17;
                tutorials1[16] = null;
                tutorialStoryCount = 70;
            }

            // executeTutorial starts after 1 second and repeats every 0.1 seconds until a
            // CancelInvoke.
            InvokeRepeating("executeTutorial", 1.0f, 0.1f);
        }
    }

    /// <summary>
    /// Each tick locks the scroller during the tutorial and shows the close button from index 18.
    /// It shows the next step only after the previous step's object is null or destroyed and the
    /// current one exists, and it stops repeating when it reaches a null entry.
    /// </summary>
    private void executeTutorial()
    {
        if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL))
        {
            purchasableItemsScroller.enabled = false;
        }

        if (tutorialListCount >= 18)
        {
            closeBtn.SetActive(true);
        }

        if (tutorialListCount > 0)
        {
            if (tutorialListCount < tutorials1.Count && tutorials1[tutorialListCount - 1] == null && tutorials1[tutorialListCount])
            {
                // For stories 57, 61 and 71 the current entry is nulled and skipped. Example:
                // index 4 with story 57 shows entry 5 with story 58 and leaves index 6 with story
                // 59; entry 5 must exist.
                if (tutorialStoryCount == 57 || tutorialStoryCount == 61 || tutorialStoryCount == 71)
                {
                    tutorials1[tutorialListCount] = null;

                    tutorialListCount++;
                    tutorialStoryCount++;
                }

                tutorials1[tutorialListCount].SetActive(true);

                tutorials1[tutorialListCount].SendMessage("setTutorialDetails", "tutorial_story_" + tutorialStoryCount + "|STORE", SendMessageOptions.DontRequireReceiver);

                tutorialListCount++;
                tutorialStoryCount++;
            }
            else if (tutorialListCount < tutorials1.Count && tutorials1[tutorialListCount] == null)
            {
                // A null entry at the current index advances both counters once and ends the
                // repeating calls.
                tutorialListCount++;
                tutorialStoryCount++;

                CancelInvoke("executeTutorial");
            }
        }
        else
        {
            // Index 0, the fresh start, shows the first step with story 53 without waiting for any
            // earlier step.
            tutorials1[tutorialListCount].SetActive(true);
            tutorials1[tutorialListCount].SendMessage("setTutorialDetails", "tutorial_story_" + tutorialStoryCount + "|STORE", SendMessageOptions.DontRequireReceiver);

            tutorialListCount++;
            tutorialStoryCount++;
        }
    }

    /// <summary>
    /// Finds the object by name across the scene and destroys it if present; otherwise does
    /// nothing.
    /// </summary>
    private void DestroyTutorialObject(string tutorialObject)
    {
        GameObject tutorialGameObject = GameObject.Find(tutorialObject);
        if (tutorialGameObject)
        {
            Destroy(tutorialGameObject);
        }
    }
}
