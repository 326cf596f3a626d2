/*
 * Plays the assigned clip once as a sound effect at the origin on Start.
 */
using UnityEngine;

public class PlaySoundOnAwake : MonoBehaviour 
{
	public AudioClip sfxToPlay;
	
	private void Start() 
	{
		if (sfxToPlay != null) 
		{
			SoundManager.Instance.PlayClipAtPoint(sfxToPlay, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		}
	}
}
