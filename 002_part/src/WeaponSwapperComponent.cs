/*
 * A fire button that switches between two weapons by playing swap animations in opposite
 * directions. goToWeapon dispatches to the primary or secondary routine and plays a swap sound
 * unless primary is true. Each routine runs the shared @player_weapon_swap clip, backward for
 * primary and forward for secondary, and reverses or restarts this object's own clip to match.
 * Awake sets this clip to backward speed, so it starts in the primary direction.
 */
using UnityEngine;

public class WeaponSwapperComponent : FireButton {
	private Animation ourAnimation;
	public GameObject firstWeaon;
	public GameObject secondWeapon;
	public Animation weaponSwapAni;

	void Awake(){
		ourAnimation = animation;
		ourAnimation[ourAnimation.clip.name].speed = -1f;
	}
	// Use this for initialization
	protected override void Start () {
		base.Start ();
	}


	public void HideFirstWeapon(){
		firstWeaon.SetActive(false);
	}
	public void ShowFirstWeapon(){
		firstWeaon.SetActive(true);
	}

	public void HideSecondWeapon(){
		secondWeapon.SetActive(false);
	}

	public void ShowSecondWeapon(){
		secondWeapon.SetActive(true);
	}

	/// <summary>
	/// Empty override: a release triggers no action from this component.
	/// </summary>
	protected override void ButtonReleased(){

	}

	public void goToWeapon(WeaponStats.WEAPON_TYPE weaponToGoTo, bool primary) {
		switch (weaponToGoTo) {
		// Any other weapon type skips both routines, though the swap sound can still play.
		case WeaponStats.WEAPON_TYPE.PRIMARY: goToPrimaryWeapon(); break;
		case WeaponStats.WEAPON_TYPE.SECONDARY: goToSecondaryWeapon(); break;
		}

		if (!primary) {
			SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/weaponswap", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		}
	}

	public void goToPrimaryWeapon() {
		weaponSwapAni.animation["@player_weapon_swap"].speed=-1f;
		// A backward-playing clip has to start at its end, or it would have no frames left to run
		// through.
		weaponSwapAni.animation["@player_weapon_swap"].time = weaponSwapAni.animation["@player_weapon_swap"].length;
		
		weaponSwapAni.Play();

		// While playing, flipping the speed reverses the clip from wherever it currently is.
		if (ourAnimation.isPlaying) {
			ourAnimation[ourAnimation.clip.name].speed = -1f;
		} else {
			float curSpeed = ourAnimation[ourAnimation.clip.name].speed;
			// At rest, a positive speed means the clip last ran forward, so rewind from its end
			// backward.
			if (curSpeed > 0) {
				ourAnimation[ourAnimation.clip.name].speed = -1f;
				ourAnimation[ourAnimation.clip.name].time = ourAnimation.clip.length;
				ourAnimation.Play ();
			}
		}
	}

	public void goToSecondaryWeapon() {
		weaponSwapAni.animation["@player_weapon_swap"].speed = 1f;
		weaponSwapAni.Play();
		
		if (ourAnimation.isPlaying) {
			ourAnimation[ourAnimation.clip.name].speed=1f;
		} else {
			float curSpeed = ourAnimation[ourAnimation.clip.name].speed;
			// A negative speed at rest means the clip last ran backward, so it is replayed forward
			// from its start.
			if (curSpeed < 0) {
				ourAnimation[ourAnimation.clip.name].speed = 1f;
				ourAnimation[ourAnimation.clip.name].time = 0f;
				ourAnimation.Play ();
			}
		}
	}
}
