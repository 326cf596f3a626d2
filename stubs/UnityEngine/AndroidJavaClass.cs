// Stands in for Unity's AndroidJavaClass: a Java class on the phone stand-in (see AndroidJavaObject).
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
			this.className = className;
		}
	}
}
