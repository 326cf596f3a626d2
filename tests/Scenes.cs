using System.IO;
using UnityEngine;

// The objects that a scene holds (scenes are not written), and the prefabs that they point at, written in
// tests/Scenes/ in the stand-in's view format (DESIGN.md).
public static class Scenes
{
	// The objects that a level holds, made when the game loads that level.
	public static void Holds(string level, System.Action build)
	{
		EngineLoop.LevelLoading += name => { if (name == level) build(); };
	}

	// A prefab or scene of tests/Scenes/, read through the stand-in's views from that folder.
	public static GameObject Load(string name)
	{
		string resources = Resources.RootPath;
		Resources.RootPath = Path.Combine(resources, "..", "tests", "Scenes");
		try { return (GameObject)Resources.Load(name, typeof(GameObject)); }
		finally { Resources.RootPath = resources; }
	}

	// A district's scene: the map root named after the district (MapManager takes its district from the name) with its
	// cameras, roots, RegimentRunner and main building, the build HUD prefab it points at, and what build adds (plots).
	public static MapManager District(string name, System.Action<MapManager> build)
	{
		GameObject map = (GameObject)Object.Instantiate(Load("District"));
		map.name = name;
		MapManager manager = map.GetComponent<MapManager>();
		manager.buildHUD = Load("BuildHUD");
		if (build != null) build(manager);
		return manager;
	}

	// A plot of the district that takes one type of building, empty or holding a rubble: as the district's scene holds
	// it, under the targetables root with its invasion cone, the player's spawn point for its defence and its
	// construction, repair and rubble sites (Plot.json), by a spawn line as the scene's plots stand by its roads.
	public static InstallableLocation Plot(MapManager map, string name, Building.BUILDING_TYPE takes, string rubble = null)
	{
		GameObject placed = (GameObject)Object.Instantiate(Load("Plot"));
		placed.name = name;
		placed.transform.parent = map.targetablesRoot;
		InstallableLocation plot = placed.GetComponent<InstallableLocation>();
		plot.acceptableBuildingType = takes;
		plot.emptyNode = (GameObject)Resources.Load("Prefabs/Installables/installable_mount");
		if (rubble != null) plot.rubble = (GameObject)Resources.Load("Prefabs/Installables/" + rubble);
		return plot;
	}

	public static InstallableLocation Plot(string name)
	{
		return MapManager.Instance.targetablesRoot.Find(name).GetComponent<InstallableLocation>();
	}

	// The city's scene: CityUI with a CityLocation, camera point and tunnel per district, and the CityHUD prefab it makes.
	public static CityUI City()
	{
		GameObject city = (GameObject)Object.Instantiate(Load("City"));
		city.name = "cityView";
		CityUI ui = city.GetComponentInChildren<CityUI>();
		ui.hudPrefab = Load("CityHUD");
		return ui;
	}

	// Booted to the city view, whose level holds the city's scene; returns once the city's HUD is up.
	public static Device InCity()
	{
		Device device = new Device();
		Holds("cityView", () => City());
		device.Boot();
		Assert(device.RunUntil(() => HUD.Instance != null && HUD.Instance is CityHUD));
		return device;
	}

	// Booted to the city (a new device, or the one given, booted), then into a district as the game enters one:
	// SceneManager loads its level, which holds the district's scene.
	public static Device InDistrict(string district, System.Action<MapManager> build = null, Device booted = null)
	{
		Device device = booted ?? new Device().Boot();
		Assert(device.RunUntil(() => Application.loadedLevelName == "cityView"));
		string level = GameDataManager.Instance.districts[district].sceneName;
		Holds(level, () => District(district, build));
		SceneManager.Instance.OnLoadScene(level);
		Assert(device.RunUntil(() => HUD.Instance != null && HUD.Instance is MapCustomizationHud && HUD.Instance.gameObject.activeInHierarchy));
		return device;
	}

	// The same for a device not started yet (started again, or with changes queued for it on its server).
	public static Device InDistrict(Device device, string district, System.Action<MapManager> build = null)
	{
		return InDistrict(district, build, device.Boot());
	}

	static void Assert(bool condition) { Xunit.Assert.True(condition); }

	// The city for a device not started yet (started again, or with changes queued for it on its server).
	public static Device InCity(Device device)
	{
		Holds("cityView", () => City());
		device.Boot();
		Assert(device.RunUntil(() => HUD.Instance != null && HUD.Instance is CityHUD));
		return device;
	}
}
