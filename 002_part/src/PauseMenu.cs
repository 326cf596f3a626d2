/*
 * Pause popup: when it is added, it pauses the game and the music after the next fixed update. Its
 * buttons resume play, open the options popup, or, once the FTUE tutorial has been seen, ask
 * whether to end the mission.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PauseMenu : MonoBehaviour {
	public GUIButton endMissionButton;

	private void OnPopupAdded(){
		// Before the FTUE tutorial is seen, End Mission is disabled, and the click handler also
		// ignores it in that state.
		if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE)) {
			endMissionButton.disable();
		}
		StartCoroutine( DelayedPause() );
	}
	
	private IEnumerator DelayedPause () {
		yield return new WaitForFixedUpdate();
		Debug.LogWarning("Pausing game");
		PopupManager.Instance.pauseGame();
		SoundManager.Instance.pauseMusic();
	}
	
	private void OnGUIButtonClicked(GUIButton b){
		
		if(b.name == "btn_EndMission") {
			if(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.FTUE)) {
				// Unpauses for 0.3 seconds and then pauses again while the confirmation popup
				// comes up.
				StartCoroutine("YesNoPopupFix");
				
				YesNoPopupMenuScript yesNoPopup = YesNoPopupMenuScript.makeNewPopup("End Mission?",
		                                                       "Do you really want to end the mission? You will lose any xp or coins gained so far.",
		                                                       "Yes", "No");
				// On Yes the game is unpaused, pooled objects are cleared, the story mission is
				// re-updated and the map is put in Building mode before the quit flag is set;
				// music is stopped, then resumed, and the popup closes.
				yesNoPopup.yesButtonPressed += () => {
					Debug.Log("PauseMenu: unpauseGame");
					PopupManager.Instance.unpauseGame();
					ObjectPool.Instance.destroyObjectsInPool();
					MissionManager.Instance.reupdateCurrentStoryMission();
					MapManager.Instance.OnSwitchMode(MapMode.Building);
					MissionManager.Instance.MissionWasQuit = true;
					SoundManager.Instance.stopMusic();
					UnpauseSound();
					SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);					
				};	
			}
		} else if(b.name == "btn_resume") {
			PopupManager.Instance.unpauseGame();
			UnpauseSound();
			SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
		} else if(b.name == "btn_options") {
			ComplexGuiUtilities.createGameObjectFromResources ("Prefabs/Popups/UI_OPTIONS");
		}
	}
	
	private void UnpauseSound()	{
		SoundManager.Instance.resumeMusic();
	}
	
	private IEnumerator YesNoPopupFix () {
		PopupManager.Instance.unpauseGame();
		yield return new WaitForSeconds(.3f);
		PopupManager.Instance.pauseGame();
	}
}
