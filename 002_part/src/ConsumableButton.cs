/*
 * Shows an item or weapon icon on a fire button and fades it out by alpha when the item count is
 * empty. setCurrentItem looks up an item by id, loads its icon, shows its name and count, and when
 * the account level has reached the item's minLevel and it is not yet unlocked, unlocks it and
 * shows an effect after a delay. Lock and Unlock switch the locked overlay, the listed objects and
 * the GUIButton's inactive flag together. A press is sent up the hierarchy as a
 * ConsumableButtonPressed message carrying this button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ConsumableButton : FireButton
{
	public MeshRenderer iconDisplay;
	
	public InOutAnimationPlayer ourAnimationPlayer;
	
	public ConsumableData currentConsumable;
	
	public GameObject lockedState;
	public GameObject unlockEffect;
	public List<GameObject> objectsToHideOnLock = new List<GameObject>();
	
	GUIButton guiButton;
	
	private const float AVAILABLE_ALPHA = 1.0f;
	private const float UNAVAILABLE_ALPHA = 0.0f;
	
	public TextProcessor itemDisplayName;
	
	void Awake()
	{
		guiButton = GetComponent<GUIButton>();
	}
	
	public void SetPrimaryWeapon(DravotixBuild b)
	{
		// An empty primaryWeapon id hides the icon and clears currentConsumable; otherwise the
		// icon is loaded from the weapon's iconIdentifier under Icons/Weapon.
		string weaponId = GameDataManager.Instance.GetDravotixData(b.character_id).primaryWeapon;
		if(weaponId == string.Empty)
		{
			currentConsumable = null;
			iconDisplay.renderer.enabled = false;
		}
		else
		{
			WeaponData wd = GameDataManager.Instance.GetWeaponData(weaponId);
			iconDisplay.renderer.enabled = true;
			iconDisplay.renderer.material.mainTexture = ResourceManager.Instance.Load("Icons/Weapon/"+wd.iconIdentifier, true) as Texture2D;
		}
	}
	
	public void SetSecondaryWeapon(DravotixBuild b)
	{
		// Same as SetPrimaryWeapon, but the weapon id comes from the build itself rather than from
		// the character's data.
		if(b.weapon_id == string.Empty)
		{
			currentConsumable = null;
			iconDisplay.renderer.enabled = false;
		}
		else
		{
			WeaponData wd = GameDataManager.Instance.GetWeaponData(b.weapon_id);
			iconDisplay.renderer.enabled = true;
			iconDisplay.renderer.material.mainTexture = ResourceManager.Instance.Load("Icons/Weapon/"+wd.iconIdentifier, true) as Texture2D;
		}
	}
	
	public void setCurrentItem(string id)
	{
		if(string.IsNullOrEmpty(id))
		{
			currentConsumable = null;
			if(ourAnimationPlayer != null)
			{
				// With an animation player, hiding is left to the reverse animation instead of
				// disabling the renderer directly.
				ourAnimationPlayer.startPlayingBackwards();
			}
			else
			{
				iconDisplay.renderer.enabled = false;
			}
			
			if(itemDisplayName != null)
			{
				itemDisplayName.OnSetTextNoLocalizing(string.Empty);
			}
		}
		else
		{
			currentConsumable = GameDataManager.Instance.items[id];
			if(itemDisplayName != null)
			{
				itemDisplayName.OnSetText(currentConsumable.displayName);
			}
			
			// Load the texture from resources each time.
			Texture2D loaded = ResourceManager.Instance.Load("Icons/Item/"+currentConsumable.iconIdentifier, true) as Texture2D;
			iconDisplay.renderer.material.mainTexture = loaded;
			iconDisplay.renderer.enabled = true;
			if(ourAnimationPlayer != null)
			{
				ourAnimationPlayer.startPlayingForward();
			}
			// The icon's alpha follows the account's current count of this item.
			updateDisplay(AccountManager.Instance.GetCurrentCount(id));
		}
		
		// Unlocking needs an assigned unlock effect, a current item, an account level at or above
		// its minLevel, and the item not already unlocked.
		if(unlockEffect != null && currentConsumable != null && currentConsumable.minLevel <= AccountManager.Instance.Level && !DravotixManager.Instance.IsUnlocked(currentConsumable.id))
		{
			DravotixManager.Instance.Unlock(currentConsumable, true);
			StartCoroutine(displayPoofEffect());
		}		
	}
	
	IEnumerator displayPoofEffect()
	{
		// The effect becomes active 0.3 seconds after the unlock call.
		yield return new WaitForSeconds(0.3f);
		unlockEffect.SetActive(true);
	}
	
	/// <summary>
	/// A count of zero or less sets the icon's alpha to 0, making it invisible; any positive count
	/// sets it to 1; other colour channels are kept.
	/// </summary>
	public void updateDisplay(int newCount)
	{
		// Update opacity.
		if(newCount <= 0)
		{
			Color currentColor = iconDisplay.material.color;
			currentColor.a = UNAVAILABLE_ALPHA;
			
			iconDisplay.material.color = currentColor;
		}
		else
		{
			Color currentColor = iconDisplay.material.color;
			currentColor.a = AVAILABLE_ALPHA;
			
			iconDisplay.material.color = currentColor;
		}
	}

	public void Lock()
	{
		foreach(GameObject go in objectsToHideOnLock)
		{
			go.SetActive(false);
		}
		
		if(guiButton != null)
		{
			guiButton.inactive = true;
		}
		
		lockedState.SetActive(true);
	}
	public void Unlock()
	{		
		foreach(GameObject go in objectsToHideOnLock)
		{
			go.SetActive(true);
		}
		
		if(guiButton != null)
		{
			guiButton.inactive = false;
		}
		lockedState.SetActive(false);
	}

    protected override void Update()
    {
        base.Update();
    }

    protected override void ButtonPressed()
    {
        SendMessageUpwards("ConsumableButtonPressed", this);
    }

    protected override void ButtonReleased()
    {
    }
}
