/*
 * Static helpers with no state of their own beyond the read-only Unix epoch. Prefab creation goes
 * through ResourceManager.Instance.Load and then InstantiateSameName; the mounted variant also
 * parents the copy under a transform, and the string extension returns a component from the new
 * instance. The hierarchy helpers walk Transform children or parents. The animation helpers set an
 * AnimationState's direction and start time before playing it. The remaining maths, random,
 * parsing, debug drawing and string routines stand alone and touch Unity's Random, cameras or
 * Gizmos only while called.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Shared helpers: prefab creation through ResourceManager, hierarchy searches, activation and
/// animation helpers, Unix time, random selection, maths and string helpers.
/// </summary>
public static class ComplexGuiUtilities {
	public static readonly DateTime unixEpoc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// The date is converted to UTC first, so local and UTC inputs give the same count; the cast
	/// drops fractional seconds, e.g. 00:01:30.9 UTC on the epoch day gives 90.
	/// </summary>
	public static uint ToUnixTime(DateTime date) {
		return (uint)(date.ToUniversalTime() - unixEpoc).TotalSeconds;
	}

	/// <summary>
	/// AddSeconds keeps the epoch's Kind, so the result is a UTC DateTime.
	/// </summary>
	public static DateTime DateTimeFromUnixTime(long unixTime) {
		return unixEpoc.AddSeconds(unixTime);
	}

	// Instances are named after their view, as the callers' button switches read them.
	public static GameObject createGameObjectFromResources(string path) {
		return createGameObjectFromResources(ResourceManager.Instance.Load(path));
	}

	/// <summary>
	/// Instantiate appends "(Clone)" to the copy's name; InstantiateSameName puts the prefab's
	/// plain name back.
	/// </summary>
	public static GameObject createGameObjectFromResources(UnityEngine.Object prefab) {
		return InstantiateSameName(prefab as GameObject);
	}

	public static GameObject createMountedGameObjectFromResources(string path, Transform mount) {
		GameObject go = createGameObjectFromResources(path);
		// Setting the parent keeps the world transform and so changes localScale; the scale read
		// here is written back after parenting, so the prefab keeps its own scale under the mount.
		Vector3 scale = go.transform.localScale;
		go.transform.parent = mount;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = scale;
		return go;
	}

	/// <summary>
	/// Gives null when the new instance has no T on its root object; the instance is still created.
	/// </summary>
	public static T createGameObjectAndGetComponent<T>(this string path) where T : Component {
		return createGameObjectFromResources(path).GetComponent<T>();
	}

	public static GameObject InstantiateSameName(GameObject original) {
		GameObject go = UnityEngine.Object.Instantiate(original) as GameObject;
		go.name = original.name;
		return go;
	}

	/// <summary>
	/// Searches depth first in child order, the root included, and returns the first match.
	/// </summary>
	public static Transform FindRecursively(Transform root, string name) {
		if (root.name == name) {
			return root;
		}
		foreach (Transform child in root) {
			Transform found = FindRecursively(child, name);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	public static T GetComponentInAncestors<T>(Component c) where T : Component {
		// Starts at the parent, so a T on the component's own object is not found;
		// GetComponentOnMeOrInAncestors checks that object first.
		for (Transform t = c.transform.parent; t != null; t = t.parent) {
			T found = t.GetComponent<T>();
			// The cast makes the test use UnityEngine.Object's equality, which also treats
			// destroyed components as null; a plain generic null test would compare references
			// only.
			if ((Component)found != null) {
				return found;
			}
		}
		return null;
	}

	public static T GetComponentOnMeOrInAncestors<T>(this Component c) where T : Component {
		T found = c.GetComponent<T>();
		if ((Component)found != null) {
			return found;
		}
		return GetComponentInAncestors<T>(c);
	}

	public static string GetHierarchyName(this GameObject go) {
		return GetHierarchyName(go.transform);
	}

	public static string GetHierarchyName(this Component c) {
		string name = c.gameObject.name;
		// Prepends each ancestor, giving a root-first path such as "Root/Panel/Button".
		for (Transform t = c.transform.parent; t != null; t = t.parent) {
			name = t.name + "/" + name;
		}
		return name;
	}

	public static void SetActiveIfNotNull(GameObject go, bool active) {
		if (go != null) {
			go.SetActive(active);
		}
	}

	public static void SetActive(List<GameObject> objects, bool active) {
		foreach (GameObject go in objects) {
			go.SetActive(active);
		}
	}

	public static void SetActiveRecursively(GameObject go, bool active) {
		// Children are set before the object itself.
		foreach (Transform child in go.transform) {
			SetActiveRecursively(child.gameObject, active);
		}
		go.SetActive(active);
	}

	public static void SetLayerRecursively(GameObject go, int layer, bool includeChildren) {
		// With includeChildren false, only this object's layer changes.
		go.layer = layer;
		if (includeChildren) {
			foreach (Transform child in go.transform) {
				SetLayerRecursively(child.gameObject, layer, true);
			}
		}
	}

	public static void destoryAllChildren(Transform parent) {
		foreach (Transform child in parent) {
			// Destroy takes effect at the end of the frame, so the children stay in place while
			// the loop walks them.
			UnityEngine.Object.Destroy(child.gameObject);
		}
	}

	// The animation helpers play the named clip, or the default clip when the name is null, and
	// return the clip's length.
	public static float PlayAnimationForwards(this Animation anim, string clipName = null) {
		if (clipName == null) {
			clipName = anim.clip.name;
		}
		AnimationState state = anim[clipName];
		// The absolute value keeps the clip's speed magnitude and only forces the direction; time
		// 0 restarts the clip from its start.
		state.speed = Mathf.Abs(state.speed);
		state.time = 0f;
		anim.Play(clipName);
		// The clip's length at speed 1, whatever the state's speed.
		return state.length;
	}

	public static float PlayAnimationBackwards(Animation anim, string clipName = null) {
		if (clipName == null) {
			clipName = anim.clip.name;
		}
		AnimationState state = anim[clipName];
		// Negative speed with time at the end plays the clip from its last frame back to its
		// first.
		state.speed = -Mathf.Abs(state.speed);
		state.time = state.length;
		anim.Play(clipName);
		return state.length;
	}

	public static bool hasAnimationClip(Animation anim, string clipName) {
		return anim.GetClip(clipName) != null;
	}

	public static float GetAnimationClipLength(Animation anim, string clipName) {
		if (clipName == null) {
			return anim.clip.length;
		}
		return anim[clipName].length;
	}

	// Picks an item with probability weight / sum of weights. Zero weights are never picked
	// unless every weight is zero, in which case the last item comes back.
	public static T GetWeightedSelection<T>(IList<float> weights, IList<T> items) {
		float total = 0f;
		// items.Count drives both loops, so weights needs at least as many entries as items.
		for (int i = 0; i < items.Count; i++) {
			total += weights[i];
		}
		// Example: weights 1, 0, 3 give a total of 4; a roll of 0.5 returns item 0, and a roll of
		// 2 passes item 0's sum of 1, skips the zero weight and returns item 2 at a sum of 4.
		float roll = UnityEngine.Random.Range(0f, total);
		float sum = 0f;
		for (int i = 0; i < items.Count; i++) {
			sum += weights[i];
			if (weights[i] > 0f && roll <= sum) {
				return items[i];
			}
		}
		return items[items.Count - 1];
	}

	public static T getRandomElement<T>(this List<T> list) {
		// The integer Range excludes its upper bound, so each index from 0 to Count-1 is equally
		// likely.
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	public static T removeAtAndReturn<T>(this List<T> list, int index) {
		T item = list[index];
		list.RemoveAt(index);
		return item;
	}

	public static bool IsNullOrEmpty<T>(List<T> list) {
		return list == null || list.Count == 0;
	}

	public static Dictionary<K, V> convertDoubleListToDictionary<K, V>(List<K> keys, List<V> values) {
		Dictionary<K, V> dict = new Dictionary<K, V>();
		for (int i = 0; i < keys.Count; i++) {
			// A repeated key keeps the value of its last occurrence, because indexer assignment
			// overwrites.
			dict[keys[i]] = values[i];
		}
		return dict;
	}

	// Standard normal draw (Box-Muller).
	public static float GetRandomNormal() {
		// The lower bound stays above zero so Log(u1) remains finite.
		float u1 = UnityEngine.Random.Range(0.000001f, 1f);
		float u2 = UnityEngine.Random.Range(0f, 1f);
		return Mathf.Sqrt(-2f * (float)Math.Log(u1)) * Mathf.Cos(2f * Mathf.PI * u2);
	}

	public static float ClampNormal(float value) {
		return Mathf.Clamp01(value);
	}

	public static Vector3 ExpApproach(Vector3 current, Vector3 target, float rate, float deltaTime) {
		// Each call shrinks the remaining gap by exp(-rate * deltaTime), so the result does not
		// depend on frame rate: rate 2, deltaTime 0.5 takes a gap of 10 to about 3.68, and so do
		// two steps of 0.25.
		return target + (current - target) * Mathf.Exp(-rate * deltaTime);
	}

	// Point i of a Fermat spiral on the ground plane, spread by the golden angle.
	public static Vector3 fermatSpiral(int i, float spacing) {
		// The radius grows with the square root of i so the points cover about equal area each; i
		// 0 is the origin, and i 4 at spacing 1 lies 2 units out.
		float r = spacing * Mathf.Sqrt(i);
		float theta = i * 137.508f * Mathf.Deg2Rad;
		return new Vector3(r * Mathf.Cos(theta), 0f, r * Mathf.Sin(theta));
	}

	// Points are (x, y) pairs in ascending x; outside their range the end values hold.
	public static float LinearInterpolateFromControlPoints(float x, List<Vector2> points) {
		if (x <= points[0].x) {
			return points[0].y;
		}
		for (int i = 1; i < points.Count; i++) {
			if (x <= points[i].x) {
				Vector2 a = points[i - 1];
				Vector2 b = points[i];
				// Example: points (0,0) and (10,100) with x 2.5 give 25.
				return Mathf.Lerp(a.y, b.y, (x - a.x) / (b.x - a.x));
			}
		}
		return points[points.Count - 1].y;
	}

	// Distances along the ray to the sphere's surface, nearest first; false when the line misses.
	public static bool RaySphereIntersection(Vector3 centre, float radius, Ray ray, out float a, out float b) {
		Vector3 offset = ray.origin - centre;
		float dd = Vector3.Dot(ray.direction, ray.direction);
		float half = Vector3.Dot(offset, ray.direction);
		// Solves |origin + t·direction − centre|² = radius² in half-b form; dividing by dd allows
		// a direction of any length.
		float disc = half * half - dd * (offset.sqrMagnitude - radius * radius);
		if (disc < 0f) {
			a = b = 0f;
			return false;
		}
		float root = Mathf.Sqrt(disc);
		// Example: origin (0,0,-5), direction (0,0,1), unit sphere at the origin gives a = 4 and b
		// = 6; a negative a means the origin is inside the sphere or the sphere lies behind it.
		a = (-half - root) / dd;
		b = (-half + root) / dd;
		return true;
	}

	// Launch velocity of the given speed that lands on target under gravity, on the low arc; 45
	// degrees when out of range.
	public static Vector3 GetInitialTrajectoryForFiringSolution(Vector3 from, Vector3 target, float speed, Vector3 gravity) {
		Vector3 up = -gravity.normalized;
		float g = gravity.magnitude;
		Vector3 delta = target - from;
		float dy = Vector3.Dot(delta, up);
		Vector3 flat = delta - up * dy;
		float dx = flat.magnitude;
		float v2 = speed * speed;
		float disc = v2 * v2 - g * (g * dx * dx + 2f * dy * v2);
		// The smaller root of tan θ = (v² ± √disc) / (g·dx) is the low arc; a negative
		// discriminant means the speed cannot reach, and dx 0 means the target is straight above
		// or below.
		float angle = disc < 0f || dx <= 0f ? 45f * Mathf.Deg2Rad : Mathf.Atan((v2 - Mathf.Sqrt(disc)) / (g * dx));
		// Returns a velocity vector of length speed, split between the horizontal direction to the
		// target and up against gravity.
		return flat.normalized * speed * Mathf.Cos(angle) + up * speed * Mathf.Sin(angle);
	}

	// Places a point seen by one camera at the same screen spot for another camera, depth units in.
	public static Vector3 WorldPointFromOtherCamera(Camera toCamera, float depth, Camera fromCamera, Vector3 worldPosition) {
		Vector3 screenPoint = fromCamera.WorldToScreenPoint(worldPosition);
		// For ScreenToWorldPoint, z is the distance in world units in front of toCamera.
		screenPoint.z = depth;
		return toCamera.ScreenToWorldPoint(screenPoint);
	}

	// Reads "x,y,z", with or without brackets.
	public static bool TryParseVector3(string text, out Vector3 result) {
		result = Vector3.zero;
		// Whitespace is trimmed before the brackets; NumberStyles.Float also accepts spaces after
		// the commas, and the invariant culture reads "1.5" the same on any device locale.
		string[] parts = text.Trim().Trim('(', ')').Split(',');
		float x, y, z;
		if (parts.Length != 3 || !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y) || !float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z)) {
			return false;
		}
		result = new Vector3(x, y, z);
		return true;
	}

	public static void DebugCheckQuaternionNormal(Quaternion q) {
		float sqrLength = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
		// The tolerance applies to the squared length.
		if (Mathf.Abs(sqrLength - 1f) > 0.001f) {
			Debug.LogError("Quaternion is not normalized: " + q);
		}
	}

	// An arc on the ground plane, degrees wide and centred on forward.
	public static void DrawDebugArc(Vector3 centre, Vector3 forward, float radius, float degrees, int segments, Color color, float duration = 0f) {
		Vector3 spoke = forward.normalized * radius;
		Vector3 previous = centre + Quaternion.AngleAxis(-degrees / 2f, Vector3.up) * spoke;
		for (int i = 1; i <= segments; i++) {
			// Example: degrees 90 and segments 3 draw lines through -45, -15, 15 and 45 degrees
			// around world up.
			Vector3 next = centre + Quaternion.AngleAxis(-degrees / 2f + degrees * i / segments, Vector3.up) * spoke;
			Debug.DrawLine(previous, next, color, duration);
			previous = next;
		}
	}

	// Gizmo rings (rings + 1 circles from the base up to height) and four uprights.
	public static void DrawGizmoCylinder(Vector3 position, float radius, float height, int rings, Color color) {
		Gizmos.color = color;
		const int SEGMENTS = 16;
		for (int ring = 0; ring <= rings; ring++) {
			// With rings 0, a single circle is drawn at the base and the division is skipped.
			Vector3 centre = position + Vector3.up * (rings > 0 ? height * ring / rings : 0f);
			for (int i = 0; i < SEGMENTS; i++) {
				Gizmos.DrawLine(centre + circlePoint(radius, i, SEGMENTS), centre + circlePoint(radius, i + 1, SEGMENTS));
			}
		}
		for (int i = 0; i < 4; i++) {
			// The four uprights stand at 0, 90, 180 and 270 degrees.
			Vector3 foot = position + circlePoint(radius, i, 4);
			Gizmos.DrawLine(foot, foot + Vector3.up * height);
		}
	}

	private static Vector3 circlePoint(float radius, int i, int count) {
		// i equal to count returns to angle 2π, the first point, which closes each ring.
		float angle = 2f * Mathf.PI * i / count;
		return new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
	}

	public static bool containsAny(this string text, string[] toFind) {
		return containsAnyReturnFound(text, toFind) != null;
	}

	/// <summary>
	/// Matches whole list elements, not substrings.
	/// </summary>
	public static bool containsAny(List<string> list, IEnumerable<string> toFind) {
		foreach (string s in toFind) {
			if (list.Contains(s)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Substring test, case-sensitive; returns the first entry of toFind that occurs, or null.
	/// </summary>
	public static string containsAnyReturnFound(this string text, string[] toFind) {
		foreach (string s in toFind) {
			if (text.Contains(s)) {
				return s;
			}
		}
		return null;
	}

	// Empty entries, such as blank lines of an inspector list, would match anything and are skipped.
	public static bool containsAnySkipEmptyLines(this string text, string[] toFind) {
		foreach (string s in toFind) {
			if (!string.IsNullOrEmpty(s.Trim()) && text.Contains(s)) {
				return true;
			}
		}
		return false;
	}

	public static string ReplaceAll(string text, string[] toFind, string[] replacements) {
		for (int i = 0; i < toFind.Length; i++) {
			// Replacements run in order on the running text, so later pairs see earlier results:
			// "ab" with a→b, b→c becomes "bb" and then "cc".
			text = text.Replace(toFind[i], replacements[i]);
		}
		return text;
	}

	public static string RemoveAll(string text, params string[] toRemove) {
		foreach (string s in toRemove) {
			text = text.Replace(s, string.Empty);
		}
		return text;
	}

	public static string[] Split(string text, string separator) {
		// StringSplitOptions.None keeps empty parts: "a,,b" split on "," gives "a", "" and "b".
		return text.Split(new string[] { separator }, StringSplitOptions.None);
	}
}
