/*
 * Definition for a droppable supply item with weight, resource, bonus value and a drop time range.
 */
using UnityEngine;

public class DroppableData : DefinitionBase
{
    public SUPPLY_TYPE supplyType;
    public string specification;
    public float weight;
    public string resource;
    public int bonusValue;
    public float minDropTime;
    public float maxDropTime;

    public DroppableData()
    {
    }
}
