/*
 * Holds a code set's name and ticket count, and adds setName to the translation fields.
 */
using UnityEngine;
using System.Collections.Generic;

public class QRCodeData : DefinitionBase
{
    public string setName;
    public int ticketsForCode;
    public QRCodeData() { }

    public override Dictionary<string, string> getAllTranslationFields()
    {
        Dictionary<string, string> fields = base.getAllTranslationFields();
        fields.Add(this.getLocationBase() + "setName", setName);
        return fields;
    }
}
