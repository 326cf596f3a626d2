/*
 * Keeps one seen-or-not flag per tutorial step and plays tutorial popup sequences. The flags live
 * in the player's save data as a list indexed by the step enum's integer value. Load pads an
 * older, shorter list, Reset and Skip rebuild it, and the set and unset methods write to it and
 * save through PlayerStateManager. showTutorialSequence starts a coroutine that shows each popup
 * of a sequence in turn and waits until the player dismisses it.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Each step's saved flag is stored by position, so changing the order of existing members
    /// would make old saves point at the wrong steps.
    /// </summary>
    public enum TUTORIAL_STEPS
    {
        TUTORIAL_COMPLETE, //This is a special no tutorial marker state
        QR_TUTORIAL,
        BUILD_TUTORIAL,
        BUILD_TUTORIAL2,
        RUBBLE_TUTORIAL,
        TURRET_TUTORIAL,
        TURRET_TUTORIAL2,
        STORE_TUTORIAL,
        STORE_1,
        STORE_2,
        STORE_3,
        STORE_4,
        STORE_5,
        STORE_6,
        STORE_7,
        STORE_8,
        MID_TURRET,
        MID_RUBBLE,
        MID_BUILDING1,
        MID_BUILDING2,
        MID_BUILDING3,
        PRE_INVASION,
        AFTER_STORE,
        AFTER_TURRET,
        AFTER_BUILDING,
        OPEN_POLICE_DISTRICT,
        OPEN_FIRE_DISTRICT,
        OPEN_DOCK_DISTRICT,
        OPEN_TOWER_DISTRICT,
        BOAT_COMBAT_TUTORIAL,
        BOMB_1,
        BOMB_2,
        BUILDING_DAMAGE_TUTORIAL,
        BUILDING_REPAIR_TUTORIAL,
        DEFENSE_INVASION_FAIL_TUTORIAL,
        PLAYER_DAMAGE_TUTORIAL,
        PLAYER_DEATH_TUTORIAL,
        FTUE,
		AFTER_FTUE,
		AFTER_FTUE2,
		SECONDARY_PICKUP,
		FIRST_FAILURE,
		POST_ZAPE_KILLED,
		DONE_FIRST_SURVIVE_INVASION,
		DONE_FIRST_TARGETED_INVASION,
		RETRY,
        FREE_RETRY,
        STORE_TO_BATTLE,
        OPEN_MANSION_DISTRICT,
        POST_BARON_KILLED,
        CHECK_DISTRICT5_FINISH,
        POST_BARON_STATUE_KILLED,

		/// <summary>
		/// Not a step: its integer value is the number of steps above it, and it sets the required
		/// list length.
		/// </summary>
		ALL_TUTORIAL_COUNT
    }

    private static TutorialManager instance;

    /// <summary>
    /// Null until some instance's Awake has run; a later Awake replaces the instance.
    /// </summary>
    public static TutorialManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Cleared when a sequence starts and set again each time one popup is dismissed.
    /// </summary>
    public bool tutorialDone;	// Individual tutorial finished
    /// <summary>
    /// Stays false if the sequence stops early on an unknown tutorial type.
    /// </summary>
    public bool tutorialSequenceDone;	// Tutorial sequence finished

    private List<bool> tutorialStates
    {
        get
        {
            return PlayerStateManager.Instance.Data.tutorial_states;
        }
        set
        {
            PlayerStateManager.Instance.Data.tutorial_states = value;
        }
    }

    public void Awake()
    {
        instance = this;
    }

    public void Load()
    {
        deserializeTutorialState();
    }

    /// <summary>
    /// Replaces any saved flags with ALL_TUTORIAL_COUNT false entries and saves at once.
    /// </summary>
    public void Reset()
    {
        // init the tutorial list with false
        tutorialStates = new List<bool>((int)TUTORIAL_STEPS.ALL_TUTORIAL_COUNT);
        for (int i = 0; i < (int)TUTORIAL_STEPS.ALL_TUTORIAL_COUNT; ++i)
        {
            tutorialStates.Add(false);
        }

        serializeTutorialState();
    }

    /// <summary>
    /// Marks every step, TUTORIAL_COMPLETE included, as seen.
    /// </summary>
    public void Skip()
    {
		// init the tutorial list with true
		tutorialStates = new List<bool>((int)TUTORIAL_STEPS.ALL_TUTORIAL_COUNT);
		for (int i = 0; i < (int)TUTORIAL_STEPS.ALL_TUTORIAL_COUNT; ++i)
		{
			tutorialStates.Add(true);
		}

        // save
        serializeTutorialState();
    }

    private void deserializeTutorialState()
    {
		// Fixup tutorial lists from previous app version
		while (tutorialStates.Count < (int)TUTORIAL_STEPS.ALL_TUTORIAL_COUNT)
		{
			tutorialStates.Add(false);	// A tutorial state from a save instance less than the current one gets set to 'false' (they haven't seen it)
		}
    }

    private void serializeTutorialState()
    {
        PlayerStateManager.Instance.Save();
    }

    public bool hasSeenTutorial(TUTORIAL_STEPS testStep)
    {
        // An index past the end of the list counts as unseen instead of throwing.
        return ((int)testStep < tutorialStates.Count) && tutorialStates[(int)testStep];
    }

    public bool hasntSeenTutorial(TUTORIAL_STEPS testStep)
    {
        return !hasSeenTutorial(testStep);
    }

    /// <summary>
    /// Passing save as false lets a caller set several flags and save once.
    /// </summary>
    public void setSeenTutorial(TUTORIAL_STEPS seenStep, bool save = true)
    {
        // Indexes the list directly, so Load, Reset or Skip must already have made it long enough.
        tutorialStates[(int)seenStep] = true;
        if (save)
        {
            serializeTutorialState();
        }
    }

    public void unsetSeenTutorial(TUTORIAL_STEPS unseenStep, bool save = true)
    {
        tutorialStates[(int)unseenStep] = false;
        if (save)
        {
            serializeTutorialState();
        }
    }

 
    public void showTutorialSequence(string tutorialId, string view)
    {
		StartCoroutine(handleShowTutorialSequence(tutorialId, view));
    }

	public System.Collections.IEnumerator handleShowTutorialSequence(string tutorialId, string view)
	{
		tutorialDone = false;
		tutorialSequenceDone = false;
		
		// Each entry in the sequence becomes one popup, and the next popup appears only after the
		// previous one is gone.
		List<TutorialData> tutorialSequence = GameDataManager.Instance.tutorialData[tutorialId];

		var i = 0;
		while (i < tutorialSequence.Count)
		{
			TutorialData curTutorial = tutorialSequence[i];

			Tutorial ourTutorialScript = null;
			
			if (curTutorial.tutorialType == TutorialType.SOS_TEAM)
			{
				ourTutorialScript = ComplexGuiUtilities.createGameObjectAndGetComponent<Tutorial>("Prefabs/Popups/popup_storyGood");
			}
			else if (curTutorial.tutorialType == TutorialType.ENEMY)
			{
				ourTutorialScript = ComplexGuiUtilities.createGameObjectAndGetComponent<Tutorial>("Prefabs/Popups/popup_storyBad");
			} 
			else 
			{
				// Aborts the whole remaining sequence.
				Debug.LogError("Tutorial: " + curTutorial.id + " has an unknown tutorial type of: " + curTutorial.tutorialType);
                yield break;
			}

            // Show
			ourTutorialScript.setTutorialDetailsExplicit(curTutorial, view);
			
			var ourOpenAnimation = ourTutorialScript.GetComponentInChildren<Animation>();
			
			yield return new WaitForFixedUpdate();
			
			//PopupManager.Instance.pauseGame will freeze animations and corutines so we have to have this called for after the animation
			if (!(HUD.Instance is CityHUD))
			{
                PopupManager.Instance.pauseGame();
				
				// wait for animation to finish
				// this has to be then set to the scaled time after the next yield
				if (ourOpenAnimation != null)
				{
				    // Compensates for the current time scale: at a time scale of 0.5 the clip
				    // plays twice as fast, and a clip of length L gets a wait of L × 0.5.
				    ourOpenAnimation[ourOpenAnimation.clip.name].speed /= Time.timeScale;
				    yield return new WaitForSeconds(ComplexGuiUtilities.GetAnimationClipLength(ourOpenAnimation, null) * Time.timeScale);
				}
			
			    var finger = GameObject.Find("finger_press");
				if (finger!= null)
				{
					finger.animation["finger_pulse"].speed = 1000000.0f;
				}
				
				var bubble = GameObject.Find("TutorialScanlines");
				if (bubble != null)
				{
					bubble.animation["scanline"].speed = 1000000.0f;
				}
				
				ourTutorialScript.enableSpotlight();
			}


            // Wait for Dismissal
            while ( ourTutorialScript != null )
            {
                yield return null;
            }

            // Runs for every popup, including in CityHUD, where no pause was made.
            PopupManager.Instance.unpauseGame();
			tutorialDone = true;
			
			++i;
		}
		
		tutorialSequenceDone = true;
	}

}
