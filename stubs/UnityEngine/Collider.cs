// Stands in for Unity's Collider: plain state; no collisions or triggers. Raycast tests the ray against this collider's shape.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		PhysicMaterial physicMaterial;

		public PhysicMaterial material
		{
			get { if (physicMaterial == null) physicMaterial = new PhysicMaterial(); return physicMaterial; }
			set { physicMaterial = value; }
		}

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody r = t.GetComponent<Rigidbody>();
					if (r != null) return r;
				}
				return null;
			}
		}

		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		protected Vector3 WorldCenter(Vector3 center)
		{
			return transform.position + transform.rotation * Vector3.Scale(center, transform.lossyScale);
		}

		// Distance along the ray to this collider's surface, or -1.
		protected virtual float HitDistance(Ray ray)
		{
			float d;
			return bounds.IntersectRay(ray, out d) ? d : -1f;
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			float d = enabled && gameObject.activeInHierarchy ? HitDistance(ray) : -1f;
			if (d < 0f || d > distance) return false;
			hitInfo.collider = this;
			hitInfo.distance = d;
			hitInfo.point = ray.GetPoint(d);
			hitInfo.normal = -ray.direction;
			return true;
		}
	}
}
