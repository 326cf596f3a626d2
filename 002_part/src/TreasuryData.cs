using UnityEngine;
using System;

public class TreasuryData : DravotixStoreData
{
    public string localizedPriceDisplay;
    public CurrencyType currencyType;
    public int amount;
    public string productIdentifier;
    public string omnitureKingdom;
    public float effectivePriceForMaxPurchaseRule;

    public TreasuryData() { }

    public override string Prefab
    {
        get { return "Prefabs/Menus/Store/store_item_treasury"; }
    }

    /// <summary>
    /// The loaded prefab must carry DravotixStoreTreasury. Otherwise GetComponent returns null and
    /// Initialize throws when building the card.
    /// </summary>
    public override GameObject CreateItemCard(UnityEngine.Object resource)
    {
        GameObject obj = ComplexGuiUtilities.createGameObjectFromResources(resource);
        DravotixStoreTreasury item = obj.GetComponent<DravotixStoreTreasury>();
        item.Initialize(this);

        return obj;
    }
}
