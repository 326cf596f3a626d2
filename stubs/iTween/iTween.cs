// Stands in for iTween, the tweening plugin: RotateTo turns an object to the given Euler angles over the given time
// (this component, added to the object, steps the rotation each Update); Stop ends every running tween.
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	private static List<iTween> tweens = new List<iTween>();

	private Quaternion from;
	private Quaternion to;
	private float time;
	private float elapsed;

	public static void RotateTo(GameObject target, Vector3 rotation, float time)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.from = target.transform.rotation;
		tween.to = Quaternion.Euler(rotation);
		tween.time = time;
		tweens.Add(tween);
	}

	public static void Stop()
	{
		foreach (iTween tween in tweens.ToArray())
		{
			Destroy(tween);
		}
		tweens.Clear();
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		float done = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
		transform.rotation = Quaternion.Slerp(from, to, done);
		if (done >= 1f)
		{
			tweens.Remove(this);
			Destroy(this);
		}
	}

	void OnDestroy()
	{
		tweens.Remove(this);
	}
}
