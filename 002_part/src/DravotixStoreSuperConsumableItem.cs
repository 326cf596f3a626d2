/*
 * Shows one store card for a timed consumable and lets the player buy it. Initialize keeps the
 * data and loads the icon, then Refresh fills the title and description and picks one of two
 * layouts from whether AccountManager reports the item as running. The running layout hides the
 * buy button and starts a coroutine that polls the remaining time every 0.3 seconds, then calls
 * Refresh again once the item stops, which brings back the price layout. A buy click charges coins
 * at once, or bricks only after a confirm popup, then starts the item and asks this object and its
 * parents to refresh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DravotixStoreSuperConsumableItem : StoreItem
{
	//UI
	public TextProcessor title;
	
	public TextProcessor purchasePriceTextProcessor;
	public TextProcessor purchasePriceUpTextProcessor;

	public GUIButton buyButton;
	
	public Renderer dravotixIcon;
	
	public GameObject goldIcon;
	public GameObject goldIconUp;
	public GameObject brickIcon;
	public GameObject brickIconUp;
	
	public TextProcessor description;
	
	public Material cantAffordMat;
	public Material originalMat;
	
	//used to display running items
	public GameObject finishObjectBase;
	public TextProcessor timeRemainingTextField;
	public GUIStatusBar timeRemainingBar;
	
	//logic
	private SuperItem item;
	
	/// <summary>
	/// Must run before anything calls Refresh, because Refresh and every other method read the item
	/// field set here. The icon path is built from the parameter, not from the cast field.
	/// </summary>
	public void Initialize(DravotixStoreData item)
	{
		// Any DravotixStoreData that is not a SuperItem leaves item null, and Refresh then throws on
		// item.id.
		this.item = item as SuperItem;
		
		dravotixIcon.material.mainTexture = ResourceManager.Instance.Load ("Icons/SuperItems/" + item.iconIdentifier) as Texture2D;
		
		Refresh();
	}
	
	/// <summary>
	/// Reached from Initialize, from the end of the progress coroutine, and from
	/// SendMessageUpwards("Refresh") after a purchase, because SendMessageUpwards also calls this
	/// object's own components.
	/// </summary>
	protected override void Refresh ()
	{
		Debug.Log ("DravotixStoreSuperConsumableItem for: "+item.id + " is being refreshed");
		title.OnSetText(item.displayName);
		if(description != null){
			description.OnSetText(item.description);
		}
		
		//check for item still running
		if(AccountManager.Instance.isSuperConsumableRunning(item.id)){
			displayAsRunning();
		}
		else{
			displayAsNotRunning();
		}
	}
	
	/// <summary>
	/// Replaces the buy button with the timer panel. The coroutine started here keeps the timer
	/// current and later hands control back to Refresh.
	/// </summary>
	public void displayAsRunning()
	{	
		buyButton.gameObject.SetActive(false);
		
		finishObjectBase.SetActive(true);
		
		StartCoroutine(handleUpdateProgressUpdate());
	}
	/// <summary>
	/// As a do-while loop, the body runs once even if the item stopped just before the coroutine
	/// began. After the loop, Refresh redraws the card and now takes the not-running branch unless
	/// the item was restarted.
	/// </summary>
	IEnumerator handleUpdateProgressUpdate(){
        do{
           double timeRemaining = AccountManager.Instance.superConsumableTimeRemaining(item.id);
           float fracRemaining = AccountManager.Instance.superConsumableRemainingFrac(item.id);
           
           timeRemainingTextField.OnSetTextNoLocalizing(LanguageManager.Instance.convertDoubleSecondsIntoReadableTime(timeRemaining,2,2));
           timeRemainingBar.updateCompletionStatus(fracRemaining);
           yield return new WaitForSeconds(0.3f);
        }while(AccountManager.Instance.isSuperConsumableRunning(item.id));
        
        Refresh();
	}
	
	/// <summary>
	/// Turns all four currency icons off first so that at most one pair is left on. Coins win when
	/// both prices are positive. If unlockCoins is 0 and unlockBricks is 50, only the brick pair
	/// shows, and if both are 0, no icon shows.
	/// </summary>
	public void displayAsNotRunning()
	{	
		buyButton.gameObject.SetActive(true);
		
		finishObjectBase.SetActive(false);
		
		goldIcon.SetActive(false);
		goldIconUp.SetActive(false);
		brickIcon.SetActive(false);
		brickIconUp.SetActive(false);
		
		if(item.unlockCoins > 0){
			goldIcon.SetActive(true);
			goldIconUp.SetActive(true);
		}
		else if(item.unlockBricks > 0) {
			brickIcon.SetActive(true);
			brickIconUp.SetActive(true);
		}
		
		// Both price labels show the same UnlockPrice, so any change to the price text must be
		// made to both.
		purchasePriceTextProcessor.OnSetTextNoLocalizing("" + item.UnlockPrice);
		purchasePriceUpTextProcessor.OnSetTextNoLocalizing("" + item.UnlockPrice);
		
		// The material is set before the font is updated for the current language.
		if(!AccountManager.Instance.CanAfford(item)){	
			purchasePriceTextProcessor.renderer.material = cantAffordMat;
			purchasePriceUpTextProcessor.renderer.material = cantAffordMat;
		}else{
			purchasePriceTextProcessor.renderer.material = originalMat;
			purchasePriceUpTextProcessor.renderer.material = originalMat;			
		}
		purchasePriceTextProcessor.updateFontForCurrentLanguage();
		purchasePriceUpTextProcessor.updateFontForCurrentLanguage();
	}
	
	private void OnGUIButtonClicked(GUIButton b)
	{
		switch(b.name)
		{
			case "btn_BUY1": //			BUY
					// When the player cannot afford the item, the treasury opens in the item's own
					// currency instead.
					if(AccountManager.Instance.CanAfford(item))
					{	//				BUY
						//purchase the item
						if(item.isUnlockPriceInCoins){
							SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load ("audio/sfx/buyorupgrade") as AudioClip, 
												Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
							
							// Coins are taken at once with no confirmation, and the item starts in
							// the same click.
							AccountManager.Instance.UpdateCoins(-item.UnlockPrice, true);
							AccountManager.Instance.startSuperConsumable(item.id, true);
							// SendMessageUpwards also reaches this card's own Refresh, which now
							// sees the item running and switches to the timer layout.
							this.SendMessageUpwards("Refresh");
						}else{
							//double check that they want to do this because it is expensive
							CostBricksPopupScript doubleCheckPopup = CostBricksPopupScript.makeNewPopup(item.UnlockPrice);
							// Nothing is charged and nothing starts until confirmButtonPressed
							// fires, so bricks are deducted only inside this handler.
							doubleCheckPopup.confirmButtonPressed += 
							delegate() {
								SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load ("audio/sfx/buyorupgrade") as AudioClip, 
													Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
								
								AccountManager.Instance.UpdateBricks(-item.UnlockPrice, true);
								AccountManager.Instance.startSuperConsumable(item.id, true);
								
								this.SendMessageUpwards("Refresh");
								// Only the brick path updates the HUD display and sends the
								// analytics events below.
								HUD.Instance.UpdateSuperItemDisplay();
								
								//OMNITURE
								Dictionary<string, object> parameters = new Dictionary<string, object>() {
									{"consumable_type", item.GetName()},
									{"coins", -item.unlockCoins},
									{"bricks", -item.unlockBricks},
									{"minion_extractor_timeremaining", AccountManager.Instance.superConsumableTimeRemaining("kr_minionExtractor")},
									{"experience_extractor_timeremaining", AccountManager.Instance.superConsumableTimeRemaining("kr_experienceExtractor")},
									{"defence_bubble_timeremaining", AccountManager.Instance.superConsumableTimeRemaining("kr_defenceBubble")}
								};
								OmnitureUtilities.Instance.OmnitureGameplayPlayerEvent("consumable", "super_item", item.displayName, string.Empty, "purchase", item.duration.ToString());
								UnityAgapPlugin.Instance.SendGeneralEvent("premium_consumable_purchased", parameters);
							};
						}

					}else{
						//OPEN TREASURY
						CurrencyType currencyType = (item.isUnlockPriceInCoins ? CurrencyType.COINS : CurrencyType.BRICKS);
						DravotixStoreMenu.OpenTreasury(currencyType);
					}
			break;
			
		}
		
	}
}
