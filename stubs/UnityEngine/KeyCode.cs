// Stands in for Unity's KeyCode (the keys that the game reads).
namespace UnityEngine
{
	public enum KeyCode
	{
		None, Escape, Alpha1, Alpha2, Alpha3, Keypad1, Keypad2, Keypad3, Keypad4, Keypad6, Keypad7, Keypad8, Keypad9, RightAlt, LeftAlt
	}
}
