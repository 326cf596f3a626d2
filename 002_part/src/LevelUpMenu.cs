/*
 * Runs a two-step level-up popup. Init records the level reached, shows it, switches the music and
 * logs an event. The first continue click moves to the unlock step. It scans dravotix, weapons and
 * installables whose minLevel equals that level, flags the matching store tabs as new, builds at
 * most three unlock cards laid out in a row, and may start a tutorial sequence. The second click
 * destroys the popup, removes a tutorial object and asks AccountManager for further unlocks.
 * RefreshItems is reached from the cards' SendMessageUpwards after an unlock, so every card
 * updates its price color.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelUpMenu : MonoBehaviour 
{
    enum LEVEL_UP_MENU_STATE { LEVEL_DISPLAY, UNLOCKED_ITEMS };
    /// <summary>
    /// Starts as LEVEL_DISPLAY because that is the enum's zero value. The state++ on the first
    /// click moves it to UNLOCKED_ITEMS, so every later click takes the closing branch.
    /// </summary>
    LEVEL_UP_MENU_STATE state;
    public TextProcessor continueText;
    public TextProcessor finishText;
    public TextProcessor levelText;
    public TextProcessor nowAvailableText;

    public Transform unlockedItemsMount;
    public GameObject levelDisplayState;
    public GameObject unlockPrefab;

    public GameObject tutorial1;
    public GameObject tutorial11;

    public GameObject tutorial2;
    public GameObject tutorial21;

    public GameObject tutorial3;
    public GameObject tutorial31;

    public GameObject tutorial4;
    public GameObject tutorial41;

    public GameObject tutorial5;
    public GameObject tutorial51;

    private int level;

    private List<GameObject> unlockedItems = new List<GameObject>();

    public void Init(int nextLevel)
    {
        level = nextLevel;
        levelText.OnSetTextNoLocalizing(nextLevel);

        SoundManager.Instance.stopMusic();
        SoundManager.Instance.playMusic(ResourceManager.Instance.Load("audio/music/music_levelup") as AudioClip, false);
        (HUD.Instance as MapCustomizationHud).SendMessage("SetDistrictMusic");

        OmnitureUtilities.Instance.OmnitureGameplayPlayerEvent("level", string.Empty, string.Empty, string.Empty, "update", AccountManager.Instance.Level.ToString());
    }

    void OnGUIButtonClicked(GUIButton b)
    {
        switch (b.name)
        {
            case "btn_continue":
                if (state == LEVEL_UP_MENU_STATE.LEVEL_DISPLAY)
                {
                    state++;

                    continueText.renderer.enabled = false;
                    finishText.renderer.enabled = true;
                    nowAvailableText.renderer.enabled = true;
                    levelDisplayState.SetActive(false);

                    // Only this loop also skips entries that are already unlocked.
                    foreach (DravotixData k in GameDataManager.Instance.kreons.Values)
                    {
                        if (k.minLevel == level && k.shopVisible && !DravotixManager.Instance.IsUnlocked(k.id))
                        {
                            Debug.Log("CAN NOW UNLOCKED: " + k.GetName());
                            NewLabelDisplayManager.Instance.setDisplayOfNewLabelForUI(NewLocationUILabels.DRAVOTIX_STORE_TAB_KREONS, true);
                            // Tab labels are still flagged for matches past the cap of three.
                            // Cards fill in loop order, so dravotix take the slots first, then
                            // weapons, then installables.
                            if(unlockedItems.Count < 3) {
                                GameObject u = Instantiate(unlockPrefab) as GameObject;
                                u.transform.parent = unlockedItemsMount;
                                // This takes the larger of the two prices, so the card shows coins
                                // whenever coins are at least the bricks price.
                                int displayedCost = k.unlockCoins >= k.unlockBricks ? k.unlockCoins : k.unlockBricks;
                                u.GetComponent<LevelUpUnlock>().Init(k.displayName, "Icons/Dravotix/" + k.iconIdentifier, displayedCost, k, k.unlockCoins >= k.unlockBricks);
                                unlockedItems.Add(u);
                            }
                        }
                    }
                    foreach (WeaponData w in GameDataManager.Instance.weapons.Values)
                    {
                        if (w.minLevel == level && w.shopVisible)
                        {
                            Debug.Log("CAN NOW UNLOCKED: " + w.GetName());
                            NewLabelDisplayManager.Instance.setDisplayOfNewLabelForUI(NewLocationUILabels.DRAVOTIX_STORE_TAB_WEAPONS, true);
                            if(unlockedItems.Count < 3) {
                                GameObject u = Instantiate(unlockPrefab) as GameObject;
                                u.transform.parent = unlockedItemsMount;
                                // Weapon and installable cards rely on Init's default currency
                                // flag, so they are always shown as coin unlocks.
                                u.GetComponent<LevelUpUnlock>().Init(w.displayName, "Icons/Weapon/" + w.iconIdentifier, w.unlockCoins, w);
                                unlockedItems.Add(u);
                            }
                        }
                    }
                    foreach (InstallableData i in GameDataManager.Instance.installables.Values)
                    {
                        if (i.minLevel == level && i.shopVisible)
                        {
                            Debug.Log("CAN NOW UNLOCKED: " + i.GetName());
                            // Turrets flag the turret tab, and every other building type flags the
                            // buildings tab.
                            if (i.buildingType == Building.BUILDING_TYPE.TURRET)
                            {
                                NewLabelDisplayManager.Instance.setDisplayOfNewLabelForUI(NewLocationUILabels.DEFENSE_STORE_TURRETS, true);
                            }
                            else
                            {
                                NewLabelDisplayManager.Instance.setDisplayOfNewLabelForUI(NewLocationUILabels.DEFENSE_STORE_BUILDINGS, true);
                            }
                            if (unlockedItems.Count < 3)
                            {
                                GameObject u = Instantiate(unlockPrefab) as GameObject;
                                u.transform.parent = unlockedItemsMount;
                                u.GetComponent<LevelUpUnlock>().Init(i.displayName, "Icons/" + i.iconIdentifier, i.unlockCoins, i);
                                unlockedItems.Add(u);
                            }
                        }
                    }
                    if (unlockedItems.Count > 0)
                    {
                        // The first card's collider width is used for every card. The width is
                        // truncated to an int before multiplying, and itemsWidth / Count below is
                        // integer division. With width 2 and 3 cards: itemsWidth is 6, spaceBuffer
                        // is 2/(3-2) = 2, and newX = 2(i+1) - (2+2) gives -2, 0, 2. With 2 cards:
                        // buffer 1, giving -1, 1. With 1 card: buffer 0, giving 0.
                        int itemsWidth = (int)unlockedItems[0].collider.bounds.size.x * unlockedItems.Count;
                        float spaceBuffer = unlockedItems.Count == 1 ? 0 : (unlockedItems[0].collider.bounds.size.x / (3 - (unlockedItems.Count - 1)));
                        Debug.Log(spaceBuffer);
                        
                        for (int i = 0; i < unlockedItems.Count; i++)
                        {
                            float newX = (unlockedItems[i].collider.bounds.size.x * (i + 1)) - ((itemsWidth / unlockedItems.Count) + spaceBuffer);
                            unlockedItems[i].transform.localPosition = new Vector3(newX, 0, 0);
                        }
                    }
                    // Unity's boolean test is false for a destroyed object, so this is skipped
                    // when tutorial1 is already gone.
                    if(tutorial1)
                    {
                        Destroy(tutorial1);
                    }     
                    if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE)) {
                        StartCoroutine(tutorials());
                    }
                }
                else
                {
                    // Destroy takes effect at the end of the frame, so the steps after Close still
                    // run in this call.
                    Close();

                    if (tutorial3)
                    {
                        Destroy(tutorial3);
                    }

                    AccountManager.Instance.TryBringUpUnlocks();
                }

                break;
        }
    }

    private void RefreshItems()
    {
        foreach (GameObject g in unlockedItems)
        {
            g.SendMessage("Refresh", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Plays at most one step: the first of turret, store or rubble that the player hasn't seen.
    /// Each step waits frame by frame until other code destroys its tutorial object, then destroys
    /// the companion object. The rubble step starts with no delay.
    /// </summary>
    IEnumerator tutorials()
    {
        if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL))
        {
            yield return new WaitForSeconds(0.5f);
            tutorial4.SetActive(true);
            tutorial41.SetActive(true);
            tutorial4.SendMessage("setTutorialDetails", "tutorial_story_30|DravotixHQ", SendMessageOptions.DontRequireReceiver);
            while(tutorial4 != null)
                yield return new WaitForEndOfFrame();
            Destroy(tutorial41);
        }
        else if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL))
        {

            yield return new WaitForSeconds(0.3f);
            tutorial3.SetActive(true);
            tutorial31.SetActive(true);
            tutorial3.SendMessage("setTutorialDetails", "tutorial_story_52d|DravotixHQ", SendMessageOptions.DontRequireReceiver);
            while (tutorial3 != null)
                yield return new WaitForEndOfFrame();
            Destroy(tutorial31);
        }
        else if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL))
        {
            tutorial3.SetActive(true);
            tutorial31.SetActive(true);
            tutorial3.SendMessage("setTutorialDetails", "tutorial_story_35a|DravotixHQ", SendMessageOptions.DontRequireReceiver);
            while (tutorial3 != null)
                yield return new WaitForEndOfFrame();
            Destroy(tutorial31);
        }
    }

    private void Close()
    {
        Destroy(gameObject);
    }
}
