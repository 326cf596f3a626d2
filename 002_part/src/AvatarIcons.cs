/*
 * Definition for an avatar icon; only its display name is added for translation, keyed under the
 * record's location base.
 */
using System.Collections.Generic;

public class AvatarIcons : DefinitionBase
{
    public string displayName;
    public string iconIdentifier;

    #region Translation

    public override Dictionary<string, string> getAllTranslationFields()
    {
        Dictionary<string, string> toReturn = base.getAllTranslationFields();
        toReturn.Add(getLocationBase() + "displayName", displayName);
        return toReturn;
    }

    #endregion
}
