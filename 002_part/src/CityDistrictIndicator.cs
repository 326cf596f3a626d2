/*
 * Shows a city district's lock state and handles taps that enter the district.
 * updateDisplayToMatchZoneAndMission must run first, because it stores the zone ID that taps read.
 * A tap is debounced, then checked against the zone's unlock state and the downloaded asset
 * bundles. It either opens a download prompt or goes on to OnSceneUpdateCheckComplete, which
 * starts the tunnel animation that loads the district scene.
 */
using UnityEngine;

public class CityDistrictIndicator : MonoBehaviour
{
	public GameObject cautionIcon;
	public GameObject exclamationMarkIcon;
	public GameObject lockState;
	public GameObject questStarIcon;
	public GameObject targetIcon;
	public GameObject unlockedIcon;
	public GameObject newIndicator;
	
	/// <summary>
	/// Set by updateDisplayToMatchZoneAndMission; taps look up the district data with this key.
	/// </summary>
	private string lastZoneID;
	
	// Prevent double button presses from loading scenes / doing other weird business
	private const float TIME_BETWEEN_TAPS = .5f;
	private float lastTapTime;
	
	public void updateDisplayToMatchZoneAndMission(string zoneID)
	{
		// Stored before the check below, so an empty ID is still remembered.
		lastZoneID = zoneID;
		
		if (string.IsNullOrEmpty(zoneID) == true)
		{
			Debug.LogError("CityDistrictIndicator given bad zoneID");
			return;
		}
		
		// Every icon that is present is hidden first, so only the lock or the unlocked icon ends
		// up showing.
		ComplexGuiUtilities.SetActiveIfNotNull(newIndicator,NewLabelDisplayManager.Instance.shouldShowNewLabelForDistrict(zoneID));
		if (cautionIcon != null)
			cautionIcon.SetActive(false);
		if (exclamationMarkIcon != null)
			exclamationMarkIcon.SetActive(false);
		if (lockState != null)
			lockState.SetActive(false);
		if (questStarIcon != null)
			questStarIcon.SetActive(false);
		if (targetIcon != null)
			targetIcon.SetActive(false);
		if (unlockedIcon != null) 
			unlockedIcon.SetActive(false);
		
		if (MissionManager.Instance.isZoneUnlocked(zoneID) == false)
		{
			lockState.SetActive(true);
			return;
		}	
		//Return early with the lock
		
		// At this point the zone is unlocked
		unlockedIcon.SetActive(true);
	}
	
	public void OnGUIButtonClicked(GUIButton b)
	{
		// A tap counts only if more than 0.5 seconds have passed since the last accepted tap and
		// no train sequence has begun. Example: a tap accepted at 10.0 means a tap at 10.3 is
		// ignored and one at 10.6 is accepted.
		if (lastTapTime + TIME_BETWEEN_TAPS < Time.time && CityUI.Instance.startedTrainSequence == false)
		{
			lastTapTime = Time.time;
			DistrictData districtData = GameDataManager.Instance.districts[lastZoneID];
			
			if (MissionManager.Instance.isZoneUnlocked(lastZoneID) == true)
			{
				// Tracks whether the shared "Resources" bundle is present; the download prompt
				// receives this state.
				bool commonDownloaded = true;
				if (ResourceManager.Instance.IsAssetBundleDownloaded("Resources") == false)
				{
					commonDownloaded = false;
				}
				
				// A missing or outdated district bundle takes priority. The next branch handles
				// the case where only the shared bundle is missing, and differs only in passing
				// true as the last Init argument.
				if (ResourceManager.Instance.IsAssetBundleDownloaded(districtData.sceneName) == false || 
					ResourceManager.Instance.districtsUpToDate[districtData.id] == false)
				{
					GameObject clone = ComplexGuiUtilities.createGameObjectFromResources(ResourceManager.Instance.Load("Prefabs/Popups/popup_downloadPrompt", true));
					clone.GetComponent<DownloadPromptPopup>().Init(districtData.id, true, commonDownloaded, false);
				}
				else if (commonDownloaded == false)
				{
					GameObject clone = ComplexGuiUtilities.createGameObjectFromResources(ResourceManager.Instance.Load("Prefabs/Popups/popup_downloadPrompt", true));
					clone.GetComponent<DownloadPromptPopup>().Init(districtData.id, true, commonDownloaded, true);
				}
				else
				{
					// Reaching this branch means the district's up-to-date flag is true, so the
					// call gets false and goes straight to loading the scene.
					OnSceneUpdateCheckComplete(!ResourceManager.Instance.districtsUpToDate[districtData.id]);
				}
			}
			else
			{
				GenericNoticePopupMenu.makeNewPopup("Zone Locked","Sorry this zone is still locked, complete story missions to unlock.","OK", GenericNoticePopupMenu.BUTTON_COLOR.RED);
			}
		}
	}
	
	private void OnSceneUpdateCheckComplete(bool update)
	{
		// When update is true a download prompt opens. Otherwise the camera point whose district
		// ID matches is found, and the entry sound plays before the tunnel load starts.
		DistrictData districtData = GameDataManager.Instance.districts[lastZoneID];
		if (update)
		{
			GameObject clone = ComplexGuiUtilities.createGameObjectFromResources(ResourceManager.Instance.Load("Prefabs/Popups/popup_downloadPrompt", true));
			clone.GetComponent<DownloadPromptPopup>().Init(districtData.id, true, false, false);
		}
		else
		{
			DistrictCameraPoint dcp = null;
			foreach (var currCamPoint in CityUI.Instance.districtCameraPoints)
			{
				if (currCamPoint.districtId == districtData.id)
				{
					dcp = currCamPoint;
					break;
				}
			}
			
			SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/entercitydistrict", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
			// Setting this flag blocks further taps through the check in OnGUIButtonClicked.
			CityUI.Instance.startedTrainSequence = true;
			AccountManager.Instance.isTunnelAnimator = true;
			(HUD.Instance as CityHUD).hideAllHighlihtsForSpots();
			dcp.tunnelAnimation.transform.parent.gameObject.GetComponent<TunnelAnimator>().StartLoadScene(districtData.sceneName, districtData.id, dcp);
			
			// The sparkle effect is stopped only when CityUI holds one.
			if ( CityUI.Instance.stopSparkle != null )
			{
				CityUI.Instance.stopSparkle.Stop();
			}
		}
	}
}
