using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

public class StoreManager : StateManagerBase
{
	// Main part of the public key from the Google Play dashboard
	public const String GOOGLE_PLAY_ACCOUNT_PUBLIC_KEY = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

	private string lastRequestedPurchaseId;

	private class StorePersistantData {
		public List<StoreKitTransaction> ios_transactions = new List<StoreKitTransaction> ();
		public List<GooglePurchase> android_transactions = new List<GooglePurchase> ();
	}

	private List<GooglePurchase> toConsume;

	public static Action onRedeemed;
	public static Action onNotRedeemed;

	public enum STORE_TYPE{
		APPLE,
		GOOGLE
	}

	public STORE_TYPE storeTypeForEditor = STORE_TYPE.APPLE;

	private static StoreManager instance;
	public List<AppPurchaseItem> cachedItems;
	public string lastErrorMessage;
	public bool doneLoading;

	private AudioClip buyGemSound;
	private AudioClip buyCoinSound;

	private StorePersistantData Data = new StorePersistantData ();

	public string googleSimulatedReceipt = string.Empty;
	public string googleSimulatedSignature = string.Empty;

	private String PlatformString {
		get {
#if UNITY_ANDROID
			return "android";
#endif
#if UNITY_IPHONE
			return "ios";
#endif
			return "UNKNOWN";
		}
	}

	protected override string StateBytes {
		get {
			return JsonMapper.ToJson ( Data );
		}
		set {
			Data = JsonMapper.ToObject <StorePersistantData>( value );
		}
	}

	public override string outputFileName { get { return "Store.txt"; } }
	
	public static StoreManager Instance {
		get {
			return instance;
		}
	}

	bool purchaseStarted = false;
	
	public bool PurchaseInProgress {
		get {
			return purchaseStarted;
		}
	}

	public void CheckForUnredeemedPurchases () {
		WebRequestManager.Instance.CheckForUnredeemedPurchases ( this.OnRedeemedList  );
	}

	// The transactions which we haven't gotten a response from the server about
	// need to be redeemed before a new transaction is possible
	public void CheckPendingTransactions () {
		foreach ( GooglePurchase transaction in Data.android_transactions ) {
			WebRequestManager.Instance.RedeemTransaction ( transaction, this.OnRedeemed, this.OnNotRedeemed );
		}
	}
	
	public void GetTransactions () {
	}

	void OnNotRedeemed ( GooglePurchase t ) {
		if ( onNotRedeemed != null ) {
			onNotRedeemed ();
		}

		DeviceExtensions.DisplaySystemMessage ("Purchase Error", "Unable to redeem purchase, will try again later" );
	}

	void RemoveSavedTransaction ( GooglePurchase t ) {
		Debug.Log ( "Remvoing saved transaction" );
		Data.android_transactions.Remove ( t );
	}

	void SaveTransaction ( GooglePurchase t ) {
		Debug.Log ( "Saving transaction for later processing" );
		Data.android_transactions.Add ( t );
		//based on the stacktrace the savelockstate crashes when trying to access the file before it has been read
		//since we are still loading when we get back the data from google 
		this.Save ();
	}
	
	public void purchaseCompleteAwaitingVerificationEvent( string json, string signature ) {
		Debug.Log("Processing real request");
		purchaseStarted = false;

		// Remove the onetime event delegates, so that their local variables goe out of scope

		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= this.purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseFailedEvent -= this.OnPurchaseFail;

		GooglePurchase transaction = new GooglePurchase ( json, signature );
		
		Debug.Log ("Purchase state =  " + transaction.purchaseState );

		Debug.Log ("IAB Json Data returned:\n" + json );
		Debug.Log ("IAB Signature returned:\n" + signature );
		
		if( transaction.purchaseState == GooglePurchase.GooglePurchaseState.Purchased ) {
			WebRequestManager.Instance.RedeemTransaction ( transaction, this.OnRedeemed, this.OnNotRedeemed );
		}
		
		this.SaveTransaction ( transaction );
	}

	public void OnConsumeSuccess( GooglePurchase transaction ) {
		Debug.Log ( "OnConsumeSuccess called, transaction = " + transaction );
	}

	public void OnConsumeFail( string error ) {
		Debug.Log ( "OnConsumeFail, error = " + error );
	}
	
	void OnRedeemedList ( List<RedemptionResponse> list ) {
		foreach ( RedemptionResponse r in list ) {
			HandleRedemption ( r, false );
		}
	}

	private void HandleRedemption ( RedemptionResponse r, bool showErrors = true ) {
		if ( r.type == "gems" ) {
			AccountManager.Instance.UpdateBricks ( (int)r.amount , true );
			DeviceExtensions.DisplaySystemMessage ( "Purchase Complete", ((int)r.amount) + " gems have been added to your account" );
		} else if ( r.type == "coins" ) {
			AccountManager.Instance.UpdateCoins ( (int)r.amount, true );
			DeviceExtensions.DisplaySystemMessage ( "Purchase Complete", ((int)r.amount) + " coins have been added to your account" );
		} else if ( r.error != null && showErrors ) {
			DeviceExtensions.DisplaySystemMessage ( "Purchase Error", r.error );
		}
	}
	
	void OnRedeemed ( RedemptionResponse r, GooglePurchase t ) {
		Debug.Log ("r = " + r );
		Debug.Log ("t = " + t );
		
		if (r.amount == -1) {
			if ( onNotRedeemed != null ) {
				onNotRedeemed();
				RemoveSavedTransaction ( t );
			}
			return;
		}
		
		//Send redeem message
		if ( onRedeemed != null ) {
			onRedeemed ();
		}

		if ( r.redeemed ) {
			RemoveSavedTransaction ( t );

			this.billingSupportedEvent_Responder();
		}
		
		AppPurchaseItem cachedItem = null;
		for ( int i = 0; i < cachedItems.Count; i++ ) {
			if ( cachedItems [ i ].name.Equals ( t.productId, StringComparison.InvariantCultureIgnoreCase ) ) {
				cachedItem = cachedItems [ i ];
				break;
			}
		}

		if( cachedItem == null )
		{
			Debug.LogError( "COULD NOT FIND ITEM FOR PURCHASE!" );
		}

		UnityAgapPlugin.Instance.SendGeneralEvent ("monetized", new object[] { cachedItem, r } );
	}
	
	public void OnPurchaseFail ( string error ) {
		purchaseStarted = false;

		if ( error == "IAB returned null purchaseData or dataSignature (response: -1008:Unknown error-1009:Subscriptions not available)" ) {

			Debug.Log( "We got the error message. \"" + error + "\"" );
			Debug.Log( "The last ordered product was: " + lastRequestedPurchaseId );

			string secsSinceEpoc = ( (int) WebRequestManager.Instance.serverSecondsSinceEpoc ).ToString();
			
			string jsonFormatForFake = "{\"orderId\":\"fakeOrderId\",\"packageName\":\"com.dravador.cityvilleinvasion\",\"productId\":\"" + lastRequestedPurchaseId + "\",\"purchaseTime\":1372963530000,\"purchaseState\":0,\"purchaseToken\":\"GOOGLE PLAY ERROR 1008 " + secsSinceEpoc + "\"}";
			string signature = "GOOGLE PLAY ERROR 1008 " + secsSinceEpoc;
			
			this.purchaseCompleteAwaitingVerificationEvent( jsonFormatForFake, signature );
		}
		else
		{
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= this.purchaseCompleteAwaitingVerificationEvent;
			GoogleIABManager.purchaseFailedEvent -= this.OnPurchaseFail;

			if ( onNotRedeemed != null )
			{
				onNotRedeemed();
			}
		}

		Debug.Log ( error );
	}
	
	public void BuyItem ( AppPurchaseItem item, Action onRedeemed, Action onNotRedeemed ) {
		if (Application.isEditor == false)
		{
			if ( purchaseStarted == true ) return;
			lastRequestedPurchaseId = item.name;
			Debug.Log( "Recording last lastRequestedPurchaseId = " + lastRequestedPurchaseId );

			purchaseStarted = true;
			StoreManager.onRedeemed += onRedeemed;
			StoreManager.onNotRedeemed += onNotRedeemed;
			
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += this.purchaseCompleteAwaitingVerificationEvent;
			GoogleIABManager.purchaseFailedEvent += this.OnPurchaseFail;

			GoogleIAB.purchaseProduct( item.name );
		}
		else
		{
			string unitTestJson = 	"{" +
										"\"packageName\": \"com.dravador.lostgirl\"," +
										"\"orderId\": \"DEBUG_AWARD_NOW\"," +
										"\"productId\": \"" + item.name + "\"," +
										"\"purchaseState\": \"" + GooglePurchase.GooglePurchaseState.Purchased + "\"" +
									"}";

			this.purchaseCompleteAwaitingVerificationEvent( unitTestJson, string.Empty );		
		}
	}

	void Awake () {
		instance = this;
	}
	
	protected override void OnLoadComplete () {
		GetPurchaseItems ();
		CheckForUnredeemedPurchases ();
		CheckPendingTransactions ();
	}

	public void GetPurchaseItems ( string error = null ) {
		if ( error != null && error != String.Empty ) {
			Debug.LogError ( "Error contacting server for purchase items: " + error + "\nTrying again!!" );
			lastErrorMessage = error;
		}
	
		List<AppPurchaseItem> items = new List<AppPurchaseItem> ();

		// add all the items to the dictionary
		foreach ( TreasuryData data in GameDataManager.Instance.treasury.Values ) {
			AppPurchaseItem item = new AppPurchaseItem();
			item.name = data.productIdentifier;
			items.Add( item );
		}
			                                                       
		cachedItems = items;
		FetchItemCosts ( items );
	}
	
	void FetchItemCosts ( List<AppPurchaseItem> items ) {
		// Hook up the cached items ( need this for the string hit ) 
		this.cachedItems = items;

		if( Application.isEditor == true )
		{
			this.doneLoading = true;
		}
		else 
		{
			Debug.Log( "Intializing GoogleIAB" );

			GoogleIABManager.billingSupportedEvent += billingSupportedEvent_Responder;
			GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent_Responder;
			GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent_Responder;
			GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent_Responder;
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent_Responder;
			GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent_Responder;
			GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent_Responder;
			GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent_Responder;
			GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent_Responder;

			GoogleIAB.enableLogging( true );
			GoogleIAB.setAutoVerifySignatures( true );

			GoogleIAB.init( GOOGLE_PLAY_ACCOUNT_PUBLIC_KEY );
		}
	}

	private Dictionary<string, GoogleSkuInfo> storeProducts = new Dictionary<string, GoogleSkuInfo>();
	public string GetProductPrice( string productId ) {
		if( storeProducts.ContainsKey( productId ) ) {
			return storeProducts[ productId ].price;
		}

		return string.Empty;
	}

	private void billingSupportedEvent_Responder()
	{
		Debug.Log( "billingSupportedEvent_Responder called" );

		Debug.LogError( "Currently we are using locally stored skus because server isn't smart enough to handle android stuff." );
		string[] skus = new string[ cachedItems.Count ];

		for( int i = 0; i < cachedItems.Count; ++i ) {
			skus[ i ] = cachedItems [ i ].name.ToLower();
		}

		GoogleIAB.queryInventory( skus );
	}

	private void billingNotSupportedEvent_Responder( string error )
	{
		Debug.Log( "billingNotSupportedEvent_Responder called, error = " + error ); 
	}

	private void queryInventorySucceededEvent_Responder( List<GooglePurchase> purchaseList, List<GoogleSkuInfo> skuInfoList )
	{
		Debug.Log( "queryInventorySucceededEvent_Responder called" );

		Debug.Log( "skuInfoList = " );
		for( int i = 0; i < skuInfoList.Count; ++i ) {
			bool found = false;
			Debug.Log( i + ": " + skuInfoList[ i ] );

			storeProducts[ skuInfoList[ i ].productId ] = skuInfoList[ i ];

			// attempt to add the item to the cached item.
			for( int j = 0; j < cachedItems.Count; ++j ) {
				if( skuInfoList[ i ].productId == cachedItems[j].name.ToLower() ) {
					// this may have a "$" sign at the beginning, we need to strip it, to parse it out apparently.
					string priceValue = skuInfoList[ i ].price;
					while( priceValue.Length >= 1 ) {
						try {
							Debug.Log( "trying to parse price: " + priceValue );
							cachedItems[j].price = float.Parse( priceValue );
							Debug.Log( "Success, we have ourselves a price" );
							break;
						}
						catch( Exception ) {
							priceValue = priceValue.Substring( 1 );
							Debug.Log( "failure, trying next version of the string: " + priceValue );
						}
					}

					// this means the last method failed don't crash its fine and has been recorded and put into the screen text
					if( priceValue.Length <= 0 ) {
						Debug.LogError( "Um, the price didn't have a legitimate float in it... derp? value = " + skuInfoList[ i ].price );
					}

					found = true;

					break;
				}
			}

			if( found == false ) {
				Debug.LogError( "Product: " + skuInfoList[ i ].productId + " not found on Google Play Store!" );
			}
		}

		Debug.Log( "purchaseList = " );
		if( purchaseList.Count <= 0 ) {
			Debug.Log( "No purchase items un processed" );
		}
		else {
			// a list of things to be consumed and handled later
			toConsume = new List<GooglePurchase>();

			for( int i = 0; i < purchaseList.Count; ++i ) {
				Debug.Log( i + ": " + purchaseList[ i ] );

				if( purchaseList[ i ].purchaseState == GooglePurchase.GooglePurchaseState.Canceled ||
					purchaseList[ i ].purchaseState == GooglePurchase.GooglePurchaseState.Refunded ) {
					this.purchaseRefunded( purchaseList[ i ] );
				}
				else {
					// consume them all baby
					toConsume.Add( purchaseList[i] );
				}
			}

			// Eat one right off the bat
			if( toConsume == null == false && toConsume.Count >= 1 ) {
				Debug.Log( "Consuming the first product ID, " + toConsume[0].productId );
				GoogleIAB.consumeProduct( toConsume[0].productId );

				// we do the others in the event handler so that they all get consumed, otherwise some of them are not consumed and then refunded.
			}
		}

		this.doneLoading = true;
	}

	private void queryInventoryFailedEvent_Responder( string error )
	{
		Debug.Log( "queryInventoryFailedEvent_Responder called, error = " + error ); 
	}

	private void purchaseRefunded( GooglePurchase purchase ) {

		GooglePurchase foundPurchase = null;
		foreach ( GooglePurchase t in Data.android_transactions ) {
			if ( t.signature == purchase.signature ) {
				foundPurchase = t;
				break;
			}
		}

		// Remove the currency the player got for purchasing this item
		if ( foundPurchase != null ) {
			foreach ( TreasuryData item in GameDataManager.Instance.treasury.Values ) {
				if ( item.productIdentifier == foundPurchase.productId ) {
					if( item.currencyType == CurrencyType.COINS ) {
						AccountManager.Instance.UpdateCoins( -item.amount, true );
					}
					else if( item.currencyType == CurrencyType.BRICKS ) {
						AccountManager.Instance.UpdateBricks( -item.amount, true );
					}
					break;
				}
			}
		}

		if ( foundPurchase != null ) {
			Data.android_transactions.Remove( foundPurchase );
			this.Save();
		}
	}
	private void purchaseCompleteAwaitingVerificationEvent_Responder( string purchaseData, string signature )
	{
		Debug.Log( "purchaseCompleteAwaitingVerificationEvent_Responder called purchaseData = " + purchaseData + ", signature = " + signature ); 
	}

	private void purchaseSucceededEvent_Responder( GooglePurchase purchaseData )
	{
		Debug.Log( "purchaseSucceededEvent_Responder called, purchaseData = " + purchaseData );
	}

	private void purchaseFailedEvent_Responder( string error )
	{
		Debug.Log( "purchaseFailedEvent_Responder called, error = " + error );
	}


	private void consumePurchaseSucceededEvent_Responder( GooglePurchase purhcaseData )
	{
		Debug.Log( "consumePurchaseSucceededEvent_Responder called, purchaseData = " + purhcaseData );
		processNextConsumption();
	}

	private void consumePurchaseFailedEvent_Responder( string error )
	{
		Debug.Log( "consumePurchaseFailedEvent_Responder called, error = " + error ); 
		processNextConsumption();
	}

	private void processNextConsumption() {
		Debug.Log( "processNextConsumption called" ); 
		// The first one was already consumed, so drop it and move on to the next
		if( toConsume == null == false && toConsume.Count >= 1 ) {
			Debug.Log( "Oh, another one to pop off, removing: " + toConsume[0].productId );
			toConsume.RemoveAt(0);

			// if there are more, consume the next one (the first one is done back in the query event.)
			if( toConsume.Count >= 1 ) {
				Debug.Log( "oh, more to consume, now consuming: " + toConsume[0].productId );
				GoogleIAB.consumeProduct( toConsume[0].productId );	
			}
		}
	}
}
