// Stands in for Unity's ControllerColliderHit: plain data (the stand-in sends no collision messages).
namespace UnityEngine
{
	public class ControllerColliderHit
	{
		public Collider collider;
		public Vector3 moveDirection;
	}
}
