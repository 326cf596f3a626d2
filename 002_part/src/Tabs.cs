/// <summary>
/// Pairs a toggle button with a tab name; marked Serializable so Unity can store it.
/// </summary>
[System.Serializable]
public class Tabs
{
	public GUIToggleButton button;
	public string name;
}
