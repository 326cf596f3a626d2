// Stands in for the phone's native bridge DeviceExtensions: system message boxes are logged to the
// console, and whether the device has a camera comes from HasCamera, which the host may set.
using System;

public static class DeviceExtensions
{
	public static bool HasCamera = true;

	public static void DisplaySystemMessage(string title, string message)
	{
		Console.WriteLine("[DeviceExtensions] " + title + ": " + message);
	}

	public static bool hasCamera()
	{
		return HasCamera;
	}
}
