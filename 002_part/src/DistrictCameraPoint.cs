using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The fly-in to one district from the city view: the two camera mounts, the tunnel and white
/// fade animations and the district's own animations, played by TunnelAnimator.
/// </summary>
public class DistrictCameraPoint : MonoBehaviour
{
	public string districtId;
	public Transform cameraPoint1;
	public Transform cameraPoint2;
	public Animation tunnelAnimation;
	public Animation whiteBG;
	public List<Animation> districtAnimations = new List<Animation>();
}
