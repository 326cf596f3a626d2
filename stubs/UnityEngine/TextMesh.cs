// Stands in for Unity's TextMesh, TextAnchor and TextAlignment: the text and its settings; nothing is drawn.
namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum TextAlignment { Left, Center, Right }

	public class TextMesh : Component
	{
		public string text = "";
		public Font font;
		public TextAnchor anchor = TextAnchor.UpperLeft;
		public TextAlignment alignment = TextAlignment.Left;
		public float characterSize = 1f;
	}
}
