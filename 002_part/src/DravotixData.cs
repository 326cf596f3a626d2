/*
 * A playable character's store entry. It previews and equips itself by id and reports its health
 * as its energy. It builds boat motor parameters from game constants scaled by its speed, and
 * looks up its icon, default hat and default suit in shared game data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DravotixData : DravotixStoreData
{
	public float unlockWeight;
    public string modelIdentifier;
	public string bodyTexture;
	public string headTexture;
	public string hatPrefab;
	public string primaryWeapon;
	public string unlockEvent;
	public string unlockDescription;
	public float visibilityWeight;

	public DravotixData() 
	{
	}
	
	/// <summary>
	/// Characters are listed in the store under the Dravotix store type with their own card prefab.
	/// </summary>
	public override StoreType Type { get { return StoreType.Dravotix; } }
	// dravotix
	public override string Prefab { get { return "Prefabs/Menus/Store/store_item_dravotix"; } }

	public override void Preview(PlayerConfig p)
	{
		// Only the character id is pushed to the preview config; the texture and prefab fields
		// here play no part.
		p.SetCharacter(id);
	}
	
	public override void Apply(DravotixManager m)
	{
		// The manager switches the current character before base.Apply updates the build from this
		// entry.
		m.ChangeCurrentDravotix(id, true);
		base.Apply(m);
	}

	public override void Apply(DravotixBuild b)
	{
		b.character_id = id;
	}
	
	public override int GetEnergy { get { return health; } }

	public MotorParameters GetBoatMotorParameters()
	{
		// Mass and drag are fixed constants; only the speed term varies, interpolated from the
		// constant at this character's speed stat.
		return new MotorParameters(GameDataManager.Instance.floatConstants["PLAYER_BOAT_MASS"],
		                           GameDataManager.Instance.GetLinearInterpolationForConstant("PLAYER_BOAT_SPEED", speed),
		                           GameDataManager.Instance.floatConstants["PLAYER_BOAT_DRAG"], false);
	}

	// dravotix
	public override Texture2D getMyIcon() {
		return ResourceManager.Instance.Load("Icons/Dravotix/" + iconIdentifier, true) as Texture2D;
	}

	public HatData getDefaultHat() {
		// The dictionary indexer throws KeyNotFoundException when no hat is registered for this
		// id; the same holds for suits below.
		return GameDataManager.Instance.hatsByOwner[this.id];
	}

	// dravotix
	public SuitData getDefaultSuit() {
		return GameDataManager.Instance.suitsByOwner[this.id];
	}

	public override Dictionary<string, string> getAllTranslationFields() {
		Dictionary<string, string> list = base.getAllTranslationFields();
		// Dictionary.Add throws if the base class already added this key.
		list.Add(getLocationBase() + "unlockDescription",         unlockDescription);
		return list;
	}
}
