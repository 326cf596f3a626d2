/*
 * Offsets a mount point's local position and rotation by per-type Vector3 values read from string
 * constants. Each type's values are parsed once and shared through static caches across all
 * instances.
 */
using UnityEngine;
using System.Collections.Generic;

public class InstallableLocationCameraMountPoint : MonoBehaviour 
{
	public CameraMountPointType ourType;

	/// <summary>
	/// Static, so the cache lives for the whole run and every later instance of a type reuses the
	/// first parse.
	/// </summary>
	private static Dictionary<CameraMountPointType, Vector3> cachedCameraPositions = new Dictionary<CameraMountPointType, Vector3>();
	private static Dictionary<CameraMountPointType, Vector3> cachedCameraRotations = new Dictionary<CameraMountPointType, Vector3>();

	public void Start()
	{
		if (!cachedCameraPositions.ContainsKey(ourType))
		{
			string stringPosition = GameDataManager.Instance.stringConstants[ourType.ToString() + "_CAMERA_POSITION"];
			Vector3 position;
			if (ComplexGuiUtilities.TryParseVector3(stringPosition, out position))
			{
				cachedCameraPositions.Add(ourType, position);
			}
			else
			{
				Debug.LogError(ourType.ToString() + "_CAMERA_POSITION doesn't have a valid Vector3, value is: " + stringPosition);
				// A failed parse is cached as zero, so the error is logged once per type and the
				// offset has no effect.
				cachedCameraPositions.Add(ourType, Vector3.zero);
			}
		}

		if (!cachedCameraRotations.ContainsKey(ourType))
		{
			string stringRotation = GameDataManager.Instance.stringConstants[ourType.ToString() + "_CAMERA_ROTATION"];
			Vector3 rotation;
			if (ComplexGuiUtilities.TryParseVector3(stringRotation, out rotation))
			{
				cachedCameraRotations.Add(ourType, rotation);
			}
			else
			{
				Debug.LogError(ourType.ToString() + "_CAMERA_ROTATION doesn't have a valid Vector3, value is: " + stringRotation);
				cachedCameraRotations.Add(ourType, Vector3.zero);
			}
		}

		Transform myTransform = transform;
		// Adds to the existing value rather than replacing it, so the offset stacks on the
		// position placed in the scene.
		myTransform.localPosition += cachedCameraPositions[ourType];
		myTransform.localEulerAngles += cachedCameraRotations[ourType];
	}
}
