/*
 * Base for scene components whose state GameStateManager stores as a string under their Key.
 */
using UnityEngine;

public abstract class GameStateSerializable : MonoBehaviour
{
	public abstract string			Save();
	public abstract void 			Load(string str);

	public abstract string			Key			{ get; }
}
