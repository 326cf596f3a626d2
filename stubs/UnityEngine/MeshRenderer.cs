// Stands in for Unity's MeshRenderer: a Renderer with nothing more.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
