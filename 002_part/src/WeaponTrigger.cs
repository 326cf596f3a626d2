using UnityEngine;

/// <summary>
/// Weapon trigger
/// 
/// Allows Animation Events to broadcast the initialization of,
/// the use of, or the end of a weapon.
/// </summary>
public class WeaponTrigger : MonoBehaviour
{
	private void InitializeWeapon(string weaponId)
	{
		//broadcast to any weapon it has an OnInitializeWeapon function.
		SendMessageUpwards("OnInitializeWeapon", weaponId, SendMessageOptions.DontRequireReceiver);
	}
	
	private void UseWeapon(string weaponName)
	{
		//broadcast to any weapon it has an OnUseWeapon function.
		SendMessageUpwards("OnUseWeapon", weaponName, SendMessageOptions.DontRequireReceiver);
	}
	
	private void QuitWeapon(string weaponName)
	{
		//broadcast to any weapon it has an OnFinishWeapon function.
		SendMessageUpwards("OnFinishWeapon", weaponName, SendMessageOptions.DontRequireReceiver);
	}
}
