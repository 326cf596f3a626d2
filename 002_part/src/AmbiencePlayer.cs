/*
 * Holds one ambience set of clips and volume factor, and hands itself to
 * SoundManager.SetAmbientSoundSet on Start when playAutomatically is set.
 */
using UnityEngine;

public class AmbiencePlayer : MonoBehaviour
{
	public AudioClip[] ambientSounds;
	public AudioClip[] ambientSweeteners;
	public AudioClip backgroundMusic;
	public AudioClip instantLooper;
	public bool playAutomatically = true;
	public float instantLooperVolumeMod = 1f;
	
	// Use this for initialization
	public void Start ()
	{
		if (playAutomatically) {
			Play ();
		}
	}
	
	public void Play() {
		SoundManager.Instance.SetAmbientSoundSet(this);
	}
	
}
