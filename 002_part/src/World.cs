/*
 * Holds the scene's single World instance, its current mode and the combined floor area. Awake
 * registers the instance. Start builds the floor bounds and begins in EDITING mode, and the camera
 * counts as mobile in every mode except GAME.
 */
using UnityEngine;

[System.Serializable]
public class World : MonoBehaviour {

    public enum WorldMode
    {
        EDITING,
        GAME,
        VISITING
    }

    #region Singleton
    private static World instance;

    public static World Instance
    {
        get { return instance; }
    }
    #endregion Singleton

    public Camera worldCamera; //reference to our camera, be sure to removed on close to prevent resetOrientedMenuTargetPosition errors regarding unrealized cameras
    public Renderer[] floorObjects;
    public Bounds floorBounds;
    public WorldMode currentMode;
    private bool _hasLoaded = false;

    private void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    public void Start()
    {
        updateFloorBounds();
        this.currentMode = WorldMode.EDITING;
    }

    public bool hasLoaded()
    {
        return _hasLoaded;
    }

    #region Floor
    private void updateFloorBounds()
    {
        // Because the bounds start as a zero-size box at the origin, the origin is always inside
        // them, even when floorObjects is empty.
        floorBounds = new Bounds(Vector3.zero, Vector3.zero);
        foreach(Renderer r in floorObjects)
        {
            floorBounds.Encapsulate(r.bounds);
        }
    }

    public bool isInFloorBounds(Vector3 worldPosition)
    {
        return floorBounds.Contains(worldPosition);
    }
    #endregion Floor

    #region Camera
    public bool isCameraMobile()
    {
        return (currentMode != WorldMode.GAME);
    }
    #endregion Camera
}
