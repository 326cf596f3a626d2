// Stands in for Unity's Shader: a named placeholder.
namespace UnityEngine
{
	public class Shader : Object
	{
	}
}
