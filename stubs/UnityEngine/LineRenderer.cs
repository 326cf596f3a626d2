// Stands in for Unity's LineRenderer: keeps the line's points; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		public bool useWorldSpace = true;
		public List<Vector3> positions = new List<Vector3>();

		public void SetPosition(int index, Vector3 position)
		{
			while (positions.Count <= index) positions.Add(Vector3.zero);
			positions[index] = position;
		}
	}
}
