using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class CustomOverride
{
	public 	string 					name;
	public 	List<GameObject> 		list;
}

/// <summary>
/// Screen overlay that hides and restores its elements around menus and tutorials. It also shows
/// experience, level, the character icon and the row of active super items.
/// </summary>
public class HUD : MonoBehaviour
{	
	public Camera hudCamera;
	public List<GameObject> guiObjectsToDisableWhileMenuIsOpen;
	public List<GameObject> guiObjectsToDisableWhileTutorialIsOpen;
	public List<CustomOverride> customMenuOverrides = new List<CustomOverride>();
	public List<Renderer> additionalDravotixIconRenderers = new List<Renderer>();
	public string tab;
	public MissionQueue missionQueue;
	public GameObject missionQIcon;
	public GUIStatusBar xpBar;
	public GameObject maxXPBox;
	public TextProcessor levelDisplayTextProcessor;
	public Renderer playerIcon;	
	public bool cameraAutoRotate;
	
	public Renderer dravotixIconRenderer;
	public GameObject characterChangeParticleEffect;
	private string lastCharacterId;
	
	public Transform TopL;
	public Transform TopR;
	public Transform BotL;
	public Transform BotR;
	
	private HudState lastHudState = HudState.IN;
	
	public static HUD Instance { get; private set; }
	
	public bool HasWindowOpen 
	{
		get
		{
			return hasWindowOpen;
		}
		protected set
		{
			hasWindowOpen = value;
		}
	}
	
	public Animation expandChallengeIcon;
	public bool challengeUnlocked;
	public GameObject challengeIcon;
	public MeshRenderer text;
	public GameObject missionQueueObject;
	
	public bool CanMoveCamera { get; protected set; }
	
	public bool cutscene; // don't show it moving in.
	
	// For Super Item Display
	public Transform superItemsMount;
	bool superItemMountOriginalPositionSet;
	Vector3 superItemsMountOriginalPosition;
	
	protected bool dontAllowHudBackIn;
	private bool hasWindowOpen;
	
	
	protected virtual void Awake()
	{
    	// Cache singleton
    	Instance = this;
	}
	
    protected virtual void Start()
 	{
		cameraAutoRotate = true;
		CanMoveCamera = true;
		
		// Below level 5 the challenge icon and mission queue start hidden; experienceUpdated
		// reveals them later. missionQueueObject must be set whenever challengeIcon is.
		if(AccountManager.Instance.Level < 5 && challengeIcon != null)
		{
			challengeIcon.SetActive(false);
			missionQueueObject.SetActive(false);
		}
		
		// Draws the bar once before subscribing, so it is correct before any experience change
		// arrives.
		experienceUpdated(0);
		
		AccountManager.Instance.experienceUpdated += experienceUpdated;
		
		updateDravotixIcon();		
		changeAvatarIcon(PlayerStateManager.Instance.Data.config.player_icon);
		
		// This must be set before UpdateSuperItemDisplay, which returns early until the original
		// position is known.
		superItemMountOriginalPositionSet = true; // this should always be true, just an extra precautionary check.
		// The stored position is the base that each recentring offsets from.
		superItemsMountOriginalPosition = superItemsMount.localPosition;
		UpdateSuperItemDisplay();
		
		tryRefreshMissionQue();
	}
	
	public void disableCameraControls()
	{
		CanMoveCamera = false;
	}
	
	public void enableCameraControls()
	{
		CanMoveCamera = true;
	}
	
	/// <summary>
	/// Sets the dontAllowHudBackIn lock
	/// use the unlock command to allow the HUD to reveal again
	/// </summary>
	public void lockOutHUDReturning()
	{
		dontAllowHudBackIn = true;
	}
	
	public void unlockHUDReturning()
	{
		dontAllowHudBackIn = false;
	}
	
	public virtual void AfterStoreTutorial()
	{
		
	}
	
	public virtual void disableHudElementsForMenu(GameObject menu)
	{
		
		
		// A popup that allows HUD elements to stay visible skips hiding entirely.
		if(menu != null)
		{
			Popup p = menu.GetComponentInChildren<Popup>();
			if(p != null && p.allowHUDElementsToStayVisible)
				return;
		}
			
		// A null menu counts as a tutorial, so the hide and show animation is skipped.
		bool isTutorial = (menu == null || menu.GetComponentInChildren<TutorialPopup>() != null || menu.GetComponentInChildren<Tutorial>() != null);
		
		if(Instance != null && Instance.gameObject.activeSelf == false)
			Instance.gameObject.SetActive(true);
		
		if(this != null)
			StartCoroutine(UpdateElementsForMenu(menu, false, isTutorial));
	}
	
	IEnumerator UpdateElementsForMenu(GameObject menu, bool setActive, bool isTutorial)
	{
		
		// While hiding, HasWindowOpen becomes true; it becomes false again once the elements are
		// restored.
		HasWindowOpen = !setActive;
		// This is gross! We should change so the HUD has specific properties
		// And lets us set them. At least we don't have to call GetComponent()
		Animation anim = animation;
		if(!isTutorial && !setActive && anim != null && ComplexGuiUtilities.hasAnimationClip(anim, "cityhud_hide"))
		{
			// lastHudState keeps the hide clip from replaying when the HUD is already out, and the
			// show clip from replaying when it is already in.
			if(lastHudState == HudState.IN)
			{
				BroadcastMessage("StartingHudHide", SendMessageOptions.DontRequireReceiver);
				ComplexGuiUtilities.PlayAnimationForwards(anim, "cityhud_hide");
				while(anim.isPlaying)
				{
					// Sets the clip speed to the inverse of the time scale on every frame, so
					// the hide keeps moving while popups change time.
					anim["cityhud_hide"].speed = PopupManager.Instance.getInverseOfTimeScale();
					yield return null;
				}
				lastHudState = HudState.OUT;
			}
		}
		
		List<GameObject> guiObjects = guiObjectsToDisableWhileMenuIsOpen;
		
		// Look for any custom overrides
		if(menu != null)
		{
			// The first override whose name matches the menu object's name replaces the default
			// list. Later matches are ignored.
			foreach(CustomOverride co in customMenuOverrides)
			{
				if(co.name == menu.name)
				{
					guiObjects = co.list;
					break;
				}
			}
		}
		
		UpdateElements(guiObjects, setActive);
		
		if(setActive && this != null)
		{
			// restart any 'autoPlay' animations.
			Animation[] animations = GetComponentsInChildren<Animation>();
			
			for(int i = 0; i < animations.Length; i++)
			{
				var anim2 = animations[i];
				if(anim2 != null && anim2.playAutomatically)
				{
					anim2.Play();
				}
			}
		}
		
		if(!isTutorial && setActive && anim != null && ComplexGuiUtilities.hasAnimationClip(anim, "cityhud_hide"))
		{
			if(lastHudState == HudState.OUT)
			{
				BroadcastMessage("StartingHudShow", SendMessageOptions.DontRequireReceiver);
				// Waits for the reversed hide clip to finish before the HUD is marked as in.
				yield return new WaitForSeconds(ComplexGuiUtilities.PlayAnimationBackwards(anim, "cityhud_hide"));
				lastHudState = HudState.IN;
			}
		}
		
		BroadcastMessage("resizeText", SendMessageOptions.DontRequireReceiver);
		tryRefreshMissionQue();
		UpdateSuperItemDisplay();
		
		hudFinishedComingIn(setActive);
	}
	
	protected virtual void hudFinishedComingIn(bool setActive)
	{
	}
	
	void UpdateElements(List<GameObject> objs, bool setActive)
	{
		for(int i = 0; i < objs.Count; ++i)
		{
			GameObject guiObject = objs[i];
			if(guiObject != null)
			{
				guiObject.SetActive(setActive);
			}
		}
	}
	
	public void enableHudElementsForMenu(GameObject menu)
	{
		// While the lock set by lockOutHUDReturning is on, closing menus does not bring the HUD
		// back.
		if(dontAllowHudBackIn)
			return;
		
		if(Instance != null && Instance.gameObject.activeSelf == false)
			Instance.gameObject.SetActive(true);
		
		bool isTutorial = (menu == null || menu.GetComponentInChildren<TutorialPopup>() != null || menu.GetComponentInChildren<Tutorial>() != null);
		if(this != null)
			StartCoroutine(UpdateElementsForMenu(menu, true, isTutorial));
	}
	
	public virtual void experienceUpdated(int newAmount)
	{		
		// At max level the bar is emptied and the max box is shown instead of a fraction.
		if(AccountManager.Instance.IsAtMaxLevel)
		{
			if(xpBar != null)
			{
				xpBar.updateCompletionStatus(0);
			}
			
			if(maxXPBox != null)
			{
				maxXPBox.SetActive(true);
			}
		}
		else
		{
			if(xpBar != null)
			{
				xpBar.updateCompletionStatus(AccountManager.Instance.ExperienceFrac);
			}
			
			if(maxXPBox != null)
			{
				maxXPBox.SetActive(false);
			}
		}
		
		// Update level display on right.
		if(levelDisplayTextProcessor != null)
		{
			levelDisplayTextProcessor.OnSetTextNoLocalizing(AccountManager.Instance.Level.ToString());
		}
		
		if (AccountManager.Instance.Level >= 5)
		{
			// Once the FTUE tutorial has been seen, the challenge icon is left as it is.
			if(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE))
			{
				return;
			}
			if(challengeIcon != null)
			{
				challengeIcon.SetActive(true);
			}
			if(expandChallengeIcon != null)
			{
				expandChallengeIcon.Play();
				StartCoroutine("WaitForDelay");
				expandChallengeIcon.Stop();
			}
		}
		else
		{
			if(challengeIcon != null)
			{
				challengeIcon.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Shows the avatar icon (an AvatarIcons iconIdentifier) on the HUD and keeps it in the saved
	/// player config, which Start shows again.
	/// </summary>
	public void changeAvatarIcon(string item)
	{
		// Only HUDs that hold a player icon show it.
		if(playerIcon != null)
		{
			playerIcon.material.mainTexture = ResourceManager.Instance.Load("Icons/Dravotix/" + item, true) as Texture2D;
		}
		PlayerStateManager.Instance.Data.config.player_icon = item;
		PlayerStateManager.Instance.Save();
	}
	
	void OnDestroy()
	{
		// Unsubscribes so the account manager does not call into a destroyed HUD.
		AccountManager.Instance.experienceUpdated -= experienceUpdated;
	}
	
	public virtual void tryRefreshMissionQue()
	{
		if(missionQueue != null)
		{
			missionQueue.RefreshMissions();
		}
	}
	
	public virtual void updateDravotixIcon()
	{
		// Does nothing when there is no renderer to update.
		if(dravotixIconRenderer == null && additionalDravotixIconRenderers.Count <= 0)
		{
			return;
		}
		
		DravotixBuild kb = DravotixManager.Instance.GetCurrentDravotixBuild();
		
		if(kb == null || string.IsNullOrEmpty(kb.character_id))
		{
			return;
		}
		
		DravotixData kd = GameDataManager.Instance.kreons[kb.character_id];
		
		Texture2D icon = kd.getMyIcon();
		if(dravotixIconRenderer != null)
			dravotixIconRenderer.material.mainTexture = icon;
		
		foreach(Renderer r in additionalDravotixIconRenderers)
		{
			r.material.mainTexture = icon;
		}
		
		// Only try to change the particle if we had a previous dravotix and it changed.
		if(!string.IsNullOrEmpty(lastCharacterId) && lastCharacterId != kb.character_id && characterChangeParticleEffect != null)
		{
			
			characterChangeParticleEffect.SetActive(true);
		}
		
		lastCharacterId = kb.character_id;
	}
	
	/// <summary>
	/// Rebuilds one display unit per active super item in a row, then shifts the mount so the row
	/// is centred on its original position.
	/// </summary>
	public void UpdateSuperItemDisplay()
	{
		if(superItemMountOriginalPositionSet == false)
			return;
		
		List<string> superItemIds = AccountManager.Instance.getActiveSuperConsumableIds();
		
		bool foundFirstBounds = false;
		Bounds wholeBounds = new Bounds();
		
		float oldX = 0.0f;
		
		var superItemPrefabInHud = ResourceManager.Instance.Load("Prefabs/HUDs/SuperItemDisplay", true) as GameObject;
		
		// Start by destroying all the old ones.
		ComplexGuiUtilities.destoryAllChildren(superItemsMount);
		
		for(int i = 0; i < superItemIds.Count; ++i)
		{
			GameObject superItemDisplayUnit = Instantiate(superItemPrefabInHud) as GameObject;
			
			Transform dTrans = superItemDisplayUnit.transform;
			
			dTrans.parent = superItemsMount;
			
			// Units are spaced by the width of the previous unit, which assumes they are all the
			// same width.
			dTrans.localPosition = new Vector3(oldX*i, 0, 0);
			
			CityHUDSuperItemDisplay superItemDisplayScript = superItemDisplayUnit.GetComponent<CityHUDSuperItemDisplay>();
			
			// Now set the id on the script
			superItemDisplayScript.setDisplayItemId(superItemIds[i]);
			
			Bounds b = superItemDisplayScript.getBoundsAroundUs();
			
			oldX = b.size.x;
			
			if(foundFirstBounds)
			{
				wholeBounds.Encapsulate(b);
			}
			else
			{
				wholeBounds = b;
				foundFirstBounds = true;
			}
		}
		
		// Now lets figure out how far we need to shift for it to be centered
		
		// Shift over, (remove half since we didn't put stuff past the widest part) Also 
		// subtract half the width of a each one, this last part is important because it will 'bump' us
		// over to the left to center everything up.
		
		Vector3 correctPosition = superItemsMountOriginalPosition;
		
		// For example, three units 2 wide placed at 0, 2 and 4 give a total width of 6. The mount
		// moves left by 6/2 - 2/2 = 2, so the middle unit sits at the original x.
		correctPosition.x -= (wholeBounds.size.x/2.0f - (oldX/2.0f));
		
		superItemsMount.localPosition = correctPosition;
	}
	
	IEnumerator WaitForDelay()
	{
		if(text != null)
		{
			missionQueueObject.SetActive(true);
			yield return new WaitForSeconds(0.3f);
			text.enabled = true;
		}
	}
}
