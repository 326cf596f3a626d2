/*
 * Definition record holding a single string value under its id.
 */
using UnityEngine;

public class NotificationData : DefinitionBase {
    public string stringValue;

    public NotificationData() { }

}
