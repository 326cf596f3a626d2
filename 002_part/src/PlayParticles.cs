/*
 * Plays particle systems by list index. Ten fixed-name methods cover indices 0 to 9, and a
 * comma-separated variant accepts any index.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Attach this to a Game Object to play up to
/// 10 particle systems from an animation in Unity3d
/// </summary>
public class PlayParticles : MonoBehaviour
{
	public List<ParticleSystem> particles = new List<ParticleSystem>();

	void Awake()
	{
		// This only warns; the list is not trimmed, and entries past the tenth can still be
		// reached through playMultipleParticles.
		if(particles.Count > 10)
		{
			Debug.LogWarning ("PlayParticles animation script only accepts 10 max particle systems");
		}
	}
	private void PlayParticleOne()
	{
		playParticle(0);
	}
	
	private void PlayParticleTwo()
	{
		playParticle(1);
	}
	
	private void PlayParticleThree()
	{
		playParticle(2);
	}
	
	private void PlayParticleFour()
	{
		playParticle(3);
	}
	
	private void PlayParticleFive()
	{
		playParticle(4);
	}
	
	private void PlayParticleSix()
	{
		playParticle(5);
	}
	
	private void PlayParticleSeven()
	{
		playParticle(6);
	}
	
	private void PlayParticleEight()
	{
		playParticle(7);
	}
	
	private void PlayParticleNine()
	{
		playParticle(8);
	}
	
	private void PlayParticleTen()
	{
		playParticle(9);
	}
	
	private void playParticle(int partcileNumber)
	{
		// An index at or past the end of the list, or a null entry, logs an error instead of
		// throwing.
		if(partcileNumber < particles.Count && particles[partcileNumber] != null)
		{
			particles[partcileNumber].Play();
			return;
		}
		else
		{
			Debug.LogError("ParticleSytem: " + partcileNumber + " isn't in the list or is null.");
		}
	}
	
	private void playMultipleParticles(string particlesToPlay)
	{
		foreach(var particleStr in particlesToPlay.Split(','))
		{
			// Parsing is strict: "1,3" plays entries 1 and 3, and a non-numeric entry throws.
			playParticle(int.Parse(particleStr.Trim()));
		}
	}
}
