// Stands in for Unity's SphereCollider: centre and radius, bounds and ray test.
namespace UnityEngine
{
	/// <summary>
	/// A ray that starts inside the sphere gives 0 in this stub, while Unity's raycasts do not hit
	/// a collider they start inside.
	/// </summary>
	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * System.Math.Max(System.Math.Abs(s.x), System.Math.Max(System.Math.Abs(s.y), System.Math.Abs(s.z)));
			}
		}

		public override Bounds bounds
		{
			get { float r = WorldRadius * 2f; return new Bounds(WorldCenter(center), new Vector3(r, r, r)); }
		}

		protected override float HitDistance(Ray ray)
		{
			Vector3 oc = ray.origin - WorldCenter(center);
			float r = WorldRadius, b = Vector3.Dot(oc, ray.direction), c = Vector3.Dot(oc, oc) - r * r;
			float disc = b * b - c;
			if (disc < 0f) return -1f;
			float q = (float)System.Math.Sqrt(disc);
			float d = -b - q;
			if (d < 0f) d = -b + q >= 0f ? 0f : -1f;
			return d;
		}
	}
}
