// Stands in for Unity's PhysicMaterial: plain values.
namespace UnityEngine
{
	public class PhysicMaterial : Object
	{
		public float bounciness;
		public float dynamicFriction = 0.6f;
		public float staticFriction = 0.6f;
	}
}
