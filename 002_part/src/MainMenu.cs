/*
 * Maps button names to actions: three buttons load scenes by name with a fade out and fade in, one
 * starts the QR scanner, and any other name does nothing.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour 
{
	private void OnGUIButtonClicked(GUIButton b)
	{
		switch(b.name)
		{	
			// Scene names are literal strings, so renaming a scene means editing the matching case
			// here.
			case "ZombieTestButton":		
					SceneManager.Instance.OnLoadScene("artedZombies", SceneManager.FadeOutType.FADE_OUT, SceneManager.FadeInType.FADE_IN, null);
			break;
			
			case "PlayTestCustomButton":		
					SceneManager.Instance.OnLoadScene("MapCustomizationTest", SceneManager.FadeOutType.FADE_OUT, SceneManager.FadeInType.FADE_IN, null);
			break;
			
			case "PlayTestCityButton":		
					SceneManager.Instance.OnLoadScene("CityViewTest", SceneManager.FadeOutType.FADE_OUT, SceneManager.FadeInType.FADE_IN, null);
			break;
			
			case "ScanQRCodeButton":
					QRManager.Instance.StartScanner();
			break;
		}
	}
}
