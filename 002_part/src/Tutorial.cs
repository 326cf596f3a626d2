/*
 * Shows one tutorial step. It splits an "id|view" string, looks up the first step of that tutorial
 * in game data, and fills in the speech text, speaker name, arrow, bubble position and face icon.
 * Each part is skipped when its reference is unset. The spotlight is moved and toggled separately.
 * A button click passes the step id and text to OmnitureUtilities and then destroys the tutorial
 * object.
 */
using UnityEngine;
using System;

public class Tutorial : MonoBehaviour {
	public TextProcessor speech;
	public TextProcessor dravotixName;
	public GameObject txtBox;
	public GameObject spotlight;
	public GameObject arrow;
	public Renderer bubbleIcon;

	private TutorialData tutorialData;

	public void setTutorialDetails(string tutorialIDView)
	{

		// A string with no "|" yields one element, so reading index 1 throws. Any segments after
		// the second are ignored.
		string[] tutorialID_view = tutorialIDView.Split('|');

		string tutorialID = tutorialID_view[0];
		string view = tutorialID_view[1];

		// this is the first tutorial data.
		if( GameDataManager.Instance.tutorialData.ContainsKey( tutorialID ) == false ) {
			Debug.LogError( "No tutorial data for id: " + tutorialID );
			return;
		}

		// Only the first entry of the tutorial's list is shown here; later entries are reachable
		// only through setTutorialDetailsExplicit.
		setTutorialDetailsExplicit( GameDataManager.Instance.tutorialData[ tutorialID ][ 0 ], view );
	}

	public void setTutorialDetailsExplicit(TutorialData tutorialToDisplay, string view) {
		tutorialData = tutorialToDisplay;

		if(speech) {
			speech.OnSetText( tutorialData.text );
		}

		if(dravotixName) {
			dravotixName.OnSetText( tutorialData.dravotixName );
		}

		if(arrow) {
			// arrowPosition is a local position and arrowDirection is applied as Euler angles.
			arrow.transform.localPosition = tutorialData.arrowPosition;
			arrow.transform.localEulerAngles = tutorialData.arrowDirection;
		}

		if(txtBox) {
			// Each view has fixed local coordinates for each bubble slot. For example, CityHud
			// slot 3 puts the box at 247, -529. An unknown view or slot leaves the text box where
			// it was.
			if(view.Equals("CityHud")) {

				if(tutorialData.bubblePosition.Equals("1")) {
					txtBox.transform.localPosition = new Vector3(247f, -246f, 21f);
				}

				if(tutorialData.bubblePosition.Equals("2")) {
					txtBox.transform.localPosition = new Vector3(-250f, -246f, 21f);
				}

				if(tutorialData.bubblePosition.Equals("3")) {
					txtBox.transform.localPosition = new Vector3(247f, -529f, 21f);
				}

				if(tutorialData.bubblePosition.Equals("4")) {
					txtBox.transform.localPosition = new Vector3(-250f, -529f, 21f);
				}

			} else if(view.Equals("MapCustHud")) {

				if(tutorialData.bubblePosition.Equals("1")) {
					txtBox.transform.localPosition = new Vector3(84f, -165f, 100f);
				}

				if(tutorialData.bubblePosition.Equals("2")) {
					txtBox.transform.localPosition = new Vector3(-138f, -215f, 21f);
				}

				if(tutorialData.bubblePosition.Equals("3")) {
					txtBox.transform.localPosition = new Vector3(86f, -447f, 21f);
				}

				if(tutorialData.bubblePosition.Equals("4")) {
					txtBox.transform.localPosition = new Vector3(-124f, -356f, 21f);
				}

			} else if(view.Equals("ShootingHud")) {

				if(tutorialData.bubblePosition.Equals("1")) {
					txtBox.transform.localPosition = new Vector3(77f, -217f, -170f);
				}
				
				if(tutorialData.bubblePosition.Equals("2")) {
					txtBox.transform.localPosition = new Vector3(721f, -246f, 21f);
				}
				
				if(tutorialData.bubblePosition.Equals("3")) {
					txtBox.transform.localPosition = new Vector3(247f, -556f, 21f);
				}
				
				if(tutorialData.bubblePosition.Equals("4")) {
					txtBox.transform.localPosition = new Vector3(721f, -556f, 21f);
				}


			} else if(view.Equals("IndependantPopup")) {
				// This view also adds a Popup component each time a step is set.
				gameObject.AddComponent<Popup>();
				if(tutorialData.bubblePosition.Equals("1")) {
					txtBox.transform.localPosition = new Vector3(-262f, 97f, 21f);
				} else if (tutorialData.bubblePosition.Equals("2")) {
					txtBox.transform.localPosition = new Vector3(245f, 97f, 21f);
				}
			} else if (view.Equals ("STORE")) {
				// STORE has no slot 3, so that value leaves the box unmoved.
				if (tutorialData.bubblePosition.Equals ("1")) {
					txtBox.transform.localPosition = new Vector3 (-262f, 97f, -51f);
				} else if (tutorialData.bubblePosition.Equals ("2")) {
					txtBox.transform.localPosition = new Vector3 (245f, 97f, -51f);
				} 
				else if (tutorialData.bubblePosition.Equals ("4")) {
					txtBox.transform.localPosition = new Vector3 (245f, -297f, -51f);
				}



			}
		}

		if(bubbleIcon) {
			// The face texture is loaded from Icons/story/ plus bubbleFace. The as-cast gives null
			// if the asset is not a Texture2D.
			bubbleIcon.material.mainTexture = ResourceManager.Instance.Load (  "Icons/story/" + tutorialData.bubbleFace, true  ) as Texture2D;
		}
	}

	/// <summary>
	/// Every spotlight call does nothing when no spotlight is assigned.
	/// </summary>
	public void setSpotlightPosition(Vector3 newPosition) {
		if(spotlight)
		{
			spotlight.transform.localPosition = newPosition;
		}
	}

	public void enableSpotlight() {
		if(spotlight)
		{
			spotlight.SetActive(true);
		}
	}

	public void disableSpotlight() {
		if(spotlight)
		{
			spotlight.SetActive(false);
		}
	}

	/// <summary>
	/// Any button ends the step: it reports the current step and then destroys the whole tutorial
	/// object.
	/// </summary>
	private void OnGUIButtonClicked(GUIButton b) {

		OmnitureUtilities.Instance.OmnitureFTUEEvent ( this.tutorialData.id, this.tutorialData.text);

		Destroy (gameObject);
	}

}
