// Stands in for Unity's CharacterController: a capsule's plain state (no movement or collisions).
namespace UnityEngine
{
	public class CharacterController : Collider
	{
		public float radius = 0.5f;
		public float height = 2f;

		public override Bounds bounds
		{
			get { return new Bounds(transform.position, new Vector3(radius * 2f, height, radius * 2f)); }
		}
	}
}
