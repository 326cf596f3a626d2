using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(CodeScannerLauncher))]
public class QRManager : MonoBehaviour
{
	public List<string> allCodes;
	public List<string> textureResourceForCodes;
	public List<string> setNames;
	public List<int> ticketsForCode;
	private Dictionary<string,string> allCodesToSetNames;
	private Dictionary<string,int> allCodesToTicketCount;

	public event System.Action<string> OnNewCodeAdded;

	public string successfullyAddNewCodeMenuResource;
	public string alreadyAddedCodeMenuResource;
	public string failedToScanCodeMenuResource;

	private CodeScannedResult currentlyDisplayingResult;
	private GameObject currentMessage;
	private List<CodeScannedResult> queuedCodesForDisplay = new List<CodeScannedResult>();

	/// <summary>
	/// Order matters: lower values count as better results, and the comparisons below rely on
	/// SUCCESS &lt; ALREADY_SCANNED &lt; FAILED.
	/// </summary>
	public enum CODE_SCAN_RESULT
	{
		SUCCESS,
		ALREADY_SCANNED,
		FAILED
	}
	
	class CodeScannedResult
	{
		public string codeScanned;
		public CODE_SCAN_RESULT scanningResult;
		public CodeScannedResult(string newCodeScanned, CODE_SCAN_RESULT newScanningResult)
		{
			codeScanned = newCodeScanned;
			scanningResult = newScanningResult; 
		}
	}

	
	private static QRManager instance;
	public static QRManager Instance {
		get { return instance; }
	}

	// Use this for initialization
	public void Awake () {
		// Each Awake overwrites the shared instance, so the last QRManager to wake is the one
		// Instance returns.
		instance = this;
	}

	/// <summary>
	/// Each call adds the scanner handlers and starts the display coroutine again, so calling Load
	/// twice handles every scan twice.
	/// </summary>
	public void Load()
	{
		CodeScannerLauncher.Instance.OnScannerSuccess+=OnScannerSuccess;	
		CodeScannerLauncher.Instance.OnScannerFail+=OnScannerFail;
		
		allCodes = new List<string>();
		textureResourceForCodes = new List<string>();
		setNames = new List<string>();
		ticketsForCode = new List<int>();
		// The four lists are filled in the same loop, so index i in each list refers to the same
		// code.
		foreach (QRCodeData data in GameDataManager.Instance.qrCodeData.Values)
		{
			allCodes.Add(data.id);
			textureResourceForCodes.Add("Textures/KreoSetImages/tempItemA");
			setNames.Add(data.setName);
			ticketsForCode.Add(data.ticketsForCode);
		}
		
		allCodesToSetNames = ComplexGuiUtilities.convertDoubleListToDictionary(allCodes, setNames);
		allCodesToTicketCount = ComplexGuiUtilities.convertDoubleListToDictionary(allCodes, ticketsForCode);

		StartCoroutine(handleScanningResultsDisplay());
	}

	public void StartScanner() {
		CodeScannerLauncher.Instance.launchScanner(true, LanguageManager.Instance.getCurrentLanguageStringFromKey("loc_Scan_QR_Code"), 64,true);
	}

	public void OnScannerSuccess(string data) {
		Debug.Log("OnScannerSuccess data = "+data);
		// Only the text after the first '=' is kept, so "x=ABC" becomes "ABC" and "x=ABC=d" also
		// becomes "ABC".
		if (data.Contains("="))
			data = data.Split(new char[]{'='})[1];
		if (allCodes.Contains(data))
		{
			Debug.Log("that is one of our codes!");
			// 1. Mark this code as scanned **IF IT WASN'T ALREADY TAGGED AS SCANNED
			if (GameStateManager.Instance.unlockCode(data))
			{
				AccountManager.Instance.UpdateTickets(allCodesToTicketCount[data],true);
				OmnitureHandler.Instance.logEvent("ztrack_payment" ,new Dictionary<string, string>  {{"Currency","kcvi_tickets"},{"Amount",allCodesToTicketCount[data].ToString()},{"Provider","ralrelia_qr_code"},{"Phylum","success"},{"Kingdom",data+"-"+allCodesToSetNames[data]}});
				OmnitureHandler.Instance.logEvent("ztrack_count",new Dictionary<string, string> {{"Counter","qr_code_tickets"},{"Kingdom",data},{"Phylum","success"},{"Value",allCodesToTicketCount[data].ToString()}});
				OmnitureHandler.Instance.logEvent("ztrack_economy",new Dictionary<string, string>  {{"Currency","kvci_tickets"},{"Amount",allCodesToTicketCount[data].ToString()},{"Currency_flow","true_credit"},{"Kingdom","qr_code_scan"},{"Phylum","success"}});
				
				UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_payment" ,
					new Dictionary<string, object>  {{"Currency","kcvi_tickets"},{"Amount",allCodesToTicketCount[data].ToString()},{"Provider","ralrelia_qr_code"},{"Phylum","success"},{"Kingdom",data+"-"+allCodesToSetNames[data]}});
				UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_count",
					new Dictionary<string, object> {{"Counter","qr_code_tickets"},{"Kingdom",data},{"Phylum","success"},{"Value",allCodesToTicketCount[data].ToString()}});
				UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy",
					new Dictionary<string, object>  {{"Currency","kvci_tickets"},{"Amount",allCodesToTicketCount[data].ToString()},{"Currency_flow","true_credit"},{"Kingdom","qr_code_scan"},{"Phylum","success"}});
				// 2. Queue the success menu, so if there is more than one code scanned in at a time it will
				// display them one after another
				queuedCodesForDisplay.Add(new CodeScannedResult(data,CODE_SCAN_RESULT.SUCCESS));
				// A success is always queued. It drops everything worse, but earlier successes
				// stay, so several new codes show one after another.
				elminateMessagesWorseThen(CODE_SCAN_RESULT.SUCCESS);
				// 3. Let listeners know a new code was added
				if (OnNewCodeAdded!=null)
					OnNewCodeAdded(data);
			}
			else
			{
				// this code was already scanned, let them know unless a better result is already pending
				if (!hasResultBetterThanOrEqualTo(CODE_SCAN_RESULT.ALREADY_SCANNED))
				{
					// not only is there no other scanning result that is better, this is the best scanning result so far!
					// destroy all worse queued displays and queue this one
					elminateMessagesWorseThen(CODE_SCAN_RESULT.ALREADY_SCANNED);
					queuedCodesForDisplay.Add(new CodeScannedResult(data,CODE_SCAN_RESULT.ALREADY_SCANNED));
				}
				OmnitureHandler.Instance.logEvent("ztrack_count",new Dictionary<string, string> {{"Counter","qr_code_tickets"},{"Kingdom",data},{"Phylum","fail-duplicate"},{"Value","0"}});
				UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_count",
					new Dictionary<string, object> {{"Counter","qr_code_tickets"},{"Kingdom",data},{"Phylum","fail-duplicate"},{"Value","0"}});
			}
		}
		else
		{
			// this code isn't recognized, send to the failed window
			openFailedToScanMenu();
			OmnitureHandler.Instance.logEvent("ztrack_count",new Dictionary<string, string> {{"Counter","qr_code_tickets"},{"Kingdom",data},{"Phylum","fail-notrecognized"},{"Value","0"}});
			UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_count",
				new Dictionary<string, object>{{"Counter","qr_code_tickets"},{"Kingdom",data},{"Phylum","fail-notrecognized"},{"Value","0"}});
		}
	}
	
	// make sure there are no pending results, and no resutls that are set to be displayed first. (return true if this exists and false otherwise)
	private bool hasResultBetterThanOrEqualTo(CODE_SCAN_RESULT minimumResult)
	{
		// "<=" means equal or better, given the enum order.
		if (currentlyDisplayingResult!=null && currentlyDisplayingResult.scanningResult<=minimumResult)
			return true;
		foreach (CodeScannedResult queuedResult in queuedCodesForDisplay)
		{
			if (queuedResult != null && queuedResult.scanningResult<=minimumResult)
				return true;
		}
		return false;
	}
	
	// discards the displayed message and all queued messages whose result is worse than the given one
	private void elminateMessagesWorseThen(CODE_SCAN_RESULT minimumResult)
	{
		// rip whatever the current window is open, destroy the window literally and discard it.
		if (currentlyDisplayingResult != null && currentlyDisplayingResult.scanningResult > minimumResult)
		{
			// Clearing the result and destroying the window lets the polling coroutine show the
			// next queued entry.
			currentlyDisplayingResult = null;
			Destroy(currentMessage);
		}
		// rip through the queued windows, remove all that are worse than the minimum result
		for (int i = queuedCodesForDisplay.Count-1; i >= 0; i--)
		{
			if (queuedCodesForDisplay[i] != null && queuedCodesForDisplay[i].scanningResult > minimumResult)
				queuedCodesForDisplay.RemoveAt(i);
		}
	}
	
	// handle any new queued results to display (only if nothing is currently displaying, we don't want to overlay one window display upon another)
	private IEnumerator handleScanningResultsDisplay()
	{
		while (true)
		{
			// A new window opens only when none is open. This keeps messages from stacking.
			if (queuedCodesForDisplay.Count > 0 && currentMessage == null)
			{
				handleDisplayingMenu(false,false);
			}

			// The queue is checked every 0.1 seconds, so a newly queued result can take up to that
			// long to appear.
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	private void handleDisplayingMenu(bool inResponseToPreviouslyClosedWindow, bool dontShowSpinItMenu)
	{
		// basically we handle this again and again because one window may be closed to open another. yea that's all
		if (queuedCodesForDisplay.Count>0 && currentMessage==null)
		{
			// Null entries are skipped so the code below never dereferences one.
			while (queuedCodesForDisplay.Count>=1 && queuedCodesForDisplay[0]==null)
			{
				queuedCodesForDisplay.RemoveAt(0);
			}
			if (queuedCodesForDisplay.Count>=1)
			{
				currentlyDisplayingResult = queuedCodesForDisplay[0];
				queuedCodesForDisplay.RemoveAt(0);
				
				switch (currentlyDisplayingResult.scanningResult)
				{
					case CODE_SCAN_RESULT.SUCCESS:
					{
						CodeScannedSuccesfullyMenu conponentRetVal = ComplexGuiUtilities.createGameObjectAndGetComponent<CodeScannedSuccesfullyMenu>(successfullyAddNewCodeMenuResource);
						currentMessage = conponentRetVal.gameObject;

						string transString = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString("XXX\nYYY Tickets Awarded");
						string setName = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString(allCodesToSetNames[currentlyDisplayingResult.codeScanned]);

						transString = transString.Replace("XXX",setName);
						transString = transString.Replace("YYY",allCodesToTicketCount[currentlyDisplayingResult.codeScanned].ToString());
						// The translated text may hold a literal backslash-n instead of a newline,
						// so it is turned into a real line break.
						transString = transString.Replace("\\n","\n");
						conponentRetVal.setupMenu(transString);
						break;
					}
					case CODE_SCAN_RESULT.ALREADY_SCANNED:
					{
						currentMessage = ComplexGuiUtilities.createGameObjectFromResources(alreadyAddedCodeMenuResource);
						break;
					}
					case CODE_SCAN_RESULT.FAILED:
					{
						currentMessage = ComplexGuiUtilities.createGameObjectFromResources(failedToScanCodeMenuResource);
						break;
					}
				}
				// When a window follows one that was just closed, its start delay is set to zero
				// so it animates in at once.
				if (inResponseToPreviouslyClosedWindow)
				{
					// why would you wait to animate stuff in if you come from not even being open
					StartAnimationsOnAwakeAfterTime componentRetVal = currentMessage.GetComponent<StartAnimationsOnAwakeAfterTime>();
					if (componentRetVal!=null)
					{
						componentRetVal.animationStartDelay = 0;
					}
				}
			}
		}
		else if (GameObject.Find("spinit_menu")==null && !dontShowSpinItMenu)
		{
			ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Menus/spinit_menu");
		}
	}
	
	public void OnScannerFail ()
	{
		Debug.Log("OnScannerFail");
	}
	
	private void openFailedToScanMenu()
	{
		// queues a failed to scan message, unless a better or equal result is already displayed or queued
		if (!hasResultBetterThanOrEqualTo(CODE_SCAN_RESULT.FAILED))
		{
			elminateMessagesWorseThen(CODE_SCAN_RESULT.FAILED);
			// FAILED entries carry a null code. The display switch never reads the code for this
			// case.
			queuedCodesForDisplay.Add(new CodeScannedResult(null,CODE_SCAN_RESULT.FAILED));
		}
	}
	
	// know whether or not to bring up the spin it menu again after having closed the singular of these windows
	public void codeScannedWindowClosed(bool dontShowSpinItMenu)
	{
		// window is not longer displaying
		currentlyDisplayingResult = null;
		// The window is only forgotten here, not destroyed. The closed window is expected to
		// remove itself.
		currentMessage = null;
		
		handleDisplayingMenu(true,dontShowSpinItMenu);
	}
}
