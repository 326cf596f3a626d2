/*
 * Dresses a character object from build data. Suit and head textures go onto the listed renderers,
 * and a hat prefab is mounted under hatMountPoint. Weapons go to a PlayerCharacter component when
 * one is attached; without one, they are spawned as a prefab on weaponMount. ConfigureDravotix
 * first applies the character's defaults through SetCharacter, then lets the build override suit,
 * hat and weapon. Awake must run before these calls so that the component and the mount are
 * cached.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerConfig : MonoBehaviour
{
	GameObject currentGun;
	public Transform weaponMount;
    public List<Renderer> bodyRenderers;
    public List<Renderer> headRenderers;

    public Transform hatMountPoint;

	private PlayerCharacter playerCharacter;
	
	void Awake()
	{
		playerCharacter = GetComponent<PlayerCharacter>();
		
		if(weaponMount == null)
		{
			// When no mount is assigned in the inspector, this searches all descendants for one
			// named mount_gun.
			weaponMount = ComplexGuiUtilities.FindRecursively(transform, "mount_gun");
        }
    }
    
	public void ConfigureDravotix(DravotixBuild b)
	{
		SetCharacter(b.character_id);
        SetSuit(b.suit_id);
        // The hat is replaced only when the build names one; otherwise the character's default hat
        // from SetCharacter stays.
        if (b.hat_id != null && b.hat_id != string.Empty)
            SetHat(b.hat_id);
        
        if (playerCharacter != null )
		{
			playerCharacter.SetSecondaryWeapon(b.weapon_id);
		}
		else if ( !string.IsNullOrEmpty( b.weapon_id ) )
		{
			SetWeapon(GameDataManager.Instance.weapons[b.weapon_id].prefab);
        }
    }
    
	public void SetSuit(string suitId)
	{
		if(suitId == string.Empty) { return; }
        
        Texture2D loadedAsset = ResourceManager.Instance.Load("Textures/Dravotix_Body/" + suitId, true) as Texture2D;
        foreach (Renderer r in bodyRenderers) {
            r.material.mainTexture = loadedAsset;
        }
    }
    
	public void SetHat(string hatId)
	{
        // Every existing hat under the mount is cleared first, so an empty or null id leaves the
        // mount bare.
        foreach (Transform t in hatMountPoint)
        {
            Destroy(t.gameObject);
        }

        if (hatId == null || hatId == string.Empty)
            return;

        GameObject gameObject = ComplexGuiUtilities.createMountedGameObjectFromResources("Prefabs/Dravotix_Hat/" + hatId, hatMountPoint);
        if (gameObject != null)
        {
            gameObject.transform.localScale = Vector3.one;
        }
    }
    
	public void SetHead(string headId)
	{
        Texture2D loadedAsset = ResourceManager.Instance.Load("Textures/Dravotix_Head/" + headId, true) as Texture2D;
        foreach (Renderer r in headRenderers) {
            r.material.mainTexture = loadedAsset;
        }
    }
    
	public void SetCharacter(string characterId)
	{
		DravotixData data = GameDataManager.Instance.GetDravotixData(characterId);
		
		SetSuit(data.bodyTexture); // includes face and head usually
		SetHead(data.headTexture);
        SetHat(data.hatPrefab);
        
		if (playerCharacter != null) 
		{
			playerCharacter.SetPrimaryWeapon(data.primaryWeapon);
            playerCharacter.OnSetCharacter(characterId);
		}
		else
		{
			SetWeapon(GameDataManager.Instance.weapons[data.primaryWeapon].prefab);
		}
	}
	
	public GameObject SetWeapon(string prefabName)
	{
		// Objects with a CarMotor never get a gun and get null back.
		if(GetComponent<CarMotor>() != null) { return null; }
		
		if(currentGun != null)
		{
			// Only one gun is kept: the previous one is destroyed before the new prefab is mounted
			// at the mount's zero position and rotation.
			Destroy(currentGun);
		}
		
		currentGun = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Weapons/" + prefabName); 
		currentGun.transform.parent = weaponMount;
		currentGun.transform.localPosition = Vector3.zero;
		currentGun.transform.localRotation = Quaternion.identity;
		
		return currentGun;
	}
}
