/*
 * Holds one line an enemy can say, with its type and enemy id, and adds the text to the
 * translation fields.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyQuipData : DefinitionBase
{
    public string type;
    public string enemyId;
    public string text;

    public EnemyQuipData() { }

    private static int fakeId = 0;

    /// <summary>
    /// Each call bumps a counter shared by all quips, so ids run 1, 2, 3 in call order and the same
    /// quip gets a new id every time.
    /// </summary>
    public override string GetId()
    {
        return (++fakeId).ToString();
    }

    public override System.Collections.Generic.Dictionary<string, string> getAllTranslationFields()
    {
        Dictionary<string, string> fields = base.getAllTranslationFields();
        fields.Add(this.getLocationBase() + "text", text);
        return fields;
    }
}
