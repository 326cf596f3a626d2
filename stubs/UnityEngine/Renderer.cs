// Stands in for Unity's Renderer: plain state (enabled, materials, bounds); nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material[] sharedMaterials = new Material[0];
		int materialsOwner;

		// As Unity: reading material(s) gives this renderer its own copies of the shared materials.
		public Material[] materials
		{
			get
			{
				if (materialsOwner != GetInstanceID())
				{
					Material[] copies = new Material[sharedMaterials.Length];
					for (int i = 0; i < copies.Length; i++)
						copies[i] = sharedMaterials[i] == null ? null : new Material(sharedMaterials[i]);
					sharedMaterials = copies;
					materialsOwner = GetInstanceID();
				}
				return sharedMaterials;
			}
			set { sharedMaterials = value ?? new Material[0]; materialsOwner = GetInstanceID(); }
		}

		public Material material
		{
			get
			{
				Material[] m = materials;
				if (m.Length == 0 || m[0] == null) { SetFirst(new Material()); m = sharedMaterials; }
				return m[0];
			}
			set { materials = materials; SetFirst(value); }
		}

		void SetFirst(Material m)
		{
			Material[] a = new Material[System.Math.Max(1, sharedMaterials.Length)];
			System.Array.Copy(sharedMaterials, a, sharedMaterials.Length);
			a[0] = m;
			sharedMaterials = a;
		}

		// A unit mesh at the transform, scaled by it.
		public Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.position, new Vector3(System.Math.Abs(s.x), System.Math.Abs(s.y), System.Math.Abs(s.z)));
			}
		}
	}
}
