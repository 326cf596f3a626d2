/*
 * Waits delay seconds after Start, then lowers the object by sinkRate units per second every
 * frame, with no stopping point of its own.
 */
using System.Collections;
using UnityEngine;

public class DelayedSinking : MonoBehaviour
{
	private bool isSinking;
	public float delay = 2f;
	public float sinkRate = 2f;

	public DelayedSinking()
	{
	}

	private void Start()
	{
		StartCoroutine(SinkAfter(delay));
	}

	private void Update()
	{
		if (isSinking)
		{
			transform.position -= sinkRate * Time.deltaTime * Vector3.up;
		}
	}

	private IEnumerator SinkAfter(float delay)
	{
		yield return new WaitForSeconds(delay);
		isSinking = true;
	}
}
