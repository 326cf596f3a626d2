/*
 * On click, when the payout system is enabled, plays the button sound and opens the map
 * customization HUD's payout box for the special building near this object.
 */
using UnityEngine;

public class PayoutScriptClickable : MonoBehaviour
{
    public DamagableBuilding_Special building;

    void Start()
    {
        // Searches the parent and all its children, so this overwrites any building set in the
        // Inspector.
        building = transform.parent.GetComponentInChildren<DamagableBuilding_Special>();
    }

    private void OnButtonClicked()
    {
        if (Bootloader.Instance.enablePayoutSystem)
        {
            Debug.Log("Touch the Special Area");
            SoundManager.Instance.PlayClipAtPoint(GameDataManager.globalButtonDownSfx, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);

            (HUD.Instance as MapCustomizationHud).displayPayoutBox(building);
        }
    }
}
