/*
 * Declares a keyboard speed and pan and rotate flags next to a touch camera controller reference.
 */
using UnityEngine;
using LitJson;

public class KeyboardCameraController : MonoBehaviour
{
	private TouchCameraController myCameraController;

	public float keyboardSpeed = 0.2f;
	public bool isPannable = true;
	public bool isRotatable = true;
}
