using UnityEngine;

/// <summary>
/// Raises the alpha of every renderer under its object to full over fadeDuration seconds, then
/// removes itself. With startFadedOut they all start from transparent.
/// </summary>
public class FadeIn : MonoBehaviour {
	public float fadeDuration = 1f;
	public bool startFadedOut;
	private float alpha;

	void Start() {
		if (startFadedOut) {
			setAlpha(0f, true);
		}
	}

	void Update() {
		alpha += Time.deltaTime / fadeDuration;
		setAlpha(Mathf.Clamp01(alpha), false);
		if (alpha >= 1f) {
			Destroy(this);
		}
	}

	// Unless forced, never lowers an alpha already above the fade's.
	private void setAlpha(float a, bool force) {
		foreach (Renderer r in GetComponentsInChildren<Renderer>()) {
			Color c = r.material.color;
			c.a = force ? a : Mathf.Max(c.a, a);
			r.material.color = c;
		}
	}
}
