/*
 * Shows one consumable entry in the store. Initialize stores the data record, loads its icon and
 * calls Refresh, which redraws the entry from the record and from AccountManager. Refresh shows
 * the title, description, currency icon, price and owned count, and sets the buy and equip button
 * states. Click handlers buy the item or equip and unequip it, then send Refresh upward so this
 * entry and its parents redraw. Both handlers also remove a tutorial hint while the tutorial is
 * unfinished. Initialize must run before Refresh or any click, since they all read the stored
 * item.
 */
using UnityEngine;

public class DravotixStoreConsumableItem : StoreItem {

  public TextProcessor title = null;
  public TextProcessor purchasePriceTextProcessor = null;
  public GUIButton buyButton = null;
  public Renderer dravotixIcon = null;
  public GameObject goldIcon = null;
  public GameObject brickIcon = null;
  public TextProcessor description = null; 
  public GUIToggleButton equipButton = null;
  public TextProcessor currentCountField = null;
  
  private DravotixStoreData item = null;
  
	// Use this for initialization
	public void Initialize (DravotixStoreData item) {
    this.item = item;
    // Only Weapon and Item types use their own icon folder; every other type loads from "Dravotix".
    string type = (item.Type == StoreType.Weapon || item.Type == StoreType.Item) ? 
          item.Type.ToString() : "Dravotix";
    
    // For example, a Weapon item loads "Icons/Weapon/" plus its iconIdentifier. The "as" cast
    // leaves the texture null if the loaded asset is not a Texture2D.
    dravotixIcon.material.mainTexture = ResourceManager.Instance.Load("Icons/" + type + "/" + item.iconIdentifier, true) 
                as Texture2D;
    
    Refresh();
	}
	
  protected override void Refresh()
  {
    title.OnSetText(item.displayName);
    if (item.description != null) 
    {
      description.OnSetText(item.description);
    }
    else
    {
      // The description is cleared instead of left as is, so an entry redrawn for another item
      // shows no stale text.
      description.OnSetTextNoLocalizing(string.Empty);
    }
    
    // Both icons are hidden first. Coins take precedence when both prices are positive, and no
    // icon shows when both are zero.
    goldIcon.SetActive(false);
    brickIcon.SetActive(false);
    if (item.unlockCoins > 0)
    {
      goldIcon.SetActive(true);
    }
    else if (item.unlockBricks > 0)
    {
      brickIcon.SetActive(true);
    }
    
    if (AccountManager.Instance.CanAfford(item))
    {
      buyButton.enable();
    }
    else
    {
      buyButton.disable();
    }
    
    purchasePriceTextProcessor.OnSetTextNoLocalizing(item.UnlockPrice.ToString());
    
    //indication of quantities
    currentCountField.OnSetTextNoLocalizing(AccountManager.Instance.GetCurrentCount(item.id).ToString());
    // Equipped status is checked first, so free slots only matter for an item that is not yet
    // equipped.
    if (AccountManager.Instance.isEquipped(item.id))
    {
      equipButton.setOff();
    }
    else if (!AccountManager.Instance.ConsumableSlotsAvailable)
    {
      equipButton.disable();
    }
    else 
    {
      equipButton.enable();
      equipButton.setOn();
    }
  }
  
  private void OnGUIButtonToggleClicked(GUIToggleButton b)
  {
    switch (b.name)
    {
    case "btn_EQUIP":
      // Chooses unequip or equip from the toggle's IsOn value.
      if (b.IsOn)
      {
        AccountManager.Instance.UnequipConsumable(item.id);
      }
      else
      {
        AccountManager.Instance.EquipConsumable(item.id);
      }
      
      // SendMessageUpwards calls Refresh on this object and its parents, which also reaches this
      // non-public override.
      SendMessageUpwards("Refresh");
      // remove the tutorial hint if the tutorial isn't complete yet
      if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
      {
        GameObject exclaimationPointTutorial = GameObject.Find("tutorial4");
        if(exclaimationPointTutorial)
          Destroy(exclaimationPointTutorial);
      }
      break;
    }
  }

  private void OnGUIButtonClicked(GUIButton b)
  {
    switch (b.name)
    {
      case "btn_BUY1":
        // Affordability is checked again at click time. If the item cannot be afforded, nothing is
        // charged, but the hint below is still removed.
        if (AccountManager.Instance.CanAfford(item))
        {
          // The charged currency follows isUnlockPriceInCoins, not the unlockCoins and
          // unlockBricks checks that pick the icon in Refresh.
          if (item.isUnlockPriceInCoins) {
            AccountManager.Instance.UpdateCoins(-item.UnlockPrice, true);
          }
          else {
            AccountManager.Instance.UpdateBricks(-item.UnlockPrice, true);
          }
		      item.Buy();

          SendMessageUpwards("Refresh");
        }
        // remove the tutorial hint if the tutorial isn't complete yet
        if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE))
        {
          // GameObject.Find returns only an active object with this name, and null otherwise.
          GameObject arrowTutorial = GameObject.Find("tutorial3");
          if(arrowTutorial)
            Destroy(arrowTutorial);
        }
        break;
					
    }
  }

}
