/*
 * Keeps one interstitial ad ready to show by polling a remote JSON listing of ads. The chain runs
 * through ResourceManager callbacks: check the JSON, download it if stale, parse it and pick the
 * best usable listing, check and fetch that listing's picture, then its video if the device has
 * one. isCheckingForUpdatedAds stops chains from overlapping, and isDownloadingVideo holds off new
 * polls while a video is being checked or fetched. Several failures move lastUpdateStartTime back
 * so the next poll comes sooner. showInterstitialOpportunity opens a popup for the current
 * listing, limited by player level, elapsed time and skipped opportunities stored in player state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using LitJson;

public class InterstitialManager : MonoBehaviour {

	private const string LOCAL_INTERSITIAL_FILE_NAME = "Interstitals.json";
	/// <summary>
	/// Set in Awake, so Instance is null until this component has woken.
	/// </summary>
	private static InterstitialManager _instance;

	public static InterstitialManager Instance {
		get {
			return InterstitialManager._instance;
		}
	}

	/// <summary>
	/// False while handlePlayVideo runs, from just before the first wait until just after the
	/// second.
	/// </summary>
	public bool isVideoDonePlaying = true;


	private bool unsupported = false;
	/// <summary>
	/// Read in Load from a string constant and used as the source address for the JSON checks, so
	/// Load must run before any check.
	/// </summary>
	private string configurationFileLocation;

	/// <summary>
	/// Set when a chain starts and cleared by the callback that ends it; while true, new chains
	/// return at once and showInterstitialOpportunity shows nothing.
	/// </summary>
	private bool isCheckingForUpdatedAds = false;
	/// <summary>
	/// Becomes true once a listing's picture is confirmed local; after that, a JSON check that
	/// finds the file current ends without parsing it again.
	/// </summary>
	private bool interstitalManagerFinishedLoading = false;
	/// <summary>
	/// The candidate from the latest parse; it becomes currentBestInterstitial only after its
	/// picture is confirmed, so the popup only gets listings whose picture check has passed, while
	/// the video steps read this field.
	/// </summary>
	private InterstitalListing tempBestInterstitial;
	private InterstitalListing currentBestInterstitial;

	/// <summary>
	/// Gates tryPlayVideo; it is reset each time a new listing is promoted and set again only when
	/// that listing's video is confirmed current.
	/// </summary>
	private bool upToDateVideoDownloaded = false;
	private bool isDownloadingVideo = false;

	public string overrideCountryInDevelopement = string.Empty;

	public void Awake() {
		InterstitialManager._instance = this;
	}
	 /// <summary>
	 /// Needs GameDataManager constants to be loaded; starts one check right away and then the
	 /// polling coroutine for later ones.
	 /// </summary>
	 public void Load() {
		this.configurationFileLocation = GameDataManager.Instance.stringConstants["INTERSTITAL_CONFIG_JSON_LOCATION"];
		Debug.Log("Interstitial Manager Loading!");
		checkForUpdatedAds();
		StartCoroutine("handleWatchingForJsonFileChanges");
	}

	private double lastUpdateStartTime;
	/// <summary>
	/// Wakes every 5 seconds and starts a check once server time passes lastUpdateStartTime plus
	/// INTERSTITAL_UPDATE_CHECK_TIME with no check or video fetch running. For example, with a
	/// check time of 3600 and a last start at 1000, the next check begins on the first poll after
	/// 4600.
	/// </summary>
	IEnumerator handleWatchingForJsonFileChanges() {
		lastUpdateStartTime = WebRequestManager.Instance.serverSecondsSinceEpoc;
		while (true) {
			if (!isCheckingForUpdatedAds && !isDownloadingVideo && WebRequestManager.Instance.serverSecondsSinceEpoc > lastUpdateStartTime + GameDataManager.Instance.floatConstants["INTERSTITAL_UPDATE_CHECK_TIME"]){
				lastUpdateStartTime = WebRequestManager.Instance.serverSecondsSinceEpoc;
				Debug.Log("Checking for updated ads");
				checkForUpdatedAds();
			}
			yield return new WaitForSeconds(5f);
		}
		
	}

	/// <summary>
	/// Clears both busy flags so the poller is not blocked and backdates the last start time. With
	/// a check time of 3600 at server time T, it stores T - 3300, so the poller fires at T - 3300 +
	/// 3600 = T + 300, about five minutes later instead of a full interval.
	/// </summary>
	private void setUpQuickAdsRecheck() {
		Debug.Log("setUpQuickAdsRecheck called!");
		isCheckingForUpdatedAds = false;
		isDownloadingVideo = false;

		lastUpdateStartTime = WebRequestManager.Instance.serverSecondsSinceEpoc - GameDataManager.Instance.floatConstants["INTERSTITAL_UPDATE_CHECK_TIME"] + 300.0f; //Force it again soon!
	}
	

	//Step 1, check if json is updated
	private void checkForUpdatedAds()
	{
		// Drops calls made while a chain is already in flight, whether they come from Load or the
		// poller.
		if (this.isCheckingForUpdatedAds) {
			return;
		}
		this.isCheckingForUpdatedAds = true;

		// Asks ResourceManager whether the local copy of the JSON is out of date against
		// configurationFileLocation; the callbacks carry the chain on.
		ResourceManager.Instance.AssetBundleRequiresUpdate(LOCAL_INTERSITIAL_FILE_NAME, 
		                                                   delegate(bool isFileOutofDate) {
			                                                     	interstitalJsonEtagValidationSucceeded(isFileOutofDate);
		                                                   	}, 
		                                                   delegate(string errorMessage) {
																interstitalJsonEtagValidationFailed(errorMessage);
		                                                   	}, configurationFileLocation, true, true);
	}

	private void interstitalJsonEtagValidationFailed(string errorMessage) {
		Debug.LogError ("interstitalJsonEtagValidationFailed errorMessage = " + errorMessage);
		this.isCheckingForUpdatedAds = false;
	}


	/// <summary>
	/// If the JSON is current, a manager that has already loaded simply ends the chain, while a
	/// first run parses the local copy without downloading. If it is stale and ResourceManager is
	/// busy with another download, the check is deferred to a quick recheck.
	/// </summary>
	private void interstitalJsonEtagValidationSucceeded(bool isFileOutofDate) {
		if (!isFileOutofDate) {
			if (this.interstitalManagerFinishedLoading) {
				this.isCheckingForUpdatedAds = false;
			} else {
				this.parseDownloadedAdFile();
			}
			return;
		}

		if (ResourceManager.Instance.isCurrentlyDownloading ()) {
			this.setUpQuickAdsRecheck ();
			return;
		}

		ResourceManager.Instance.Download (LOCAL_INTERSITIAL_FILE_NAME, 
		                                   null, 
		                                   delegate(int finalFileSize) {
												this.interstitialFileDownloadSuccess(finalFileSize);
			                               }, 
		                                   delegate(string errorMessage) {
												this.interstitalFileDownloadFailure(errorMessage);
		                                   }, 
		                                   this.configurationFileLocation, "80", true, true);
	}

	/// <summary>
	/// A failed JSON download ends the chain and schedules a retry about 300 seconds later.
	/// </summary>
	private void interstitalFileDownloadFailure(string errorMessage) {
		Debug.LogError ("interstitalFileDownloadFailure, errorMessage = " + errorMessage);
		this.setUpQuickAdsRecheck ();
		this.isCheckingForUpdatedAds = false;
	}

	private void interstitialFileDownloadSuccess(int finalFileSize) {
		Debug.Log ("interstitialFileDownloadSuccess called, finalFileSize = " + finalFileSize);
		this.parseDownloadedAdFile();
	}

	/// <summary>
	/// Reads the downloaded JSON from local storage and maps it to a list of listings. Listings in
	/// the UNUSABLE category are skipped; the highest category wins, and on a tie the listing that
	/// isMoreRecentThan reports as newer replaces the current pick. For example, two listings
	/// sharing the top category resolve to the more recent one, whatever their order in the file.
	/// Mapping errors and other exceptions inside the try end the chain without changing
	/// currentBestInterstitial.
	/// </summary>
	private void parseDownloadedAdFile() {
		string rawInterstitalJson = File.ReadAllText (ResourceManager.Instance.getFileLocationForDownloadedFileByName (LOCAL_INTERSITIAL_FILE_NAME));

		try {
			Debug.Log ("rawInterstitalJson = " + rawInterstitalJson);
			List<InterstitalListing> interstitialListings = LitJson.JsonMapper.ToObject<List<InterstitalListing>>(rawInterstitalJson);
			
			if (interstitialListings.Count <= 0) {
				this.isCheckingForUpdatedAds = false;
				return;
			}
			
			//find the highest "score" file
			
			InterstitalListing bestInterstitialListing = null;
			// With bestInterstitialListing null, the first usable listing is always taken,
			// whatever highestCategory holds.
			InterstitalListing.AdCategory highestCategory = InterstitalListing.AdCategory.UNUSABLE;

			Debug.Log("Starting foreach looping through interstitial listings");
			foreach(InterstitalListing interstitialListing in interstitialListings) {
				InterstitalListing.AdCategory newCategory = interstitialListing.getAdCategory();
				
				if (newCategory == InterstitalListing.AdCategory.UNUSABLE) {
					continue;
				}
				
				if (bestInterstitialListing == null || newCategory > highestCategory || (newCategory == highestCategory && interstitialListing.isMoreRecentThan(bestInterstitialListing))) {
					bestInterstitialListing = interstitialListing;
					highestCategory = newCategory;
				}
			}
			Debug.Log ("bestInterstitialListing = " + bestInterstitialListing);
			// When every listing is unusable, the chain ends and the previous
			// currentBestInterstitial stays in use.
			if (bestInterstitialListing == null) {
				this.isCheckingForUpdatedAds = false;
				return;
			}
			
			this.tempBestInterstitial = bestInterstitialListing;

			Debug.Log ("bestInterstitialListing.getLocalFileNameForPictureURL() = " + bestInterstitialListing.getLocalFileNameForPictureURL());
			Debug.Log ("bestInterstitialListing.getPictureURLForCurrentDevice() = " + bestInterstitialListing.getPictureURLForCurrentDevice());
			// Checks the picture's local file against the device-specific picture URL before the
			// listing is promoted.
			ResourceManager.Instance.AssetBundleRequiresUpdate(bestInterstitialListing.getLocalFileNameForPictureURL(), 
			                                                   delegate(bool isFileOutofDate) {
						this.imageEtagValidationSucceeded(isFileOutofDate);
			}, 
			                                                   delegate(string errorMessage) {
						this.imageEtagValidationFailed(errorMessage);
			}, bestInterstitialListing.getPictureURLForCurrentDevice(), true, true);
		} catch (Exception e){
			Debug.LogError (e + "\nInvalid interstital file, probably bad json: " + rawInterstitalJson);
			this.isCheckingForUpdatedAds = false;
		}

	}
	
	public void imageEtagValidationFailed(string errorMessage) {
		Debug.LogError ("imageEtagValidationFailed, errorMessage = " + errorMessage);
		this.isCheckingForUpdatedAds = false;
	}
	
	/// <summary>
	/// If the picture is current, the candidate is promoted at once. If it is stale, the picture is
	/// downloaded unless ResourceManager is already busy, in which case a quick recheck is
	/// scheduled.
	/// </summary>
	public void imageEtagValidationSucceeded(bool isFileOutofDate) {
		Debug.Log ("imageEtagValidationSucceeded: isFileOutofDate = " + isFileOutofDate);
		if (!isFileOutofDate) {
			this.isCheckingForUpdatedAds = false;
			this.currentBestInterstitial = this.tempBestInterstitial;
			this.interstitalManagerFinishedLoading = true;

			//Video download needs to be done after current best interstitial set;
			this.tryVideoDownlaod ();
			return;
		}
		
		if (ResourceManager.Instance.isCurrentlyDownloading ()) {
			this.setUpQuickAdsRecheck ();
			return;
		}
		
		ResourceManager.Instance.Download (this.tempBestInterstitial.getLocalFileNameForPictureURL (), 
		                                   null, 
		                                   delegate(int finalFileSize) {
					this.pictureFileDownloadSuccess(finalFileSize);
		}, 
		                                   delegate(string errorMessage) {
					this.pictureFileDownloadFailure(errorMessage);
		}, this.tempBestInterstitial.getPictureURLForCurrentDevice (), "80", true, true);
	}

	private void pictureFileDownloadProgress(float normalizedProgress, int bytesDownloaded) {
	}

	/// <summary>
	/// A failed picture download ends the chain and leaves the earlier currentBestInterstitial in
	/// place.
	/// </summary>
	private void pictureFileDownloadFailure(string errorMessage) {
		Debug.Log ("pictureFileDownloadFailure, errorMessage = " + errorMessage);
		this.setUpQuickAdsRecheck ();
		this.isCheckingForUpdatedAds = false;
	}
	
	/// <summary>
	/// Promotes the candidate only after its picture is on disk, then moves on to its video.
	/// </summary>
	private void pictureFileDownloadSuccess(int finalFileSize) {
		Debug.Log ("pictureFileDownloadSuccess, finalFileSize = " + finalFileSize);
		this.isCheckingForUpdatedAds = false;
		this.currentBestInterstitial = this.tempBestInterstitial;
		this.interstitalManagerFinishedLoading = true;
		this.tryVideoDownlaod();
	}

	/// <summary>
	/// Clears upToDateVideoDownloaded first so the new listing's video can't play until it is
	/// confirmed. It sets isDownloadingVideo while the check runs; listings without a video for
	/// this device clear it at once.
	/// </summary>
	private void tryVideoDownlaod() {
		this.upToDateVideoDownloaded = false;
		Debug.Log ("this.tempBestInterstitial.getLocalFileNameForPictureURL() = " +this.tempBestInterstitial.getLocalFileNameForVideoURL ());
		Debug.Log ("this.tempBestInterstitial.getPictureURLForCurrentDevice()); = " +this.tempBestInterstitial.getVideoURLForCurrentDevice ());


		if (this.tempBestInterstitial.hasVideoForCurrentDevice ()) {
			isDownloadingVideo = true;
			ResourceManager.Instance.AssetBundleRequiresUpdate(this.tempBestInterstitial.getLocalFileNameForVideoURL(), 
			                                                   delegate(bool isFileOutofDate) {
				this.videoEtagValidationSucceeded(isFileOutofDate);
			}, 
			                                                   delegate(string errorMessage) {
				this.videoEtagValidationFailed(errorMessage);
			}, this.tempBestInterstitial.getVideoURLForCurrentDevice(), true, true);
		} else {
			isDownloadingVideo = false;
		}
	}
	
	public void videoEtagValidationFailed(string errorMessage) {
		Debug.LogError ("videoEtagValidationFailed, errorMessage = " + errorMessage);
		this.upToDateVideoDownloaded = false;
		isDownloadingVideo = false;
	}
	
	/// <summary>
	/// A current video marks it playable. A stale one is downloaded, unless ResourceManager is
	/// busy, in which case a quick recheck is scheduled.
	/// </summary>
	public void videoEtagValidationSucceeded(bool isFileOutofDate) {
		Debug.Log ("videoEtagValidationSucceeded: isFileOutofDate = " + isFileOutofDate);
		if (!isFileOutofDate) {
			this.upToDateVideoDownloaded = true;
			isDownloadingVideo = false;
			return;
		}
		
		if (ResourceManager.Instance.isCurrentlyDownloading ()) {
			this.setUpQuickAdsRecheck ();
			return;
		}
		
		ResourceManager.Instance.Download (this.tempBestInterstitial.getLocalFileNameForVideoURL (), 
		                                   null, 
		                                   delegate(int finalFileSize) {
			this.videoFileDownloadSuccess(finalFileSize);
		}, 
		                                   delegate(string errorMessage) {
			this.videoFileDownloadFailure(errorMessage);
		}, this.tempBestInterstitial.getVideoURLForCurrentDevice (), "80", true, true);
	}
	
	/// <summary>
	/// The video stays unplayable and a quick recheck is scheduled; clearing isDownloadingVideo
	/// lets that recheck run.
	/// </summary>
	private void videoFileDownloadFailure(string errorMessage) {
		this.upToDateVideoDownloaded = false;
		this.setUpQuickAdsRecheck ();
		isDownloadingVideo = false;
	}
	
	private void videoFileDownloadSuccess(int finalFileSize) {
		this.upToDateVideoDownloaded = true;
		isDownloadingVideo = false;
	}


	/// <summary>
	/// Shows a popup only when loading has finished, a listing exists and no check is running; the
	/// throttle in canShowInterstitialAndUpdateState then has the final say.
	/// </summary>
	public void showInterstitialOpportunity() {

		if (this.currentBestInterstitial != null) {
			Debug.Log ("this.currentBestInterstitial = " + this.currentBestInterstitial.ToString());
		} else {
			Debug.Log ("this.currentBestInterstitial = null");
		}

		if (this.interstitalManagerFinishedLoading && this.currentBestInterstitial != null && !this.isCheckingForUpdatedAds) {

			Debug.Log("this.interstitalManagerFinishedLoading = " + this.interstitalManagerFinishedLoading + ", this.currentBestInterstitial != null = " + (this.currentBestInterstitial != null) + ", !this.isCheckingForUpdatedAds = " + (!this.isCheckingForUpdatedAds));
			bool canShowInterstitial = canShowInterstitialAndUpdateState();
			if (!canShowInterstitial) {
				Debug.Log ("!canShowInterstitialAndUpdateState = " + (!canShowInterstitial) );
				return;
			}
		} else {
			Debug.Log("this.interstitalManagerFinishedLoading = " + this.interstitalManagerFinishedLoading + ", this.currentBestInterstitial != null = " + (this.currentBestInterstitial != null) + ", !this.isCheckingForUpdatedAds = " + (!this.isCheckingForUpdatedAds));
			return;
		}
		
	
		
		InterstitialPopup popup = ComplexGuiUtilities.createGameObjectAndGetComponent<InterstitialPopup> ("Prefabs/Popups/InterstitialPopup");
		
		popup.setup (this.currentBestInterstitial);
	}
	
	/// <summary>
	/// Players below the minimum level return false without counting a skip. Otherwise the ad shows
	/// if either the time gap or the skip count is reached. For example, with 600 seconds and 3
	/// opportunities, a player shown an ad 100 seconds ago with 2 skips gets false and the count
	/// becomes 3; the next call passes, resets the count to 0 and stamps the time. Both outcomes
	/// save player state.
	/// </summary>
	private bool canShowInterstitialAndUpdateState() {
		if (AccountManager.Instance.Level < GameDataManager.Instance.integerConstants ["MIN_LEVEL_TO_START_INTERSTITIALS"]) {
			return false;
		}

		double timeSinceLastInterstitialShown = WebRequestManager.Instance.serverSecondsSinceEpoc - PlayerStateManager.Instance.Data.lastTimeShownInterstitial;
		
		Debug.Log ("GameDataManager.Instance.integerConstants[\"SECONDS_BETWEEN_INTERSTITIAL_DISPLAY\"] = " + GameDataManager.Instance.integerConstants ["SECONDS_BETWEEN_INTERSTITIAL_DISPLAY"]);
		Debug.Log ("GameDataManager.Instance.integerConstants[\"OPPORTUNITIES_BETWEEN_INTERSTITIAL_DISPLAY\"] = " + GameDataManager.Instance.integerConstants ["OPPORTUNITIES_BETWEEN_INTERSTITIAL_DISPLAY"]);
		Debug.Log ("timeSinceLastInterstitialShown = " + timeSinceLastInterstitialShown);
		Debug.Log ("PlayerStateManager.Instance.Data.skippedOpportunitiesSinceShownInterstitial = " + PlayerStateManager.Instance.Data.skippedOpportunitiesSinceShownInterstitial);
		
		bool enoughTimeHasPassed = (timeSinceLastInterstitialShown > GameDataManager.Instance.integerConstants["SECONDS_BETWEEN_INTERSTITIAL_DISPLAY"]);
		bool enoughOpportunitiesHavePassed = PlayerStateManager.Instance.Data.skippedOpportunitiesSinceShownInterstitial >= GameDataManager.Instance.integerConstants["OPPORTUNITIES_BETWEEN_INTERSTITIAL_DISPLAY"];
		
		if (!enoughTimeHasPassed && !enoughOpportunitiesHavePassed) {
			PlayerStateManager.Instance.Data.skippedOpportunitiesSinceShownInterstitial += 1;
			PlayerStateManager.Instance.Save();
			return false;
		}
		
		PlayerStateManager.Instance.Data.skippedOpportunitiesSinceShownInterstitial = 0;
		PlayerStateManager.Instance.Data.lastTimeShownInterstitial = WebRequestManager.Instance.serverSecondsSinceEpoc;
		PlayerStateManager.Instance.Save();
		return true;
	}

	/// <summary>
	/// Plays only when the current listing has a device video, the video was confirmed current, and
	/// the file is actually present at its absolute local path.
	/// </summary>
	public void tryPlayVideo() {
		if (this.upToDateVideoDownloaded && this.currentBestInterstitial.hasVideoForCurrentDevice () && System.IO.File.Exists (this.currentBestInterstitial.getAbsoluteLocalPathForVideoURL ())) {
			StartCoroutine ("handlePlayVideo", this.currentBestInterstitial.getAbsoluteLocalPathForVideoURL ());
		}
	}

	/// <summary>
	/// Waits a second before playback, keeps the screen awake during the movie, then restores the
	/// system sleep setting one second after the play call returns.
	/// </summary>
	IEnumerator handlePlayVideo(string videoFileName) {
		this.isVideoDonePlaying = false;
		yield return new WaitForSeconds (1f);
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Handheld.PlayFullScreenMovie (videoFileName, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
		yield return new WaitForSeconds (1f);
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		this.isVideoDonePlaying = true;
	}
}
