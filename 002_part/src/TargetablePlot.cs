/*
 * Marks this plot as the invasion target and toggles its cone indicator. OnPlotIndicatorsChanged,
 * which also runs once on Start with an empty list, checks whether this object's name is in a
 * comma-separated target list. On boat maps it also accepts a plot that passes isValidTarget. A
 * match records the plot in MapManager and broadcasts BecomeTarget down the hierarchy, and
 * otherwise it broadcasts BecomeNotATarget. displayPlotIndicatorsNow shows the cone only when the
 * last check set beActive.
 */
using System.Collections.Generic;
using UnityEngine;

public class TargetablePlot : MonoBehaviour {

    private GameObject myIndicator;
    public Transform playerSpawnPoint;
    
    private void Awake() {
        myIndicator = transform.Find("Invasion_cone").gameObject;
        myIndicator.SetActive(false);
    }

    private void Start() {
        OnPlotIndicatorsChanged(string.Empty);
    }

    private bool beActive = false;
    private void OnPlotIndicatorsChanged(string currentTargets) {
        beActive = false;
        if (!string.IsNullOrEmpty(currentTargets)) {
            beActive = new List<string>(currentTargets.Split(new[] { ',' })).Contains(name);
        }
        
        // On boat maps an unlisted plot still becomes the target unless the list is exactly
        // "PLAYER". This includes the empty list sent from Start.
        if (beActive || (MapManager.Instance.useBoats && currentTargets != "PLAYER" && isValidTarget())) {
            MapManager.Instance.targetedPlot = gameObject;
            BroadcastMessage("BecomeTarget", SendMessageOptions.DontRequireReceiver);
        } else {
            BroadcastMessage("BecomeNotATarget", SendMessageOptions.DontRequireReceiver);
        }
    }

    public bool IsTarget {
        get {
            return myIndicator.activeInHierarchy;
        }
    }

    private void displayPlotIndicatorsNow() {
        if (beActive) {
            myIndicator.SetActive(true);
            Animation[] anchorObjects = myIndicator.GetComponentsInChildren<Animation>();
            foreach (Animation anim in anchorObjects) {
                anim.Play();
            }
        }
    }

    private void hidePlotIndicatorsNow() {
        myIndicator.SetActive(false);
    }

    /// <summary>
    /// Returns true only if at least one non-special damagable building sits under a
    /// supply-building location and every such building is HEALTHY. A plot with no supply buildings
    /// is never valid.
    /// </summary>
    public bool isValidTarget() {
        bool usessupply = false;
        bool supplyHealthy = true;
        DamagableBuilding[] downBuildings = GetComponentsInChildren<DamagableBuilding>();
        foreach (DamagableBuilding db in downBuildings) {
            if (!(db is DamagableBuilding_Special)) {
                InstallableLocation installLoc = ComplexGuiUtilities.GetComponentInAncestors<InstallableLocation>(db);
                if (installLoc != null && installLoc.acceptableBuildingType == Building.BUILDING_TYPE.SUPPLY_BUILDING) {
                    usessupply = true;
                    supplyHealthy &= (db.data.currentBuildingState == BuildingState.HEALTHY);
                }
            }
        }
        return (usessupply && supplyHealthy);
    }
}
