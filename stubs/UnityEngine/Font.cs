// Stands in for Unity's Font: a named placeholder.
namespace UnityEngine
{
	public class Font : Object
	{
	}
}
