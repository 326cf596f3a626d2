/*
 * Runs a thrown projectile that tumbles in flight and only sets buildings on fire once armed.
 * Start arms it after armingDelay seconds. Update keeps adding a small slice of the tumble
 * rotation each frame. On entering a trigger, the bomb destroys itself when it hits a building or
 * an Impenetrable object, but it sends OnFireSet only if it is already armed.
 */
using UnityEngine;
using System.Collections;

public class Molotov : MonoBehaviour {
	public float armingDelay = 2F;
	private bool armed = false;
	public Quaternion tumble = Quaternion.identity;

	private Transform projectileTransform;
	private ProjectileData projectileData;
	// Use this for initialization
	void Awake () {
		projectileTransform = transform;
	}
	
	void Start () {
		StartCoroutine(Delayed(armingDelay, () => {armed = true;}));
	}
	
	// Update is called once per frame
	void Update () {
		// Adds about 5*deltaTime of the tumble rotation each frame, so the spin rate stays roughly
		// steady whatever the frame rate.
		projectileTransform.rotation = projectileTransform.rotation * Quaternion.Lerp(Quaternion.identity, tumble, 5F*Time.deltaTime);
	}
	
	void OnTriggerEnter (Collider other) {
		Debug.Log (this.name+" hit collider: "+other.name+", this.transform.position = "+this.transform.position);
		DamagableBuilding building = other.GetComponentInChildren<DamagableBuilding>() as DamagableBuilding;
		if (building != null && armed) {
			building.SendMessage("OnFireSet", SendMessageOptions.DontRequireReceiver);
			Debug.Log ("Setting on fire");
		}
		// A building hit before arming still destroys the projectile, without setting a fire.
		if (building != null || other.gameObject.tag == "Impenetrable") {
			Destroy (this.gameObject);
		}
	}
	
	IEnumerator Delayed (float delay, System.Action action) {
		yield return new WaitForSeconds(delay);
		action();
	}
}
