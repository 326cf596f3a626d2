/*
 * A popup with a title, a message and yes and no labels. The static factories build it from a
 * prefab, fill the four text meshes and return the script, so the caller can then assign
 * yesButtonPressed and noButtonPressed. A button click runs the matching callback and destroys the
 * popup. closeYesNoPopup closes the most recently awakened popup from outside. Both close paths
 * also remove any scene object named tutorial42.
 */
using UnityEngine;
using System.Collections;

public class YesNoPopupMenuScript : MonoBehaviour 
{

    /// <summary>
    /// Set on every Awake, so it points to the newest popup. After that popup is destroyed, Unity's
    /// null comparison treats the reference as null.
    /// </summary>
    private static YesNoPopupMenuScript instance;
	public static YesNoPopupMenuScript Instance
    {
        get { return instance; }
    }
	
	public System.Action yesButtonPressed;
	public System.Action noButtonPressed;
	
	public TextProcessor titleTextMesh;
	public TextProcessor messageTextMesh;
	public TextProcessor yesButtonTextMesh;
	public TextProcessor noButtonTextMesh;
	
    public GameObject tutorial1; 
    
    void Awake()
    {
        instance = this;
    }

	// Use this for initialization
	protected virtual void Start () 
	{
		// Reparents the popup under the HUD and stops child animations from starting by
		// themselves.
		transform.parent = HUD.Instance.transform;
		foreach(Animation TempAnimation in this.GetComponentsInChildren<Animation>())
		{
			TempAnimation.playAutomatically = false;
		}
	}
	
	
	public static YesNoPopupMenuScript makeNewPopup(string title, string message, string yesButtonName, string noButtonName)
	{
        GameObject newPopup = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Menus/YesNoPopupMenu");
		YesNoPopupMenuScript newPopupScript = newPopup.GetComponent<YesNoPopupMenuScript>();
        newPopupScript.setUp(title, message, yesButtonName, noButtonName);
        return newPopupScript;
	}
    
	public static YesNoPopupMenuScript makeNewPopupNoLocalizing(string title, string message, string yesButtonName, string noButtonName)
	{
        GameObject newPopup = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Menus/YesNoPopupMenu");
		YesNoPopupMenuScript newPopupScript = newPopup.GetComponent<YesNoPopupMenuScript>();
        newPopupScript.setUpNoLocalizing(title, message, yesButtonName, noButtonName);
        return newPopupScript;
	}

    /// <summary>
    /// Works like makeNewPopup but builds from the larger prefab, using the localizing setUp.
    /// </summary>
    public static YesNoPopupMenuScript makeNewPopupBig(string title, string message, string yesName, string noName)
    {
        YesNoPopupMenuScript newPopupScript = ComplexGuiUtilities.createGameObjectAndGetComponent<YesNoPopupMenuScript>("Prefabs/Menus/YesNoPopupMenu_Big");
        Debug.Log("newPopupScript = " + newPopupScript);

        newPopupScript.setUp(title, message, yesName, noName);

        return newPopupScript;
    }
	
	/// <summary>
	/// Differs from setUp only in calling OnSetTextNoLocalizing instead of OnSetText on each of the
	/// four meshes.
	/// </summary>
	public void setUpNoLocalizing(string title, string message, string yesButtonName, string noButtonName)
	{
		this.titleTextMesh.OnSetTextNoLocalizing(title);
		this.messageTextMesh.OnSetTextNoLocalizing(message);
		this.yesButtonTextMesh.OnSetTextNoLocalizing(yesButtonName);
		this.noButtonTextMesh.OnSetTextNoLocalizing(noButtonName);
	}
	
	public void setUp(string title, string message, string yesButtonName, string noButtonName)
	{
		this.titleTextMesh.OnSetText(title);
		this.messageTextMesh.OnSetText(message);
		this.yesButtonTextMesh.OnSetText(yesButtonName);
		this.noButtonTextMesh.OnSetText(noButtonName);
	}
	
	/// <summary>
	/// "btn_back" counts as No. The callback runs before closing because closing clears
	/// both callbacks.
	/// </summary>
	public void OnGUIButtonClicked(GUIButton b)
	{
		switch(b.name)
		{
		case "NoButton":
		case "btn_back":
			if(noButtonPressed != null)
			{
				noButtonPressed();
			}
			closeThisPopup();
			break;

		case "YesButton":
			if(yesButtonPressed != null)
			{
				yesButtonPressed();
			}
			closeThisPopup();
			break;
		}
	}
	
	private void closeThisPopup()
	{
		// Callbacks are cleared first, so a click arriving before the deferred destroy runs no
		// callback.
		noButtonPressed = null;
		yesButtonPressed = null;
		// Destroy is deferred to the end of the frame, so the tutorial cleanup after it still
		// runs.
		GameObject.Destroy(gameObject);
		DestroyTutorialObject("tutorial42");
	}
	
	public static void closeYesNoPopup()
	{
		// Does nothing when no popup has awakened or when the last one is already destroyed.
		if (instance != null)
		{
			instance.noButtonPressed = null;
			instance.yesButtonPressed = null;
			
			GameObject.Destroy(instance.gameObject);
			
			DestroyTutorialObject("tutorial42");
		}
	}
	
    private IEnumerator tutorials()
    {
        if ( TutorialManager.Instance.hasntSeenTutorial( TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL ) ) 
        {
            tutorial1.SetActive(true);
		    tutorial1.SendMessage("setTutorialDetails", "tutorial_story_38|Popup", SendMessageOptions.DontRequireReceiver);
            TutorialManager.Instance.setSeenTutorial( TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL, true );
            // Waits frame by frame until the tutorial object is destroyed.
            while (tutorial1 != null)
                yield return new WaitForEndOfFrame();
        }
    }
    
    public static void DestroyTutorialObject(string gameObj)
    {
        // Find returns only an active object with that name, the first one found. If there is
        // none, nothing is destroyed.
        GameObject tutorial = GameObject.Find(gameObj);
        if(tutorial)
        {
            GameObject.Destroy(tutorial);
        }
    }
    
}
