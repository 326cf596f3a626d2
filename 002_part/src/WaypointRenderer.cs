/*
 * Turns a list of world-space waypoints into a flat ribbon mesh on the object's MeshFilter, lying
 * in the plane normal to the object's up axis. SetMeshFromPath pulls rays lazily from GenerateRays
 * and puts a vertex pair either side of each ray. GenerateRays adds tapered tails at both ends and
 * rounds sharp interior corners into arcs centred where GetPivotForRays says. The two share
 * currentHalfWidth: GenerateRays changes it between yields and SetMeshFromPath reads it for each
 * ray.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WaypointRenderer : MonoBehaviour
{
	Vector3 normalUp;
	float currentHalfWidth;

	public float halfWidth = 30;
	public float distancePerUnitU = 50;
	public int roundingFactor = 15;
	public float tailEndLength = 20;

	void Awake()
	{
		// Taken once, so rotating the object later does not change the ribbon's plane.
		normalUp = transform.up.normalized;
	}

	public void Clear()
	{
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		mesh.Clear();
	}

	public void SetMeshFromPath(List<Vector3> points)
	{
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		mesh.Clear();

		// We want to use local coordinates relative to the gameObject
		var localizeMatrix = transform.worldToLocalMatrix;

		// Setup
		List<Vector3> newVertices = new List<Vector3>();
		List<Vector2> newUVs = new List<Vector2>();
		Vector3 lastPoint = points.Count > 0 ? points[0] : Vector3.zero;
		currentHalfWidth = halfWidth;
		float u = 0;

		foreach (var ray in GenerateRays(points))
		{
			Vector3 pt = ray.origin;

			// Uses the width GenerateRays set before yielding this ray.
			Vector3 halfRight = currentHalfWidth * Vector3.Cross(ray.direction, normalUp);

			// u advances with distance travelled, e.g. 20 units at distancePerUnitU 50 adds 0.4.
			u += (pt - lastPoint).magnitude / distancePerUnitU;

			newVertices.Add(localizeMatrix.MultiplyPoint(pt - halfRight));
			newUVs.Add(new Vector2(u, 0));
			newVertices.Add(localizeMatrix.MultiplyPoint(pt + halfRight));
			newUVs.Add(new Vector2(u, 1));

			// Make loops for u greater than 10.
			if (u > 10)
			{
				// Wraps u to its fraction (10.3 becomes 0.3) and repeats the last vertex pair with
				// the wrapped u, so the texture restarts across a zero-area quad instead of
				// stretching back.
				u -= Mathf.Floor(u);
				newVertices.Add(newVertices[newVertices.Count - 2]);
				newUVs.Add(new Vector2(u, 0));
				newVertices.Add(newVertices[newVertices.Count - 2]);
				newUVs.Add(new Vector2(u, 1));
			}

			lastPoint = pt;
		}

		// One quad of two triangles joins each pair of consecutive vertex pairs: 4 vertices give
		// indices 0,1,2 and 2,1,3.
		int[] newIndices = new int[Mathf.Max(0, newVertices.Count / 2 - 1) * 6];
		for (int i = 0; i < newIndices.Length / 6; i++)
		{
			newIndices[i * 6 + 0] = i * 2;
			newIndices[i * 6 + 1] = i * 2 + 1;
			newIndices[i * 6 + 2] = i * 2 + 2;

			newIndices[i * 6 + 3] = i * 2 + 2;
			newIndices[i * 6 + 4] = i * 2 + 1;
			newIndices[i * 6 + 5] = i * 2 + 3;
		}

		mesh.vertices = newVertices.ToArray();
		mesh.uv = newUVs.ToArray();
		mesh.triangles = newIndices;
	}

	IEnumerable<Ray> GenerateRays(List<Vector3> points)
	{
		// Start of the road
		if (points.Count > 1)
		{
			// Rays start tailEndLength behind the first point, the width growing by
			// halfWidth/roundingFactor after each, e.g. 2, 4 … 30 for 30 and 15.
			currentHalfWidth = halfWidth / roundingFactor;
			Vector3 dir = (points[1] - points[0]).normalized;
			Vector3 pt = points[0] - tailEndLength * dir;

			for(int i=0;i<roundingFactor;i++)
			{
				yield return new Ray(pt, dir);

				pt += tailEndLength / roundingFactor * dir;
				currentHalfWidth += halfWidth / roundingFactor;
			}
		}

		// Middle portions of the road.
		for (int i = 1; i < points.Count - 1; i++)
		{
			var prev = new Ray();
			var next = new Ray();
			float prevMag = (points[i] - points[i - 1]).magnitude;
			prev.direction = (points[i] - points[i - 1]) / prevMag;
			float nextMag = (points[i + 1] - points[i]).magnitude;
			next.direction = (points[i + 1] - points[i]) / nextMag;

			float cosPN = Vector3.Dot(prev.direction, next.direction);
			// Corners turning less than about 8 degrees get one ray and no arc.
			if (cosPN > 0.99f)
			{
				yield return new Ray(points[i], (prev.direction + next.direction) * 0.5f);
				continue;
			}

			// Cross product to get the "sin" pn.
			float sinPN = Vector3.Dot(normalUp, Vector3.Cross(prev.direction, next.direction)); // Should be between -1 and 1.
			// (1-cos)/sin is the tangent of half the turn, so dBack is where an arc with the width
			// as radius meets both segments, e.g. equal to the width for a 90-degree turn; it is
			// capped at half of each segment.
			float dBack = Mathf.Min(Mathf.Abs((1 - cosPN) / sinPN * (currentHalfWidth)), prevMag / 2, nextMag / 2);
			prev.origin = points[i] - dBack * prev.direction;
			next.origin = points[i] + dBack * next.direction;

			var pivot = GetPivotForRays(prev, next);

			var prevFromPivot = (prev.origin - pivot);
			var nextFromPivot = (next.origin - pivot);

			// This is to round off the sharp corner.
			for (int j = 0; j <= roundingFactor; j++)
			{
				float tFactor = (float)j / (float)roundingFactor;
				// Each Slerp step turns the offset from the pivot and the direction together,
				// giving roundingFactor+1 rays along the arc.
				yield return new Ray(pivot + Vector3.Slerp(prevFromPivot, nextFromPivot, tFactor), Vector3.Slerp(prev.direction, next.direction, tFactor));
			}
		}

		// End of the road
		if (points.Count > 1)
		{
			// Rays carry on past the last point, the width shrinking by halfWidth/roundingFactor
			// after each.
			Vector3 dir = (points[points.Count - 1] - points[points.Count - 2]).normalized;
			Vector3 pt = points[points.Count - 1];

			for (int i = 0; i < roundingFactor; i++)
			{
				yield return new Ray(pt, dir);

				pt += tailEndLength / roundingFactor * dir;
				currentHalfWidth -= halfWidth / roundingFactor;
			}
		}
	}

	/// <summary>
	/// Cuts the segment that crosses startLength at that distance and keeps every later point, e.g.
	/// points at 0, 100 and 400 on a line with startLength 300 give the spots at 300 and 400; a
	/// shorter path gives an empty list.
	/// </summary>
	public static List<Vector3> GetPointsAfterStartLength(float startLength, List<Vector3> waypointPath)
	{
		List<Vector3> newList = new List<Vector3>();

		Vector3 lastPoint = waypointPath.Count > 0 ? waypointPath[0] : Vector3.zero;
		float currentDistance = 0;

		bool isFirstTime = true;
		foreach (var point in waypointPath)
		{
			if (isFirstTime)
			{
				var diff = point - lastPoint;
				var mag = diff.magnitude;
				currentDistance += mag;

				if (currentDistance > startLength)
				{
					var startPoint = point - diff * (currentDistance - startLength) / mag;

					Debug.DrawLine(startPoint, waypointPath[0], Color.red, 30);

					newList.Add(startPoint);
					newList.Add(point);
					isFirstTime = false;
				}

				lastPoint = point;
			}
			else
			{
				newList.Add(point);
			}
		}

		return newList;
	}

	/// <summary>
	/// Solves a.origin + k*v1 = b.origin + m*v2 by crossing with v2 and projecting on normalUp,
	/// giving where the two perpendicular lines meet.
	/// </summary>
	public Vector3 GetPivotForRays(Ray a, Ray b)
	{
		// Get the cross products
		Vector3 v1 = Vector3.Cross(normalUp, a.direction);
		Vector3 v2 = Vector3.Cross(normalUp, b.direction);

		Vector3 n2 = Vector3.Cross(v1, v2);
		float n2_up = Vector3.Dot(normalUp, n2);

		Vector3 p2p1 = (a.origin - b.origin);
		Vector3 n1 = Vector3.Cross(v2, p2p1);
		float n1_up = Vector3.Dot(normalUp, n1);

		float k21 = n1_up / n2_up;

		Vector3 result = a.origin + k21 * v1;

		return result;
	}
}
