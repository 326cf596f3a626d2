/*
 * Places this object between lerpFrom and lerpTo by factor, clamped to 0..1, whenever
 * OnUpdatePinners is called.
 */
using UnityEngine;

public class LerpPinner : MonoBehaviour
{
	public Transform lerpFrom;
	public Transform lerpTo;
	public float factor;
	
	public void OnUpdatePinners()
	{
		transform.position = Vector3.Lerp(lerpFrom.position, lerpTo.position, factor);
	}
	
	public void OnSetFactor(float factor)
	{
		this.factor = factor;
	}
}
