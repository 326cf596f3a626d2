// Stands in for Unity's iPhoneGeneration: the device models the code names.
namespace UnityEngine
{
	public enum iPhoneGeneration
	{
		iPhone4 = 8,
		iPodTouch4Gen = 9
	}
}
