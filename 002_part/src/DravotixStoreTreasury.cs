/*
 * Shows one real-money currency pack and runs its purchase. Initialize casts the data to
 * TreasuryData and fills the icon, title, price, currency icon and amount. The price prefers the
 * store's live price for the lower-cased product id and falls back to the localized text when that
 * price is empty. Refresh disables the buy button while StoreManager reports a purchase in
 * progress. A buy click checks the spending limit in TotalPurchaseManager, then asks StoreManager
 * to buy with two callbacks. On success the matching balance is credited, analytics and a sound
 * follow, and the spend is recorded; both callbacks unsubscribe from StoreManager's static events
 * and request a refresh.
 */
using UnityEngine;
using System.Collections.Generic;

public class DravotixStoreTreasury : StoreItem 
{
	public TextProcessor title;
	public TextProcessor purchasePrice;
	
	public Renderer dravotixIcon;
	public TextProcessor description;
	
	public GameObject coinIcon;
	public GameObject brickIcon;
	
	public GUIButton buyButton;
	
	private TreasuryData item;
	
	public void Initialize(DravotixStoreData item)
	{
		this.item = item as TreasuryData;
		
		dravotixIcon.material.mainTexture = ResourceManager.Instance.Load ("Icons/Treasury/" + item.iconIdentifier) as Texture2D;
		
		title.OnSetText(item.displayName);
		// The same lower-cased id is sent to BuyItem on a click, so the price lookup and the
		// purchase use one key.
		string lowerCaseProductId = this.item.productIdentifier.ToLower();
		string displayPrice = StoreManager.Instance.GetProductPrice(lowerCaseProductId) ;
		// For example, if GetProductPrice returns null or an empty string, localizedPriceDisplay
		// from the data is shown instead.
		displayPrice = string.IsNullOrEmpty(displayPrice) ? this.item.localizedPriceDisplay : displayPrice;
		purchasePrice.OnSetTextNoLocalizing(displayPrice);
		// One icon shows for COINS or BRICKS, and any other currency type hides both.
		coinIcon.SetActive(this.item.currencyType == CurrencyType.COINS);
		brickIcon.SetActive(this.item.currencyType == CurrencyType.BRICKS);
		
		// The description field shows the formatted pack amount, not descriptive text.
		description.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(this.item.amount));
		Refresh();
	}
	
	protected override void Refresh ()
	{
		if(StoreManager.Instance.PurchaseInProgress)	
			buyButton.disable();
		else	
			buyButton.enable();
	}
	
	private void OnGUIButtonClicked(GUIButton b)
	{
		switch(b.name)
		{
			case "btn_BUY1": //			BUY
					// The limit check uses effectivePriceForMaxPurchaseRule. When it is refused, a
					// popup shows and the method returns before any purchase starts.
					if(!TotalPurchaseManager.Instance.canPurchaseItem(item.effectivePriceForMaxPurchaseRule))
					{
			                GenericNoticePopupMenu.makeNewPopup("Purchase Error",
					                                            "The purchase cannot be completed at this time.",
					                                            "OK", GenericNoticePopupMenu.BUTTON_COLOR.RED);
						
						return;
					}
					
					AppPurchaseItem a = new AppPurchaseItem();
					a.name = item.productIdentifier.ToLower();
					StoreManager.Instance.BuyItem(a, OnPurchaseSuccess, OnPurchaseFailed );
					// Sent right after BuyItem so that this card's own Refresh, also reached by
					// SendMessageUpwards, can disable the button while the purchase is in
					// progress.
					SendMessageUpwards("Refresh", SendMessageOptions.DontRequireReceiver);
					
			break;
		}
	}
	
	void OnPurchaseSuccess()
	{
		OmnitureHandlePurchase();
		
		// Removing a handler that was never added does nothing in C#, so both removals are
		// harmless whichever event fired.
		StoreManager.onRedeemed -= OnPurchaseSuccess;
		StoreManager.onNotRedeemed -= OnPurchaseFailed;
		
		SendMessageUpwards("Refresh", SendMessageOptions.DontRequireReceiver);
		
		// The provider value is the same fixed string on every path.
		string provider = "android";
		
		// Any currency type other than COINS is credited as bricks. The two branches differ only
		// in the currency label and the balance updated.
		if(item.currencyType == CurrencyType.COINS)
		{
			AccountManager.Instance.UpdateCoins(item.amount, true);
			
			Dictionary<string, string> omnitureParameters = new Dictionary<string, string>()
			{
				{"Currency", "kcvi_coins"},
				{"Amount", item.amount.ToString()},
				{"Provider", provider},
				{"Phylum", item.effectivePriceForMaxPurchaseRule.ToString()},
				{"Kingdom", item.omnitureKingdom}
			};
			OmnitureHandler.Instance.logEvent("ztrack_payment", omnitureParameters);

			Dictionary<string, object> unityParameters= new Dictionary<string, object>() {
				{"Currency", "kcvi_coins"},
				{"Amount", item.amount.ToString()},
				{"Provider", provider},
				{"Phylum", item.effectivePriceForMaxPurchaseRule.ToString()},
				{"Kingdom", item.omnitureKingdom}
			};
			UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_payment", unityParameters);


		}
		else 
		{
			AccountManager.Instance.UpdateBricks(item.amount, true);
		
			Dictionary<string, string> omnitureParameters2 = new Dictionary<string, string>()
			{
				{"Currency", "kcvi_bricks"},
				{"Amount", item.amount.ToString()},
				{"Provider", provider},
				{"Phylum", item.effectivePriceForMaxPurchaseRule.ToString()},
				{"Kingdom", item.omnitureKingdom}
			};
			OmnitureHandler.Instance.logEvent("ztrack_payment", omnitureParameters2);

			Dictionary<string, object> unityParameters2 = new Dictionary<string, object>() {
				{"Currency", "kcvi_bricks"},
				{"Amount", item.amount.ToString()},
				{"Provider", provider},
				{"Phylum", item.effectivePriceForMaxPurchaseRule.ToString()},
				{"Kingdom", item.omnitureKingdom}
			};
			UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_payment", unityParameters2);
		}

		SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load ("audio/sfx/buyorupgrade") as AudioClip, 
											Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		// Records the spend only after the credit, and it adds to the same total that
		// canPurchaseItem checks on the next click.
		TotalPurchaseManager.Instance.purchasedItem(item.effectivePriceForMaxPurchaseRule);
	}
	
	/// <summary>
	/// A failure credits nothing. It only refreshes the buttons and drops both handlers.
	/// </summary>
	void OnPurchaseFailed()
	{
		SendMessageUpwards("Refresh", SendMessageOptions.DontRequireReceiver);
		
		StoreManager.onRedeemed -= OnPurchaseSuccess;
		StoreManager.onNotRedeemed -= OnPurchaseFailed;
	}
	
	/// <summary>
	/// Logs the credit as an economy event, sending the same keys to OmnitureHandler and
	/// UnityAgapPlugin.
	/// </summary>
	private void OmnitureHandlePurchase()
	{
		if(item.currencyType == CurrencyType.COINS)
		{
			Dictionary<string, string> omnitureParameters = new Dictionary<string, string>()
			{
				{"Amount", item.amount.ToString()},
				{"Currency", "kcvi_coins"},
				{"Currency_flow", "true_credit"},
				{"Kingdom", "purchase"},
				{"Phylum", item.displayName}
			};
			OmnitureHandler.Instance.logEvent("ztrack_economy", omnitureParameters);

			Dictionary<string, object> unityParameters = new Dictionary<string, object>() {
				{"Amount", item.amount.ToString()},
				{"Currency", "kcvi_coins"},
				{"Currency_flow", "true_credit"},
				{"Kingdom", "purchase"},
				{"Phylum", item.displayName}
			};
			UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", unityParameters);
		}
		else
		{
			Dictionary<string, string> omnitureParameters2 = new Dictionary<string, string>()
			{
				{"Amount", item.amount.ToString()},
				{"Currency", "kcvi_bricks"},
				{"Currency_flow", "true_credit"},
				{"Kingdom", "purchase"},
				{"Phylum", item.displayName}
			};
			OmnitureHandler.Instance.logEvent("ztrack_economy", omnitureParameters2);

			Dictionary<string, object> unityParameters2 = new Dictionary<string, object>() {
				{"Amount", item.amount.ToString()},
				{"Currency", "kcvi_bricks"},
				{"Currency_flow", "true_credit"},
				{"Kingdom", "purchase"},
				{"Phylum", item.displayName}
			};
			UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", unityParameters2);
		}
		
	}

}
