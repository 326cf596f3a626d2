/*
 * Describes a suit entry whose preview and build setting use suitTexture. It counts as equipped
 * when the build names it, or, when no suit is set, by default for its owner.
 */
using System;
using UnityEngine;

public class SuitData : HatSuitData
{
    public string suitTexture;

    public SuitData() {}

    public override StoreType Type
    {
        get { return StoreType.Suit; }
    }

    public override void Preview(PlayerConfig p)
    {
        p.SetSuit(suitTexture);
    }

    public override void Apply(DravotixBuild b)
    {
        // Applying toggles the suit: the suit already in the build is removed by setting an empty
        // id, which isEquipped then treats as the owner's default.
        if (b.suit_id != suitTexture)
        {
            b.suit_id = suitTexture;
        }
        else
        {
            b.suit_id = String.Empty;
        }
    }

    public override bool isEquipped()
    {
        DravotixBuild currentBuild = DravotixManager.Instance.GetCurrentDravotixBuild();
        if (string.IsNullOrEmpty(currentBuild.suit_id))
            return currentBuild.character_id == ownedBy;
        else
            return currentBuild.suit_id == id;
    }

}
