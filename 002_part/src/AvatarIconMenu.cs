/*
 * Shows a popup where the player picks an avatar. Start sets the title and fills the scroller with
 * buttons for data entries "1" to "9". A click on the "btn_X" button closes the popup. A click on
 * a button named "0" to size-1 sends the matching entry's identifier to the HUD and closes the
 * popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class AvatarIconMenu : MonoBehaviour
{
	public TextProcessor title;
	public GUIButton closeButton;
	public List<Renderer> icons;
	public Scroller avatarScroller;
	public int size;
	
	List<AvatarIcons> list = new List<AvatarIcons>();
	
	public void Start ()
	{
		title.OnSetText("Choose your Avatar");	
		populateList();
	}
	
	private void populateList()
	{
		for(int i = 1; i <= 9; i++)
		{
			list.Add(GameDataManager.Instance.avatarIcons["" + i]);
		}
		avatarScroller.OnClearEntries ();
		
		foreach (AvatarIcons icon in list) {
			AvatarIcon avatarIcon = ComplexGuiUtilities.createGameObjectAndGetComponent<AvatarIcon>("Prefabs/Buttons/btn_avatarIcon");  
			avatarIcon.createIcon(icon);
			avatarScroller.OnAddEntry (avatarIcon.gameObject);
		}
		
		avatarScroller.OnUpdate(true);
		avatarScroller.BroadcastMessage("SetRenderQueues");
	}
	
	private void OnGUIButtonClicked(GUIButton b)
	{
		switch (b.name)
		{
			case "btn_X":
				PopupManager.Instance.OnRemovePopup(gameObject);
				break;
		}
		
		for(int i = 0; i < size; i++)
		{
			if(b.name.Equals("" + i))
			{
				// Button names start at zero but data keys start at 1, so the button named "2"
				// selects key "3".
				int iconPosition = i + 1;
				HUD.Instance.changeAvatarIcon(GameDataManager.Instance.avatarIcons["" + iconPosition].iconIdentifier);
				PopupManager.Instance.OnRemovePopup(gameObject);
				break;
			}
		}
	}
}
