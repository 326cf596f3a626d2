using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Fighting an invasion from a district: the pre-battle popup, the fight, the victory and failure popups, the mission
// that a won fight completes, the retry, boat fights at the docks, a boss fight with a friend's reinforcement, a defend
// story won on its target.
// Physics is a stand-in: where the game waits for a collision, the test sends the trigger the collision would.
public class InvasionTests
{
	// A player past the first-time tutorial, as the operator sets one up on the server: a reset that skips it. With tables,
	// the server serves the tables so edited.
	internal static Device Veteran(System.Func<string, string, string> tables = null)
	{
		Device device = new Device();
		if (tables != null) Device.ServeTables(device.Server, tables);
		device.Queue(Device.SkipTutorial);
		device.Boot();
		Assert.True(device.RunUntil(() => TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE)));
		return device;
	}

	// The same phone started again, once the operator has queued a change to its account.
	internal static Device Restart(Device before, string name, int value)
	{
		before.Quit();
		Assert.True(before.RunUntil(() => !EngineLoop.RequestsPending, 5f));
		string queue = before.Queue("[{\"name\":\"" + name + "\",\"value\":" + value + ",\"operation\":\"SET\"}]");
		Device device = new Device(before).Boot();
		Assert.True(device.RunUntil(() => !File.Exists(queue)));
		return device;
	}

	// Into a district as the game enters one (Scenes.InDistrict, for a device already booted); its MapManager points at
	// the shooting HUD prefab.
	internal static void EnterDistrict(Device device, string district, System.Action<MapManager> build = null)
	{
		Assert.True(device.RunUntil(() => Application.loadedLevelName == "cityView"));
		string level = GameDataManager.Instance.districts[district].sceneName;
		Scenes.Holds(level, () => Scenes.District(district, map =>
		{
			map.gameHUD = Scenes.Load("ShootingHUD");
			if (build != null) build(map);
		}));
		SceneManager.Instance.OnLoadScene(level);
		Assert.True(device.RunUntil(() => MapManager.Instance != null && MapManager.Instance.name == district
			&& HUD.Instance != null && HUD.Instance is MapCustomizationHud && HUD.Instance.gameObject.activeInHierarchy));
	}

	// A popup that has come in.
	internal static T Shown<T>(Device device) where T : Component
	{
		Assert.True(device.RunUntil(() => Object.FindObjectOfType(typeof(T)) != null));
		device.Run(0.5f);
		return (T)Object.FindObjectOfType(typeof(T));
	}

	// The pre-battle popup's start, and the fight until the invasion's first enemies are out.
	internal static Zombie[] Fight(Device device)
	{
		Shown<PreBattlePopup>(device).startBattleButton.SendMessage("OnButtonClicked");
		Assert.True(device.RunUntil(() => MapManager.Shooting && Enemies().Length > 0));
		device.Run(2f);
		return Enemies();
	}

	internal static Zombie[] Enemies()
	{
		return RegimentRunner.Instance.spawnRoot.GetComponentsInChildren<Zombie>();
	}

	// An enemy's hit, as Zombie.OnTryAttack sends it.
	static void Hit(GameObject target, Zombie enemy, float damage)
	{
		target.SendMessage("OnTakeDamage", new DamageEvent(DamageEvent.DamageSourceType.ENEMY_NORMAL, enemy.enemyData.id, damage, enemy.gameObject, enemy.transform.position));
	}

	// A finger on a shooting HUD's button (its fire button unless named), which its camera sees.
	static void Touch(ShootingHUD hud, TouchPhase phase, Component button = null)
	{
		Vector3 at = hud.hudCamera.WorldToScreenPoint(button != null ? button.transform.position : hud.fireBtn.transform.position);
		Input.touches = new[] { new UnityEngine.Touch { fingerId = 1, position = new Vector2(at.x, at.y), phase = phase } };
	}

	[Fact]
	public void AStoryInvasionWonCreditsItsFightThenCompletesItsMission()
	{
		// The police district's story fight lasts 65 s.
		using (Device device = Veteran((name, text) => text.Replace("inv_police_story_02a,SURVIVAL,policeDistrict,20,False,,90,", "inv_police_story_02a,SURVIVAL,policeDistrict,20,False,,65,")))
		{
			EnterDistrict(device, "policeDistrict");
			// The operator's jump unlocked the police district: entering shows it first.
			Tap(Shown<UnlocksMenu>(device), "btn_continue");
			string mission = MissionManager.Instance.getCurrentStoryMission();
			MissionState state = MissionManager.Instance.getMissionState(mission);
			string unlocked = GameDataManager.Instance.districtUnlockEvents[mission][0];
			Assert.False(MissionManager.Instance.isZoneUnlocked(unlocked));
			AccountManager account = AccountManager.Instance;
			int coins = account.Coins, bricks = account.Bricks, tokens = account.Tokens, xp = account.Experience;

			// The story list's play button starts the story invasion; the pre-battle popup shows the kreon and the items.
			Tap(StoryItem(device), "btn_play");
			PreBattlePopup popup = Shown<PreBattlePopup>(device);
			Assert.Equal(DravotixManager.Instance.GetCurrentDravotixData().displayName, popup.currentDravotixName.Text);
			Assert.Equal(AccountManager.Instance.EquippedConsumables, popup.consumableButtons.Select(b => b.currentConsumable.id));
			Fight(device);

			// The fire button held, the player's gun fires; its darts land on one enemy after another until the kills leave
			// pickups (coins, bricks, tokens by the enemies' loot), which the player walks over.
			ShootingHUD hud = (ShootingHUD)HUD.Instance;
			Touch(hud, TouchPhase.Began);
			device.Run(1f / 30f);
			Touch(hud, TouchPhase.Stationary);
			HashSet<Bullet> landed = new HashSet<Bullet>();
			RewardPickup[] drops = new RewardPickup[0];
			int killed = 0;
			for (; drops.Length == 0; killed++)
			{
				Zombie enemy = Enemies().First();
				Assert.True(device.RunUntil(() =>
				{
					foreach (Bullet dart in Object.FindObjectsOfType(typeof(Bullet)))
						if (enemy != null && landed.Add(dart)) dart.SendMessage("OnTriggerEnter", enemy.collider);
					return enemy == null;
				}, 60f));
				device.Run(0.1f);
				drops = Object.FindObjectsOfType(typeof(RewardPickup)).Where(r => r is RewardCoins || r is RewardBrick || r is RewardToken).Cast<RewardPickup>().ToArray();
			}
			Input.touches = new UnityEngine.Touch[0];
			Assert.Equal(killed, RegimentRunner.Instance.enemiesKilledDuringInvasion);
			foreach (RewardPickup drop in drops)
				drop.SendMessage("OnTriggerEnter", PlayerCharacter.Instance.collider);
			RegimentRunner fight = RegimentRunner.Instance;
			Assert.True(fight.coinsGainedDuringInvasion + fight.bricksGainedDuringInvasion + fight.tokensGainedDuringInvasion > 0);
			Assert.Equal(coins + fight.coinsGainedDuringInvasion, AccountManager.Instance.Coins);
			Assert.Equal(bricks + fight.bricksGainedDuringInvasion, AccountManager.Instance.Bricks);
			coins = AccountManager.Instance.Coins;

			// The invasion runs out its time with the player standing: it is won. While the player escapes, the mission's
			// complete popup shows its rewards, not paid yet; one popup, though the operator's reset set the missions anew.
			MissionCompleteDisplay complete = Shown<MissionCompleteDisplay>(device);
			Assert.Single(Object.FindObjectsOfType(typeof(MissionCompleteDisplay)));
			Assert.Equal(GameDataManager.Instance.missions[mission].description, complete.displayTitle.Text);
			Assert.Equal(state.getRewardAmount("COINS").ToString(), complete.coinField.Text);
			Assert.Equal(state.getRewardAmount("XP").ToString(), complete.xpField.Text);
			Assert.Equal(coins, AccountManager.Instance.Coins);

			// The victory comes in and credits the tokens with those picked up; once the mission's popup closes its rewards
			// are paid, the next story mission is dealt and the district that the mission unlocks opens.
			VictoryPopup victory = Shown<VictoryPopup>(device);
			Assert.Equal(GameDataManager.Instance.invasions[state.getMissionObjective().invasionId].finishDescription, victory.newspaperTitle.Text);
			Assert.Equal(tokens + fight.tokensGainedDuringInvasion, AccountManager.Instance.Tokens);
			Assert.True(AccountManager.Instance.Tokens > tokens);
			Assert.True(device.RunUntil(() => complete == null && MissionManager.Instance.hasCompletedMission(mission)));
			Assert.Equal(coins + state.getRewardAmount("COINS"), AccountManager.Instance.Coins);
			Assert.Equal(xp + state.getRewardAmount("XP"), AccountManager.Instance.Experience);
			Assert.Equal(GameDataManager.Instance.missions[mission].nextMission, MissionManager.Instance.getCurrentStoryMission());
			Assert.True(MissionManager.Instance.isZoneUnlocked(unlocked));
			xp = AccountManager.Instance.Experience;

			// The victory's finish credits the experience it counted up, and shows the district unlocked.
			device.Run(10f);
			WinLoseIncrement results = victory.GetComponent<WinLoseIncrement>();
			Assert.Equal(killed.ToString(), results.enemiesKilledBoxTextProcessor.Text);
			Assert.Equal(" 1:05", results.timeTakenText.Text);
			victory.finishBtn.SendMessage("OnButtonClicked");
			Assert.Equal(xp + int.Parse(results.xpGainedTextProcessor.Text), AccountManager.Instance.Experience);
			Assert.True(AccountManager.Instance.Experience > xp);
			UnlocksMenu unlocks = Shown<UnlocksMenu>(device);
			Assert.Equal(new[] { GameDataManager.Instance.districts[unlocked].displayName }, unlocks.GetComponentsInChildren<StuffUnlocked>().Select(u => u.itemName.Text));

			// The fight's score counts its seconds and kills, and is kept in the save.
			ScoreManager score = ScoreManager.Instance;
			Assert.InRange(score.totalSeconds, 1f, GameDataManager.Instance.invasions[state.getMissionObjective().invasionId].duration);
			Assert.Equal(100000f / score.totalSeconds + 10 * killed, score.totalScore, 2f);
			float best = score.totalScore;
			Assert.Equal(best, PlayerStateManager.Instance.Data.stageScores[mission]);
			device.Quit();
			Assert.True(device.RunUntil(() => device.AnalyticsEvents().Contains("defence_ended")));

			// Started again, the game loads that save: the same player, the story moved on.
			int level = AccountManager.Instance.Level;
			coins = AccountManager.Instance.Coins;
			using (Device again = new Device(device).Boot())
			{
				Assert.Equal(level, AccountManager.Instance.Level);
				Assert.Equal(coins, AccountManager.Instance.Coins);
				Assert.Equal(GameDataManager.Instance.missions[mission].nextMission, MissionManager.Instance.getCurrentStoryMission());
				Assert.Equal(best, PlayerStateManager.Instance.Data.stageScores[mission]);
			}
		}
	}

	static void Tap(Component view, string button)
	{
		view.transform.Find(button).SendMessage("OnButtonClicked");
	}

	// The build HUD's story button, and its list's item for the current story mission (by its objective's text).
	internal static StorySelectItem StoryItem(Device device)
	{
		((MapCustomizationHud)HUD.Instance).storyStartButton.SendMessage("OnButtonClicked");
		StorySelectPopup list = Shown<StorySelectPopup>(device);
		device.Run(0.5f);
		string objective = GameDataManager.Instance.objectives[MissionManager.Instance.getCurrentStoryMissionData().objective][0].description;
		return list.GetComponentsInChildren<StorySelectItem>().Single(i => i.descriptionText.Text == objective);
	}

	[Fact]
	public void ABossInvasionFoughtWithAReinforcementAndTheBatIsWonWhenItsBossIsKilledAndNotBefore()
	{
		using (Device veteran = Veteran())
		using (Device device = Restart(veteran, "MISSION", 2))
		{
			// Billy Bandit's invasion from the story list: his preview shows, then the fight starts with him in it.
			EnterDistrict(device, "bankDistrict");
			Tap(StoryItem(device), "btn_play");
			Assert.True(Stories(device, () => Object.FindObjectOfType(typeof(PreBattlePopup)) != null));
			// A friend's reinforcement is taken before the start.
			PreBattlePopup preBattle = Shown<PreBattlePopup>(device);
			preBattle.useFriendButton.SendMessage("OnButtonClicked");
			Assert.True(device.RunUntil(() => AccountManager.Instance.IsReinforcementIncoming));
			preBattle.startBattleButton.SendMessage("OnButtonClicked");
			Zombie boss = null;
			Assert.True(device.RunUntil(() => MapManager.Shooting && (boss = Enemies().FirstOrDefault(e => e.isSpecial)) != null));
			device.Run(5f);
			Assert.False(RegimentRunner.Instance.startedEnding);

			// The reinforcement came down beside the player's spawn point, used up; it follows the player, its health shows,
			// and it fires at the boss in its sight.
			PlayerCharacter player = PlayerCharacter.Instance;
			ShootingHUD hud = (ShootingHUD)HUD.Instance;
			FollowerCharacter friend = FollowerCharacter.Instance;
			Assert.Equal(60f, Vector3.Distance(MapManager.Instance.playerSpawnPoint.position, friend.transform.position), 1);
			Assert.False(AccountManager.Instance.IsReinforcementIncoming);
			Assert.Same(player.transform, friend.GetComponent<SeekDynamic>().target);
			Assert.True(hud.friendHealthRoot.activeSelf);
			friend.GetComponentInChildren<RotateToTargetOrMovement>().SendMessage("OnTriggerEnter", boss.collider);
			Assert.True(device.RunUntil(() => Object.FindObjectOfType(typeof(Bullet)) != null));

			// The bat, as its pickup hands it over, swings while the fire button is held.
			player.SetSecondaryWeapon("kr_bat", 40f);
			Touch(hud, TouchPhase.Began);
			device.Run(1f / 30f);
			Touch(hud, TouchPhase.Stationary);
			Assert.True(device.RunUntil(() => player.overridingAnimation.IsPlaying("player_melee_slash")));
			Input.touches = new UnityEngine.Touch[0];

			// The boss killed, the invasion is won.
			Assert.True(boss != null && !RegimentRunner.Instance.startedEnding);
			boss.SendMessage("OnTakeDamage", new DamageEvent(DamageEvent.DamageSourceType.PLAYER_WEAPON, "kr_bat", 10000f, player.gameObject, player.transform.position));
			Assert.True(Stories(device, () => Object.FindObjectOfType(typeof(VictoryPopup)) != null));
		}
	}

	// Waits, closing each story popup (the boss's, the mission's) by its button as it comes.
	internal static bool Stories(Device device, System.Func<bool> until)
	{
		return device.RunUntil(() =>
		{
			Tutorial story = (Tutorial)Object.FindObjectOfType(typeof(Tutorial));
			if (story != null) story.GetComponentInChildren<GUIButton>().SendMessage("OnButtonClicked");
			return until();
		});
	}

	[Fact]
	public void AFinishedFightAsksForARatingAtLevelSixButNotAtSeven()
	{
		using (Device veteran = Veteran())
		using (Device six = Restart(veteran, "LEVEL", 6))
		{
			Assert.Equal(1, LostFightAsks(six));
			using (Device seven = Restart(six, "LEVEL", 7))
			{
				Assert.Equal(0, LostFightAsks(seven));
				// Each finish reported the fight's end.
				seven.Quit();
				Assert.True(seven.RunUntil(() => seven.AnalyticsEvents().Count(e => e == "defence_ended") == 2));
			}
		}
	}

	// A story fight lost and finished, on a game started again: its mission is still the one to play. Returns the review
	// prompts the phone was asked to show.
	static int LostFightAsks(Device device)
	{
		EnterDistrict(device, "policeDistrict");
		string mission = MissionManager.Instance.getCurrentStoryMission();
		int prompts = EtceteraAndroid.ReviewPrompts.Count;
		MapManager.Instance.StartStoryInvasion();
		Lose(device, Fight(device)[0]);
		Assert.Equal(mission, MissionManager.Instance.getCurrentStoryMission());
		return EtceteraAndroid.ReviewPrompts.Count - prompts;
	}

	// A fight lost at once (the enemy's hit takes the player's last health), and its failure popup finished.
	internal static void Lose(Device device, Zombie enemy)
	{
		Hit(PlayerCharacter.Instance.gameObject, enemy, PlayerCharacter.Instance.healthPoints);
		Tap(Shown<FailurePopup>(device), "btn_Finish");
		Assert.True(device.RunUntil(() => HUD.Instance is MapCustomizationHud && !PopupManager.Instance.HasPopups()));
	}

	[Fact]
	public void ARetryIsFreeOnceThenChargesTheCostItShowsAndIsRefusedWithoutTheBricks()
	{
		using (Device veteran = Veteran())
		using (Device device = Restart(veteran, "BRICKS", 7))
		{
			EnterDistrict(device, "bankDistrict", map => Scenes.Plot(map, "plot_01", Building.BUILDING_TYPE.DEFENSE_BUILDING));
			// A vault on the plot, as the buy button hands it over.
			Scenes.Plot("plot_01").installBuilding(GameDataManager.Instance.GetInstallableData("bldg_vault"), true, true);
			int cost = GameDataManager.Instance.integerConstants["RETRY_BRICKS_COST"];
			Assert.InRange(cost, 3, 7);

			// The generic invasion, from the build HUD's start button; the first retry shows no cost and takes none.
			HUD.Instance.transform.Find("btn_startbattle").SendMessage("OnButtonClicked");
			RetryPopup retry = LostWithTheVaultDamaged(device, Fight(device), "0");
			Assert.False(retry.retryAmount.gameObject.activeSelf);
			retry.transform.Find("YesButton").SendMessage("OnButtonClicked");
			Assert.Equal(7, AccountManager.Instance.Bricks);
			Assert.True(device.RunUntil(() => MapManager.Shooting && Enemies().Length > 0));
			// The map as the invasion found it: the vault stands again.
			Assert.Equal(BuildingState.HEALTHY, Vault().data.currentBuildingState);

			// After a retry, one costs what it shows.
			retry = LostWithTheVaultDamaged(device, Enemies(), cost.ToString());
			Assert.Equal(cost.ToString(), retry.retryAmount.Text);
			retry.transform.Find("YesButton").SendMessage("OnButtonClicked");
			Assert.Equal(7 - cost, AccountManager.Instance.Bricks);
			Assert.True(device.RunUntil(() => MapManager.Shooting && Enemies().Length > 0));

			// Without the bricks the cost shows as unaffordable and the retry is refused.
			retry = LostWithTheVaultDamaged(device, Enemies(), cost.ToString());
			Assert.Same(retry.cantAffordMaterial, retry.retryAmount.renderer.material);
			retry.transform.Find("YesButton").SendMessage("OnButtonClicked");
			device.Run(1f);
			Assert.Equal(7 - cost, AccountManager.Instance.Bricks);
			Assert.False(MapManager.Shooting);

			// What was charged is what is reported, once the closing game has sent its events.
			device.Quit();
			Assert.True(device.RunUntil(() => RetryCostsReported(device).Length == 2));
			Assert.Equal(new[] { 0, -cost }, RetryCostsReported(device));
		}
	}

	static int[] RetryCostsReported(Device device)
	{
		string log = Path.Combine(device.Server.DataFolder, "analytics.log");
		return !File.Exists(log) ? new int[0] : File.ReadAllLines(log).Where(l => l.Contains(" defence_retry "))
			.Select(l => (int)JsonNode.Parse(l.Substring(l.IndexOf('{')))["retry_cost"]).ToArray();
	}

	static DamagableBuilding Vault()
	{
		return Scenes.Plot("plot_01").currentBuilding.GetComponentInChildren<DamagableBuilding>();
	}

	// A fight lost with the vault damaged: the failure popup shows the retry's cost and asks whether to retry.
	static RetryPopup LostWithTheVaultDamaged(Device device, Zombie[] enemies, string shownCost)
	{
		Hit(Vault().gameObject, enemies[0], Vault().data.currentHealth / 2f);
		Assert.NotEqual(BuildingState.HEALTHY, Vault().data.currentBuildingState);
		Hit(PlayerCharacter.Instance.gameObject, enemies[0], PlayerCharacter.Instance.healthPoints);
		FailurePopup failure = null;
		Assert.True(device.RunUntil(() => (failure = (FailurePopup)Object.FindObjectOfType(typeof(FailurePopup))) != null && failure.upCostText.Text != ""));
		Assert.Equal(shownCost, failure.upCostText.Text);
		return Shown<RetryPopup>(device);
	}

	[Fact]
	public void AnInvasionsFirstEnemiesAreItsRegimentsEncounterEachFromItsViewOnBoatsAtTheDocks()
	{
		using (Device veteran = Veteran())
		{
			EnterDistrict(veteran, "bankDistrict");
			GameDataManager data = GameDataManager.Instance;
			InvasionData invasion = InvasionManager.Instance.getCurrentInvasionForDistrict("bankDistrict").getInvasionData();
			HUD.Instance.transform.Find("btn_startbattle").SendMessage("OnButtonClicked");
			Fight(veteran);
			// The initial regiment has come and gone; no swarm yet.
			Assert.True(veteran.RunUntil(() => RegimentRunner.Instance.currentRegiments.Count == 0));
			Assert.Empty(RegimentRunner.Instance.currentSwarms);
			// Far from every spawn line, no spawn point is found.
			Assert.Empty(RegimentRunner.Instance.GetValidSpawnPoints(1, new Vector3(1e6f, 0f, 1e6f), 50f, 300f));

			RegSwarmData regiment = data.regSwarms[invasion.initialRegiments[0]].Single();
			IEnumerable<string> members = data.otherEncounters[regiment.encounterId].SelectMany(e => data.enemyGroups[e.enemyGroupId].enemyIds);
			Zombie[] enemies = Enemies();
			Assert.InRange(enemies.Length, regiment.minCount, regiment.maxCount);
			Assert.InRange(enemies.Select(e => e.enemyData.id).Distinct().Count(), 1, regiment.maxEnemyIDs);
			foreach (Zombie enemy in enemies)
			{
				Assert.Contains(enemy.enemyData.id, members);
				Assert.Equal(Path.GetFileName(enemy.enemyData.prefabLocation) + "(Clone)", enemy.name);
			}

			// Once the operator has moved the story on to the docks' mission, their district's invasion is fought on the
			// water (its scene's map uses boats): the enemies come on boats, and the player's boat holds only its water
			// cannon. An enemy's hit sinks it and the fight is lost.
			using (Device device = Restart(veteran, "MISSION", 8))
			{
				EnterDistrict(device, "dockDistrict", map => map.useBoats = true);
				HUD.Instance.transform.Find("btn_startbattle").SendMessage("OnButtonClicked");
				Zombie[] boats = Fight(device);
				Assert.All(boats, b => Assert.True(b.isBoat && b.GetComponent<EnemyBoat>() != null));
				PlayerCharacter player = PlayerCharacter.Instance;
				Assert.NotNull(player.GetComponent<PlayerBoat>());
				Assert.Equal("boat_wpn_p_water_cannon", player.secondaryWeapon.id);
				Assert.Equal(WeaponStats.WEAPON_TYPE.SECONDARY, player.currentlySelectedWeapon);
				Hit(player.gameObject, boats[0], player.healthPoints);
				Assert.Equal(GameDataManager.Instance.invasions["inv_dock_survive"].failedDescription, Shown<FailurePopup>(device).newspaperTitle.Text);
			}
		}
	}

	[Fact]
	public void AStarPowerPickedUpInAFightKeepsThePlayerFromHarmForItsTimeAndACoinMagnetRunsForItsOwn()
	{
		// The tables served drop only the power-ups of the fight's supply drops, one or two seconds apart.
		using (Device device = Veteran(DroppingOnly("ITEM")))
		{
			EnterDistrict(device, "bankDistrict");
			HUD.Instance.transform.Find("btn_startbattle").SendMessage("OnButtonClicked");
			Zombie enemy = Fight(device)[0];
			PlayerCharacter player = PlayerCharacter.Instance;
			float health = player.healthPoints;

			// A Star Power picked up: its effect shows and no hit harms the player for its 10 s, then it goes.
			PickUp(device, "starPower");
			Assert.True(player.isStarPower && player.starPowerEffect.enableEmission);
			device.Run(9.5f);
			Hit(player.gameObject, enemy, 10f);
			Assert.Equal(health, player.healthPoints);
			device.Run(1f);
			Assert.False(player.isStarPower || player.starPowerEffect.enableEmission);
			Hit(player.gameObject, enemy, 10f);
			Assert.Equal(health - 10f, player.healthPoints);

			// A Coin Magnet picked up: its magnet runs for its 15 s.
			PickUp(device, "coinMagnet");
			Assert.True(player.isCoinMagnet && player.magnetEffect.enableEmission);
			device.Run(14.5f);
			Assert.True(player.isCoinMagnet);
			device.Run(1f);
			Assert.False(player.isCoinMagnet || player.magnetEffect.enableEmission);
		}
	}

	// With one item taken off (as the store's equip toggle does), the pre-battle popup shows its slot empty and the fight
	// starts. A weapon of the fight's supply drops, walked over, is taken up as the second weapon: the swap button turns to
	// it. Its tap turns back to the first weapon.
	[Fact]
	public void AFightWithOneItemEquippedStartsAndAWeaponPickedUpInItIsSwappedToAndBack()
	{
		using (Device device = Veteran(DroppingOnly("WEAPONS")))
		{
			AccountManager.Instance.UnequipConsumable(AccountManager.Instance.EquippedConsumables[0]);
			EnterDistrict(device, "bankDistrict");
			HUD.Instance.transform.Find("btn_startbattle").SendMessage("OnButtonClicked");
			PreBattlePopup popup = Shown<PreBattlePopup>(device);
			Assert.Equal(AccountManager.Instance.EquippedConsumables[0], popup.consumableButtons[0].currentConsumable.id);
			Assert.Null(popup.consumableButtons[1].currentConsumable);
			Fight(device);
			ShootingHUD hud = (ShootingHUD)HUD.Instance;
			RewardWeapon drop = null;
			Assert.True(device.RunUntil(() => (drop = (RewardWeapon)Object.FindObjectOfType(typeof(RewardWeapon))) != null));
			device.Run(2f);
			drop.SendMessage("OnTriggerEnter", PlayerCharacter.Instance.collider);
			Assert.Equal(WeaponStats.WEAPON_TYPE.SECONDARY, PlayerCharacter.Instance.currentlySelectedWeapon);
			Animation button = hud.weaponSwapper.animation;
			device.Run(0.1f);
			Assert.True(button.isPlaying);
			device.Run(1f);

			Touch(hud, TouchPhase.Began, hud.weaponSwapper);
			device.Run(0.05f);
			Input.touches = new UnityEngine.Touch[0];
			Assert.Equal(WeaponStats.WEAPON_TYPE.PRIMARY, PlayerCharacter.Instance.currentlySelectedWeapon);
			Assert.True(button.isPlaying);
		}
	}

	// Tables whose fights' supply drops are only of the given supply type, one or two seconds apart.
	static System.Func<string, string, string> DroppingOnly(string supplyType)
	{
		return (name, text) => name != "Droppables.csv" ? text : Regex.Replace(text, @"^globalDrops,(\w+),.*\n",
			m => m.Groups[1].Value == supplyType ? m.Value.Replace(",15,30", ",1,2") : "", RegexOptions.Multiline);
	}

	// The next power-up of the supply drops, walked over by the player once its crate has let it down (2 s).
	static void PickUp(Device device, string effect)
	{
		Object[] before = Object.FindObjectsOfType(typeof(RewardStatusEffect));
		RewardStatusEffect pickup = null;
		Assert.True(device.RunUntil(() => (pickup = Object.FindObjectsOfType(typeof(RewardStatusEffect)).Cast<RewardStatusEffect>().FirstOrDefault(p => p.effectName == effect && !before.Contains(p))) != null));
		device.Run(2f);
		pickup.SendMessage("OnTriggerEnter", PlayerCharacter.Instance.collider);
	}

	[Fact]
	public void OnceTheBanksStoryIsWonTheFirstInvasionIsTheForcedSurviveThenADefendOfTheSupplyDepotWhoseSaleRollsItAgain()
	{
		using (Device veteran = Veteran())
		{
			// Saved as an app version older than the first-invasion steps saves, which the next start adds as unseen.
			List<bool> steps = PlayerStateManager.Instance.Data.tutorial_states;
			steps.RemoveRange((int)TutorialManager.TUTORIAL_STEPS.DONE_FIRST_SURVIVE_INVASION, steps.Count - (int)TutorialManager.TUTORIAL_STEPS.DONE_FIRST_SURVIVE_INVASION);
			PlayerStateManager.Instance.Save();
			veteran.Run(PlayerStateManager.Instance.saveGracePeriod + 0.5f);
			using (Device device = Restart(veteran, "COINS", 1000))
			{
				// The bank's story is won (the operator's reset moved the player past it): its first invasion is the survive,
				// forced.
				EnterDistrict(device, "bankDistrict", map => Scenes.Plot(map, "plot_02", Building.BUILDING_TYPE.SUPPLY_BUILDING));
				Assert.Equal("inv_bank_survive", InvasionManager.Instance.getCurrentInvasionForDistrict("bankDistrict").invasionId);
				Assert.True(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.DONE_FIRST_SURVIVE_INVASION));

				// A supply depot built and finished with bricks; the survive won, the next is a defend of the depot's plot,
				// whose cone shows; fought there.
				BuildMenuTests.Buy(device, BuildMenuTests.Menu(device, "plot_02"), "bldg_supplyDepot");
				TutorialTests.FinishNow(device, BuildMenuTests.Context.finishBuildButton);
				HUD.Instance.transform.Find("btn_startbattle").SendMessage("OnButtonClicked");
				Fight(device);
				Shown<VictoryPopup>(device).finishBtn.SendMessage("OnButtonClicked");
				GameObject cone = Scenes.Plot("plot_02").transform.Find("Invasion_cone").gameObject;
				Assert.True(device.RunUntil(() => cone.activeSelf));
				InvasionState defend = InvasionManager.Instance.getCurrentInvasionForDistrict("bankDistrict");
				Assert.Equal(new[] { "inv_bank_defend", "plot_02" }, new[] { defend.invasionId, defend.selectedPlot });
				HUD.Instance.transform.Find("btn_startbattle").SendMessage("OnButtonClicked");
				Lose(device, Fight(device)[0]);

				// The depot sold, the next entry rolls the invasion again: the plot is no target.
				Scenes.Plot("plot_02").SendMessage("OnButtonClicked");
				BuildMenuTests.Context.removeButton.SendMessage("OnButtonClicked");
				Shown<YesNoPopupMenuScript>(device).transform.Find("YesButton").SendMessage("OnButtonClicked");
				HUD.Instance.transform.Find("btn_cityView").SendMessage("OnButtonClicked");
				Assert.True(device.RunUntil(() => Application.loadedLevelName == "cityView"));
				SceneManager.Instance.OnLoadScene(GameDataManager.Instance.districts["bankDistrict"].sceneName);
				Assert.True(device.RunUntil(() => HUD.Instance is MapCustomizationHud && InvasionManager.Instance.getCurrentInvasionForDistrict("bankDistrict") != defend));
				Assert.Equal("inv_bank_survive", InvasionManager.Instance.getCurrentInvasionForDistrict("bankDistrict").invasionId);
				Assert.False(Scenes.Plot("plot_02").transform.Find("Invasion_cone").gameObject.activeSelf);
			}
		}
	}

	// The bank's defend story, won on its target plot once its enemies are beaten: it has no clock, yet the victory shows
	// the time it took, its score counts those seconds, and the next start reads the save back.
	[Fact]
	public void ADefendStoryWonOnItsTargetShowsItsTimeAndItsSaveIsReadAtTheNextStart()
	{
		using (Device veteran = Veteran())
		using (Device device = Restart(veteran, "MISSION", 5))
		{
			EnterDistrict(device, "bankDistrict", map => Scenes.Plot(map, "plot_02", Building.BUILDING_TYPE.SUPPLY_BUILDING));
			BuildMenuTests.Buy(device, BuildMenuTests.Menu(device, "plot_02"), "bldg_supplyDepot");
			TutorialTests.FinishNow(device, BuildMenuTests.Context.finishBuildButton);
			string mission = MissionManager.Instance.getCurrentStoryMission();
			Tap(StoryItem(device), "btn_play");
			PreBattlePopup preBattle = Shown<PreBattlePopup>(device);
			Assert.Equal("plot_02", MapManager.Instance.targetedPlot.name);
			float start = Time.time;
			VictoryPopup victory = TutorialTests.Beat(device, preBattle, Stories);
			float seconds = ScoreManager.Instance.totalSeconds;
			Assert.InRange(seconds, 1f, Time.time - start);
			device.Run(10f);
			Assert.Equal(string.Format(" {0}:{1:00}", (int)seconds / 60, (int)seconds % 60), victory.GetComponent<WinLoseIncrement>().timeTakenText.Text);
			float best = PlayerStateManager.Instance.Data.stageScores[mission];
			Assert.Equal(100000f / seconds + 10 * ScoreManager.Instance.totalEnemies, best, 2f);
			victory.finishBtn.SendMessage("OnButtonClicked");
			Assert.True(device.RunUntil(() => MissionManager.Instance.hasCompletedMission(mission)));
			int level = AccountManager.Instance.Level, coins = AccountManager.Instance.Coins;
			device.Quit();
			Assert.True(device.RunUntil(() => !EngineLoop.RequestsPending));

			// Started again on the same folder, then on a fresh one: the same player, the story moved on.
			System.Action kept = () =>
			{
				Assert.Equal(level, AccountManager.Instance.Level);
				Assert.Equal(coins, AccountManager.Instance.Coins);
				Assert.Equal(GameDataManager.Instance.missions[mission].nextMission, MissionManager.Instance.getCurrentStoryMission());
				Assert.Equal(best, PlayerStateManager.Instance.Data.stageScores[mission]);
			};
			Device again = new Device(device).Boot();
			kept();
			again.Quit();
			Assert.True(again.RunUntil(() => !EngineLoop.RequestsPending));
			using (new Device(device.Server).Boot()) kept();
		}
	}
}
