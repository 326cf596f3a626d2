/*
 * Carries per-shot projectile values: damage, motion, splash, knockback, status and
 * damage-over-time settings, plus the source, sender and weapon ids and object that fired it.
 * WeaponStats.GetProjectileData fills one from a weapon's stats. ToString lists most fields one
 * per line and appends objectToSend's hierarchy name when it is set.
 */
using System;
using UnityEngine;

[Serializable]
public class ProjectileData
{
	public float damage { get; set; }
	
	public float speed { get; set; }

	public float upSpeed{ get; set; }
	
	public float splashRadius { get; set; }
	
	public bool hitOnlyOne = true;
	
	public float knockBack = 100;

	public string statusEffect = null;

	public int dotTriggerCount = 0;
	public float dotRate = 0;
	public float dotDamage = 0;
	
	public bool isFriendly = true;

	public DamageEvent.DamageSourceType sourceToSend;
	public string idOfSender;
	public string idOfWeapon;
	public GameObject objectToSend;

	public override string ToString ()
	{
		return "isFriendly = "+ isFriendly+"\ndamage = " + damage + "\nspeed = " + speed + "\nupSpeed = " + upSpeed +"\nsplashRadius = " + splashRadius +
		"\nhitOnlyOne = " + hitOnlyOne + "\nknockBack = " + knockBack + 
		"\nstatusEffect = " + statusEffect + "\nsourceToSend = " + sourceToSend + "\nidOfSender = " + idOfSender + "\nidOfWeapon = " + idOfWeapon +"\nobjectToSend = " + objectToSend+
			(objectToSend!= null?ComplexGuiUtilities.GetHierarchyName(objectToSend):string.Empty);
	}
	
}
