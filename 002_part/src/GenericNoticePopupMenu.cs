/*
 * Shows a notice with a title, a message and a single red or green button, built from a normal or
 * a larger prefab, with or without translation of the texts. Each factory creates the prefab, so
 * Awake points Instance at it, and setup then fills the texts and leaves only the chosen button
 * active. Start parents it under the HUD. Any button click invokes buttonPressed once, clears it
 * and sends a ClosePopup message to the object's components.
 */
using UnityEngine;
/// <summary>
/// This is a generic popup for the game.
/// </summary>
public class GenericNoticePopupMenu : MonoBehaviour
{
    /// <summary>
    /// Only the most recently created notice is reachable through it; closeNoticePopup closes that
    /// one, not necessarily the one clicked.
    /// </summary>
    private static GenericNoticePopupMenu instance;
    /// <summary>
    /// Decides which of the two button objects is shown. The other one is deactivated.
    /// </summary>
    public enum BUTTON_COLOR {GREEN, RED};

    /// <summary>
    /// Invoked on any button click and cleared afterwards. closeNoticePopup clears it without
    /// invoking it.
    /// </summary>
    public System.Action buttonPressed;
	public TextProcessor titleTextMesh;
	public TextProcessor messageTextMesh;
    public TextProcessor greenButtonTextMesh;
    public TextProcessor redButtonTextMesh;
    public GameObject greenButton;
    public GameObject redButton;
	
	public static GenericNoticePopupMenu Instance
	{
		get
		{
			return instance;
		}
	}

	void Awake() 
	{
		instance = this;
	}

	// Use this for initialization
	void Start () 
	{
		this.transform.parent = HUD.Instance.transform;
	}

    public static GenericNoticePopupMenu makeNewPopup(string title, string message, string buttonName, BUTTON_COLOR buttonToUse)
	{
		GenericNoticePopupMenu script;
		
		script = ComplexGuiUtilities.createGameObjectAndGetComponent<GenericNoticePopupMenu>("Prefabs/Menus/GenericNoticePopupMenu");
        script.setUp(title,message,buttonName, buttonToUse);


        return script;
	}

    public static GenericNoticePopupMenu makeNewPopupNoLocalizing(string title, string message, string buttonName, BUTTON_COLOR buttonToUse)
    {
        GenericNoticePopupMenu script;

        script = ComplexGuiUtilities.createGameObjectAndGetComponent<GenericNoticePopupMenu>("Prefabs/Menus/GenericNoticePopupMenu");
        script.setUpNoLocalizing(title, message, buttonName, buttonToUse);


        return script;
    }


    //Same as above but prefab is slightly different to fit longer messages
    public static GenericNoticePopupMenu makeNewPopupBig(string title, string message, string buttonName, BUTTON_COLOR buttonToUse)
    {
        GenericNoticePopupMenu script;
        // Same setup as makeNewPopup, but on the larger prefab.
        script = ComplexGuiUtilities.createGameObjectAndGetComponent<GenericNoticePopupMenu>("Prefabs/Menus/GenericNoticePopupMenu_Big");
        Debug.Log("newPopupScript = " + script);
        script.setUp(title, message, buttonName, buttonToUse);


        return script;
    }

    public static GenericNoticePopupMenu makeNewPopupNoLocalizingBig(string title, string message, string buttonName, BUTTON_COLOR buttonToUse)
    {
        GenericNoticePopupMenu script;

        script = ComplexGuiUtilities.createGameObjectAndGetComponent<GenericNoticePopupMenu>("Prefabs/Menus/GenericNoticePopupMenu_Big");
        script.setUpNoLocalizing(title, message, buttonName, buttonToUse);


        return script;
    }

    //Handles Cant Afford generation
    public static GenericNoticePopupMenu makeCantAffordPopup()
    {
        Debug.Log("Making can't afford popup, localized message = " + LanguageManager.Instance.getCurrentLanguageStringFromKey("loc_Sorry_you_can't_afford_to1"));
        // The title and button label are translated from English and the message from a key. The
        // no-localizing factory is used so these texts are not translated a second time.
        return makeNewPopupNoLocalizing(LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("Can't Afford"),
            LanguageManager.Instance.getCurrentLanguageStringFromKey("loc_Sorry_you_can't_afford_to1"), LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("OK"),
            BUTTON_COLOR.RED);
    }


	public void setUp(string title, string message, string buttonName, BUTTON_COLOR buttonToUse)
	{
        // Each text is looked up as an English string in the current language, then shown
        // unchanged through the no-localizing path.
        setUpNoLocalizing(LanguageManager.Instance.getCurrentLanguageStringFromEnglishString(title), LanguageManager.Instance.getCurrentLanguageStringFromEnglishString(message), LanguageManager.Instance.getCurrentLanguageStringFromEnglishString(buttonName), buttonToUse);
    }

    public void setUpNoLocalizing(string title, string message, string buttonName, BUTTON_COLOR buttonToUse)
    {
        titleTextMesh.OnSetTextNoLocalizing(title);
        messageTextMesh.OnSetTextNoLocalizing(message);

        // Leaves exactly one button active, and only that button's label is set.
        switch (buttonToUse)
        { 
            case BUTTON_COLOR.RED:
                greenButton.SetActive(false);
                redButton.SetActive(true);
                redButtonTextMesh.OnSetTextNoLocalizing(buttonName);
                break;
            case BUTTON_COLOR.GREEN:
                redButton.SetActive(false);
                greenButton.SetActive(true);
                greenButtonTextMesh.OnSetTextNoLocalizing(buttonName); 
                break;
        }
    }


	/// <summary>
	/// Does the same for every button, since b is never checked.
	/// </summary>
	public void OnGUIButtonClicked(GUIButton b)
	{
        //Notify them about the click
        if (buttonPressed != null)
        {
            buttonPressed();
        }

        //Close this menu
       buttonPressed = null;
       // DontRequireReceiver means no error is raised if no component defines ClosePopup. In that
       // case the popup simply stays open.
       SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
		
		
	}

	/// <summary>
	/// Wrapper for closing this popup.
	/// </summary>
	public static void closeNoticePopup()
	{
        // Closes the most recent notice without invoking its callback.
        if (instance != null)
        {
            instance.buttonPressed = null;
            instance.SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
        }
    }

}
