using UnityEngine;

public class Building : MonoBehaviour
{
	// Same order as BuildingStub's enum, the values only the code uses appended after it.
	public enum BUILDING_TYPE
	{
		INSTALLABLE_MOUNT = 0,
		TURRET,
		DEFENSE_BUILDING,
		SUPPLY_BUILDING,
		WALL,
		RUBBLE_START,
		NONE,
		NULL,
		GEM_GENERATOR,
		ORBITAL_CANNON,
	}
	public BUILDING_TYPE ourType;
	public InstallableData ourData;
	public BuildingContextHUD contextHUD;

	void Start()
	{
		// Buildings placed in the scene carry no data; they are found by their prefab name.
		if (ourData == null && GameDataManager.Instance.installablesByPrefabName.ContainsKey(name))
		{
			ourData = GameDataManager.Instance.installablesByPrefabName[name];
		}
	}

	public static Building CreateBuilding(InstallableData data, Transform mount)
	{
		GameObject prefab = ResourceManager.Instance.Load(data.onMapResource, true) as GameObject;
		GameObject buildingObject = Instantiate(prefab) as GameObject;
		buildingObject.name = prefab.name;
		Vector3 scale = buildingObject.transform.localScale;
		buildingObject.transform.parent = mount;
		buildingObject.transform.localPosition = Vector3.zero;
		buildingObject.transform.localRotation = Quaternion.identity;
		buildingObject.transform.localScale = scale;

		Building building = buildingObject.GetComponentInChildren<Building>();
		building.ourData = data;
		building.ourType = data.buildingType;
		// DamagableBuilding and the turrets take their stats from the data.
		buildingObject.BroadcastMessage("Init", data, SendMessageOptions.DontRequireReceiver);
		return building;
	}

	public bool isRubble()
	{
		return ourType == BUILDING_TYPE.RUBBLE_START;
	}
}
