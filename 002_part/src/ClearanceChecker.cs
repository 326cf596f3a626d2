using UnityEngine;

/// <summary>
/// On a spawn pad with a trigger collider: the pad is clear once nothing has been inside it for
/// clearThreshold seconds.
/// </summary>
public class ClearanceChecker : MonoBehaviour
{
	public float clearThreshold;
	private float lastBlockedTime = float.MinValue;

	public bool IsClear
	{
		get { return Time.time - lastBlockedTime >= clearThreshold; }
	}

	void OnTriggerEnter(Collider other)
	{
		lastBlockedTime = Time.time;
	}

	void OnTriggerStay(Collider other)
	{
		lastBlockedTime = Time.time;
	}
}
