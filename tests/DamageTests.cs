using UnityEngine;
using Xunit;

// The side rules of a hit (DamageEvent), through the game's receivers of OnTakeDamage and the shots that send them.
public class DamageTests
{
	static DamageEvent Hit(DamageEvent.DamageSourceType type, float damage, string source)
	{
		GameObject from = new GameObject(source);
		return new DamageEvent(type, source, damage, from, from.transform.position);
	}

	// The few objects of a fight that a hit reaches: the district's MapManager (its own start-up, which builds the
	// district, is not part of a hit), the RegimentRunner with the invasion, the ScoreManager that counts its seconds,
	// and the fight's HUD with its boss meter.
	internal static ShootingHUD Fight(Device device, string invasionId)
	{
		Assert.True(device.RunUntil(() => Application.loadedLevelName == "cityView"));
		InvasionData invasion = GameDataManager.Instance.invasions[invasionId];
		MapManager map = new GameObject(invasion.districtId).AddComponent<MapManager>();
		map.enabled = false;
		map.currentInvasion = new InvasionState(invasionId);
		new GameObject("RegimentRunner").AddComponent<RegimentRunner>().currentInvasion = invasion;
		new GameObject("ScoreManager").AddComponent<ScoreManager>();
		ShootingHUD hud = new GameObject("ShootingHUD").AddComponent<ShootingHUD>();
		hud.superItemsMount = new GameObject("superItemsMount").transform;
		hud.bossMeterRoot = new GameObject("bossMeter");
		GameObject meter = new GameObject("bossHealthMeter");
		meter.AddComponent<MeshRenderer>();
		hud.bossHealthMeter = meter.AddComponent<GUIStatusBar>();
		hud.targetCountTextProcessor = Text("targetCount");
		hud.timerTextTextProcessor = Text("timerText");
		return hud;
	}

	static TextProcessor Text(string name)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<TextMesh>();
		return go.AddComponent<TextProcessor>();
	}

	// An enemy as its prefab holds it: the model under the root, the collider and the seeker.
	static GameObject Enemy(string name)
	{
		GameObject enemy = new GameObject(name);
		new GameObject("model").transform.parent = enemy.transform;
		enemy.AddComponent<SphereCollider>();
		enemy.AddComponent<NavMeshAgent>();
		enemy.AddComponent<SeekDynamic>();
		return enemy;
	}

	static PlayerCharacter Player()
	{
		GameObject player = new GameObject("PlayerCharacter");
		player.tag = "Player";
		player.AddComponent<SphereCollider>();
		return player.AddComponent<PlayerCharacter>();
	}

	// A shot of the given weapon, fired as ProjectileWeapon fires it, lands on the target's collider.
	static void Shoot(WeaponStats weapon, GameObject shooter, Collider target)
	{
		GameObject bullet = new GameObject("bullet");
		bullet.AddComponent<Rigidbody>();
		bullet.AddComponent<Bullet>();
		bullet.SendMessage("Init", weapon.GetProjectileData(DamageEvent.DamageSourceType.PLAYER_WEAPON, shooter, shooter.name, weapon.id));
		bullet.SendMessage("OnTriggerEnter", target);
	}

	[Fact]
	public void TheEnemysShotsHurtThePlayerAndThePlayersOwnDoNot()
	{
		using (Device device = new Device().Boot())
		{
			PlayerCharacter player = Player();
			WeaponStats dartGun = GameDataManager.Instance.weapons["kr_dartGun"].ToWeaponStats();
			// An enemy's gun is made unfriendly as a ranged enemy arms itself.
			WeaponStats enemyGun = GameDataManager.Instance.weapons["wpn_p_pistol_enemy"].ToWeaponStats();
			enemyGun.isFriendly = false;
			Assert.True(dartGun.damage > 0f && enemyGun.damage > 0f);

			Shoot(dartGun, player.gameObject, player.collider);
			Assert.Equal(100f, player.healthPoints);

			Shoot(enemyGun, new GameObject("enemy_gunman"), player.collider);
			Assert.Equal(100f - enemyGun.damage, player.healthPoints);
		}
	}

	[Fact]
	public void AnEnergyDrinkRefillsHalfOfAnEmptySecondWeapon()
	{
		using (Device device = new Device().Boot())
		{
			PlayerCharacter player = Player();
			player.secondaryWeapon = new WeaponStats { maxEnergy = 100f, energy = 0f };
			player.OnGiveEnergyPercent(GameDataManager.Instance.items["item_energyDrink"].amount);
			Assert.Equal(50f, player.secondaryWeapon.energy, 3);
		}
	}

	[Fact]
	public void ABossZombiesMeterFollowsOnlyThePlayersSide()
	{
		using (Device device = new Device().Boot())
		{
			ShootingHUD hud = Fight(device, "inv_bank_story_billy");
			EnemyData billy = GameDataManager.Instance.enemies["enemy_billy_bandit"];
			GameObject boss = Enemy(billy.id);
			boss.AddComponent<Zombie>();
			boss.SendMessage("Initialize", billy);
			device.Run(1f / 30f);
			// A new account is at level 1, where an enemy's health is as the table gives it.
			float health = billy.health, turretShare = GameDataManager.Instance.floatConstants["BOSS_TURRET_DAMAGE_MULTIPLIER"];

			boss.SendMessage("OnTakeDamage", Hit(DamageEvent.DamageSourceType.PLAYER_WEAPON, 30f, "PlayerCharacter"));
			Assert.Equal((health - 30f) / health, hud.bossHealthMeter.Value, 3);

			// An enemy's hit hurts the boss too, but only the player's side shows on the meter.
			boss.SendMessage("OnTakeDamage", Hit(DamageEvent.DamageSourceType.ENEMY_NORMAL, 30f, "enemy_brute"));
			Assert.Equal((health - 30f) / health, hud.bossHealthMeter.Value, 3);

			// A turret is the player's side, at the turret share for a story boss; it is not the player's own damage,
			// so it does not count toward the flight (30% of health).
			boss.SendMessage("OnTakeDamage", Hit(DamageEvent.DamageSourceType.PLAYER_TURRET, 60f, "Turret"));
			Assert.Equal((health - 60f - 60f * turretShare) / health, hud.bossHealthMeter.Value, 3);
			Assert.DoesNotContain("miniBossFlee", boss.GetComponent<StatusStacker>().GetActiveStatusEffects());
		}
	}

	[Fact]
	public void AnEnemyKilledBeforeItsCorpseIsMadeIsRemoved()
	{
		using (Device device = new Device().Boot())
		{
			Fight(device, "inv_bank_story_billy");
			EnemyData thug = GameDataManager.Instance.enemies["enemy_thug"];
			GameObject enemy = Enemy(thug.id);
			enemy.AddComponent<Zombie>().Initialize(thug, false, false);
			// One frame in, before the corpse's staged spawn 0.1 s after the start.
			device.Run(1f / 30f);
			enemy.SendMessage("OnTakeDamage", Hit(DamageEvent.DamageSourceType.PLAYER_WEAPON, thug.health * 10f, "PlayerCharacter"));
			device.Run(1f / 30f);
			Assert.True(enemy == null);
		}
	}

	[Fact]
	public void ABossTakesTurretHitsAtTheTurretShare()
	{
		using (Device device = new Device().Boot())
		{
			ShootingHUD hud = Fight(device, "inv_tower_boss");
			InvasionData invasion = GameDataManager.Instance.invasions["inv_tower_boss"];
			GameObject model = Enemy(invasion.bossEnemy).transform.GetChild(0).gameObject;
			model.AddComponent<Animation>().clips = new[] { new AnimationClip { name = "ZombieAttack", length = 1f } };
			BossEnemy boss = model.transform.parent.gameObject.AddComponent<BossEnemy>();
			boss.Initialize(GameDataManager.Instance.enemies[invasion.bossEnemy], invasion.bossNextTargetRadius, invasion.bossTimer);
			device.Run(1f / 30f);
			// The player stands out of reach of the boss's special attacks.
			Player().transform.position = new Vector3(1000f, 0f, 0f);
			float health = boss.maxHealthPoints, turretShare = GameDataManager.Instance.floatConstants["BOSS_TURRET_DAMAGE_MULTIPLIER"];

			boss.SendMessage("OnTakeDamage", Hit(DamageEvent.DamageSourceType.PLAYER_TURRET, 100f, "Turret"));
			Assert.Equal(health - 100f * turretShare, boss.healthPoints, 3);
			boss.SendMessage("OnTakeDamage", Hit(DamageEvent.DamageSourceType.PLAYER_WEAPON, 100f, "PlayerCharacter"));
			Assert.Equal(health - 100f * turretShare - 100f, boss.healthPoints, 3);
			Assert.Equal(boss.healthPoints / health, hud.bossHealthMeter.Value, 3);
		}
	}
}
