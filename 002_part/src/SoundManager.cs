/*
 * Runs all game audio. It keeps paired A/B AudioSources for four layered channels (music, a
 * looping bed, sweeteners and ambient sounds), plus tracked one-shot sources. Awake reads the
 * saved volumes and creates the pairs. SetAmbientSoundSet compares an AmbiencePlayer's clips with
 * what is playing and, channel by channel, fades it to silence, swaps to the other source of its
 * pair, or retargets its volume. Swaps and fades only set target volumes; a single
 * CrossFadeCoRoutine steps every source toward its target every CHANGE_STEP_TIME seconds. Effects
 * volume goes through AudioListener.volume, while the channel sources ignore it and follow
 * musicVolume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
	static SoundManager instance;
	/// <summary>
	/// Both defaults are replaced by saved preferences in Awake.
	/// </summary>
	private float effectsVolume = 0.1f;
	private float musicVolume = 0.01f;

	/// <summary>
	/// A fade takes about CHANGE_TOTAL_TIME / CHANGE_STEP_TIME = 10 steps, 0.05 s apart.
	/// </summary>
	private float CHANGE_TOTAL_TIME = 0.5f;
	private float CHANGE_STEP_TIME = 0.05f;

	public AudioClip effectChangeSound;
	
	/// <summary>
	/// Returns whichever source of the pair is current; swapAudioSource flips the flag, so this
	/// property then refers to the other source.
	/// </summary>
	public AudioSource musicAudio
	{
		get{ return aIsCurrentMusicAudioSource ? musicAudioA : musicAudioB;}
	}

	private AudioSource musicAudioA;
	private AudioSource musicAudioB;
	private bool aIsCurrentMusicAudioSource = true;
	/// <summary>
	/// Target volumes are only read by CrossFadeCoRoutine, which moves each source's real volume
	/// toward them.
	/// </summary>
	private float musicAudioATargetVolume = 1.0f;
	private float musicAudioBTargetVolume;
	private bool isPlayingMusic = false;
	private float playbackPos = 0;

	public AudioSource loopingAudioSource
	{
		get{return aIsCurrentLoopingAudioSource ? loopingAudioSourceA : loopingAudioSourceB;}
	}
	private AudioSource loopingAudioSourceA;
	private AudioSource loopingAudioSourceB;
	private bool aIsCurrentLoopingAudioSource = true;
	private float loopingAudioSourceATargetVolume = 1.0f;
	private float loopingAudioSourceBTargetVolume;
	

	public  AudioSource sweetenerAudioSource
	{
		get{return aIsCurrentSweetenerAudioSource ? sweetenerAudioSourceA : sweetenerAudioSourceB;}
	}
	private AudioSource sweetenerAudioSourceA;
	private AudioSource sweetenerAudioSourceB;
	private bool aIsCurrentSweetenerAudioSource = true;
	private float sweetenerAudioSourceATargetVolume = 1.0f;
	private float sweetenerAudioSourceBTargetVolume;

	public  AudioSource ambientSoundSource
	{
		get{return aIsCurrentAmbientSoundSource ? ambientSoundSourceA : ambientSoundSourceB;}
	}
	private AudioSource ambientSoundSourceA;
	private AudioSource ambientSoundSourceB;
	private bool aIsCurrentAmbientSoundSource = true;
	private float ambientSoundSourceATargetVolume = 1.0f;
	private float ambientSoundSourceBTargetVolume;
	
	/// <summary>
	/// Keeps the volume-preview sound from being restarted while it is still playing.
	/// </summary>
	private bool playingEffectChange = false;
	
	/// <summary>
	/// Ensures only one crossfade coroutine runs; every caller checks it before starting one, and
	/// it is cleared when the coroutine finishes or StopAmbientSounds runs.
	/// </summary>
	private bool isCrossFadeCoRoutineRunning = false;
	
	/// <summary>
	/// Read by the sound coroutines, the crossfade and setMusicVolume; it becomes null after
	/// SetAmbientSoundSet(null).
	/// </summary>
	private AmbiencePlayer currentAmbientPlayer;

	private AudioSource OneShotAudioPlayer;
	/// <summary>
	/// Holds the most recently created one-shot source.
	/// </summary>
	private AudioSource audioSource;

	/// <summary>
	/// Looks up a SoundManager in the scene if none has registered yet; Awake replaces the value
	/// with itself.
	/// </summary>
	public static SoundManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType(typeof(SoundManager)) as SoundManager;
			}
			return instance;
		}
	}
	
	void Awake()
	{
        instance = this;

        // prefs
		musicVolume = PlayerPrefs.GetFloat("musicVolume", 0.4f);
		// Values below 0.05 snap to 0, so a near-zero slider counts as muted; both volume setters
		// apply the same rule.
		if(musicVolume < 0.05f) {
			musicVolume = 0;
		}

		// setup audio
		musicAudioA = gameObject.AddComponent<AudioSource>();
		// Channel sources ignore the listener volume, so the effects setting does not scale them.
		musicAudioA.ignoreListenerVolume = true;
		musicAudioA.volume = musicVolume;
		// All four A sources start current at musicVolume, while every B source starts silent with
		// its target left at 0.
		musicAudioATargetVolume = loopingAudioSourceATargetVolume = sweetenerAudioSourceATargetVolume = ambientSoundSourceATargetVolume = musicVolume;

		musicAudioB = gameObject.AddComponent<AudioSource>();
		musicAudioB.ignoreListenerVolume = true;
		musicAudioB.volume = 0;

		loopingAudioSourceA = gameObject.AddComponent<AudioSource>();
		loopingAudioSourceA.ignoreListenerVolume = true;
		loopingAudioSourceA.volume = musicVolume;
		loopingAudioSourceB = gameObject.AddComponent<AudioSource>();
		loopingAudioSourceB.ignoreListenerVolume = true;
		loopingAudioSourceB.volume = 0;

		sweetenerAudioSourceA = gameObject.AddComponent<AudioSource>();
		sweetenerAudioSourceA.ignoreListenerVolume = true;
		sweetenerAudioSourceA.volume = musicVolume;
		sweetenerAudioSourceB = gameObject.AddComponent<AudioSource>();
		sweetenerAudioSourceB.ignoreListenerVolume = true;
		sweetenerAudioSourceB.volume = 0;

		ambientSoundSourceA = gameObject.AddComponent<AudioSource>();
		ambientSoundSourceA.ignoreListenerVolume = true;
		ambientSoundSourceA.volume = musicVolume;
		ambientSoundSourceB = gameObject.AddComponent<AudioSource>();
		ambientSoundSourceB.ignoreListenerVolume = true;
		ambientSoundSourceB.volume = 0;


        // prefs
		effectsVolume = PlayerPrefs.GetFloat("effectsVolume", 1.0f);
		if(effectsVolume < 0.05f) {
			effectsVolume = 0;
		}

        // Effects volume is applied globally through the listener, not per source.
        AudioListener.volume = effectsVolume;
	}
	
	public void SetAmbientSoundSet(AmbiencePlayer newSoundSet) 
	{
		currentAmbientPlayer = newSoundSet;
		// A null set stops every channel and coroutine at once, without fading.
		if (currentAmbientPlayer == null) {
			StopAmbientSounds();
			return;
		}
		
		// With no background music, both music targets drop to 0; the crossfade fades the playing
		// clip out, then stops and clears it.
		if (currentAmbientPlayer.backgroundMusic == null) {
			musicAudioATargetVolume = 0;
			musicAudioBTargetVolume = 0;
			if (!isCrossFadeCoRoutineRunning) {	StartCoroutine("CrossFadeCoRoutine");}
		}
		else if (musicAudio.clip == null || musicAudio.clip.name != currentAmbientPlayer.backgroundMusic.name) {
			changeMusic();
		}
		
		
		if (currentAmbientPlayer.instantLooper == null) {
			loopingAudioSourceATargetVolume = 0;
			loopingAudioSourceBTargetVolume = 0;
			if (!isCrossFadeCoRoutineRunning) {	StartCoroutine("CrossFadeCoRoutine");}
		}
		else if (loopingAudioSource.clip == null || loopingAudioSource.clip.name != currentAmbientPlayer.instantLooper.name) {
			startNewLoopingAudio();
		}
		else if (Mathf.Abs(loopingAudioSource.volume - currentAmbientPlayer.instantLooperVolumeMod) > 0.001) {
			changeLoopingAudioVolume();
		}

		
		if (currentAmbientPlayer.ambientSweeteners == null || currentAmbientPlayer.ambientSweeteners.Length <= 0) {
			sweetenerAudioSourceATargetVolume = 0;
			sweetenerAudioSourceBTargetVolume = 0;
			if (!isCrossFadeCoRoutineRunning) {	StartCoroutine("CrossFadeCoRoutine");}
		}
		else if (sweetenerAudioSource.clip == null || !audioListContainsClip(sweetenerAudioSource.clip, currentAmbientPlayer.ambientSweeteners)) {
			changeSweetenerNow();
		}


		if (currentAmbientPlayer.ambientSounds == null || currentAmbientPlayer.ambientSounds.Length <= 0) {
			ambientSoundSourceATargetVolume = 0;
			ambientSoundSourceBTargetVolume = 0;
			if (!isCrossFadeCoRoutineRunning) {	StartCoroutine("CrossFadeCoRoutine");}
		}
		else if (ambientSoundSource.clip == null || !audioListContainsClip(ambientSoundSource.clip, currentAmbientPlayer.ambientSounds)) {
			changeAmbientSoundsNow();
		}
	}
	

	
	/// <summary>
	/// Matches by name, not by reference, stopping at the first hit.
	/// </summary>
	private bool audioListContainsClip(AudioClip testClip, AudioClip[] clips) {
		foreach (AudioClip clip in clips) {
			if (clip.name == testClip.name) {
				return true;
			}
		}
		return false;
	}
	

	#region General
	#region Effects

	public float GetEffectsVolume()
	{
		return effectsVolume;
	}

	/// <summary>
	/// The change sound plays at most once at a time; effectChangeCountdown clears the guard after
	/// the clip's length. Pass save false to apply a value without storing it.
	/// </summary>
	public void setEffectsVolume(float v, bool save=true)
	{
		if(v<0.05f) { v = 0; }
		effectsVolume = v;
		AudioListener.volume = effectsVolume;
		if (!playingEffectChange && effectChangeSound != null) {
			AudioSource.PlayClipAtPoint(effectChangeSound, transform.position, effectsVolume);
			StartCoroutine(effectChangeCountdown());
		}
		
		if(save) { PlayerPrefs.SetFloat("effectsVolume", effectsVolume); }
	}
	
	private System.Collections.IEnumerator effectChangeCountdown() {
		playingEffectChange = true;
		yield return new WaitForSeconds(effectChangeSound.length);
		playingEffectChange = false;
	}
	
	#endregion
	
	#region Music

	public void setMusicVolume(float v, bool save=true)
	{
		if(v<0.05f) { v = 0; }
		musicVolume = v;
		// Current sources change at once and their targets are matched below, so a running
		// crossfade does not pull them back; the non-current source of each pair keeps fading
		// toward its own target.
		musicAudio.volume = v;
		
		sweetenerAudioSource.volume = v;
		ambientSoundSource.volume = v;
		if (aIsCurrentMusicAudioSource) { musicAudioATargetVolume = v; } else { musicAudioBTargetVolume = v; }
		if (aIsCurrentSweetenerAudioSource) { sweetenerAudioSourceATargetVolume = v; } else { sweetenerAudioSourceBTargetVolume = v; }
		if (aIsCurrentAmbientSoundSource) { ambientSoundSourceATargetVolume = v; } else { ambientSoundSourceBTargetVolume = v; }
		if (loopingAudioSource != null && currentAmbientPlayer != null) {
			// The looping bed is scaled by the set's factor: v 0.5 with instantLooperVolumeMod 0.6
			// gives 0.3.
			loopingAudioSource.volume = v * currentAmbientPlayer.instantLooperVolumeMod;
			if (aIsCurrentLoopingAudioSource) { loopingAudioSourceATargetVolume = loopingAudioSource.volume; } else { loopingAudioSourceBTargetVolume = loopingAudioSource.volume; }
		}
		
		if(save) { PlayerPrefs.SetFloat("musicVolume", musicVolume); }
	}
	
	public float getMusicVolume()
	{
		return musicVolume;
	}
	
	public void pauseMusic()
	{
		musicAudio.Pause();
	}
	
	public void resumeMusic()
	{
		musicAudio.Play();
	}
	
	/// <summary>
	/// Fades the current source to 0 and the other toward musicVolume * levelModifier clamped to
	/// 0..1, then makes the other current; musicVolume 0.4 with modifier 3 gives 1.0. Callers
	/// assign the new clip after this call, so it lands on the newly current source.
	/// </summary>
	private void swapAudioSource(ref bool controlBool, ref float sourceATarget, ref float sourceBTarget, float levelModifier = 1.0f) {
		if (controlBool) {
			sourceATarget = 0;
			sourceBTarget = boundFloat(musicVolume * levelModifier, 0.0f, 1.0f);
		}
		else {
			sourceATarget = boundFloat(musicVolume * levelModifier, 0.0f, 1.0f);
			sourceBTarget = 0;
		}
		
		controlBool = !controlBool;
		
		if (!isCrossFadeCoRoutineRunning) {	StartCoroutine(CrossFadeCoRoutine());}
	}
	
	public void playMusic(AudioClip c, bool loopMode = true)	{
		if (musicAudio.clip != null) {
			// When the current source holds a clip but is silent, the call returns and the new
			// clip is not started.
			if (musicAudio.volume <= 0) {
				isPlayingMusic = false;
				return;
			}
			
			// With no clip on the current source (first play, or after stopMusic or a fade to
			// silence), the clip plays on it directly, at whatever volume it has.
			swapAudioSource(ref aIsCurrentMusicAudioSource, ref musicAudioATargetVolume, ref musicAudioBTargetVolume);
		}

		isPlayingMusic = true;
		musicAudio.loop = loopMode;
		musicAudio.clip = c;
		musicAudio.Play();
	}
	
	/// <summary>
	/// Only the current source of the pair is stopped.
	/// </summary>
	public void stopMusic() {
		isPlayingMusic = false;
		musicAudio.Stop();
		musicAudio.clip = null;
	}
	
	private void changeMusic() {
		playMusic(currentAmbientPlayer.backgroundMusic, true);
	}
	
	private void startNewLoopingAudio() {
		if (loopingAudioSource.clip != null) {
			swapAudioSource(ref aIsCurrentLoopingAudioSource, ref loopingAudioSourceATargetVolume, ref loopingAudioSourceBTargetVolume, currentAmbientPlayer.instantLooperVolumeMod);
		}
		else {
			// A first looper has nothing to fade out, so only the current source's target is set.
			changeLoopingAudioVolume();
		}

		loopingAudioSource.clip = currentAmbientPlayer.instantLooper;
		loopingAudioSource.loop = true;
		loopingAudioSource.Play();
	}
	
	private void changeLoopingAudioVolume() {
		if (aIsCurrentLoopingAudioSource) {
			loopingAudioSourceATargetVolume = boundFloat(musicVolume * currentAmbientPlayer.instantLooperVolumeMod, 0.0f, 1.0f);
		}
		else {
			loopingAudioSourceBTargetVolume = boundFloat(musicVolume * currentAmbientPlayer.instantLooperVolumeMod, 0.0f, 1.0f);
		}
		if (!isCrossFadeCoRoutineRunning) {	StartCoroutine("CrossFadeCoRoutine");}
	}
	
	private void changeSweetenerNow() {
		// The sweetener coroutine is started and stopped by name, the form StopCoroutine(string)
		// needs to find it.
		StopCoroutine("playAmbientSweeteners");
		
		if (sweetenerAudioSource.clip != null) {
			swapAudioSource(ref aIsCurrentSweetenerAudioSource, ref sweetenerAudioSourceATargetVolume, ref sweetenerAudioSourceBTargetVolume);
		}

		StartCoroutine("playAmbientSweeteners");
	}
	
	private void changeAmbientSoundsNow() {
		StopCoroutine("playAmbientSounds");

		if (ambientSoundSource.clip != null) {
			swapAudioSource(ref aIsCurrentAmbientSoundSource, ref ambientSoundSourceATargetVolume, ref ambientSoundSourceBTargetVolume);
		}

		StartCoroutine("playAmbientSounds");
	}
	
	public void StopAmbientSounds() {
		StopAllCoroutines();
		// Both flags are reset by hand because StopAllCoroutines ends the crossfade and countdown
		// coroutines before they can clear them.
		isCrossFadeCoRoutineRunning = false;
		playingEffectChange = false;
		musicAudioA.Stop();
		musicAudioB.Stop();
		loopingAudioSourceA.Stop();
		loopingAudioSourceB.Stop();
		ambientSoundSourceA.Stop();
		ambientSoundSourceB.Stop();
		sweetenerAudioSourceA.Stop();
		sweetenerAudioSourceB.Stop();
	}
	
	private System.Collections.IEnumerator playAmbientSounds() {
		// Waits a random 0 to 10 seconds, then plays a new random clip every 40 to 45 seconds
		// until the set has no ambient sounds.
		yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 10f));
		while (true) {
			if (currentAmbientPlayer.ambientSounds == null || currentAmbientPlayer.ambientSounds.Length <= 0) {
				yield break;
			}
			ambientSoundSource.clip = currentAmbientPlayer.ambientSounds[UnityEngine.Random.Range(0, currentAmbientPlayer.ambientSounds.Length)];
			// While a crossfade runs, volume is left to it; otherwise it is set straight to
			// musicVolume.
			if (!isCrossFadeCoRoutineRunning) { ambientSoundSource.volume = musicVolume; }
			ambientSoundSource.Play();
			yield return new WaitForSeconds(UnityEngine.Random.Range(40f, 45f));
		}
	}
	
	private System.Collections.IEnumerator playAmbientSweeteners() {
		// Same pattern as the ambient coroutine, with clips every 25 to 40 seconds.
		yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 10f));
		while (true) {
			if (currentAmbientPlayer.ambientSweeteners == null || currentAmbientPlayer.ambientSweeteners.Length <= 0) {
				yield break;
			}
			sweetenerAudioSource.clip = currentAmbientPlayer.ambientSweeteners[UnityEngine.Random.Range(0, currentAmbientPlayer.ambientSweeteners.Length)];
			if (!isCrossFadeCoRoutineRunning) { sweetenerAudioSource.volume = musicVolume; }
			sweetenerAudioSource.Play();
			yield return new WaitForSeconds(UnityEngine.Random.Range(25f, 40f));
		}
	}
	
	/// <summary>
	/// Treats values within 0.001 as equal.
	/// </summary>
	private static int compareFloats(float a, float b) {
		if (Math.Abs(a - b) < 0.001) {
			return 0;
		}
		if (a < b) {
			return -1;
		}
		return 1;
	}
	
	private static float boundFloat(float a, float min, float max) {
		if (a <= min) { return min; }
		if (a >= max) { return max; }
		return a;
	}

	/// <summary>
	/// Returns true while the source still needs more steps. Example: volume 0.4, target 0, step
	/// 0.04 takes 10 calls; the last clamps to 0, and since the target is below 0.01 the source is
	/// stopped and its clip cleared, which SetAmbientSoundSet later sees as nothing playing.
	/// </summary>
	private static bool modifyVolumeByOneStep(AudioSource sourceToModify, float targetVolume, float stepSize) {
		switch(compareFloats(sourceToModify.volume, targetVolume)) {
			case -1:
			sourceToModify.volume += stepSize;
			if (sourceToModify.volume >= targetVolume) {
				sourceToModify.volume = targetVolume;
			}
			else {
				return true;
			}
			break;
			
			case 1:
			sourceToModify.volume -= stepSize;
			if (sourceToModify.volume <= targetVolume) {
				sourceToModify.volume = targetVolume;
				if (targetVolume < 0.01f) {
					sourceToModify.Stop();
					sourceToModify.clip = null;
				}
			}
			else {
				return true;
			}
			break;
			
			default:
			break;
		}
		return false;
	}
	
	System.Collections.IEnumerator CrossFadeCoRoutine() {
		isCrossFadeCoRoutineRunning = true;
		bool needsToContinue = false;
		do {
			needsToContinue = false;
			
			// Step size scales with musicVolume, so moving across the full range takes about 10
			// steps at any level: musicVolume 0.4 gives 0.04 per step.
			float generalStepSize = musicVolume/(CHANGE_TOTAL_TIME/CHANGE_STEP_TIME);
			if (modifyVolumeByOneStep(musicAudioA, musicAudioATargetVolume, generalStepSize)) {
				needsToContinue = true;
			}
			if (modifyVolumeByOneStep(musicAudioB, musicAudioBTargetVolume, generalStepSize)) {
				needsToContinue = true;
			}
			
			if (modifyVolumeByOneStep(sweetenerAudioSourceA, sweetenerAudioSourceATargetVolume, generalStepSize)) {
				needsToContinue = true;
			}
			if (modifyVolumeByOneStep(sweetenerAudioSourceB, sweetenerAudioSourceBTargetVolume, generalStepSize)) {
				needsToContinue = true;
			}
			
			
			if (modifyVolumeByOneStep(ambientSoundSourceA, ambientSoundSourceATargetVolume, generalStepSize)) {
				needsToContinue = true;
			}
			if (modifyVolumeByOneStep(ambientSoundSourceB, ambientSoundSourceBTargetVolume, generalStepSize)) {
				needsToContinue = true;
			}

			// The looping pair only moves while an ambient set exists; its step is scaled by the
			// set's factor and kept at least 0.01.
			if (currentAmbientPlayer != null) {
				if (modifyVolumeByOneStep(loopingAudioSourceA, 
				                          loopingAudioSourceATargetVolume, boundFloat(generalStepSize*currentAmbientPlayer.instantLooperVolumeMod, 0.01f, 1))) {
					needsToContinue = true;
				}
				if (modifyVolumeByOneStep(loopingAudioSourceB, 
					loopingAudioSourceBTargetVolume, boundFloat(generalStepSize*currentAmbientPlayer.instantLooperVolumeMod, 0.01f, 1))) {
					needsToContinue = true;
				}
			}
			
			// Waits only while some source is still moving, so a pass in which every source is at
			// its target ends the coroutine.
			if (needsToContinue) {	yield return new WaitForSeconds(CHANGE_STEP_TIME);}
		} while (needsToContinue);
		
		isCrossFadeCoRoutineRunning = false;
	}

	#endregion

	#region OneShots
	 
	/// <summary>
	/// Returns null when the chosen type's volume is 0 or less. Otherwise it creates a registered
	/// looping source named after the clip without starting it; the caller plays it and ends it
	/// with stopClip.
	/// </summary>
	public AudioSource SetupLoopingClipAtPoint(AudioClip clip, Vector3 pos, AudioType audioType = AudioType.SOUND_EFFECT) {
		
		float volume = 0f;
		
		switch(audioType) {
		case AudioType.SOUND_EFFECT:
			volume = GetEffectsVolume();
			break;
		case AudioType.MUSIC:
			volume = getMusicVolume();
			break;
		}
		
		if (volume <= 0) {
			return null;
		}
		
		GameObject go = new GameObject(clip.name);
		go.transform.position = pos;
		audioSource = go.AddComponent<AudioSource>();
		audioSource.clip = clip;
		audioSource.volume = volume;
		audioSource.loop = true;
		
		AddSourceToManager(audioSource);
		
		return audioSource;
	}
	
	/// <summary>
	/// Creates and plays a one-shot at the volume of its type and removes it after playback; it
	/// returns null, playing nothing, when that volume is 0 or less.
	/// </summary>
	public AudioSource PlayClipAtPoint(AudioClip clip, Vector3 pos, AudioType audioType = AudioType.SOUND_EFFECT) {
		
		float volume = 0f;
		
		switch(audioType) {
		case AudioType.SOUND_EFFECT:
			volume = GetEffectsVolume();
			break;
		case AudioType.MUSIC:
			volume = getMusicVolume();
			break;
		}
		
		if (volume <= 0) {
			return null;
		}
		
		GameObject go = new GameObject(clip.name);
		go.transform.position = pos;
		audioSource = go.AddComponent<AudioSource>();
		audioSource.clip = clip;
		audioSource.volume = volume;
		
		StartCoroutine(PlayClipThenDestory(audioSource));
		
		return audioSource;
	}
	

	private IEnumerator PlayClipThenDestory(AudioSource audioSource) {

		AddSourceToManager(audioSource);
		
		audioSource.Play();
		// Waits half a second past the clip's length before removal.
		yield return new WaitForSeconds(audioSource.clip.length + .5f);
		
		RemoveSourceFromManager(audioSource);
	}
	
	/// <summary>
	/// Destroys the source's whole GameObject and unregisters it.
	/// </summary>
	public void stopClip(AudioSource audioSource) {
		RemoveSourceFromManager(audioSource);
	}
	
	#endregion
	
	/// <summary>
	/// Chooses which stored volume a one-shot uses.
	/// </summary>
	public enum AudioType { SOUND_EFFECT, MUSIC };
	
	#endregion


	#region source management


	/// <summary>
	/// Tracked one-shot and looping sources, keyed by instance ID.
	/// </summary>
	private Dictionary<int, AudioSource> sources = new Dictionary<int, AudioSource>();

	private void AddSourceToManager(AudioSource source)	{
		int id = source.GetInstanceID();
		if (!sources.ContainsKey(id)) {
			sources.Add(id, source);
		} else {
			Debug.LogWarning("Attempting to re-add an audio source to the SoundManager");
		}
	}

	private void RemoveSourceFromManager(AudioSource source) {

		// If object exists and it's not already destroyed then we can try to remove it

		if (source != null && source.gameObject != null) {
			int id = source.GetInstanceID();
			if (sources.ContainsKey(id)) {
				sources.Remove(id);
			} else {
				Debug.LogWarning("Failed to find and remove an audio source from the SoundManager");
			}
			// The GameObject is destroyed even when the source was not registered.
			GameObject.Destroy(source.gameObject);
		}
	}

	public void FadeOutSources() {
		StartCoroutine(FadeOutSourceCoRoutine());
	}

	private IEnumerator FadeOutSourceCoRoutine() {
		float volume = GetEffectsVolume();
		// Starts from the effects volume and lowers every tracked source by one tenth of it per
		// step: 1.0 drops by 0.1 over about 0.5 s. With volume 0 the loop is skipped.
		float volumeStepSize = volume/(CHANGE_TOTAL_TIME/CHANGE_STEP_TIME);
		while (volume > 0) {
			volume -= volumeStepSize;
			
			foreach(KeyValuePair<int, AudioSource> keyValue in sources) {
				AudioSource source = keyValue.Value;
				if (source != null) {
					source.volume = volume;
				}
			}
			yield return new WaitForSeconds(CHANGE_STEP_TIME);
		}
		foreach(KeyValuePair<int, AudioSource> keyValue in sources) {
			// Destroys the AudioSource components and empties the registry, so later stopClip
			// calls only log the not-found warning.
			if(keyValue.Value != null) { GameObject.Destroy(keyValue.Value); }
		}
		sources.Clear();
	}


	#endregion
}
