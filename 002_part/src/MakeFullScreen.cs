using UnityEngine;

/// <summary>
/// WARNING: This script should be attached to an object that has loaded textures.
/// </summary>
public class MakeFullScreen : MonoBehaviour 
{
	// if this is not checked, the aspect ratio will be ignored, and the background will stretch to the edges of the scrreen
	public bool preserveAspectRatio = false;
	
	// this is only relevent when preserveAspectRatio is true. We can preserve aspect
	// ratio if we rotate our image by 90 degrees.
	public IMAGE_ROTATION imageRotationForPerserveAspectRation;
	
	/// <summary>
	/// Runs on the OnPopupAdded message and uses the popup camera active at that moment. Each run
	/// multiplies the current scale, so repeated messages compound.
	/// </summary>
	void OnPopupAdded()
	{
		if(preserveAspectRatio)
		{
			MakeFullScreenPreserveAspectRation();
		}
		else
		{
			MakeFullScreenIgnoreAspectRation();
		}
	}

	/// <summary>
	/// This function changes the size of our texture to match the size of the screen, with or without preservation of aspect ratio
	/// </summary>
	public void MakeFullScreenPreserveAspectRation()
	{
		// Frist store the current height and width of the screen... like a boss.
		int screenHeight = Screen.height;
		int screenWidth = Screen.width;
		
		// Needs a Texture2D on the material. Without one it logs an error and leaves the scale
		// unchanged.
		Texture2D itex = (renderer.material.mainTexture as Texture2D);
		
		if(itex == null)
		{
			Debug.LogError("MakeFullScreen set with preserverAspectRatio, but our renderer's texture doesn't have a texture in it. On: " + ComplexGuiUtilities.GetHierarchyName(this));
			return;
		}
		
		float textureHeight = itex.height;
		float textureWidth = itex.width;

		// NINETY_DEGREES_OFF swaps the texture's width and height for the aspect calculation.
		if (imageRotationForPerserveAspectRation == IMAGE_ROTATION.NINETY_DEGREES_OFF)
		{
			textureHeight = itex.width;
			textureWidth = itex.height;
		}
		
		Camera activePopupCamera = PopupManager.Instance.GetActivePopupCamera();

		// Store the bounds of our background object
		Bounds bounds = renderer.bounds;
		
		// These will be the points of our bounds in screen space so we can determin the number of pixels...
		Vector3 minPos = activePopupCamera.WorldToScreenPoint(bounds.min);
		// The corners projected to screen space give the object's pixel size. Either axis can come
		// out negative, hence the sign flips below.
		Vector3 maxPos = activePopupCamera.WorldToScreenPoint(bounds.max);
		
		Bounds screenSpaceBounds;
		screenSpaceBounds = new Bounds();
		
		// X increases to the right
		// Y increases to the top
		// Z is unclear.  it is possible that Z decreases to the right but that doesn't matter for what we are doing, we're 2d
		screenSpaceBounds.SetMinMax(minPos, maxPos);
		
		// Store the bounds of our background in terms of total pixels
		float bgWidthPixels = screenSpaceBounds.size.x;
		float bgHeightPixels = screenSpaceBounds.size.y;
		
		// I need these to be positive.  For some reason y turns up negative...
		if(bgHeightPixels < 0)
			bgHeightPixels *= -1;
		
		if(bgWidthPixels < 0)
			bgWidthPixels *= -1;
		
		// Calculate how much larger (or smaller) the background should be to fill the screen
		float horizontalScalingFactor = screenWidth / bgWidthPixels;
		float verticalScalingFactor = screenHeight / bgHeightPixels;

		Debug.Log("horizontalScalingFactor = " + horizontalScalingFactor);
		Debug.Log("verticalScalingFactor = " + verticalScalingFactor);
		// The smaller factor is kept and the other is derived so their ratio equals texture width
		// over height. With 1.5 vertical and a 1024x768 texture, horizontal becomes 2.
		if (horizontalScalingFactor > verticalScalingFactor)
		{
			horizontalScalingFactor = (verticalScalingFactor * textureWidth) / textureHeight;
		}
		else
		{
			verticalScalingFactor = (horizontalScalingFactor * textureHeight) / textureWidth;
		}
		
		// Actually rescale our background

		Vector3 newWidthHeight = transform.localScale;
		float transformzRotation = transform.localEulerAngles.z;

		// if our object has a 90 or 270 degree rotation around z, then the width is effectively the height
		// if we don't have this special case, then our background will never preservie aspect ratio
		if(Mathf.Abs(Mathf.DeltaAngle(transformzRotation, 90.0f)) < 45.0f || Mathf.Abs(Mathf.DeltaAngle(transformzRotation, 270.0f)) < 45.0f)
		{
				newWidthHeight.x *= verticalScalingFactor;
				newWidthHeight.y *= horizontalScalingFactor;
		}
		else
		{
				newWidthHeight.x *= horizontalScalingFactor;
				newWidthHeight.y *= verticalScalingFactor;
		}
		
		// Multiplies the existing localScale rather than setting an absolute size.
		transform.localScale = newWidthHeight;
	}
	
	public void MakeFullScreenIgnoreAspectRation()
	{
		// Frist store the current height and width of the screen... like a boss.
		int screenHeight = Screen.height;
		int screenWidth = Screen.width;
		
		Camera activePopupCamera = PopupManager.Instance.GetActivePopupCamera();

		// Store the bounds of our background object
		Bounds bounds = renderer.bounds;
		
		// These will be the points of our bounds in screen space so we can determin the number of pixels...
		Vector3 minPos = activePopupCamera.WorldToScreenPoint(bounds.min);
		Vector3 maxPos = activePopupCamera.WorldToScreenPoint(bounds.max);
		
		Bounds screenSpaceBounds;
		screenSpaceBounds = new Bounds();
		
		// X increases to the right
		// Y increases to the top
		// Z is unclear.  it is possible that Z decreases to the right but that doesn't matter for what we are doing, we're 2d
		screenSpaceBounds.SetMinMax(minPos, maxPos);
		
		// Store the bounds of our background in terms of total pixels
		float bgWidthPixels = screenSpaceBounds.size.x;
		float bgHeightPixels = screenSpaceBounds.size.y;
		
		// I need these to be positive.  For some reason y turns up negative...
		if(bgHeightPixels < 0)
			bgHeightPixels *= -1;
		
		if(bgWidthPixels < 0)
			bgWidthPixels *= -1;
		
		// Calculate how much larger (or smaller) the background should be to fill the screen
		float horizontalScalingFactor = screenWidth / bgWidthPixels;
		float verticalScalingFactor = screenHeight / bgHeightPixels;
		
		// Actually rescale our background
		Vector3 newWidthHeight = transform.localScale;
		// Axes scale independently, so 2 and 1.5 give a non-uniform stretch.
		newWidthHeight.x *= horizontalScalingFactor;
		newWidthHeight.y *= verticalScalingFactor;

		transform.localScale = newWidthHeight;
	}
}
