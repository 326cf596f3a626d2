// Starts the game as a device would: Host <server port> <data folder> [seconds to run after the boot].
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
		Application.persistentDataPath = args.Length > 1 ? args[1] : "game-data";
		float seconds = args.Length > 2 ? float.Parse(args[2]) : 10f;
		// Unity's runtime reads and writes numbers in the invariant culture, whatever the phone's language.
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		FirstScene.Build("127.0.0.1:" + port);
		if (!EngineLoop.RunUntil(() => Bootloader.Instance.hasFinishedLoading, 1f / 30f, 120f))
		{
			Debug.LogError("The boot did not finish");
			return 1;
		}
		DateTime end = DateTime.Now.AddSeconds(seconds);
		EngineLoop.RunUntil(() => DateTime.Now > end, 1f / 30f, seconds + 1f);
		Application.Quit();
		return 0;
	}
}
