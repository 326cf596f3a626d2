/*
 * Scene-wide holder of district and battle music lists. Awake registers the latest instance, and
 * each Play method passes a uniformly chosen clip from its list to SoundManager.playMusic.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundDataManager : MonoBehaviour {
	
	static SoundDataManager instance;
	
	public List<AudioClip> districtMusic = new List<AudioClip>();
	public List<AudioClip> battleMusic = new List<AudioClip>();

	public static SoundDataManager Instance
	{
		get
		{
			return instance;
		}
	}
	

	void Awake()
	{
		instance = this;
	}
	
	public void PlayRandomDistrictTrack() {
		SoundManager.Instance.playMusic(districtMusic[Random.Range(0, districtMusic.Count)]);
	}
	
	public void PlayRandomBattleTrack() {
		SoundManager.Instance.playMusic(battleMusic[Random.Range(0, battleMusic.Count)]);
	}
}
