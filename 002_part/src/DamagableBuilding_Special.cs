/// <summary>
/// The district's main building: it tracks gold earned by the district's healthy buildings, shows a
/// collectable coin icon over it and applies earn-rate and capacity upgrades. StartUp prepares the
/// district's saved PaymentCollectionState and starts calculatePayout, which adds earnings since
/// the last check, caps them and, above a threshold, calls displayCoinIcon. displayCoinIcon either
/// starts updateIcon, which keeps the icon over ClickableArea, or creates it after a delay.
/// onCollect plays coin particles and removes the icon. Upgrades change the counters that
/// ConstructKey combines into the upgradeCosts lookup keys.
/// </summary>
public class DamagableBuilding_Special : DamagableBuilding
{
	public System.DateTime lastCollected;
	public float timeSinceLastCollected;
	public string textTimeLastCollected;
	public float cashPerSecond;
	/// <summary>
	/// Copied from the saved payout on every calculatePayout tick; with maxPayout it gives the fill
	/// ratio that playCoinParticle uses.
	/// </summary>
	public double lastPayout;
	public double maxPayout;
	public string displayName;
	private UnityEngine.GameObject currentSelectionHighlight;
	public UnityEngine.GameObject coinIcon;
	/// <summary>
	/// True while an icon is being positioned or is waiting to spawn; it blocks a second updateIcon
	/// or delayedIcon, and onCollect clears it to stop updateIcon's loop.
	/// </summary>
	public bool updatingIcon;
	public PayoutScriptClickable ClickableArea;
	public UnityEngine.ParticleSystem upgradeFx;

	public DamagableBuilding_Special()
	{
	}

	protected void Awake()
	{
	}

	protected override void Start()
	{
		// Looked up under the parent before base.Start runs, so ClickableArea is set before any
		// base start-up code runs.
		ClickableArea = transform.parent.GetComponentInChildren<PayoutScriptClickable>();
		base.Start();
		// District data is keyed by the map's object name, so health and display name come from
		// the district currently loaded.
		DistrictData district = GameDataManager.Instance.districts[MapManager.Instance.name];
		data.currentHealth = district.districtMainBuildingHealth;
		data.startingHealth = district.districtMainBuildingHealth;
		displayName = district.mainBuildingName;
		cashPerSecond = 0.5f;
		maxPayout = 1000d;
		updatingIcon = false;
	}

	protected override void BecomeTarget()
	{
		// Repairs run before the target state changes, so the building is restored whether or not
		// it becomes a target.
		CompleteBuildingRepairs();
		// It becomes a real target only while the player has not yet seen the tutorial-complete
		// step.
		if (TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
		{
			base.BecomeTarget();
		}
	}

	protected override void BecomeNotATarget()
	{
		CompleteBuildingRepairs();
		base.BecomeNotATarget();
	}

	public void StartUp()
	{
		string districtName = MapManager.Instance.name;
		// The first visit to a district creates its collection record with lastCollectionAt at
		// zero.
		if (!PlayerStateManager.Instance.Data.lastCollectionTime.ContainsKey(districtName))
		{
			PlayerStateManager.Instance.Data.lastCollectionTime.Add(districtName, new PaymentCollectionState());
			PlayerStateManager.Instance.Data.lastCollectionTime[districtName].lastCollectionAt = 0d;
		}
		PaymentCollectionState state = PlayerStateManager.Instance.Data.lastCollectionTime[districtName];
		// A lastCheck of zero means earnings were never timed, so timing starts now in server
		// seconds since the Unix epoch, and no payout is backdated.
		if (state.lastCheck == 0d)
		{
			state.lastCheck = (WebRequestManager.Instance.ServerTime - ComplexGuiUtilities.unixEpoc).TotalSeconds;
			state.payout = 0d;
		}
		if (state.earnKey == null || state.capKey == null)
		{
			ConstructKey();
		}
		// Started by name so that Stop can end it with StopCoroutine using the same string.
		StartCoroutine("calculatePayout");
	}

	public void Stop()
	{
		updatingIcon = false;
		StopCoroutine("calculatePayout");
		removeSelectionHighlight();
	}

	private System.Collections.IEnumerator calculatePayout()
	{
		// The loop ends once the map switches to shooting mode, and StartUp must be called again
		// to restart it.
		while (MapManager.Instance.CurrentMapMode != MapMode.Shooting)
		{
			PaymentCollectionState state = PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name];
			float updateTime = 1f;
			// The tick interval uses last tick's building count, and the hourly rate is divided by
			// 3600. Example: 10 buildings at 360 per hour earn 1 per second, so the next tick is 1
			// second away; at 36 per hour it is 10 seconds away. With no earnings the interval
			// stays at 1 second.
			float earnPerSecond = state.lastBuildingCount * (GameDataManager.Instance.upgradeCosts[state.earnKey].earnRatePerHealthyBuilding / 3600f);
			if (earnPerSecond > 0f)
			{
				updateTime = 1f / earnPerSecond;
			}
			state.lastBuildingCount = MapManager.Instance.buildingCount;
			double currentCheck = (WebRequestManager.Instance.ServerTime - ComplexGuiUtilities.unixEpoc).TotalSeconds;
			double currentDif = currentCheck - state.lastCheck;
			// Earnings are the elapsed server seconds times the per-second rate. Example: 120
			// seconds with 10 buildings at 360 per hour adds 120, then the cap tier's maxCapacity
			// clamps it.
			state.payout += currentDif * (state.lastBuildingCount * (GameDataManager.Instance.upgradeCosts[state.earnKey].earnRatePerHealthyBuilding / 3600f));
			if (state.payout > GameDataManager.Instance.upgradeCosts[state.capKey].maxCapacity)
			{
				state.payout = GameDataManager.Instance.upgradeCosts[state.capKey].maxCapacity;
			}
			state.lastCheck = currentCheck;
			// The icon appears only when the fill ratio exceeds the configured
			// COIN_ICON_DISPLAY_THRESHOLD constant.
			if (state.payout / GameDataManager.Instance.upgradeCosts[state.capKey].maxCapacity > GameDataManager.Instance.floatConstants["COIN_ICON_DISPLAY_THRESHOLD"])
			{
				displayCoinIcon();
			}
			lastPayout = state.payout;
			maxPayout = GameDataManager.Instance.upgradeCosts[state.capKey].maxCapacity;
			yield return new UnityEngine.WaitForSeconds(updateTime);
		}
	}

	private void displayCoinIcon()
	{
		if (coinIcon != null && !updatingIcon)
		{
			StartCoroutine("updateIcon");
		}
		else if (coinIcon == null && !updatingIcon)
		{
			updatingIcon = true;
			StartCoroutine(delayedIcon());
		}
	}

	private System.Collections.IEnumerator delayedIcon()
	{
		UnityEngine.Debug.Log("Icon spawn DELAYED");
		yield return new UnityEngine.WaitForSeconds(5f);
		// After 5 seconds an icon is created under the HUD only if none exists yet or onCollect
		// has cleared updatingIcon in the meantime.
		if (coinIcon == null || !updatingIcon)
		{
			coinIcon = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Buttons/btn_LocationGold");
			coinIcon.transform.parent = HUD.Instance.transform;
			coinIcon.transform.localPosition = UnityEngine.Vector3.zero;
			coinIcon.transform.localEulerAngles = UnityEngine.Vector3.zero;
			updatingIcon = true;
			StartCoroutine("updateIcon");
		}
	}

	public void onCollect(int ammount)
	{
		updatingIcon = false;
		// A disabled button marks a collect that is already playing out, so repeat calls do
		// nothing.
		if (coinIcon != null && !coinIcon.GetComponent<GUIButton>().isDisabled())
		{
			StartCoroutine(playCoinParticle());
			PaymentButtonManager buttonManager = coinIcon.GetComponent<PaymentButtonManager>();
			buttonManager.coinAdd.SetActive(true);
			buttonManager.coinAddText.OnSetTextNoLocalizing(ammount);
			coinIcon.GetComponent<GUIButton>().disable();
			// Destruction waits for the value PlayAnimationForwards returns for the exit
			// animation, leaving time for the particles started above.
			UnityEngine.Object.Destroy(coinIcon, ComplexGuiUtilities.PlayAnimationForwards(coinIcon.gameObject.GetComponent<PaymentButtonManager>().coinTabAnim, "coin_tab_exit"));
		}
	}

	public System.Collections.IEnumerator playCoinParticle()
	{
		// The payout fill ratio picks two particle bursts sent 0.1 seconds apart. Example: 300 of
		// 1000 gives 0.3, so 5 are emitted and then 10.
		double particleMod = lastPayout / maxPayout;
		int low = 0;
		int high = 0;
		if (particleMod >= 0d && particleMod <= 0.1)
		{
			low = 2;
			high = 4;
		}
		if (particleMod >= 0.11 && particleMod <= 0.5)
		{
			low = 5;
			high = 10;
		}
		if (particleMod >= 0.51 && particleMod <= 0.7)
		{
			low = 10;
			high = 20;
		}
		if (particleMod >= 0.71 && particleMod <= 1d)
		{
			low = 20;
			high = 40;
		}
		UnityEngine.Debug.Log("PARTICLE MOD : " + particleMod);
		UnityEngine.Debug.Log("LOW : " + low + "HIGH : " + high);
		coinIcon.GetComponent<PaymentButtonManager>().coinFX.Emit(low);
		yield return new UnityEngine.WaitForSeconds(0.1f);
		coinIcon.GetComponent<PaymentButtonManager>().coinFX.Emit(high);
	}

	private System.Collections.IEnumerator updateIcon()
	{
		UnityEngine.Camera mainCam = UnityEngine.GameObject.Find("Main Camera").GetComponent<UnityEngine.Camera>();
		while (updatingIcon && MapManager.Instance.CurrentMapMode == MapMode.Overview)
		{
			UnityEngine.Vector3 areaPosition = ClickableArea.gameObject.transform.position;
			// Each frame the icon follows a point 90 units above and 40 units back in z from the
			// clickable area, mapped from the main camera into the HUD camera's space.
			coinIcon.transform.position = ComplexGuiUtilities.WorldPointFromOtherCamera(HUD.Instance.hudCamera, 150f, mainCam, new UnityEngine.Vector3(areaPosition.x, areaPosition.y + 90f, areaPosition.z - 40f));
			yield return new UnityEngine.WaitForEndOfFrame();
		}
		yield return new UnityEngine.WaitForEndOfFrame();
	}

	private void OnMissionEnded()
	{
		// A mission end restores full health and the healthy state and saves it. Then every child
		// object is destroyed unless its name contains "zape".
		data.currentHealth = data.startingHealth;
		data.currentBuildingState = BuildingState.HEALTHY;
		OnChangeState();
		UpdateSaveData();
		foreach (UnityEngine.Transform child in transform)
		{
			if (!child.name.Contains("zape"))
			{
				UnityEngine.Object.Destroy(child.gameObject);
			}
		}
	}

	private void ConstructKey()
	{
		PaymentCollectionState state = PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name];
		// A map name outside these six leaves state.id as it was.
		switch (MapManager.Instance.name)
		{
			case "bankDistrict":
				state.id = "district1_upgrade";
				break;
			case "policeDistrict":
				state.id = "district2_upgrade";
				break;
			case "fireDistrict":
				state.id = "district3_upgrade";
				break;
			case "dockDistrict":
				state.id = "district4_upgrade";
				break;
			case "towerDistrict":
				state.id = "district5_upgrade";
				break;
			case "mansionDistrict":
				state.id = "district6_upgrade";
				break;
		}
		// Each key is the district id followed by the upgrade counter. Example: district1_upgrade
		// with earnUpgrade 2 gives district1_upgrade2.
		state.earnKey = state.id + state.earnUpgrade;
		UnityEngine.Debug.Log("The Key is now " + state.earnKey);
		state.capKey = state.id + state.capUpgrade;
		UnityEngine.Debug.Log("The Key is now " + state.capKey);
	}

	public void upgradeCapacity()
	{
		// The keys are rebuilt right after the counter changes, so the next calculatePayout tick
		// reads the new tier's values.
		PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].capUpgrade++;
		ConstructKey();
		PlayerStateManager.Instance.Save();
		upgradeFx.Play();
	}

	public void upgradeEarnRate()
	{
		PlayerStateManager.Instance.Data.lastCollectionTime[MapManager.Instance.name].earnUpgrade++;
		ConstructKey();
		PlayerStateManager.Instance.Save();
	}

	public void removeSelectionHighlight()
	{
		if (currentSelectionHighlight != null)
		{
			UnityEngine.Object.Destroy(currentSelectionHighlight);
		}
	}

	public void addSelectionHighlight()
	{
		// Only one highlight is created at a time, and only when a clickable area was found.
		if (currentSelectionHighlight == null && ClickableArea)
		{
			currentSelectionHighlight = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Buildings/selectionBox_building");
			currentSelectionHighlight.transform.parent = ClickableArea.gameObject.transform;
			currentSelectionHighlight.transform.localPosition = UnityEngine.Vector3.zero;
			currentSelectionHighlight.transform.localEulerAngles = UnityEngine.Vector3.zero;
		}
	}
}
