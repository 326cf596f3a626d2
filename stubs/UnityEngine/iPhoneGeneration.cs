// Stands in for Unity's iPhoneGeneration: the device models the code names.
namespace UnityEngine
{
	public enum iPhoneGeneration
	{
		Unknown = 0,
		iPhone4 = 8,
		iPodTouch4Gen = 9
	}
}
