using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Heads-up display for a fight: hearts and health bars for the player and a friend, secondary
/// weapon energy, the boss meter, target, enemy, time and crate counters, the fire, weapon swap and
/// consumable buttons, enemy quips, and screen-edge icons that follow targeted buildings, the boss
/// and bombs. A lost invasion shows the failure popup and returns the map to building mode.
/// </summary>
public class ShootingHUD : HUD
{
	public GameObject fireBtn;
	public WeaponSwapperComponent weaponSwapper;
	public Renderer secondaryWeaponIcon;
	public List<ConsumableButton> consumableButtons = new List<ConsumableButton>();
	public List<TextProcessor> consumableCountTexts = new List<TextProcessor>();

	// Each health bar stands for ten hearts, so a value of 1.2 fills the first bar and a fifth of
	// the second.
	public List<GameObject> healthHearts = new List<GameObject>();
	public List<GUIStatusBar> healthBars = new List<GUIStatusBar>();
	public GameObject friendHealthRoot;
	public List<GameObject> friendHealthHearts = new List<GameObject>();
	public List<GUIStatusBar> friendHealthBars = new List<GUIStatusBar>();
	public GUIStatusBar energyBar;

	public GameObject bossMeterRoot;
	public GUIStatusBar bossHealthMeter;
	public TextProcessor bossNameTextProcessor;

	public TextProcessor targetCountTextProcessor;
	public TextProcessor spawnCountTextProcessor;
	public TextProcessor timerTextTextProcessor;
	public TextProcessor cratesTextProcessor;
	public GUIStatusBar speedometer;

	public Transform radarRoot;
	public GameObject radarIconPrefab;
	public GameObject bossIconPrefab;
	public GameObject bombIndicatorPrefab;
	public GameObject quipBubblePrefab;
	public float quipDuration = 3f;
	// Icons stay within these local half-extents of radarRoot, i.e. on screen.
	public Vector2 radarExtents = new Vector2(450f, 280f);
	public float radarDepth = 100f;

	/// <summary>
	/// True while the fire button is held.
	/// </summary>
	public bool IsFiring { get; private set; }

	private int targetCount;
	private bool invasionFailed;

	protected override void Start()
	{
		base.Start();
		List<string> equipped = AccountManager.Instance.EquippedConsumables;
		for (int i = 0; i < consumableButtons.Count; i++)
		{
			string id = i < equipped.Count ? equipped[i] : null;
			consumableButtons[i].setCurrentItem(id);
			UpdateConsumableAmount(i, string.IsNullOrEmpty(id) ? 0 : AccountManager.Instance.GetCurrentCount(id));
		}
	}

	#region Player and friend
	public void OnHealthHeartsChange(int hearts)
	{
		showHearts(healthHearts, hearts);
	}

	public void OnHealthChange(float tensOfHearts)
	{
		fillBars(healthBars, tensOfHearts);
	}

	/// <summary>
	/// Pulses the heart where the player's health now ends.
	/// </summary>
	public void OnHealthHeartsPulse(int heart)
	{
		Animation pulse = healthHearts[heart].animation;
		if (pulse != null)
		{
			pulse.Play();
		}
	}

	/// <summary>
	/// The friend's display shows only while the friend has hearts; 0 is sent when it dies.
	/// </summary>
	public void OnFriendHealthHeartsChange(int hearts)
	{
		friendHealthRoot.SetActive(hearts > 0);
		showHearts(friendHealthHearts, hearts);
	}

	public void OnFriendHealthChange(float tensOfHearts)
	{
		fillBars(friendHealthBars, tensOfHearts);
	}

	public void OnEnergyChange(float energy)
	{
		energyBar.Value = Mathf.Clamp01(energy);
	}

	public void ActivateSpeedometer()
	{
		speedometer.gameObject.SetActive(true);
	}

	private static void showHearts(List<GameObject> hearts, int count)
	{
		for (int i = 0; i < hearts.Count; i++)
		{
			hearts[i].SetActive(i < count);
		}
	}

	private static void fillBars(List<GUIStatusBar> bars, float tensOfHearts)
	{
		for (int i = 0; i < bars.Count; i++)
		{
			bars[i].Value = Mathf.Clamp01(tensOfHearts - i);
		}
	}
	#endregion

	#region Weapons and consumables
	private void OnFirePressed()
	{
		IsFiring = true;
	}

	private void OnFireReleased()
	{
		IsFiring = false;
	}

	/// <summary>
	/// Sent up by the weapon swapper's button.
	/// </summary>
	private void OnSwapWeaponPressed()
	{
		PlayerCharacter.Instance.swapWeapon();
	}

	/// <summary>
	/// A button's place in consumableButtons is its slot in the equipped list.
	/// </summary>
	private void ConsumableButtonPressed(ConsumableButton button)
	{
		if (button.currentConsumable != null)
		{
			PlayerCharacter.Instance.useConsumable(consumableButtons.IndexOf(button));
		}
	}

	public void UpdateConsumableAmount(int slot, int count)
	{
		consumableButtons[slot].updateDisplay(count);
		consumableCountTexts[slot].OnSetTextNoLocalizing(count);
	}

	public void goToWeapon(WeaponStats.WEAPON_TYPE weaponType, bool primary)
	{
		weaponSwapper.goToWeapon(weaponType, primary);
	}

	public void HideFirstWeapon()
	{
		weaponSwapper.HideFirstWeapon();
	}

	public void HideSecondWeapon()
	{
		weaponSwapper.HideSecondWeapon();
	}

	public void ShowSecondWeapon()
	{
		weaponSwapper.ShowSecondWeapon();
	}

	public void SetSecondaryWeapon(string weaponId)
	{
		WeaponData weapon = GameDataManager.Instance.GetWeaponData(weaponId);
		secondaryWeaponIcon.material.mainTexture = ResourceManager.Instance.Load("Icons/Weapon/" + weapon.iconIdentifier, true) as Texture2D;
		weaponSwapper.ShowSecondWeapon();
	}
	#endregion

	#region Boss, counters and time
	private void OnBossSetup(string enemyId)
	{
		bossNameTextProcessor.OnSetText(GameDataManager.Instance.enemies[enemyId].displayName);
		OnBossHealthMeterChange(1f);
	}

	/// <summary>
	/// The meter shows while the boss has health left; the ratio can arrive negative on the
	/// killing blow.
	/// </summary>
	public void OnBossHealthMeterChange(float health)
	{
		bossMeterRoot.SetActive(health > 0f);
		bossHealthMeter.Value = Mathf.Clamp01(health);
	}

	private void OnEnemyKilled(bool wasMiniBoss)
	{
		if (wasMiniBoss)
		{
			bossMeterRoot.SetActive(false);
		}
	}

	/// <summary>
	/// Enemies on the map: +1 for each one that starts, -1 for each one killed.
	/// </summary>
	public void OnTargetChange(int change)
	{
		targetCount += change;
		targetCountTextProcessor.OnSetTextNoLocalizing(targetCount);
	}

	private void OnUpdateSpawnCount(int enemiesLeft)
	{
		spawnCountTextProcessor.OnSetTextNoLocalizing(enemiesLeft);
	}

	/// <summary>
	/// Shown as minutes and seconds, e.g. 75 as "1:15".
	/// </summary>
	private void OnUpdateTime(int secondsLeft)
	{
		timerTextTextProcessor.OnSetTextNoLocalizing(string.Format("{0}:{1:00}", secondsLeft / 60, secondsLeft % 60));
	}

	private void OnCratesCollected(int crates)
	{
		cratesTextProcessor.OnSetTextNoLocalizing(crates + "/" + GameDataManager.Instance.integerConstants["CRATES_FOR_SURVIVAL_MISSION"]);
	}
	#endregion

	#region Screen-edge icons and quips
	public void makeNewRadarIconForEnemyTarget(EnemyTarget target)
	{
		StartCoroutine(followTarget(ComplexGuiUtilities.createGameObjectFromResources(radarIconPrefab), target.transform, target, -1f));
	}

	private void OnBossTrackingChanged(Transform boss)
	{
		StartCoroutine(followTarget(ComplexGuiUtilities.createGameObjectFromResources(bossIconPrefab), boss, null, -1f));
	}

	public void StartBombIndicator(Transform bomb)
	{
		StartCoroutine(followTarget(ComplexGuiUtilities.createGameObjectFromResources(bombIndicatorPrefab), bomb, null, -1f));
	}

	/// <summary>
	/// Says one of the quip's lines for this enemy, or else for its enemy type, in a bubble over
	/// the speaker for quipDuration seconds.
	/// </summary>
	private void OnPlayEnemyQuip(QuipData quip)
	{
		Dictionary<string, List<EnemyQuipData>> quips;
		List<EnemyQuipData> lines = null;
		if (GameDataManager.Instance.enemyQuipsByEnemyId.TryGetValue(quip.quipId, out quips))
		{
			quips.TryGetValue(quip.senderData.id, out lines);
		}
		if (lines == null && quip.senderData.enemyType != null && GameDataManager.Instance.enemyQuipsByEnemyType.TryGetValue(quip.quipId, out quips))
		{
			quips.TryGetValue(quip.senderData.enemyType, out lines);
		}
		if (lines == null)
		{
			return;
		}
		GameObject bubble = ComplexGuiUtilities.createGameObjectFromResources(quipBubblePrefab);
		bubble.transform.Find("text_contents").GetComponent<TextProcessor>().OnSetText(lines.getRandomElement().text);
		StartCoroutine(followTarget(bubble, quip.trackableSource, null, quipDuration));
	}

	/// <summary>
	/// Keeps the icon over the target's place on screen, clamped to the screen's edge, until the
	/// target is gone, stops being a current target, or the lifetime (when not negative) runs out.
	/// </summary>
	private IEnumerator followTarget(GameObject icon, Transform target, EnemyTarget enemyTarget, float lifetime)
	{
		icon.transform.parent = radarRoot;
		icon.transform.localRotation = Quaternion.identity;
		float endTime = lifetime < 0f ? float.MaxValue : Time.time + lifetime;
		while (target != null && (enemyTarget == null || enemyTarget.isACurrentTarget) && Time.time < endTime)
		{
			icon.transform.position = ComplexGuiUtilities.WorldPointFromOtherCamera(hudCamera, radarDepth, MapManager.Instance.mainCamera, target.position);
			Vector3 local = icon.transform.localPosition;
			local.x = Mathf.Clamp(local.x, -radarExtents.x, radarExtents.x);
			local.y = Mathf.Clamp(local.y, -radarExtents.y, radarExtents.y);
			icon.transform.localPosition = local;
			yield return null;
		}
		Destroy(icon);
	}
	#endregion

	#region Tutorials, pause and the end of the fight
	/// <summary>
	/// Senders trigger a step only while it is unseen. The step is marked seen, so it comes once,
	/// and the TutorialData sequence named after it (e.g. "PLAYER_DAMAGE_TUTORIAL") is shown when
	/// the table has one.
	/// </summary>
	private void OnTutorialTriggered(TutorialManager.TUTORIAL_STEPS step)
	{
		TutorialManager.Instance.setSeenTutorial(step, true);
		if (GameDataManager.Instance.tutorialData.ContainsKey(step.ToString()))
		{
			TutorialManager.Instance.showTutorialSequence(step.ToString(), "ShootingHud");
		}
	}

	/// <summary>
	/// RegimentRunner starts this when the tutorial's first fight is won: the first-time tutorial is
	/// complete, and the building, store and FTUE steps that follow check for it.
	/// </summary>
	private IEnumerator finalWait()
	{
		TutorialManager.Instance.setSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE, true);
		yield break;
	}

	private void OnGUIButtonClicked(GUIButton b)
	{
		if (b.name == "btn_pause")
		{
			Transform references = transform.Find("MidM");
			Instantiate(ResourceManager.Instance.Load("Prefabs/Menus/PauseMenu", true), references.position + 100f * Vector3.forward, references.rotation);
		}
	}

	private void OnInvasionFailed(string invasionId)
	{
		showFailure(invasionId, false);
	}

	private void InvasionFailedEvent(string invasionId)
	{
		showFailure(invasionId, false);
	}

	private void LevelFailedEvent(string missionId)
	{
		showFailure(missionId, true);
	}

	/// <summary>
	/// Only the first loss of a fight is shown. The popup counts the damaged buildings before the
	/// map goes back to building mode and repairs them, as after a victory.
	/// </summary>
	private void showFailure(string id, bool isMission)
	{
		if (invasionFailed)
		{
			return;
		}
		invasionFailed = true;
		IsFiring = false;
		FailurePopup popup = ComplexGuiUtilities.createGameObjectAndGetComponent<FailurePopup>("Prefabs/Popups/popup_failure");
		if (isMission)
		{
			popup.SetMissionDetails(id);
		}
		else
		{
			popup.SetInvasionDetails(id);
		}
		MapManager.Instance.OnSwitchMode(MapMode.Building);
	}

	private void OnHUDOut()
	{
		Destroy(gameObject);
	}
	#endregion
}
