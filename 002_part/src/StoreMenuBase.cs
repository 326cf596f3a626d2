/*
 * Base for store popups. It shows coin and brick balances, kept current through AccountManager
 * events, fills a scroller with item cards over several frames, switches tabs and closes itself.
 * Subclasses react through the OnTabChanged, OnPopulateComplete and OnClose hooks. Closing sets
 * isClosing permanently, which stops later Refresh and Close calls, and ends with a ClosePopup
 * message to this object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class StoreMenuBase : MonoBehaviour
{
	public TextProcessor currentCoins;
	public TextProcessor currentBricks;

	public Scroller purchasableItemsScroller;
	public List<Tabs> tabs = new List<Tabs>();
	public bool tabOpenOverrided = false;
	
	string currentTab = string.Empty;
	protected string CurrentTab { get { return currentTab; } }
	
	bool isClosing = false;
	
	public bool checkForBuyOnSpot;

	public System.Action onCloseAction;

	static Dictionary<string, int> up;
	
	/// <summary>
	/// OnDestroy removes these subscriptions. On Android, escape is polled every 0.1 seconds after
	/// a one-second delay.
	/// </summary>
	protected virtual void Start()
	{
		AccountManager.Instance.coinsUpdated += coinsUpdated;
		AccountManager.Instance.bricksUpdated += bricksUpdated;
		
		if (Application.platform == RuntimePlatform.Android)
		{
			InvokeRepeating("androidEscapeKey", 1.0f, 0.1f);
		}
	}
	
	protected virtual void OnPopupAdded()
	{
	}
	
	protected virtual void Refresh()
	{
		if (isClosing)
		{
			return;
		}
		currentCoins.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(AccountManager.Instance.Coins)); 
		currentBricks.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(AccountManager.Instance.Bricks));
		
		// Sends Refresh to every card under the scroller, which reaches StoreItem subclasses.
		purchasableItemsScroller.BroadcastMessage("Refresh", SendMessageOptions.DontRequireReceiver);
	}
	
	void coinsUpdated(int newValue) 
	{
		currentCoins.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(newValue));
	}
	
	void bricksUpdated(int newValue)
	{
		currentBricks.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(newValue));
	}

	void OnDestroy()
	{
		AccountManager.Instance.coinsUpdated -= coinsUpdated;
		AccountManager.Instance.bricksUpdated -= bricksUpdated;
	}
	
	/// <summary>
	/// Choosing the current tab does nothing; otherwise the subclass hook runs before Refresh
	/// redraws.
	/// </summary>
	public void ChangeTab(string tabName)
	{
		if (tabName == currentTab)
		{
			return;
		}
		
		currentTab = tabName;
		OnTabChanged(tabName);
		Refresh();
	}
	
	/// <summary>
	/// Stopping all coroutines cancels any population still running, and also a close that is
	/// waiting.
	/// </summary>
	protected void PopulateStore<T>(IEnumerable<T> data, bool initialLoad = false) where T : StoreData
	{
		StopAllCoroutines();
		StartCoroutine(DelayedPopulate(data, initialLoad));
	}
	
	System.Collections.IEnumerator DelayedPopulate<T>(IEnumerable<T> data, bool initialLoad) where T : StoreData
	{
		if (initialLoad)
		{
			 yield return new WaitForSeconds(1f);
		}
		
		//don't bother clearing out the scroller if nothing is in it
		if (purchasableItemsScroller.NumberOfEntries > 0)
		{
			purchasableItemsScroller.OnClearEntries();
			purchasableItemsScroller.OnUpdate(true);
		}
		
		int i = 0;
		float instantiateTime = 0.1f;
		int numberOfItems = 0;
		
		// The first item's prefab is loaded once and used for every card, so data must hold at
		// least one item, since First throws on an empty sequence.
		Object resource = ResourceManager.Instance.Load(data.ToList().First().Prefab, true);
		foreach (T dat in data)
		{
			// skip non visible stuff
			if (!dat.shopVisible) {
				continue;
			}
			
			if (i >= 3)
			{
				instantiateTime = 0.001f;
			}
			
			GameObject card = null;
			//InstallableData has an overloaded CreateItemCard method, which is kinda wack, but
			//is having an unknown bug in its generic case.
			if (dat is InstallableData)
			{
				// InstallableData cards are also told whether this menu is a DravotixStoreMenu.
				card = (dat as InstallableData).CreateItemCard(resource, this as DravotixStoreMenu != null);
			}
			else
			{
				card = dat.CreateItemCard(resource);
			}
				
			purchasableItemsScroller.OnAddEntry(card);
			purchasableItemsScroller.OnUpdate(true);
		
			//spread over some frames
			if (i < 3)
				yield return new WaitForSeconds(instantiateTime);
			
			i++;
			numberOfItems++;
			
			// Each card is followed by two frame ends, so cards appear one after another.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
		}
		
		OnPopulateComplete();
	}
	
	protected virtual void OnPopulateComplete()
	{
	}
	
	protected virtual void OnTabChanged(string tabName)
	{
	}
	
	protected virtual void OnClose()
	{
	}
		
	protected void Close()
	{
		if (isClosing)
		{
			return;
		}
		
		// Stops population first. The close runs as a coroutine so scroll objects can be cleared a
		// moment before the popup goes.
		StopAllCoroutines();
		StartCoroutine("waitThenClose");
	}
	
	System.Collections.IEnumerator waitThenClose()
	{
		isClosing = true;
		
		// Scroll objects are destroyed only when checkForBuyOnSpot is off and no DravotixStoreMenu
		// exists.
		if ((checkForBuyOnSpot == false) && (DravotixStoreMenu.Instance == null))
		{
			ComplexGuiUtilities.destoryAllChildren(GameObject.Find("scrollObjects").transform);
		}
		
		yield return new WaitForSeconds(.1f);
			
		OnClose();
		if (this.onCloseAction != null)
		{
			this.onCloseAction();
		}
		
		this.SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
	}
	
	protected virtual void OnGUIButtonClicked(GUIButton b)
	{
		if (b.name == "CloseButton")
		{
			Close();
		}		
	}
	
	protected virtual void OnGUIButtonToggleClicked(GUIToggleButton b)
	{
		switch (b.name) 
		{
			case "CloseButton":
				Close();
				break;
			
			default:
				// Only a button belonging to a tab switches tabs; that button is turned on and
				// every other tab button off.
				Tabs t = tabs.Find(delegate(Tabs tab)
				{
					return tab.button == b;
				});
				
				if (t != null)
				{
					foreach (Tabs tab in tabs)
					{
						if (tab.button == b)
						{
							tab.button.setOn();
							ChangeTab(tab.name);
						}
						else
						{
							tab.button.setOff();
						}
					}
				}
				break;
		}
	}
	
	/// <summary>
	/// Escape closes the store only after the AFTER_FTUE tutorial step has been seen.
	/// </summary>
	void androidEscapeKey()
	{
		if (Input.GetKey(KeyCode.Escape) && TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_FTUE))
		{
			Close();
		}	
	}
}
