using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A plot that holds one building. What it holds is kept in GameStateManager's map state under
/// MapName:LocationName, the building's own state next to it.
/// </summary>
public class InstallableLocation : MonoBehaviour
{
	public enum HIGHLIGHT_TYPE
	{
		NONE = 0,
		MOVE,
		INSTALL,
	}
	public Building.BUILDING_TYPE acceptableBuildingType;
	public string MapName { get { return MapManager.Instance.name; } }
	public string LocationName { get { return this.name; } }
	public InstallableLocation parentInstallableLocationForTurrets;
	public Building currentBuilding;
	public Building currentPreviewBuilding;
	public Transform installableRoot;
	public bool isParent;
	public GameObject emptyNode;
	public BuildingStates stateManager;
	public GameObject rubble;
	public GameObject rubbleClearingPrefab;
	public GameObject inRepairPrefab;
	public GameObject currentIcon;
	public GameObject summerPlot;
	public GameObject winterPlot;

	public GameObject summerConstruction;
	public GameObject winterConstruction;

	public GameObject summerRubble;
	public GameObject winterRubble;

	private GameObject currentSelectionHighlight;
	private List<Renderer> hiddenForPreview = new List<Renderer>();
	// Set while a building is being put in place, so the states it reports aren't saved over the
	// ones still to be loaded.
	private bool loading;
	// The plot whose building is being moved, from StartMove until StopMove.
	private InstallableLocation moveFrom;

	Transform InstallRoot { get { return installableRoot != null ? installableRoot : transform; } }

	void Start()
	{
		if (currentBuilding == null)
		{
			currentBuilding = InstallRoot.GetComponentInChildren<Building>();
		}
		ReInit();
	}

	/// <summary>
	/// Puts back what the map state says this plot holds. With nothing saved, a building placed in
	/// the scene stays; otherwise the plot starts as rubble, or empty when it has no rubble.
	/// </summary>
	public void ReInit()
	{
		InstallableData data = GameStateManager.Instance.getResourceFor(MapName, LocationName);
		if (data == null && currentBuilding != null)
		{
			loadBuilding();
			return;
		}
		if (data == null)
		{
			data = rubble != null ? GameDataManager.Instance.installablesByPrefabName[rubble.name] : getOurInstallableNodeInstallableData();
		}
		installBuilding(data, false, false);
	}

	public InstallableData getOurInstallableNodeInstallableData()
	{
		return GameDataManager.Instance.installablesByPrefabName[emptyNode.name];
	}

	/// <summary>
	/// Replaces the building here with a new one built from data. A plot takes only its own
	/// building type, besides the placeholders (empty mount, rubble). saveState makes it a fresh
	/// install: the old state is dropped and the new one written to the map state.
	/// </summary>
	public void installBuilding(InstallableData data, bool saveState, bool saveAfter)
	{
		if (data.buildingType != acceptableBuildingType && data.buildingType != Building.BUILDING_TYPE.INSTALLABLE_MOUNT
			&& data.buildingType != Building.BUILDING_TYPE.RUBBLE_START && data.buildingType != Building.BUILDING_TYPE.NONE
			&& data.buildingType != Building.BUILDING_TYPE.NULL)
		{
			Debug.LogError("Location " + LocationName + " takes " + acceptableBuildingType + " and can't install " + data.id + " (" + data.buildingType + ")");
			return;
		}
		unpreviewBuilding();
		removeBuilding(currentBuilding);
		if (saveState)
		{
			GameStateManager.Instance.removeInstallableLocationState(MapName, LocationName);
		}
		loading = true;
		currentBuilding = Building.CreateBuilding(data, InstallRoot);
		loadBuilding();
		if (saveState)
		{
			GameStateManager.Instance.saveInstallableLocationState(MapName, LocationName, data.id, saveAfter);
			SaveLocationState();
		}
		MapManager.Instance.updateBuldingsList();
	}

	/// <summary>
	/// Leaves the plot empty, and the map state says so.
	/// </summary>
	public void sellBuilding()
	{
		installBuilding(getOurInstallableNodeInstallableData(), true, true);
	}

	void loadBuilding()
	{
		loading = true;
		currentBuilding.BroadcastMessage("OnInstallableLoaded", this, SendMessageOptions.DontRequireReceiver);
		if (parentInstallableLocationForTurrets != null)
		{
			currentBuilding.BroadcastMessage("OnParentSet", parentInstallableLocationForTurrets, SendMessageOptions.DontRequireReceiver);
		}
		loading = false;
	}

	void removeBuilding(Building building)
	{
		if (building != null)
		{
			// Taken off the plot at once, since Destroy only happens at the end of the frame.
			building.transform.parent = null;
			Destroy(building.gameObject);
		}
		currentBuilding = null;
	}

	// Sent upwards by the building's parts when their state changes.
	void SaveLocationState()
	{
		if (loading || currentBuilding == null)
		{
			return;
		}
		foreach (GameStateSerializable state in currentBuilding.GetComponentsInChildren<GameStateSerializable>())
		{
			GameStateManager.Instance.saveObjectState(MapName, LocationName, state);
		}
	}

	public void previewBuilding(InstallableData data)
	{
		unpreviewBuilding();
		if (currentBuilding != null)
		{
			foreach (Renderer rend in currentBuilding.GetComponentsInChildren<Renderer>())
			{
				if (rend.enabled)
				{
					rend.enabled = false;
					hiddenForPreview.Add(rend);
				}
			}
		}
		currentPreviewBuilding = Building.CreateBuilding(data, InstallRoot);
	}

	public void unpreviewBuilding()
	{
		if (currentPreviewBuilding != null)
		{
			currentPreviewBuilding.transform.parent = null;
			Destroy(currentPreviewBuilding.gameObject);
			currentPreviewBuilding = null;
		}
		foreach (Renderer rend in hiddenForPreview)
		{
			if (rend != null)
			{
				rend.enabled = true;
			}
		}
		hiddenForPreview.Clear();
	}

	// Tapping the plot. While a move is on, a free plot that takes the moved building's type takes
	// it; other plots don't answer.
	void OnButtonClicked()
	{
		if (moveFrom == null)
		{
			OpenBuildingMenu();
		}
		else if (moveFrom != this && currentBuilding != null && currentBuilding.ourType == Building.BUILDING_TYPE.INSTALLABLE_MOUNT
			&& moveFrom.currentBuilding.ourType == acceptableBuildingType)
		{
			moveBuildingFrom(moveFrom);
		}
	}

	// Tapping the finish-clearing icon that a rubble's ended timer puts over it (DamagableBuilding).
	void OnGUIButtonClicked(GUIButton b)
	{
		OnButtonClicked();
	}

	// Sent to every plot of the map when the move of the building on from starts (BuyOnSpotMenuScript,
	// BuildingMenu).
	void StartMove(InstallableLocation from)
	{
		moveFrom = from;
	}

	// Sent to every plot of the map when the move ends or is cancelled (CancelPopupPrefab).
	void StopMove()
	{
		moveFrom = null;
	}

	/// <summary>
	/// The building on from, with its state, comes here; from is left empty, and the map state says
	/// so. The move is then over: every plot is told, and its cancel popup goes.
	/// </summary>
	void moveBuildingFrom(InstallableLocation from)
	{
		Building building = from.currentBuilding;
		from.currentBuilding = null;
		from.installBuilding(from.getOurInstallableNodeInstallableData(), true, true);
		removeBuilding(currentBuilding);
		GameStateManager.Instance.removeInstallableLocationState(MapName, LocationName);
		currentBuilding = building;
		building.transform.parent = InstallRoot;
		building.transform.localPosition = Vector3.zero;
		building.transform.localRotation = Quaternion.identity;
		loadBuilding();
		GameStateManager.Instance.saveInstallableLocationState(MapName, LocationName, building.ourData.id, true);
		SaveLocationState();
		MapManager.Instance.updateBuldingsList();
		MapManager.Instance.BroadcastMessage("StopMove");
		CancelPopupPrefab.closeCancelPopupPrefab();
	}

	/// <summary>
	/// An empty plot opens the store of what it takes; a built one opens its building's context
	/// menu, over which a standing building's plot opens that store too, to move the building
	/// (BuyOnSpotMenuScript); a rubble whose clearing timer is over is cleared.
	/// </summary>
	public void OpenBuildingMenu()
	{
		if (currentBuilding == null)
		{
			return;
		}
		if (currentBuilding.ourType == Building.BUILDING_TYPE.INSTALLABLE_MOUNT)
		{
			BuyOnSpotMenuScript buyOnSpot = GameDataManager.menuBuyOnSpot.createGameObjectAndGetComponent<BuyOnSpotMenuScript>();
			buyOnSpot.setCurrentBuilding(currentBuilding, this);
			return;
		}
		DamagableBuilding damagable = currentBuilding.GetComponentInChildren<DamagableBuilding>();
		if (damagable.data.currentBuildingState == BuildingState.FINISHED_CLEARING)
		{
			damagable.CompleteClear();
			return;
		}
		if (!currentBuilding.isRubble() && damagable.IsWorking)
		{
			GameDataManager.menuBuyOnSpot.createGameObjectAndGetComponent<BuyOnSpotMenuScript>().setCurrentBuilding(currentBuilding, this);
		}
		BuildingContextHUD contextHUD = currentBuilding.contextHUD;
		if (contextHUD == null)
		{
			contextHUD = (HUD.Instance as MapCustomizationHud).BuildingContextHUD.GetComponent<BuildingContextHUD>();
			currentBuilding.contextHUD = contextHUD;
		}
		contextHUD.animation.Play("context_menu_intro");
		contextHUD.CleanUp();
		contextHUD.parentInstallableLocation = this;
		contextHUD.init(currentBuilding);
		contextHUD.isContextUp = true;
		contextHUD.buttonPressed = true;
	}

	public void focusCameraOnUs()
	{
		InstallableLocationCameraMountPoint mountPoint = GetComponentInChildren<InstallableLocationCameraMountPoint>();
		if (mountPoint != null)
		{
			// MapManager eases the camera onto its new parent.
			MapManager.Instance.parentCameraTo(mountPoint.transform);
		}
	}

	public void addSelectionHighlight()
	{
		if (currentSelectionHighlight == null)
		{
			currentSelectionHighlight = ComplexGuiUtilities.createGameObjectFromResources("Prefabs/Buildings/selectionBox_building");
			currentSelectionHighlight.transform.parent = transform;
			currentSelectionHighlight.transform.localPosition = Vector3.zero;
			currentSelectionHighlight.transform.localEulerAngles = Vector3.zero;
		}
	}

	public void removeSelectionHightlight()
	{
		if (currentSelectionHighlight != null)
		{
			Destroy(currentSelectionHighlight);
			currentSelectionHighlight = null;
		}
	}

	public void ShiftToBuilding()
	{
		if (stateManager != null && currentBuilding != null)
		{
			stateManager.ShiftToBuilding(currentBuilding.gameObject);
		}
	}

	public void ShiftFromBuilding(GameObject root)
	{
		if (stateManager != null)
		{
			stateManager.ShiftFromBuilding(root);
		}
	}

	public void ShiftToClearing()
	{
		ComplexGuiUtilities.SetActiveIfNotNull(rubbleClearingPrefab, true);
		if (stateManager != null)
		{
			stateManager.ShiftToClearing();
		}
	}

	public void ShiftFromClearing()
	{
		ComplexGuiUtilities.SetActiveIfNotNull(rubbleClearingPrefab, false);
		if (stateManager != null && currentBuilding != null)
		{
			stateManager.ShiftFromClearing(currentBuilding.gameObject);
		}
	}

	public void ShiftToRepair()
	{
		ComplexGuiUtilities.SetActiveIfNotNull(inRepairPrefab, true);
		if (stateManager != null)
		{
			stateManager.ShiftToRepair();
		}
	}

	public void ShiftFromRepair()
	{
		ComplexGuiUtilities.SetActiveIfNotNull(inRepairPrefab, false);
		if (stateManager != null)
		{
			stateManager.ShiftFromRepair();
		}
	}
}
