/*
 * Shows the friend list in a scroller: a Facebook friends button, a five-slot bar, then one item
 * for each FriendManager friend, and sets a status bar from the share of sends used. The list is
 * rebuilt whenever the popup is enabled and whenever FriendManager raises OnFriendsUpdated.
 * Closing is handed to PopupManager.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Friend popup manager.
/// </summary>
public class FriendPopup : MonoBehaviour
{
	public TextProcessor title;
	public GUIButton closeButton;
    /// <summary>
    /// Looked up by name and cached only once it has been found.
    /// </summary>
    private GUIStatusBar dravotixCharger;
    public Scroller friendScroller;
    private GUIButton fbkFriends;
    private GameObject dravotixBar;

    #region MONO
	/// <summary>
	/// OnEnable runs before Start on first activation, so the first fill happens before the title
	/// is set and before the subscription.
	/// </summary>
	public void Start()
	{
        title.OnSetText("You have NO friends!!");
        // Subscribed in Start and unsubscribed in OnDestroy, so FriendManager drops its reference
        // to this popup when it is destroyed.
        FriendManager.Instance.OnFriendsUpdated += PopulateList;
	}

    public void OnDestroy()
    {
        FriendManager.Instance.OnFriendsUpdated -= PopulateList;
    }

    public void OnEnable()
    {
        PopulateList();
    }
    #endregion

    private void PopulateList()
    {
        // Cleared first so that repeated calls rebuild the list instead of adding to it.
        friendScroller.OnClearEntries();

        // A new button is made on each rebuild. fbkFriends tracks the latest one, which
        // OnFriendingSuccess removes.
        fbkFriends = (ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Buttons/btn_facebookfriends")).GetComponent<GUIButton>();
        friendScroller.OnAddEntry(fbkFriends.gameObject);

        dravotixBar = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/FiveDravotixBox");
        friendScroller.OnAddEntry(dravotixBar);

        // Dictionary enumeration order isn't guaranteed, so the friends appear in no defined
        // order.
        Dictionary<int, FriendRecord>.ValueCollection friends = FriendManager.Instance.Friends.Values;

        foreach (FriendRecord friend in friends)
        {
            FriendItem newFriend = ComplexGuiUtilities.createGameObjectAndGetComponent<FriendItem>("Prefabs/friend_item");

            newFriend.createFriendBar(friend);
            friendScroller.OnAddEntry(newFriend.gameObject);
        }

        friendScroller.OnUpdate(true);

        friendScroller.BroadcastMessage("SetRenderQueues");

        UpdateKreonsSent();
    }

    private void UpdateKreonsSent()
    {
        if (dravotixCharger == null)
        {
            // GameObject.Find returns null if no active "charger01" exists.
            GameObject charger = GameObject.Find("charger01");
            if (charger != null)
            {
                dravotixCharger = charger.GetComponent<GUIStatusBar>();
            }
        }

        if (dravotixCharger != null)
        {
            // Shows the share of sends already used. For example, 0.25 of sends remaining fills
            // the bar to 0.75.
            dravotixCharger.Value = 1 - FriendManager.Instance.SendsRemainingNormalized;
        }
    }
    
    #region CALLBACKS
    private void OnFriendingSuccess()
    {
        Debug.Log("Removing button from scroller");
        friendScroller.OnRemoveEntry(fbkFriends.gameObject);
    }

    private void OnFriendingFailed(string err)
    {
        Debug.LogError("Friending failed : " + err);
    }
    #endregion

    /// <summary>
    /// Handles all GUI button clicks.
    /// </summary>
    /// <param name="b">The button that was clicked.</param>
    private void OnGUIButtonClicked(GUIButton b)
	{
		Debug.Log ("Clicked button " + b.name);
		// Compared by reference, so only the assigned close button closes the popup.
		if (b == closeButton)
		{
			PopupManager.Instance.OnRemovePopup(this.gameObject);
			return;
		}
	}
}
