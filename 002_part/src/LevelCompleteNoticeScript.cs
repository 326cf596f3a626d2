/*
 * Returns to the map scene with a fade out and fade in when the button named GoBackButton is
 * clicked, and ignores every other button name.
 */
using UnityEngine;

public class LevelCompleteNoticeScript : MonoBehaviour
{
	private void OnGUIButtonClicked(GUIButton b)
	{
		switch(b.name)
		{	
			case "GoBackButton":					
					SceneManager.Instance.OnLoadScene("map_implementation", SceneManager.FadeOutType.FADE_OUT, SceneManager.FadeInType.FADE_IN, null);
			break;
		}
	}
}
