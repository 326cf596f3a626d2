// Stands in for Unity's LineRenderer: keeps the line's points; nothing is drawn.
namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		public bool useWorldSpace = true;
		public Vector3[] positions = new Vector3[2];

		public void SetVertexCount(int count)
		{
			Vector3[] p = new Vector3[count];
			System.Array.Copy(positions, p, System.Math.Min(count, positions.Length));
			positions = p;
		}

		public void SetPosition(int index, Vector3 position)
		{
			positions[index] = position;
		}
	}
}
