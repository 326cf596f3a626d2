/*
 * Shows a newspaper headline box for a mission, animating it in with Show and out with Hide
 * through the InOutAnimationPlayer on the same object. Start tints the stamp from the current
 * district's colour when a MapManager exists. HideTemporarily hides the box and shows the same
 * mission again 5.3 seconds later. A call to Show or another HideTemporarily cancels a pending
 * reshow, because both stop the coroutine by its string name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NewspaperPopupBox : MonoBehaviour {
	public Material greenStartButtonMaterial;
	public Material blueStartButtonMaterial;
	public Material brownStartButtonMaterial;
	public Material yellowStartButtonMaterial;
	public Material whiteStartButtonMaterial;
	public Material purpleStartButtonMaterial;

	public Renderer stampRenderer;

	public TextProcessor newspaperHeadline;

	private MissionData missionData;
	private InOutAnimationPlayer ourAnimationPlayer;

	public void Start() {
		// Show and Hide use this player, so both need Start to have run first.
		ourAnimationPlayer = GetComponent<InOutAnimationPlayer>();

		if (MapManager.Instance != null) {
			DistrictData districtData = GameDataManager.Instance.districts[MapManager.Instance.name];
			// Colours outside the six cases leave the stamp material unchanged.
			switch (districtData.displayColour) {
				case DISTRICT_COLOUR.BLUE:
					stampRenderer.material = blueStartButtonMaterial;
					break;
				case DISTRICT_COLOUR.BROWN:
					stampRenderer.material = brownStartButtonMaterial;
					break;
				case DISTRICT_COLOUR.GREEN:
					stampRenderer.material = greenStartButtonMaterial;
					break;
				case DISTRICT_COLOUR.PURPLE:
					stampRenderer.material = purpleStartButtonMaterial;
					break;
				case DISTRICT_COLOUR.WHITE:
					stampRenderer.material = whiteStartButtonMaterial;
					break;
				case DISTRICT_COLOUR.YELLOW:
					stampRenderer.material = yellowStartButtonMaterial;
					break;
			}
		}
	}

	public void Show(string missionId)  {
		StopCoroutine("handleHideTemporarily");
		missionData = GameDataManager.Instance.missions[missionId];
		newspaperHeadline.OnSetText(missionData.description);
		ourAnimationPlayer.startPlayingForward();
	}

	public void Hide() {
		ourAnimationPlayer.startPlayingBackwards();
	}

	public void HideTemporarily() {
		StopCoroutine("handleHideTemporarily");
		StartCoroutine("handleHideTemporarily");
	}

	IEnumerator handleHideTemporarily() {
		Hide();
		yield return new WaitForSeconds(5.3f);
		Show(missionData.id);
	}
}
