/*
 * Runs a timed bomb that the player can defuse. Awake loads radius, lifetime, damage and blink
 * speeds from game constants. TickTheTimeAway then counts down in 0.5 s ticks through three
 * phases: quiet, blinking faster and faster, then solid, and after that it explodes.
 * WaitThenStartDeath times the death animation so it ends as the fuse runs out. Touching the
 * player or receiving OnRetreat calls DoDefuse, which stops the countdown so Explode never runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MayhemBomb : MonoBehaviour {
	public GameObject explosionPrefab;
	public float timeToLive = 30F;
	public float timeUntilSolid = 28F;
	public float timeUntilFlash = 15F;
	public float damage = 1000F;
	public float radius = 400F;
	
	private float minBlink = 1F;
	private float maxBlink = 10F;
	
	private float startingTTL = 30F;
	
	private Transform techScaler;
	
	public string flashAnimNameToModulate;
	public Animation flashAnimToModulate;
	
	public string fuseAnimationName;
	public Animation fuseAnimation;
	
	public string deathAnimationName;
	public Animation deathAnimation;

	public ParticleSystem defuse;
	public string defuseAnimationName;
	
	public AudioClip soundOnDefuse;
	public AudioClip soundOnExplode;
		
	void Awake() {
		this.radius = GameDataManager.Instance.floatConstants["SURVIVAL_BOMB_RADIUS"];
		this.timeToLive = GameDataManager.Instance.floatConstants["SURVIVAL_BOMB_TIME_TO_LIVE"];
		startingTTL = timeToLive;
		// The blink phase ends two seconds before detonation. timeUntilFlash is not loaded from
		// constants, so it keeps its inspector value.
		this.timeUntilSolid = timeToLive-2;
		this.damage = GameDataManager.Instance.floatConstants["SURVIVAL_BOMB_DAMAGE"];
		this.minBlink = GameDataManager.Instance.floatConstants["SURVIVAL_BOMB_MIN_BLINK_SPEED"];
		this.maxBlink = GameDataManager.Instance.floatConstants["SURVIVAL_BOMB_MAX_BLINK_SPEED"];
		techScaler = ComplexGuiUtilities.FindRecursively(this.transform, "tech_scale");
	}
	
	void Start () {
		// Try an 'additive' setting
		fuseAnimation[fuseAnimationName].layer = 2;
		// The fuse animation sits on a higher layer than the flash, so the two can play at the
		// same time.
		flashAnimToModulate[flashAnimNameToModulate].layer = 1;
		StartCoroutine ("TickTheTimeAway");
		StartCoroutine ("WaitThenStartDeath");
		if (HUD.Instance != null && HUD.Instance is ShootingHUD) {
			(HUD.Instance as ShootingHUD).StartBombIndicator (this.transform);
		}

		StartCoroutine("delayedTutorialTarget");
	}
	
	void Update () {
		// The target scale grows with the elapsed fraction of life: 1 at spawn, 1.4 at half-life,
		// 1.8 at zero.
		float targetScale = Mathf.Lerp(1, 1.8F, (startingTTL-timeToLive)/startingTTL);
		techScaler.localScale = Vector3.Lerp(techScaler.localScale, targetScale*Vector3.one, 5*Time.deltaTime);
		
	}
	public void TickTime(float deltaT) {
		timeToLive -= deltaT;
		timeUntilSolid -= deltaT;
		timeUntilFlash -= deltaT;
	}
	
	void Explode () {
		DamageEvent bombDamage = new DamageEvent(DamageEvent.DamageSourceType.ENEMY_TURRET, this.name, this.damage, this.gameObject, this.transform.position);
		Collider[] hitColliders = (Physics.OverlapSphere(this.transform.position, this.radius));
		foreach (Collider col in hitColliders) {
			DamagableBuilding building = col.GetComponent<DamagableBuilding>();
			// && binds tighter than ||, so a Player-tagged collider is always damaged; a building
			// is damaged only if it is not DamagableBuilding_Special.
			if (building != null && !(building is DamagableBuilding_Special) || col.tag == "Player") {
				col.gameObject.SendMessage("OnTakeDamage", bombDamage, SendMessageOptions.DontRequireReceiver);
			}
		}
		SoundManager.Instance.PlayClipAtPoint(soundOnExplode, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		// The explosion instance removes itself after 5 s, while the bomb object is destroyed at
		// once.
		Destroy (Instantiate (explosionPrefab, this.transform.position, this.transform.rotation), 5F);
		Destroy (this.gameObject);
	}

	void OnRetreat () {
		DoDefuse ();
	}

	void OnTriggerEnter(Collider other) {
		if (other.tag == "Player") {
			DoDefuse();
		}
	}

	void DoDefuse () {
		StopCoroutine("TickTheTimeAway");
		fuseAnimation.Stop ();
		flashAnimToModulate.Stop ();
		SoundManager.Instance.PlayClipAtPoint(soundOnDefuse, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		foreach (ParticleSystem p in this.GetComponentsInChildren<ParticleSystem>()) {
			p.Stop ();
		}
		defuse.Play ();
		deathAnimation.Play (defuseAnimationName);
		// The bomb stays alive just long enough for the defuse animation to finish.
		Destroy (this.gameObject, deathAnimation[defuseAnimationName].length);
	}
	
	IEnumerator TickTheTimeAway () {
		float deltaT = 0.5F;
		fuseAnimation.Play (fuseAnimationName);
		// Sets the speed so the fuse clip plays once over the whole lifetime; a 3 s clip with 30 s
		// to live gives speed 0.1.
		fuseAnimation[fuseAnimationName].speed = fuseAnimation[fuseAnimationName].length / timeToLive;
		while (timeUntilFlash > 0) {
			yield return new WaitForSeconds(deltaT);
			TickTime(deltaT);
		}
		flashAnimToModulate.Play (flashAnimNameToModulate);
		
		while (timeUntilSolid > 0) {
			// Both timers drop by the same amount each tick, so margin stays equal to its value
			// when blinking starts. With 30 s to live and timeUntilFlash 15, that is 13.
			float margin = timeUntilSolid-timeUntilFlash;
			// timeUntilSolid/margin falls from 1 toward 0, so the blink speed rises from minBlink
			// to maxBlink.
			float speed = Mathf.Lerp(maxBlink, minBlink, timeUntilSolid/margin);
			flashAnimToModulate[flashAnimNameToModulate].speed = speed;
			yield return new WaitForSeconds(deltaT);
			TickTime(deltaT);
		}
		flashAnimToModulate[flashAnimNameToModulate].speed = 0;
		flashAnimToModulate[flashAnimNameToModulate].normalizedTime = 1;
		while (timeToLive > 0) {
			yield return new WaitForSeconds(deltaT);
			TickTime(deltaT);
		}

		if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.BOMB_2)) {
			HUD.Instance.SendMessage ("OnTutorialTriggered", TutorialManager.TUTORIAL_STEPS.BOMB_2, SendMessageOptions.DontRequireReceiver);
		}
		Explode ();
	}
	
	IEnumerator WaitThenStartDeath() {
		// Timed from Start; with 30 s to live and a 2 s death clip, the clip starts at 28 s.
		yield return new WaitForSeconds(timeToLive-deathAnimation[deathAnimationName].length);
		deathAnimation.Play (deathAnimationName);
	}

	private IEnumerator delayedTutorialTarget() {
		yield return new WaitForSeconds(2);
		if(HUD.Instance) {
			HUD.Instance.SendMessage ("OnTutorialCameraTarget",this.transform.position, SendMessageOptions.DontRequireReceiver);
		}
	}

}
