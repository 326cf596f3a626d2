/*
 * A debug menu that grants currencies, experience and mission chance, unlocks districts, jumps to
 * a story mission or resets progress. Start unpauses the game and remembers the earlier pause
 * state, and Close restores that state after a reset. Each coin, brick and ticket grant is logged
 * to two analytics services through OmnitureHandleCheat.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CheatMenu : MonoBehaviour 
{
	public TextMesh jumpTextField;
	
	int maxMission;
	bool gameWasPaused = false;
	
	
	private void Start()
	{
		// The pause state is saved so that Close can pause the game again if it was paused before.
		gameWasPaused = PopupManager.Instance.isPaused();
		PopupManager.Instance.unpauseGame();
		maxMission = MissionManager.Instance.getTotalStoryMissionIndex();
		jumpTextField.text = "Enter Here: 1 - " + maxMission;
		OmnitureUtilities.Instance.OmnitureUIEvent("cheat_dialog", "view");
	}
	
	private void Close()
	{
		GameStateManager.Instance.Reset();
		UnityEngine.Object.Destroy(gameObject);
		if(gameWasPaused){PopupManager.Instance.pauseGame();}
	}
	
	private void OnGUIButtonClicked(GUIButton b)
	{
		switch(b.name)
		{
        case "closeButton":
            // Closing here skips Close, so there is no state reset and no re-pause.
            UnityEngine.Object.Destroy(gameObject);
			
            break;
        case "coinsButton":
            AccountManager.Instance.UpdateCoins(1000000, true);
			OmnitureHandleCheat(1000000, "coins");
            break;
        case "bricksButton":
            AccountManager.Instance.UpdateBricks(250000, true);
			OmnitureHandleCheat(250000, "bricks");
            break;
        case "ticketsButton":
            AccountManager.Instance.UpdateTickets(50, true);
			OmnitureHandleCheat(50, "tickets");
            break;
        case "levelButton":
            // Adds exactly the experience still needed for the next level, so the player levels up
            // once.
            AccountManager.Instance.AddExperience(AccountManager.Instance.LevelUpExperienceRequired - AccountManager.Instance.Experience);
			AccountManager.Instance.UpdateExperience(true);
            break;
		case "districtsButton":
			ConfigurationManager.Instance.unlockAllDistricts = true;
			SceneManager.Instance.OnLoadScene("cityView", SceneManager.FadeOutType.FADE_OUT, SceneManager.FadeInType.FADE_IN, null);
			break;
		case "jumpButton":
			int missionToJumpTo;
			string fieldText = jumpTextField.text;
			if(string.IsNullOrEmpty(fieldText))
			{
				// Falls back to the SysFontText text when the TextMesh is empty.
				fieldText = jumpTextField.GetComponent<SysFontText>().Text;
			}
			// Only a parse failure shows the error popup; the number is passed on unchecked
			// against 1 to maxMission.
			if(int.TryParse(fieldText, out missionToJumpTo)){
				YesNoPopupMenuScript jumpYesNo = YesNoPopupMenuScript.makeNewPopupNoLocalizing("Jump to Mission?", "Are you sure you want to jump\nto the mission: " + MissionManager.Instance.getMissionIDByIndex(missionToJumpTo) + "?\nYou will lose all mission progress.", "Yes", "No");
				jumpYesNo.yesButtonPressed += () => {
					Debug.LogWarning("Skipping tutorials!!!!!!!");
					TutorialManager.Instance.Skip();
					MissionManager.Instance.goToMission(missionToJumpTo, true);
					AccountManager.Instance.allowCityUI = true;
					SceneManager.Instance.OnLoadScene("cityView", SceneManager.FadeOutType.FADE_OUT, SceneManager.FadeInType.FADE_IN, null);
				};
			} else {
				GenericNoticePopupMenu.makeNewPopupNoLocalizing("Invalid Mission Index", "The index: \"" + fieldText + "\".\nIt should be an int between 1 and " + maxMission + ".", "Oops", GenericNoticePopupMenu.BUTTON_COLOR.RED);
			}
			
			break;
		case "missionChanceButton":
			// Adds the difference, which sets the chance to 5; a chance of 2 gets +3.
			AccountManager.Instance.UpdateMissionChance(5-AccountManager.Instance.MissionChance, true);
			Debug.Log(AccountManager.Instance.MissionChance);
			break;
		case "resetButton":
			YesNoPopupMenuScript newPopup = YesNoPopupMenuScript.makeNewPopup("Reset?", "Are you sure you want to reset?\nYou will lose all progress.", "Yes", "No");
			// Yes runs Close, which resets the game state.
			newPopup.yesButtonPressed += Close;
			break;
		}
	}
	
	/// <summary>
	/// Sends one economy event to both services with the same fields. Any type other than "coins"
	/// or "bricks" is logged as tickets.
	/// </summary>
	private void OmnitureHandleCheat(int amount, string type) {
		if(type == "coins") {
			OmnitureHandler.Instance.logEvent("ztrack_economy", new Dictionary<string, string>{
			{"Amount", amount.ToString()},
			{"Currency", "kcvi_coins"},
			{"Currency_flow", "free_credit"},
			{"Kingdom", "cheat"}
		});
		UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new Dictionary<string,object>{
			{"Amount", amount.ToString()},
			{"Currency", "kcvi_coins"},
			{"Currency_flow", "free_credit"},
			{"Kingdom", "cheat"}});
		} else if (type == "bricks") {
			OmnitureHandler.Instance.logEvent("ztrack_economy", new Dictionary<string, string>{
			{"Amount", amount.ToString()},
			{"Currency", "kcvi_bricks"},
			{"Currency_flow", "free_credit"},
			{"Kingdom", "cheat"}
		});
		UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new Dictionary<string,object>{
			{"Amount", amount.ToString()},
			{"Currency", "kcvi_bricks"},
			{"Currency_flow", "free_credit"},
			{"Kingdom", "cheat"}});
		}
		else {
			OmnitureHandler.Instance.logEvent("ztrack_economy", new Dictionary<string, string>{
			{"Amount", amount.ToString()},
			{"Currency", "kcvi_tickets"},
			{"Currency_flow", "free_credit"},
			{"Kingdom", "cheat"}
		});
		UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new Dictionary<string,object>{
			{"Amount", amount.ToString()},
			{"Currency", "kcvi_tickets"},
			{"Currency_flow", "free_credit"},
			{"Kingdom", "cheat"}});
		}
	}
}
