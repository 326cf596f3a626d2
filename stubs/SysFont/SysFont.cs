// Stands in for SysFont, the plugin that draws text in the phone's system fonts: here only its Alignment values.
public static class SysFont
{
	public enum Alignment { Left, Center, Right }
}
