using UnityEngine;
/// <summary>
/// Base menu that overrides the HUD.
/// </summary>
public class HUDOverrideMenu : MonoBehaviour
{
	// Use this for initialization
	protected virtual void Start()
	{

	}

	/// <summary>
	/// Handles all GUI button clicks.
	/// </summary>
	/// <param name="b">The button that was clicked.</param>
	protected virtual void OnGUIButtonClicked(GUIButton b)
	{
		
	}
}
