/*
 * Carries what a rammed boat needs to know about the rammer: its speed tier, damage source type
 * and id, its GameObject and the contact point, sent with an OnRammed message.
 */
using UnityEngine;

public class BoatRamEvent
{
	public int otherSpeedTier;
	public DamageEvent.DamageSourceType otherSourceType;
	public string objectId;
	public GameObject otherGameObject;
	public Vector3 collisionPoint;

	public BoatRamEvent(int otherSpeedTier, DamageEvent.DamageSourceType otherSourceType, string objectId, GameObject otherGameObject, Vector3 collisionPoint)
	{
		this.otherSpeedTier = otherSpeedTier;
		this.otherSourceType = otherSourceType;
		this.objectId = objectId;
		this.otherGameObject = otherGameObject;
		this.collisionPoint = collisionPoint;
	}
}
