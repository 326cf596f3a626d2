/*
 * Shows or hides a "new" label for one UI location by asking NewLabelDisplayManager, and registers
 * with that manager in Start; the label defaults to this object.
 */
using UnityEngine;

public class NewLabelLocation : MonoBehaviour {
	
	public GameObject ourNewLabel;
	public NewLocationUILabels ourLabelToShow = NewLocationUILabels.DRAVOTIX_STORE_BUTTON;
	
	// Use this for initialization
	void Start () {
		if(ourNewLabel == null)
		{
			ourNewLabel = gameObject;
		}
		NewLabelDisplayManager.Instance.registerNewLabelLocation(this);
		CheckIfShouldDisplay();
	}
	
	void OnEnabled()
	{
		CheckIfShouldDisplay();
	}
	
	public void CheckIfShouldDisplay()
	{
		if(this != null)
		{
			ourNewLabel.SetActive(NewLabelDisplayManager.Instance.shouldShowNewLabelForUI(ourLabelToShow));
		}
	}
}
