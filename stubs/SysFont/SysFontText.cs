// Stands in for SysFontText, the SysFont plugin's text component (as the game's modified copy has it: nine pivots,
// renderQueToUse, shaderToUse, UpdateNow). It keeps the text and its settings and draws nothing.
using UnityEngine;

public class SysFontText : MonoBehaviour
{
	public enum PivotAlignment { TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }

	public string Text = string.Empty;
	public string AppleFontName = string.Empty;
	public string AndroidFontName = string.Empty;
	public int FontSize = 0;
	public Color FontColor = Color.white;
	public int MaxWidthPixels = 2048;
	public SysFont.Alignment Alignment = SysFont.Alignment.Left;
	public PivotAlignment Pivot = PivotAlignment.MiddleCenter;
	public int renderQueToUse;
	public string shaderToUse;

	public void UpdateNow()
	{
	}
}
