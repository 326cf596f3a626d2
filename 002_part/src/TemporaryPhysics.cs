/*
 * Once gracePeriod seconds have passed, the script removes the Rigidbody and any Collider in the
 * first frame the squared speed falls below threshold.
 */
using System.Collections;
using UnityEngine;
public class TemporaryPhysics : MonoBehaviour
{
	public float gracePeriod = 1.0f;
	public float threshold;

	private bool ready = false;

	void Start ()
	{
		StartCoroutine(PrepareToDie());
	}
	
	void Update()
	{
		if(ready && rigidbody != null)
		{
			// threshold is compared with squared speed, so 0.25 means 0.5 units per second.
			if(rigidbody.velocity.sqrMagnitude < threshold)
			{
				Destroy(rigidbody);
				if(collider != null)
				{
					Destroy(collider);
				}
			}
		}
	}
	
	private IEnumerator PrepareToDie()
	{
		yield return new WaitForSeconds( gracePeriod );
		this.ready = true;
	}
}
