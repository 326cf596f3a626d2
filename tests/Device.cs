using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using ServerStandIn;
using UnityEngine;

// A player's device: the server stand-in on 127.0.0.1 and the game started from its first scene, as the host starts it.
public sealed class Device : IDisposable
{
	public readonly string Folder = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));
	public readonly StandInServer Server;

	public Device() : this(null, null) { }

	// With a server, this device joins it (a second device, or the same one started again).
	public Device(StandInServer server) : this(server, null) { }

	// The same device started again: its server and its folder (saved files, PlayerPrefs).
	public Device(Device before) : this(before.Server, before.Folder) { }

	Device(StandInServer server, string folder)
	{
		if (folder != null) Folder = folder;
		EngineLoop.Reset();
		// A device is a process of its own: the one static flag of the game that a call in flight leaves set starts clear.
		typeof(WebRequestManager).GetField("getServerTime_RequestInProgress", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		Server = server ?? new StandInServer(FreePort(), Path.Combine(Folder, "server"));
		if (server == null) Server.Start();
		Application.persistentDataPath = Path.Combine(Folder, "device");
		Application.systemLanguage = SystemLanguage.English;
		Directory.CreateDirectory(Application.persistentDataPath);
	}

	public Device Boot()
	{
		FirstScene.Build("127.0.0.1:" + Server.Port);
		if (!RunUntil(() => Bootloader.Instance.hasFinishedLoading, 60f))
			throw new TimeoutException("The boot did not finish");
		return this;
	}

	public void Run(float seconds)
	{
		for (float t = 0; t < seconds; t += 1f / 30f) Frame();
	}

	// seconds: the wall-clock time it may take, a guard against a wait that never ends; a loaded machine runs the frames
	// slower.
	public bool RunUntil(Func<bool> condition, float seconds = 60f)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!condition())
		{
			if (clock.Elapsed.TotalSeconds >= seconds) return false;
			Frame();
		}
		return true;
	}

	// The frames run faster than time passes: the calls made in a frame are answered before the next, and the server's
	// clock moves on with the frames.
	void Frame()
	{
		EngineLoop.Step(1f / 30f);
		Server.Advance(1f / 30f);
		for (int i = 0; i < 2000 && EngineLoop.RequestsPending; i++) Thread.Sleep(1);
	}

	// Closing the game ends the analytics session, which sends what it holds.
	public void Quit()
	{
		Application.Quit();
	}

	// The operator's changes to this device's account, queued on the server (README) for the game to take at its next
	// start; the account is made first if this device never signed in. Gives the queue's file.
	public string Queue(string changes)
	{
		string user = SystemInfo.deviceUniqueIdentifier + "@guest";
		if (Server.AccountFolder(user) == null) ServerDataTests.SignIn(Server, user);
		string queue = Path.Combine(Server.AccountFolder(user), "modifications.json");
		File.WriteAllText(queue, changes);
		return queue;
	}

	// The save that the game uploaded for the account signed in now, as the server keeps it.
	public string SavedState { get { return Path.Combine(Server.AccountFolder(AccountManager.Instance.Username), "state", "Player.txt.json"); } }

	// The operator's reset that moves a player past the first-time tutorial.
	public const string SkipTutorial = "[{\"name\":\"SKIP_FTUE\",\"value\":true,\"operation\":\"RESET\"}]";

	public string[] AnalyticsEvents()
	{
		return Server.EventsBySession.Values.SelectMany(e => e).ToArray();
	}

	// The game is closed, which ends its analytics session, and its calls in flight are answered before its server
	// stops (the game's statics outlive a device here, as they don't on a phone). The folder stays: the analytics
	// client writes its event log there again when the process exits.
	public void Dispose()
	{
		if (!EngineLoop.QuitRequested) Quit();
		RunUntil(() => !EngineLoop.RequestsPending, 5f);
		EngineLoop.Reset();
		Server.Stop();
	}

	// The server serves a copy of the tables, each file's text as edit gives it from the file's name and text.
	public static void ServeTables(StandInServer server, Func<string, string, string> edit)
	{
		string tables = Path.Combine(server.DataFolder, "definitions");
		Directory.CreateDirectory(tables);
		foreach (string file in Directory.GetFiles(server.DefinitionsFolder))
			File.WriteAllText(Path.Combine(tables, Path.GetFileName(file)), edit(Path.GetFileName(file), File.ReadAllText(file)));
		server.DefinitionsFolder = tables;
	}

	public static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}
}
