/*
 * Base for definitions identified by a string id. getLocationBase builds the prefix
 * "RuntimeTypeName:id:", such as "InstallableData:x:" for id "x". Subclasses add each translatable
 * field under that prefix to a map that starts with LOCATION_INFO mapped to the prefix.
 */
using UnityEngine;
using System.Collections.Generic;

public class DefinitionBase : ICSVReadable {
    public const string LOCATION_INFO = "LOCATION_INFO";

    [AGAP.AGAPData]
    public string id;

    public DefinitionBase() { }

    public DefinitionBase(DefinitionBase d) {
        id = d.id;
    }

    public virtual string GetName() {
        return id;
    }

    public virtual string GetId() {
        return id;
    }

    protected string getLocationBase() {
        return GetType().ToString() + ":" + id + ":";
    }

    public virtual Dictionary<string, string> getAllTranslationFields() {
        Dictionary<string, string> toReturn = new Dictionary<string, string>();
        toReturn.Add(LOCATION_INFO, getLocationBase());
        return toReturn;
    }

}
