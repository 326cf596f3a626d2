/*
 * Keeps the player's "new" badges as strings in the save's newLabelDisplayLocations list, with UI
 * locations stored under the enum value's name and districts under their id. The set and unset
 * methods change that list only when the current check disagrees, optionally save, and then make
 * every registered NewLabelLocation re-run CheckIfShouldDisplay. All reads and writes go through
 * PlayerStateManager.Instance.Data, so while a friend is being visited they see and change the
 * friend's list.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class NewLabelDisplayManager : MonoBehaviour
{
    private static NewLabelDisplayManager _instance;
    public static NewLabelDisplayManager Instance { get { return _instance; } }

    /// <summary>
    /// Badge names whose presence lights the store button, so the button needs no entry of its own
    /// while any of these nine is flagged.
    /// </summary>
    private List<string> LABELS_TO_SHOW_DRAVOTIX_STORE_NEW_FOR = new List<string> {    NewLocationUILabels.DRAVOTIX_STORE_TAB_KREONS.ToString(),
                                                                                    NewLocationUILabels.DRAVOTIX_STORE_TAB_HATS.ToString(),
                                                                                    NewLocationUILabels.DRAVOTIX_STORE_TAB_WEAPONS.ToString(),
                                                                                    NewLocationUILabels.DRAVOTIX_STORE_TAB_ITEMS.ToString(),
                                                                                    NewLocationUILabels.DRAVOTIX_STORE_TAB_SUITS.ToString(),
                                                                                    NewLocationUILabels.DRAVOTIX_STORE_TAB_SUPER_ITEMS.ToString(),
                                                                                    NewLocationUILabels.DRAVOTIX_STORE_TAB_TREASURY.ToString(),
                                                                                    NewLocationUILabels.DEFENSE_STORE_TURRETS.ToString(),
                                                                                    NewLocationUILabels.COLLECTIONS_TOKENS.ToString()};
    
    /// <summary>
    /// Badge views to refresh after each change; entries are only added here and are pruned once
    /// they compare equal to null.
    /// </summary>
    private List<NewLabelLocation> currentNewLabelLocations = new List<NewLabelLocation>();
    
    /// <summary>
    /// Empties only the view registry; the saved badge entries stay in the save.
    /// </summary>
    public void ClearLables()
    {
        this.currentNewLabelLocations.Clear();
    }
    
    public void Awake()
    {
        // Each Awake overwrites the shared instance, so Instance returns whichever manager woke
        // most recently.
        NewLabelDisplayManager._instance = this;
    }
    
    public bool shouldShowNewLabelForUI( NewLocationUILabels locationLabel )
    {
        // The store button and TOP_MAPS are aggregate badges: true if the list holds any store tab
        // name or, for TOP_MAPS, any key of GameDataManager's districts; any other label is true
        // only if its own name is present.
        if (locationLabel == NewLocationUILabels.DRAVOTIX_STORE_BUTTON && 
            ComplexGuiUtilities.containsAny(PlayerStateManager.Instance.Data.newLabelDisplayLocations, LABELS_TO_SHOW_DRAVOTIX_STORE_NEW_FOR))
        {
            return true;
        }
        
        if (locationLabel == NewLocationUILabels.TOP_MAPS && 
            ComplexGuiUtilities.containsAny(PlayerStateManager.Instance.Data.newLabelDisplayLocations, GameDataManager.Instance.districts.Keys))
        {
            return true;
        }
        
        return PlayerStateManager.Instance.Data.newLabelDisplayLocations.Contains( locationLabel.ToString() );
    }
    
    public bool shouldShowNewLabelForDistrict( string districtId )
    {
        return  PlayerStateManager.Instance.Data.newLabelDisplayLocations.Contains( districtId );
    }
    
    public void setDisplayOfNewLabelForUI(NewLocationUILabels locationLabel, bool save = true )
    {
        // The guard keeps the list free of duplicates; for an aggregate label already lit by a
        // child entry, nothing is added, saved or refreshed.
        if( !shouldShowNewLabelForUI( locationLabel ) )
        {
            PlayerStateManager.Instance.Data.newLabelDisplayLocations.Add( locationLabel.ToString() );
            
            if(save)
            {
                PlayerStateManager.Instance.Save();
            }
            
            updateAllLabelLocation();
        }
    }
    
    public void setDisplayOfNewLabelForDistrict( string districtId, bool save = true )
    {
        Debug.Log("setDisplayOfNewLabelForDistrict called for: " + districtId);
        
        if( !shouldShowNewLabelForDistrict( districtId ) )
        {
            Debug.Log("yup setting up the new display for district!");
            
            PlayerStateManager.Instance.Data.newLabelDisplayLocations.Add( districtId );
            
            if(save)
            {
                PlayerStateManager.Instance.Save();
            }
            
            updateAllLabelLocation();
        }
    }
    
    public void unsetDisplayOfNewLabelForUI( NewLocationUILabels locationLabel, bool save = true )
    {
        // Unsetting an aggregate label that is lit only by child entries removes nothing, yet
        // still saves and refreshes, so the badge stays until those children are unset.
        if(shouldShowNewLabelForUI( locationLabel ))
        {
            PlayerStateManager.Instance.Data.newLabelDisplayLocations.Remove( locationLabel.ToString() );
            
            if(save)
            {
                PlayerStateManager.Instance.Save();
            }
            
            updateAllLabelLocation();
        }
    }
    
    public void unsetDisplayOfNewLabelForDistrict( string districtId, bool save = true )
    {
        if( shouldShowNewLabelForDistrict( districtId ) )
        {
            PlayerStateManager.Instance.Data.newLabelDisplayLocations.Remove( districtId );
            
            if(save)
            {
                PlayerStateManager.Instance.Save();
            }
            
            updateAllLabelLocation();
        }
    }
    
    public void registerNewLabelLocation( NewLabelLocation newLocation )
    {
        this.currentNewLabelLocations.Add( newLocation );
    }
    
    private void updateAllLabelLocation()
    {
        // Walking backward keeps the remaining indices valid while RemoveAt shifts later items,
        // and pruning before the refresh loop means CheckIfShouldDisplay is never called on an
        // entry equal to null.
        for( int i = currentNewLabelLocations.Count - 1; i >= 0; i-- )
        {
            if(currentNewLabelLocations[i] == null)
            {
                currentNewLabelLocations.RemoveAt( i );
            }
        }
        
        foreach( NewLabelLocation loc in currentNewLabelLocations )
        {
            loc.CheckIfShouldDisplay();
        }
    }
}
