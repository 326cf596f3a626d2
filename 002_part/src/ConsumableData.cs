/*
 * Describes a consumable store item. Buying and selling add or remove one unit through
 * AccountManager, unlocking depends on whether the account can hold more, and use needs only one
 * unit held. Its effect fields can be turned into a ProjectileData for launching the item.
 */
using System;

public class ConsumableData : DravotixStoreData
{
    public int defaultAmount;
    public string useagePrefab;
    public float randomDropWeight;
    public ConsumableType itemType;

    //effects
    public float amount;
    public float upDisplacement;
    public float forwardSpeed;
    public float upSpeed;
    public float splashRadius;
    public bool hitOnlyOne;
    public float knockBack;
    public string statusEffect;
    public string soundOnConsume;

    public ConsumableData() {}

    public override string Prefab
    {
        get { return "Prefabs/Menus/Store/store_item_consumable"; }
    }

    public override StoreType Type
    {
        get { return StoreType.Item; }
    }

    public override void Buy()
    {
        // Each purchase adds exactly one unit, whatever defaultAmount holds.
        AccountManager.Instance.AddConsumable(this.id, 1);
    }
    
    public override void Sell()
    {
        AccountManager.Instance.RemoveConsumable(this.id, 1);
    }

    public override bool CanUnlock()
    {
        return AccountManager.Instance.CanGetMore(this.id);
    }

    /// <summary>
    /// Usable by any dravotix, as long as at least one is held.
    /// </summary>
    public override bool CanUse(string activeDravotix)
    {
        return AccountManager.Instance.HasConsumable(this.id);
    }

    public override UnityEngine.GameObject CreateItemCard(UnityEngine.Object resource)
    {
        // The loaded resource must carry DravotixStoreConsumableItem, or GetComponent returns null
        // and Initialize throws.
        UnityEngine.GameObject obj = ComplexGuiUtilities.createGameObjectFromResources(resource);
        DravotixStoreConsumableItem consumable = obj.GetComponent<DravotixStoreConsumableItem>();
        consumable.Initialize(this);

        return obj;
    }

    /// <summary>
    /// Copies amount into damage and forwardSpeed into speed. upDisplacement, soundOnConsume and
    /// the store fields are not carried over.
    /// </summary>
    public ProjectileData toProjectileData()
    {
        return new ProjectileData()
        {
            damage = this.amount,
            speed = this.forwardSpeed,
            upSpeed = this.upSpeed,
            splashRadius = this.splashRadius,
            hitOnlyOne = this.hitOnlyOne,
            knockBack = this.knockBack,
            statusEffect = this.statusEffect
        };
    }
}
