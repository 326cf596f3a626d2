using System;
using UnityEngine;

public class SuperItem : DravotixStoreData
{
    public SuperItemEffectTypes effect;
    public float amount;
    public int duration;

    //asset locations
    public string iconLowRes;

    public SuperItem() {}

    public override string Prefab
    {
        get { return "Prefabs/Menus/Store/store_item_super_consumable"; }
    }

    /// <summary>
    /// The loaded prefab must carry DravotixStoreSuperConsumableItem. Otherwise GetComponent returns
    /// null and Initialize throws.
    /// </summary>
    public override GameObject CreateItemCard(UnityEngine.Object resource)
    {
        GameObject obj = ComplexGuiUtilities.createGameObjectFromResources(resource);
        DravotixStoreSuperConsumableItem item = obj.GetComponent<DravotixStoreSuperConsumableItem>();
        item.Initialize(this);

        return obj;
    }
}
