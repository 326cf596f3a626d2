/*
 * Disables the assigned playerShadow renderer when TurnOffPlayerShadow is invoked.
 */
using UnityEngine;

public class PlayerEscapeEvent : MonoBehaviour
{
	public Renderer playerShadow;
	
	private void TurnOffPlayerShadow()
	{
		playerShadow.enabled = false;
	}
}
