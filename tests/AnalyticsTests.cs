/*
 * Drives the analytics client, AGAPHelper, against a StandInServer on a loopback port. A session's
 * start event, a custom event and its stop event reach the server in order as one session. Events
 * queued while nothing listens on the port are later delivered ahead of the next session's own
 * events. A batch sent after the server stops leaves LastError at UNREACHABLE, and a malformed
 * device id gives BAD_UID from the constructor onward.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AGAP;
using ServerStandIn;
using Xunit;

// The folders stay: the analytics client writes its event log there again when the process exits.
public class AnalyticsTests
{
	/// <summary>
	/// xunit builds a new instance per test, so each test gets its own folder, named from a
	/// 32-digit hyphenless Guid.
	/// </summary>
	readonly string folder = Path.Combine(Path.GetTempPath(), "agap-" + Guid.NewGuid().ToString("N"));

	public AnalyticsTests()
	{
		Directory.CreateDirectory(folder);
	}

	// The platform details as UnityAgapPlugin.GetSystemInfo gathers them on a device.
	Dictionary<string, string> DeviceInfo()
	{
		return new Dictionary<string, string> {
			{ "os", "Android OS 4.4" }, { "memorySize", "2048" }, { "graphicsdevicename", "Adreno" },
			{ "processorcount", "4" }, { "processortype", "ARMv7" }, { "devicetype", "Handheld" },
			{ "deviceUID", "0123456789abcdef0123456789abcdef" }, { "applicationDataRoot", folder }, { "platform", "Android" } };
	}

	AGAPHelper Session(int port)
	{
		return new AGAPHelper("http://127.0.0.1:" + port + "/", "test-key", "1.0", DeviceInfo(), () => true);
	}

	[Fact]
	public void SessionAndItsEventsReachTheServer()
	{
		StandInServer server = new StandInServer(Device.FreePort(), Path.Combine(folder, "server"));
		server.Start();
		try
		{
			AGAPHelper agap = Session(server.Port);
			Assert.Equal(Error.OK, agap.StartSession());
			agap.SendGeneralEvent("game_start", null, new Dictionary<string, object> { { "coins", 100 } });
			agap.StopSession();

			// Single() demands that the server recorded exactly one session.
			Assert.Equal(new[] { "app_start", "game_start", "app_stop" }, server.EventsBySession.Values.Single());
			Assert.Contains("game_start", File.ReadAllText(Path.Combine(server.DataFolder, "analytics.log")));
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void EventsKeptWhileTheServerIsUnreachableAreSentLater()
	{
		// The port is free but nothing listens on it yet, so every send of this first session
		// fails.
		int port = Device.FreePort();
		AGAPHelper offline = Session(port);
		offline.StartSession();
		offline.SendGeneralEvent("level_gained");
		offline.StopSession();
		Assert.Equal(Error.UNREACHABLE, offline.LastError);

		StandInServer server = new StandInServer(port, Path.Combine(folder, "server"));
		server.Start();
		try
		{
			// A fresh client on the same port and device info; the assert expects the offline
			// session's three events before its own two.
			AGAPHelper online = Session(port);
			online.StartSession();
			online.StopSession();
			Assert.Equal(new[] { "app_start", "level_gained", "app_stop", "app_start", "app_stop" },
				server.EventsBySession.Values.SelectMany(e => e).ToArray());
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void ABatchSentOnceTheServerHasStoppedEndsUnreachable()
	{
		StandInServer server = new StandInServer(Device.FreePort(), Path.Combine(folder, "server"));
		server.Start();
		AGAPHelper agap = Session(server.Port);
		agap.StartSession();
		// The tenth event queued fills a batch and starts a send, which signs the session in.
		for (int i = 0; i < 9; i++) agap.SendGeneralEvent("level_gained");
		agap.WaitForCompletion();
		server.Stop();
		// Ten more events fill a second batch, whose send meets the stopped server.
		for (int i = 0; i < 10; i++) agap.SendGeneralEvent("level_gained");
		agap.WaitForCompletion();
		Assert.Equal(Error.UNREACHABLE, agap.LastError);
	}

	[Fact]
	public void AnInvalidDeviceIdStartsNoSession()
	{
		Dictionary<string, string> info = DeviceInfo();
		info["deviceUID"] = "not-an-id";
		// The constructor already rejects the id, and StartSession returns that same error.
		AGAPHelper agap = new AGAPHelper("http://127.0.0.1:1/", "test-key", "1.0", info, null);
		Assert.Equal(Error.BAD_UID, agap.LastError);
		Assert.Equal(Error.BAD_UID, agap.StartSession());
	}
}
