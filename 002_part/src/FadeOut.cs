using UnityEngine;

/// <summary>
/// Lowers the alpha of every renderer under its object to nothing, at fadeSpeedModifier full
/// fades a second, then removes itself. Callers wait for it to be gone before destroying the
/// object.
/// </summary>
public class FadeOut : MonoBehaviour {
	public float fadeSpeedModifier = 1f;
	private float alpha = 1f;

	void Update() {
		alpha -= Time.deltaTime * fadeSpeedModifier;
		// Never raises an alpha already below the fade's.
		foreach (Renderer r in GetComponentsInChildren<Renderer>()) {
			Color c = r.material.color;
			c.a = Mathf.Min(c.a, Mathf.Clamp01(alpha));
			r.material.color = c;
		}
		if (alpha <= 0f) {
			Destroy(this);
		}
	}
}
