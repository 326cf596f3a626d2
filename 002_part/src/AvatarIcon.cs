using UnityEngine;

/// <summary>
/// This a class that is critical to the character selection screen.
/// 
/// Given an Icon string passed from a corresponding set to the "SetButtons.cs"
/// component, this will dynamically load the icon by resource path.
/// </summary>
public class AvatarIcon : MonoBehaviour
{
	public Renderer icon;
	
	void Start ()
	{
	}
	
	public void createIcon(AvatarIcons item)
	{
		// Loads from Icons/Dravotix/ plus the identifier. A failed load or a non-texture asset sets a
		// null texture.
		icon.material.mainTexture = ResourceManager.Instance.Load("Icons/Dravotix/" + item.iconIdentifier, true) as Texture2D;
	}
}
