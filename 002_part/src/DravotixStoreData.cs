using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Dravotix store data.  This is a child 
/// class of StoreData, it allows for 
/// overriding of virtual store methods.
/// </summary>
public class DravotixStoreData : StoreData
{
	public const string HEALTH = "health";
	public const string SPEED = "speed";
	public const string POWER = "power";
	public const string FIRE_RATE = "fireRate";

	public string displayName;
	public string localizationKey;
	public string description;
	public int health;
	public int speed;
	public int energy;
	public int power;
	public int fireRate;

	[AGAP.AGAPDataAttribute]
	public int unlockCoins;
	[AGAP.AGAPDataAttribute]
	public int unlockBricks;

	public DravotixStoreData() 
	{
	}

	/// <summary>
	/// Copies only the listed fields; speed, fireRate and the unlock fields are handled here.
	/// </summary>
	public DravotixStoreData(DravotixStoreData d) : base(d)
	{
		displayName = d.displayName;
		localizationKey = d.localizationKey;
		description = d.description;
		health = d.health;
		energy = d.energy;
		power = d.power;
		speed = d.speed;
		fireRate = d.fireRate;
		unlockCoins = d.unlockCoins;
		unlockBricks = d.unlockBricks;
		iconIdentifier = d.iconIdentifier;
	}

	public int UnlockPrice 
	{
		get
		{
			if (isUnlockPriceInCoins)
			{
				return unlockCoins;
			}
			else
			{
				return unlockBricks;
			}
			
		}
	}
	
	/// <summary>
	/// Coins win whenever unlockCoins is above zero; otherwise the price falls back to bricks, even
	/// if bricks is also zero.
	/// </summary>
	public bool isUnlockPriceInCoins {
		get {
			if(unlockCoins > 0) {
				return true;
			} else {
				return false;
			}
		}
	}

	// dravotix
	public override GameObject CreateItemCard(UnityEngine.Object resource) 
	{ 
		// The resource prefab must carry a DravotixStoreItem component, otherwise GetComponent
		// returns null and Initialize throws.
		DravotixStoreItem script = ComplexGuiUtilities.createGameObjectFromResources(resource).GetComponent<DravotixStoreItem>();
		script.Initialize(this);
		return script.gameObject;
	}
	
	// dravotix
	public override string Prefab { get { return "Prefabs/Menus/Store/store_item_standard"; } }

	/// <summary>
	/// Default store item can always be unlocked and shown; subclasses override to restrict.
	/// </summary>
	public virtual bool CanUnlock() { 
		return true;
	}

	public virtual bool ShowUnlock() { 
		return true;
	}

	/// <summary>
	/// An item is usable only once DravotixManager reports its id as unlocked; activeDravotix is not
	/// consulted here.
	/// </summary>
	public virtual bool CanUse(string activeDravotix) { 
		return DravotixManager.Instance.IsUnlocked(id);
	}
	
	public virtual void Preview(PlayerConfig p) 
	{ 
	}

	// dravotix
	public virtual void Apply(DravotixManager m) 
	{ 
		m.UpdateBuild(this, true);
	}

	/// <summary>
	/// Certain characters stay locked until their district zone is unlocked; matching is by exact
	/// displayName, so renaming a character drops its gate.
	/// </summary>
	public bool Unlockable() {
		if(displayName == "Ian A Allen" && !MissionManager.Instance.isZoneUnlocked("policeDistrict"))
			return false;

		if(displayName == "Johnny Smoke" && !MissionManager.Instance.isZoneUnlocked("fireDistrict"))
			return false;

		if(displayName == "Ray Manta" && !MissionManager.Instance.isZoneUnlocked("dockDistrict"))
			return false;

		if(displayName == "TN Teeter" && !MissionManager.Instance.isZoneUnlocked("towerDistrict"))
			return false;

		return true;
	}

	public virtual int GetEnergy { get { return energy; } }

	public virtual void Apply(DravotixBuild b) { }

	// dravotix
	public virtual Texture2D getMyIcon() {
		return null;
	}

	public override Dictionary<string, string> getAllTranslationFields() {
		Dictionary<string, string> list = base.getAllTranslationFields();
		list.Add(getLocationBase() + "displayName",               displayName);
		list.Add(getLocationBase() + "description",               description);
		return list;
	}
}
