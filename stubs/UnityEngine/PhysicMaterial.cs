// Stands in for Unity's PhysicMaterial: plain values.
namespace UnityEngine
{
	public class PhysicMaterial : Object
	{
		public float bounciness;
	}
}
