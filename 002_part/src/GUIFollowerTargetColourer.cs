/*
 * Swaps this object's renderer between its starting material and three highlight materials loaded
 * in Start, to show whether a follower target can be interacted with. The setters only assign a
 * prebuilt material, so they rely on Start having run first.
 */
using UnityEngine;

public class GUIFollowerTargetColourer : MonoBehaviour {
	
	private Renderer ourRenderer;
	private Material canInteract;
	private Material canInteractOver;
	private Material cantInteract;
	private Material originalMaterial;
	private Texture2D originalTexture;

	// Use this for initialization
	void Start () {
		ourRenderer = renderer;
		originalMaterial = renderer.material;
		// This texture is copied onto each highlight material below, so a highlight keeps the
		// object's own image.
		originalTexture = originalMaterial.mainTexture as Texture2D;
		
		canInteract = ResourceManager.Instance.Load("Materials/GUIFollowerEffects/FollowerTarget_CanInteract", true) as Material;
		canInteract.mainTexture = originalTexture;
		
		canInteractOver = ResourceManager.Instance.Load("Materials/GUIFollowerEffects/FollowerTarget_CanInteractOver", true) as Material;
		canInteractOver.mainTexture = originalTexture;
		
		cantInteract = ResourceManager.Instance.Load("Materials/GUIFollowerEffects/FollowerTarget_CantInteract", true) as Material;
		cantInteract.mainTexture = originalTexture;
	}

	public void setToNormalMaterial() {
		ourRenderer.material = originalMaterial;
	}
	
	public void setToCanInteractMaterial() {
		ourRenderer.material = canInteract;
	}
	
	public void setToCanInteractOverMaterial() {
		ourRenderer.material = canInteractOver;
	}
	
	public void setToCantInteractMaterial() {
		ourRenderer.material = cantInteract;
	}
}
