/*
 * Describes a hat entry whose preview and build setting use hatPrefab. It counts as equipped when
 * the build names it, or, when the build has no hat, by default for its owner.
 */
using System;
using UnityEngine;

public class HatData : HatSuitData
{
    public string hatPrefab;

    public HatData() { }

    public HatData(HatData d) : base(d)
    {
        hatPrefab = d.hatPrefab;
    }

    public override StoreType Type
    {
        get { return StoreType.Hat; }
    }

    public override void Preview(PlayerConfig p)
    {
        p.SetHat(hatPrefab);
    }

    public override void Apply(DravotixBuild b)
    {
        b.hat_id = hatPrefab;
    }

    public override bool isEquipped()
    {
        // An empty hat_id means no hat is chosen, so the hat owned by the current character counts
        // as equipped.
        DravotixBuild currentBuild = DravotixManager.Instance.GetCurrentDravotixBuild();
        if (string.IsNullOrEmpty(currentBuild.hat_id))
            return currentBuild.character_id == ownedBy;
        else
            return currentBuild.hat_id == id;
    }

}
