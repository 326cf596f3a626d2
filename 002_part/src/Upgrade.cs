using UnityEngine;

/// <summary>
/// Meant to be an upgrade of some kind. It is set externally on its own depinding on what kind it is.
/// Generally you'd want to give it a specific tag unless you assign it yourself via code.
/// </summary>
public class Upgrade : MonoBehaviour
{
	//the upgrade type the upgrade is setup to be
	public enum UpgradeType {COLOUR, LIGHT, TURRET, FENCE};
	/// <summary>
	/// Only this field identifies the upgrade kind; nothing in this class assigns it, so it must be
	/// set in the inspector or by other code.
	/// </summary>
	public UpgradeType ourType;
}
