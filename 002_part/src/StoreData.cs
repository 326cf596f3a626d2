/*
 * Abstract base for items sold in the store, adding shop order, visibility, icon and minimum level
 * to the definition id. Its buy, sell and upgrade hooks do nothing here, and the default item card
 * is just the instantiated resource. Subclasses override these, as InstallableData does for
 * upgrades.
 */
using System;
using UnityEngine;

public abstract class StoreData : DefinitionBase
{
    public int shopOrder;
    public bool shopVisible = true;
    public string iconIdentifier;
    public abstract string Prefab { get; }
    public int minLevel;

    public StoreData() : base() { }

    public StoreData(StoreData d)
        : base(d)
    {
        shopVisible = d.shopVisible;
        shopOrder = d.shopOrder;
        minLevel = d.minLevel;
    }

    public virtual GameObject CreateItemCard(UnityEngine.Object resource)
    {
        return ComplexGuiUtilities.createGameObjectFromResources(resource);
    }

    public virtual void Buy()
    {
    }

    public virtual void Sell()
    {
    }

    public virtual string GetUpgradeId() {
        return string.Empty;
    }

    public virtual void UpgradeStat(string stat) {
    }

    public virtual void OnUpgradeComplete() {
    }

    public virtual StoreType Type
    {
        get { return StoreType.Unknown; }
    }
}
