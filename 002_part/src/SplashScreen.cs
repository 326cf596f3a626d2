/*
 * Shows the Android splash texture on the logo and plays this object's animation. It then asks
 * ancestors to reset the camera and pinner, destroys itself and fires the bootloader's
 * splash-complete event.
 */
using UnityEngine;
using System.Collections;

public class SplashScreen : MonoBehaviour
{
	public Texture2D splashiPadLo;
	public Texture2D splashiPadHi;
	public Texture2D splashRetinaLo;
	public Texture2D splashRetinaHi;
	public Texture2D splashAndroid;
	public GameObject wellezoLogo;
	
	CameraSizeChanger cameraSizeChanger;

	void Awake()
	{
        wellezoLogo.transform.localScale = new Vector3(1280f, 768f, 1f);
        wellezoLogo.renderer.material.mainTexture = splashAndroid;
	}
	
	IEnumerator Start()
	{
        // Waits 0.8 seconds less than the time PlayAnimationForwards returns.
        yield return new WaitForSeconds(ComplexGuiUtilities.PlayAnimationForwards(animation, null) - 0.8f);
		
		SendMessageUpwards("ResetCamera", SendMessageOptions.DontRequireReceiver);
		SendMessageUpwards("ResetPinner", SendMessageOptions.DontRequireReceiver);
        
		Destroy(gameObject);
		Bootloader.Instance.splashComplete.Fire();
	}
}
