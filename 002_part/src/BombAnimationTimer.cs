/*
 * Plays a bomb's birth clip and then its idle clip, and later a countdown, while only one of two
 * renderer sets is visible: the one under the "clamped" child or the one under "unclamped".
 * OnGoClamped and OnGoUnclamped switch which set is shown. Both keep the renderers listed in
 * countdownRenderers hidden until PlayBeforeDeath sets isDoingCountdown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BombAnimationTimer : MonoBehaviour {

	public Animation unclampedAnimator;
	public Animation clampedAnimator;
	
	public AnimationClip birth;
	public AnimationClip idle;
	public AnimationClip countdown;
	public List<Renderer> countdownRenderers = new List<Renderer>();
	
	private bool isDoingCountdown = false;
	
	private List<Renderer> clampedRenderers = new List<Renderer>();
	private List<Renderer> unclampedRenderers = new List<Renderer>();
	
	public bool isClamped = false;

	// Use this for initialization
	void Start () {
		unclampedAnimator.Play(birth.name);
		unclampedAnimator.PlayQueued(idle.name);
		
		
		StartCoroutine("PlayBeforeDeath");
		
		// The true argument also collects renderers on inactive children, so later toggles reach
		// all of them.
		clampedRenderers.AddRange(transform.Find("clamped").GetComponentsInChildren<Renderer>(true));
		unclampedRenderers.AddRange(transform.Find("unclamped").GetComponentsInChildren<Renderer>(true));
		if (isClamped) {
			OnGoClamped();
		} else {
			OnGoUnclamped();
		}
	}
	
	IEnumerator PlayBeforeDeath () {
		float bombLife = GameDataManager.Instance.floatConstants["SURVIVAL_BOMB_TIME_TO_LIVE"];
		// Times the countdown to end with the bomb's life: a 10 second life with a 3 second
		// countdown clip waits 7 seconds.
		yield return new WaitForSeconds(bombLife-countdown.length);
		// Set before the current mode is re-applied, so that re-applying it switches the countdown
		// renderers on.
		isDoingCountdown = true;
		if (isClamped) {
			OnGoClamped();
		} else {
			OnGoUnclamped();
		}
		unclampedAnimator.Play(countdown.name);
		clampedAnimator.Play();
	}
	
	void OnGoClamped () {
		isClamped = true;
		foreach (Renderer renderer in clampedRenderers) {
			if (!isDoingCountdown && countdownRenderers.Contains(renderer)) {
				renderer.enabled = false;
			} else {
				renderer.enabled = true;
			}
		}
		foreach (Renderer renderer in unclampedRenderers) {
			renderer.enabled = false;
		}
		
	}
	
	void OnGoUnclamped () {
		isClamped = false;
		foreach (Renderer renderer in unclampedRenderers) {
			if (!isDoingCountdown && countdownRenderers.Contains(renderer)) {
				renderer.enabled = false;
			} else {
				renderer.enabled = true;
			}
		}
		foreach (Renderer renderer in clampedRenderers) {
			renderer.enabled = false;
		}
	}
}
