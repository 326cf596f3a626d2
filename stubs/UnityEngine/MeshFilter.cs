// Stands in for Unity's MeshFilter: holds the mesh (a new empty one when none is set).
namespace UnityEngine
{
	public class MeshFilter : Component
	{
		Mesh m;

		public Mesh mesh
		{
			get { if (m == null) m = new Mesh(); return m; }
			set { m = value; }
		}
	}
}
