// Stands in for Unity's BoxCollider: centre and size, bounds and ray test in the box's own space.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				Vector3 e = Vector3.Scale(size, transform.lossyScale) * 0.5f;
				Quaternion q = transform.rotation;
				Vector3 x = q * new Vector3(e.x, 0f, 0f), y = q * new Vector3(0f, e.y, 0f), z = q * new Vector3(0f, 0f, e.z);
				Vector3 ext = new Vector3(
					System.Math.Abs(x.x) + System.Math.Abs(y.x) + System.Math.Abs(z.x),
					System.Math.Abs(x.y) + System.Math.Abs(y.y) + System.Math.Abs(z.y),
					System.Math.Abs(x.z) + System.Math.Abs(y.z) + System.Math.Abs(z.z));
				return new Bounds(WorldCenter(center), ext * 2f);
			}
		}

		protected override float HitDistance(Ray ray)
		{
			Quaternion inv = Quaternion.Inverse(transform.rotation);
			Vector3 s = Vector3.Scale(size, transform.lossyScale);
			Vector3 o = inv * (ray.origin - WorldCenter(center)), dir = inv * ray.direction;
			float d;
			return new Bounds(Vector3.zero, new Vector3(System.Math.Abs(s.x), System.Math.Abs(s.y), System.Math.Abs(s.z))).IntersectRay(new Ray(o, dir), out d) ? d : -1f;
		}
	}
}
