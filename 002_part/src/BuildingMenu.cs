/*
 * Context menu for a building placed on the map. Awake records the menu as the static instance.
 * setTargetBuilding must run before any click, because every button uses the building and location
 * it stores. The repair, move and sell buttons hide the menu behind a popup and show it again when
 * the player declines or cancels. The static closeBuildingMenu undoes the selection highlight and
 * restores the installable arrows that Start removed, then destroys the menu.
 */
using UnityEngine;

public class BuildingMenu : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake; the static closeBuildingMenu reaches the open menu only through this
	/// field.
	/// </summary>
	private static BuildingMenu instance;
	public static BuildingMenu Instance
	{
		get {return instance;}
	}
	
	protected Building targetBuilding;
	protected BuildingMenuBuildingMount buildingMount;	// The mount at which to place the building
	
	protected DamagableBuilding damagableBuilding;
	private InstallableLocation currentLocation;

	public GUIButton repairButton;
	public GUIButton moveButton;
	public GUIButton sellButton;
	private GameObject centerContextButton;	

	// Text Locations
	public TextProcessor level;
	public TextProcessor buildingName;
	
	void Awake()
	{
		instance = this;
	}
	
	void Start()
	{
		MapManager.Instance.RemoveInstallableArrows();
	}
	

	/// <summary>
	/// currentLocation must not be null. The damagable component is looked up among its children
	/// and may be null, in which case the repair button is disabled below.
	/// </summary>
	virtual public void setTargetBuilding(Building newTargetBuilding, InstallableLocation currentLocation)
	{
		this.currentLocation = currentLocation;
		targetBuilding = newTargetBuilding;
		damagableBuilding = currentLocation.GetComponentInChildren<DamagableBuilding>();

		// The level text is cleared, and the name is set only when the building has data attached.
		level.OnSetTextNoLocalizing(string.Empty);

		if(targetBuilding.ourData != null)
			buildingName.OnSetText(targetBuilding.ourData.displayName);
				
		transform.parent = HUD.Instance.transform;
		HUD.Instance.GetComponent<MapCustomizationHud>().BuildingContextHUD.animation.Play("context_menu_outro");
		
		this.currentLocation.addSelectionHighlight();

		//Disable the repair button if the Building is NOT damaged
		if (damagableBuilding == null || damagableBuilding.data.isDamaged() == false)
		{
			repairButton.disable();
		}
	}
	
	/// <summary>
	/// Runs when a repair is already under way. The menu stays hidden while the popup is open.
	/// "Yes" takes one brick, broadcasts OnFinishRepair to the building and closes the menu; "No"
	/// only shows the menu again.
	/// </summary>
	private void FinishRepair()
	{
		YesNoPopupMenuScript popup = YesNoPopupMenuScript.makeNewPopup("Quick Repair?", "Spend 1 brick to complete repairs?", "Yes", "No");
		gameObject.SetActive(false);
		
		popup.yesButtonPressed += () => {
			gameObject.SetActive(true);
			AccountManager.Instance.UpdateBricks(-1, true);
			targetBuilding.BroadcastMessage("OnFinishRepair");
			closeBuildingMenu();
		};
		
		popup.noButtonPressed += () => {
			gameObject.SetActive(true);
		};
	}
	
	public void OnGUIButtonClicked(GUIButton b)
	{
		switch (b.name) {
		case "CloseButton":
			closeBuildingMenu();
			break;
		case "BuyButton":  
			GameObject buyOnSpotPopup = ComplexGuiUtilities.createGameObjectFromResources(GameDataManager.menuBuyOnSpot);
			
			BuyOnSpotMenuScript buyOnSpot = buyOnSpotPopup.GetComponent<BuyOnSpotMenuScript>();
			buyOnSpot.setCurrentBuilding(targetBuilding, currentLocation);
			
			closeBuildingMenu();
			break;			
		case "btn_repair":
			// A repair under way goes to the brick-based finish. Otherwise the coin cost is
			// charged before the repair starts. If the player can't afford it, the coin treasury
			// opens and nothing is charged: a cost of 50 with 40 coins opens the treasury.
			if (damagableBuilding.data.currentBuildingState == BuildingState.REPAIRING)
			{
				FinishRepair();
			}
			else
			{
				int repairCost = damagableBuilding.getCurrentRepairCost();
				if(AccountManager.Instance.CanAffordCoinsCost(repairCost))
				{   
					AccountManager.Instance.UpdateCoins(-repairCost, true);
					damagableBuilding.OnStartRepair();
				}
				else 
				{
					DravotixStoreMenu.OpenTreasury(CurrencyType.COINS);
				}
			}
			break;
		case "Move":
			// The map starts a move for this location and the menu hides. Cancel shows the menu,
			// broadcasts StopMove and closes the menu.
			MapManager.Instance.BroadcastMessage("StartMove", currentLocation);
			gameObject.SetActive(false);
			
			CancelPopupPrefab cancelPopup = CancelPopupPrefab.makeNewCancelPopup();
			cancelPopup.cancelButtonPressed += () => {
				gameObject.SetActive(true);
				MapManager.Instance.BroadcastMessage("StopMove");
				closeBuildingMenu();
			};
			
			break;
		case "SellButton":  
			// The title comes from a localized template, with the building's localization key
			// swapped in for the placeholder.
			YesNoPopupMenuScript popup = YesNoPopupMenuScript.makeNewPopup(
				LanguageManager.Instance.getCurrentLanguageStringFromKeyWithSingleLocalizedReplace("Sell XXX ?",targetBuilding.ourData.localizationKey),
				"Do you want to sell this building?", "Yes", "No");
			
			gameObject.SetActive(false);
			
			popup.yesButtonPressed += () => {
				// "Yes" sells the building at this location and destroys the menu directly.
				currentLocation.sellBuilding();
				Destroy (gameObject);
			};
			
			popup.noButtonPressed += () => {
				gameObject.SetActive(true);
			};
			
			break;
		}
	}
	
	/// <summary>
	/// Does nothing when no menu has awakened. Otherwise it clears that menu's highlight, adds the
	/// arrows back and destroys its game object.
	/// </summary>
	public static void closeBuildingMenu()
	{
		if(instance != null)
		{
			instance.currentLocation.removeSelectionHightlight();
			MapManager.Instance.AddInstallableArrows();
			
			Destroy(instance.gameObject);
		}
	}
}
