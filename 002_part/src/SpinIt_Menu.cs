/*
 * Runs a ticket-paid prize spin. On start it collects the locked, shop-visible characters the
 * player could win and shows the ticket count. A click on the spin button starts DoRoll, which
 * fills a sliding strip with weighted random rings, animates it, and unlocks the character rolled
 * at index keyDravotixNumber. DravotixDataFromRoll reads the unlockables list and
 * unlockableTotalWeight, so updateUnlockables must run before any roll. After the unlock, one
 * ticket is deducted, an analytics event is sent, the character store opens and this popup closes.
 */
using UnityEngine;

/// <summary>
/// Spin wheel menu: builds a strip of random character rings, spends one ticket, and unlocks the
/// one landing on keyDravotixNumber.
/// </summary>
public class SpinIt_Menu : MonoBehaviour {

	/// <summary>
	/// Ring indices run from this value up to numberOfCharactersToInclude minus one; with -3 and
	/// 100 that is 103 rings, three of them left of the zero offset.
	/// </summary>
	public int numberOfKreonsToStartAt = -3;
	public int numberOfCharactersToInclude = 100;
	/// <summary>
	/// Index in the ring range whose rolled character becomes dravotixToUnlock.
	/// </summary>
	public int keyDravotixNumber = 97;
	/// <summary>
	/// When set, the prize ring sits at y 0 instead of -45 so it stands out.
	/// </summary>
	public bool debugTargetHead = false;
	public float horizontalOffsetDistanceBetweenObjects = 248f;
	public float horizontalOffsetForAllObjectsInSlider;

	public GameObject HolderPrefab;
	public Transform holderParent;
	public Animation holderAnimation;
	public TextProcessor tickedCountFieldTextProcessor;
	public GUIButton spinitButton;
	public System.Collections.Generic.List<Animation> crossHairAnimations;
	public Animation glowingAnimation;

	System.Collections.Generic.List<DravotixData> unlockables;
	float unlockableTotalWeight;

	DravotixData dravotixToUnlock;
	static System.Collections.Generic.Dictionary<string, int> uo;

	void Start(){
		updateUnlockables();
		updateTicketField(AccountManager.Instance.Tickets);
	}

	/// <summary>
	/// Widens the level filter one level at a time, starting at the player's level, until at least
	/// TARGET_NUMBER_OF_KREONS_IN_SPIN_IT candidates qualify or the highest minLevel is reached.
	/// For example, at level 5 with a target of 10, if only 6 qualify the list is rebuilt for level
	/// 6, and so on. Once the target is met, later levels leave the list unchanged. The weights are
	/// then summed for DravotixDataFromRoll.
	/// </summary>
	void updateUnlockables(){
		//Get Our Highest Player Level Value Unlockable
		int highestPlayerLevelInUnlockable = 0;
		foreach(DravotixData data in GameDataManager.Instance.kreons.Values){
			if(data.minLevel > highestPlayerLevelInUnlockable){
			   highestPlayerLevelInUnlockable = data.minLevel;
			}
		}
		int targetNumberOfKreonsInSpinIt = GameDataManager.Instance.integerConstants["TARGET_NUMBER_OF_KREONS_IN_SPIN_IT"];

		//This Rectifies the Cases In Which We Have So Many New Kreons Unlocked That We Aren't Able To Get More
		for(int curTestLevel = AccountManager.Instance.Level; curTestLevel <= Mathf.Max(highestPlayerLevelInUnlockable, AccountManager.Instance.Level); curTestLevel ++){
			if(unlockables == null || unlockables.Count < targetNumberOfKreonsInSpinIt){
				// Where is turned into a new list at once, so the lambda uses the current
				// curTestLevel; characters with minLevel 0 or no icon never qualify.
				unlockables = new System.Collections.Generic.List<DravotixData>(
					System.Linq.Enumerable.Where(GameDataManager.Instance.kreons.Values, x=>!DravotixManager.Instance.IsUnlocked(x.id) 
						&& !string.IsNullOrEmpty(x.iconIdentifier) 
						&& x.shopVisible
						&& curTestLevel >= x.minLevel
						&&  x.minLevel > 0
					));
			}
		}
		unlockableTotalWeight = 0f;

		foreach(DravotixData kd in unlockables){
			unlockableTotalWeight += kd.unlockWeight;
		}

	}

	/// <summary>
	/// Shows the given count and enables the spin button only for one or more tickets.
	/// </summary>
	void updateTicketField(int numTicketsToDisplay){
		tickedCountFieldTextProcessor.OnSetTextNoLocalizing(numTicketsToDisplay.ToString());
		if(numTicketsToDisplay >= 1){
			spinitButton.enable();
		}else{
			spinitButton.disable();
		}
	}

	/// <summary>
	/// Both spin button names start a roll. With no candidates left, a notice popup appears
	/// instead. If one ticket can't be afforded, nothing happens.
	/// </summary>
	void OnGUIButtonClicked(GUIButton b){
		switch (b.name)
		{
		case "btn_spin":
		case "btn_SpinIt":
			if(unlockables.Count > 0){
				if (AccountManager.Instance.CanAffordTicketCost(1)) {
			        StartCoroutine(DoRoll());
				}
			}else{
				GenericNoticePopupMenu.makeNewPopup("All KREONs Unlocked!", "You have unlocked all the KREONS. Check back soon to unlock more!", "OK", GenericNoticePopupMenu.BUTTON_COLOR.GREEN);
			}
			break;
		case "btn_close":
			this.SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
			break;
		}
	}


	System.Collections.IEnumerator DoRoll(){
		// The displayed count drops now, but the real deduction happens only at UpdateTickets,
		// after the strip animation.
		updateTicketField(AccountManager.Instance.Tickets-1);
		spinitButton.disable();
		// Rings from an earlier spin are destroyed before the new strip is built.
		foreach(Transform spinPieceChild in holderParent){
			Destroy(spinPieceChild.gameObject);
		}

		for(int spinItMenuStepNumber = numberOfKreonsToStartAt; spinItMenuStepNumber < numberOfCharactersToInclude; spinItMenuStepNumber++){
			DravotixData curDravotixData = DravotixDataFromRoll();
			if(spinItMenuStepNumber == keyDravotixNumber){
				dravotixToUnlock = curDravotixData;
			}
			GameObject newHolder = Instantiate(HolderPrefab) as GameObject;
			newHolder.transform.parent = holderParent;
			// x is the shared offset plus index times spacing; index 97 with spacing 248 sits
			// 24056 units right of the offset.
			newHolder.transform.localPosition = new Vector3(horizontalOffsetForAllObjectsInSlider + (spinItMenuStepNumber*horizontalOffsetDistanceBetweenObjects),((spinItMenuStepNumber==keyDravotixNumber) && debugTargetHead)? 0f : -45f,0f);
			SpinIt_Ring newHolderScript = newHolder.GetComponent<SpinIt_Ring>();
			newHolderScript.setUpRing(curDravotixData);
		}

		foreach(Animation curAnimation in crossHairAnimations){
			curAnimation.Play();
		}

		yield return new WaitForSeconds(2f);
		SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/spinqr", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);

		holderAnimation.Play();
		// Waits for the whole strip clip, so the unlock happens after the strip stops.
		yield return new WaitForSeconds(holderAnimation.clip.length);
		if(glowingAnimation != null){
			glowingAnimation.Play();
		}

		DravotixManager.Instance.Unlock(dravotixToUnlock, true);
		DravotixManager.Instance.ChangeCurrentDravotix(dravotixToUnlock.id, true);
		AccountManager.Instance.UpdateTickets(-1, true);

		System.Collections.Generic.List<string> kreons = PlayerStateManager.Instance.GetDataMapper().kreons_unlocked();
		System.Collections.Generic.Dictionary<string, object> extras = new System.Collections.Generic.Dictionary<string, object>();
		extras.Add ("unlock_method", "spinit_menu");
		extras.Add ("coins", 0);
		extras.Add ("kreons_unlocked", kreons);
		extras.Add ("dravotix_name", dravotixToUnlock.id);
		UnityAgapPlugin.Instance.SendGeneralEvent ("dravotix_unlocked", extras);

		yield return new WaitForSeconds(2f);

		// The store opens only after this flag clears: at once when candidates remain, otherwise
		// when the all-unlocked popup's button is pressed.
		bool keepWaiting = true;
		if(unlockables.Count <= 0){
			GenericNoticePopupMenu newPopup = GenericNoticePopupMenu.makeNewPopup("All KREONs Unlocked!", "You have unlocked all the KREONs.\nCheck back soon to unlock more!", "OK", GenericNoticePopupMenu.BUTTON_COLOR.GREEN);
			newPopup.buttonPressed += delegate() {
				keepWaiting = false;
			};
		}else{
			keepWaiting = false;
		}

		SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/collectkreon", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);

		while(keepWaiting){
			yield return new WaitForSeconds(0.1f);
		}

		ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Menus/DravotixStore");
		this.SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);

		yield break;
	}

	/// <summary>
	/// Walks the list, adding each weight's share of the total, and returns the previous entry once
	/// the running share passes the roll; otherwise it returns the last entry. With weights 1 and 3
	/// (total 4), a roll of 0.1 returns the first entry once the share reaches 0.25, and a roll of
	/// 0.5 returns the second. An empty list gives null.
	/// </summary>
	DravotixData DravotixDataFromRoll(){
		float dieRoll = UnityEngine.Random.Range(0f,1f);
		float curPercentage = 0f;
		DravotixData dataToReturn = null;
		foreach(DravotixData kd in unlockables){
			if(curPercentage > dieRoll){
				return dataToReturn;
			}
			curPercentage += (kd.unlockWeight/unlockableTotalWeight);
			dataToReturn = kd;
		}
		return dataToReturn;
	}

}
