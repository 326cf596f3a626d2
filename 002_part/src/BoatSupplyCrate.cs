/*
 * A free crate that touches an object with a BoatMotor is offered to it with an OnSupplyCrate
 * message. The receiver claims it by setting attachedTarget, which makes the crate follow that
 * transform until it is cleared.
 */
using UnityEngine;

public class BoatSupplyCrate : MonoBehaviour
{
	public Transform attachedTarget;
	SphereCollider mySphereCollider;
	float originalRadius;

	// Use this for initialization
	void Start ()
	{
		mySphereCollider = collider as SphereCollider;
		originalRadius = mySphereCollider.radius;
	}
	
	// Update is called once per frame
	void LateUpdate ()
	{
		if (attachedTarget != null)
		{
			transform.position = attachedTarget.position;
			transform.rotation = attachedTarget.rotation;
			// While carried, the trigger radius eases toward zero, and it eases back to its
			// starting size once the crate is dropped.
			mySphereCollider.radius = Mathf.Lerp(mySphereCollider.radius, 0, Time.deltaTime);
		}
		else
		{
			mySphereCollider.radius = Mathf.Lerp(mySphereCollider.radius, originalRadius, Time.deltaTime);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (attachedTarget == null && other.GetComponentInChildren<BoatMotor>() != null)
		{
			other.gameObject.SendMessage("OnSupplyCrate", this, SendMessageOptions.DontRequireReceiver);
		}
	}
}
