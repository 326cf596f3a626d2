// Stands in for Unity's Physics: there is no physics world, so casts and overlaps find nothing.
namespace UnityEngine
{
	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Ray ray, float distance = float.PositiveInfinity, int layerMask = -5) { return false; }

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = -5)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask) { return new RaycastHit[0]; }
		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float distance, int layerMask) { return new RaycastHit[0]; }
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) { return new Collider[0]; }
		public static bool CheckSphere(Vector3 position, float radius, int layerMask) { return false; }
	}
}
