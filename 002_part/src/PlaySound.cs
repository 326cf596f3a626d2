/*
 * Plays one-shot sounds by index at the world origin, through ten fixed-name methods that cover
 * indices 0 to 9.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Attach this to a Game Object to play up to
/// 10 sounds from an animation in Unity3d
/// </summary>
public class PlaySound : MonoBehaviour
{
	public List<string> sounds = new List<string>();
	public List<AudioClip> audioClips = new List<AudioClip>();
	
	void Awake()
	{
		// Both lists are only checked and warned about, never trimmed.
		if(sounds.Count > 10)
		{
			Debug.LogWarning ("PlaySound animation script only accepts 10 max sounds");
		}
		
		if(audioClips.Count > 10)
		{
			Debug.LogWarning ("PlaySound animation script only accepts 10 max sounds");
		}
	}
	
	private void PlaySoundOne()
	{
		playSound(0);
	}
	
	private void PlaySoundTwo()
	{
		playSound(1);
	}
	
	private void PlaySoundThree()
	{
		playSound(2);
	}
	
	private void PlaySoundFour()
	{
		playSound(3);
	}
	
	private void PlaySoundFive()
	{
		playSound(4);
	}
	
	private void PlaySoundSix()
	{
		playSound(5);
	}
	
	private void PlaySoundSeven()
	{
		playSound(6);
	}
	
	private void PlaySoundEight()
	{
		playSound(7);
	}
	
	private void PlaySoundNine()
	{
		playSound(8);
	}
	
	private void PlaySoundTen()
	{
		playSound(9);
	}
	
	private void playSound(int soundNumber)
	{
		// A clip at the index takes priority over a resource name. For example, index 2 with a
		// null clip and a name of "x" loads "audio/sfx/x". An index beyond both lists plays
		// nothing and logs nothing.
		if(soundNumber < audioClips.Count && audioClips[soundNumber] != null)
		{
			AudioSource.PlayClipAtPoint (audioClips[soundNumber], Vector3.zero);
			return;
		}
		else if(soundNumber < sounds.Count && !string.IsNullOrEmpty(sounds[soundNumber]))
		{
			// PlayClipAtPoint creates a temporary audio source at the given point, which here is
			// the origin.
			AudioSource.PlayClipAtPoint (ResourceManager.Instance.Load ("audio/sfx/" + sounds[soundNumber], true) as AudioClip, Vector3.zero);
		}
	}
}
