/*
 * Provides an OnComplete method that does nothing when called.
 */
using UnityEngine;

public class ParticleDestroyer : MonoBehaviour
{
	public void OnComplete()
	{
	}
}
