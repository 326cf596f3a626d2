/*
 * Aims and sizes a laser from its height. For one weapon id, Initialize tilts laser_group down so
 * it meets the ground swingRadius ahead, and stretches its lines to reach that spot. Each frame
 * Update eases the local pitch toward the elevation of the forward axis.
 */
using UnityEngine;

public class MaxLaser : MonoBehaviour {
	
	private void Initialize (WeaponStats stats) {
		if (stats.id == "boss_wpn_p_max_laser") {
			Transform go = this.transform.Find("laser_group");
			if (go != null) {
				float distAway = this.transform.position.y*0.9F;
				float horDist = stats.swingRadius;
				// Tilt is atan(height/distance); at height 10, distAway is 9, and with swingRadius
				// 12 that gives about 36.87 degrees.
				go.localEulerAngles = Vector3.right*(Mathf.Atan (distAway/horDist)*Mathf.Rad2Deg);
				
				float hyp = Mathf.Sqrt (distAway*distAway + horDist*horDist);
				foreach (LineRenderer lr in go.GetComponentsInChildren<LineRenderer>(true)) {
					// Dividing by lossyScale.x turns the world hypotenuse (15 in the example
					// above) into local units for the line end.
					lr.SetPosition(1, (hyp/this.transform.lossyScale.x) * Vector3.forward);
				}
			}

			Transform validAimSpot = this.transform.Find("FX_BOSS_LASERBURN");
			if (validAimSpot != null) {
				Vector3 offset = validAimSpot.position - this.transform.position;
				// Keeps the spot's height along up but sets its forward distance to swingRadius.
				offset = this.transform.forward*stats.swingRadius + this.transform.up*Vector3.Dot(this.transform.up, offset);
				validAimSpot.position = this.transform.position + offset;
			}
		}
	}
	
	void Update () {
		Vector3 gunAngle = this.transform.localEulerAngles;
		float goalAngle = 90F-Vector3.Angle(this.transform.forward, Vector3.up);
		gunAngle.x = Mathf.LerpAngle(gunAngle.x, goalAngle, 4*Time.deltaTime);
		this.transform.localEulerAngles = gunAngle;
	}
}
