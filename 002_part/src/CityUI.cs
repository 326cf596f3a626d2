/*
 * Runs the city view: on Start it registers each child CityLocation under its GameObject name,
 * marks each as locked or unlocked through MissionManager, spawns the HUD and starts a check for a
 * newly available district. The two movePlotInvasionOverDistrict methods reparent the plotInvasion
 * object under a district's cloud mount, or back to its original parent, then start it, switch off
 * HUD auto-rotation and turn the camera to a fixed yaw for that district. The coroutine version
 * then plays a timed laser, explosion and smoke sequence over the registered districts. Both rely
 * on Start having filled the district dictionary and stored the original mount first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CityUI : MonoBehaviour {

	/// <summary>
	/// Set in Awake, so the last CityUI to wake is the one Instance returns.
	/// </summary>
	private static CityUI instance = null;
	public GameObject hudPrefab;
	public Camera mainCamera;
	public TouchCameraController myCameraController;
	public ParticleSystem[] smokeFX;
	public ParticleSystem stopSparkle;
	public PlotInvasion plotInvasion;
	public AudioClip beamSound;
	public AudioClip explosionSound;

    public List<DistrictCameraPoint> districtCameraPoints = new List<DistrictCameraPoint>();
    public Dictionary<string, CityLocation> cityLocationsByDistrictId = new Dictionary<string, CityLocation>();

	public static CityUI Instance	{	get { return instance; }	}
    
	// to keep track if the user just went through the train started sequence
	public bool startedTrainSequence = false;

	/// <summary>
	/// Parent of plotInvasion when Start ran; being parented here means the invasion is not over
	/// any district.
	/// </summary>
	private Transform initialPlotInvaionMount = null;

	private int i;

	void Awake() {
		instance = this;
        
	}

	// Use this for initialization
	void Start () {
        initialPlotInvaionMount = plotInvasion.transform.parent;

        CityLocation[] cityLocations = GetComponentsInChildren<CityLocation>();
        foreach (CityLocation cityLocation in cityLocations) {
            // Init receives true when the zone is still locked.
            cityLocation.Init(MissionManager.Instance.isZoneUnlocked(cityLocation.name) == false);
            // Dictionary.Add throws if two child CityLocations share a name, so names must be
            // unique.
            cityLocationsByDistrictId.Add(cityLocation.name, cityLocation);
        }

		Instantiate(hudPrefab);
        StartCoroutine(checkForNewDistrict());
    }

	public void HidePlotInvasion() {
		plotInvasion.transform.parent = initialPlotInvaionMount;
	}

    public IEnumerator movePlotInvasionOverDistrictCoroutine(string districtId) {
		// Computed before any reparenting because it depends on where the invasion currently sits.
		bool waitForPickupAnimation  = plotInvasion.transform.parent != initialPlotInvaionMount && plotInvasion.isNearTaretPoint();
        // An unknown id hides the invasion but still falls through to startUp and the full effects
        // sequence below.
        if(!cityLocationsByDistrictId.ContainsKey(districtId)) {
			HidePlotInvasion();
		}
        else {
			CityLocation cityLocation = cityLocationsByDistrictId[districtId];
			Transform cityLocationMount = cityLocation.cloudMount;
			// Already over this district: the coroutine ends with no restart, camera move or
			// effects.
			if (plotInvasion.transform.parent == cityLocationMount) {
				yield break;
			}
			else {
				plotInvasion.transform.parent = cityLocationMount;

			}
		}

		plotInvasion.startUp(waitForPickupAnimation);
		HUD.Instance.cameraAutoRotate = false;
		int explosionY = 0;

        // Fixed Y rotations per district; an id not listed here leaves the camera where it is.
        switch (districtId) {
            case "bankDistrict": myCameraController.RotateToPoint(new Vector3(0, 199.5F, 0 ), 2.0f);break;
            case "dockDistrict": myCameraController.RotateToPoint(new Vector3(0, 343F, 0), 2.0f);break;
            case "fireDistrict": myCameraController.RotateToPoint(new Vector3(0, 82.5F, 0), 2.0f);break;
            case "mansionDistrict": myCameraController.RotateToPoint(new Vector3(0, 271F, 0), 2.0f);break;
            case "policeDistrict": myCameraController.RotateToPoint(new Vector3(0, 145F	, 0), 2.0f);break;
            case "towerDistrict": myCameraController.RotateToPoint(new Vector3(0, 37.5F, 0), 2.0f);break;
        }

		plotInvasion.AmbientBeams(false);

		//play sounds
		yield return new WaitForSeconds(1.5f);

		SoundManager.Instance.PlayClipAtPoint(beamSound, Vector3.zero,SoundManager.AudioType.SOUND_EFFECT);

		yield return new WaitForSeconds(0.5f);

		Object laserFXPrefab = ResourceManager.Instance.Load("Effects/FX_CITYVIEW_LASER", true);
		GameObject laserFX = Instantiate(laserFXPrefab) as GameObject;

		// The laser sits 70 units below the current mount, which after HidePlotInvasion is the
		// original mount.
		Vector3 damageFxPosition = new Vector3(plotInvasion.transform.parent.position.x,plotInvasion.transform.parent.position.y - 70,plotInvasion.transform.parent.position.z);
		laserFX.transform.position = damageFxPosition;
        foreach (KeyValuePair<string, CityLocation> city in cityLocationsByDistrictId) {
			
			// explosionY is how far below each district's cloud mount its explosion appears; a
			// tower mount at y = 300 gives an explosion at y = 25.
			switch(city.Key) {
				case "bankDistrict":
					explosionY = 90;
				break;

				case "dockDistrict":
					explosionY = 100;
				break;

				case "fireDistrict":
					explosionY = 70;
				break;

				case "mansionDistrict":
					explosionY = 80;
				break;

				case "policeDistrict":
					explosionY = 80;
				break;

				case "towerDistrict":
					explosionY = 275;
				break;
			}

			// Any key containing "mansion" gets no explosion, sound or delay.
			if(!city.Key.Contains("mansion")) {

			
				Object explosionFXPrefab = ResourceManager.Instance.Load("Effects/FX_CITYVIEW_LASEREXPLOSION", true);
				GameObject explosionFX = Instantiate(explosionFXPrefab) as GameObject;
				// Each explosion instance is removed after 8 seconds.
				Destroy(explosionFX,8f);
				damageFxPosition = new Vector3(city.Value.cloudMount.position.x,city.Value.cloudMount.position.y - explosionY,city.Value.cloudMount.position.z);
				explosionFX.transform.position = damageFxPosition;


				
				SoundManager.Instance.PlayClipAtPoint(explosionSound, Vector3.zero,SoundManager.AudioType.SOUND_EFFECT);
				
				// Explosions are spaced 0.5 seconds apart, so the sequence length grows with the
				// number of non-mansion districts.
				yield return new WaitForSeconds(0.5f);
				PlaySmokeFX(i);
				plotInvasion.AmbientBeams(true);
				Destroy(laserFX);
			}

		}
		yield return new WaitForSeconds(1f);
	}

	/// <summary>
	/// Starts every system in smokeFX and sets it to loop, whatever buildingID is passed.
	/// </summary>
	private void PlaySmokeFX(int buildingID) {

		for(int i = 0;i<smokeFX.Length;i++) {
			smokeFX[i].Play();
			smokeFX[i].loop = true;
		}
	}

	/// <summary>
	/// Like the coroutine but with no effects, and it also hides the invasion when the zone is
	/// still locked in MissionManager.
	/// </summary>
	public void movePlotInvasionOverDistrict(string districtId) {
		bool waitForPickupAnimation  = plotInvasion.transform.parent != initialPlotInvaionMount && plotInvasion.isNearTaretPoint();
        if(!cityLocationsByDistrictId.ContainsKey(districtId) || !(MissionManager.Instance.isZoneUnlocked(districtId))) {
            HidePlotInvasion();
		}
        else {
			CityLocation cityLocation = cityLocationsByDistrictId[districtId];
			Transform cityLocationMount = cityLocation.cloudMount;
			if (plotInvasion.transform.parent == cityLocationMount) {
				return;
			}
			else {
				plotInvasion.transform.parent = cityLocationMount;

			}
		}
		
		plotInvasion.startUp(waitForPickupAnimation);
		HUD.Instance.cameraAutoRotate = false;

		switch (districtId) {
			case "bankDistrict": myCameraController.RotateToPoint(new Vector3(0, 199.5F, 0 ), 2.0f);break;
			case "dockDistrict": myCameraController.RotateToPoint(new Vector3(0, 343F, 0), 2.0f);break;
			case "fireDistrict": myCameraController.RotateToPoint(new Vector3(0, 82.5F, 0), 2.0f);break;
			case "mansionDistrict": myCameraController.RotateToPoint(new Vector3(0, 271F, 0), 2.0f);break;
			case "policeDistrict": myCameraController.RotateToPoint(new Vector3(0, 145F	, 0), 2.0f);break;
			case "towerDistrict": myCameraController.RotateToPoint(new Vector3(0, 37.5F, 0), 2.0f);break;
		}

	}

    /// <summary>
    /// When several districts want a "new" label, the last one in the districts key order wins; it
    /// is highlighted after a two-second wait.
    /// </summary>
    private IEnumerator checkForNewDistrict() {
        string districtToShow = null;
        foreach (string curDistrictId in GameDataManager.Instance.districts.Keys) {
            if (NewLabelDisplayManager.Instance.shouldShowNewLabelForDistrict(curDistrictId)) {
                districtToShow = curDistrictId;
            }
        }
        if (districtToShow == null) {
            yield break;
        }
        yield return new WaitForSeconds(2);
        (HUD.Instance as CityHUD).showHighlightForSpot(districtToShow);
        
    }

}
