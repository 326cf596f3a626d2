using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using LitJson;
using ServerStandIn;
using UnityEngine;
using Xunit;

public class ServerDataTests
{
	[Fact]
	public void SignInThenDefinitionsFillTheTablesFromTheServerAndThenFromTheCache()
	{
		using (Device first = new Device().Boot())
		{
			AssertTablesAsServed(first.Server.DefinitionsFolder);
			// The first boot stores the server's definition response verbatim in this file.
			string cache = Path.Combine(Application.persistentDataPath, "downloadedResponse");
			Assert.Equal(first.Server.DefinitionResponseJson(), File.ReadAllText(cache));

			// Signed in again elsewhere, the token the game holds is no longer valid: an error answer, the failure callback.
			SignIn(first.Server, AccountManager.Instance.Username);
			string failure = null;
			WebRequestManager.Instance.GetModificationRequests(changes => failure = "answered", error => failure = error);
			Assert.True(first.RunUntil(() => failure != null));
			Assert.Equal("auth_token is not valid", failure);

			using (Device second = new Device(first.Server))
			{
				// The same expression now gives a path in the second device's folder, since
				// copying onto the first path would throw.
				string cached = Path.Combine(Application.persistentDataPath, "downloadedResponse");
				File.Copy(cache, cached);
				// A fixed old write time lets the later check tell whether the game rewrote the
				// cache.
				DateTime written = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				File.SetLastWriteTimeUtc(cached, written);
				second.Boot();
				// The hash matched: the server answered null and the game read its cache instead of writing a new one.
				Assert.Equal(written, File.GetLastWriteTimeUtc(cached));
				AssertTablesAsServed(second.Server.DefinitionsFolder);
			}
		}
	}

	[Fact]
	public void ModificationsQueuedOnTheServerReachTheGameAtBoot()
	{
		using (Device device = new Device())
		{
			// Queue returns the path of the server-side queue file; serving the modifications
			// removes it, as checked below.
			string queue = device.Queue("[{\"name\":\"COINS\",\"value\":500,\"operation\":\"ADD\"}]");
			device.Boot();
			// The ADD adds 500 to the starting coins, so a start of 100 is expected to become 600.
			int coins = GameDataManager.Instance.integerConstants["STARTING_COINS"] + 500;
			Assert.True(device.RunUntil(() => AccountManager.Instance.Coins == coins));
			Assert.False(File.Exists(queue));

			File.WriteAllText(queue, "[{\"name\":\"MISSION\",\"value\":3,\"operation\":\"SET\"}]");
			using (Device again = new Device(device.Server).Boot())
			{
				Dictionary<string, MissionData> missions = GameDataManager.Instance.missions;
				string second = missions[GameDataManager.Instance.stringConstants["INITIAL_MISSION"]].nextMission;
				// The SET is expected to complete the mission after the initial one, so the
				// current story mission becomes the one after that.
				Assert.True(again.RunUntil(() => MissionManager.Instance.getCurrentStoryMissionID() == missions[second].nextMission));
				Assert.True(MissionManager.Instance.hasCompletedMission(second));
				Assert.False(File.Exists(queue));
			}
		}
	}

	[Fact]
	public void TheStatePostedIsWhatAFreshDeviceLoads()
	{
		using (Device first = new Device().Boot())
		{
			AccountManager.Instance.UpdateCoins(321);
			AccountManager.Instance.UpdateBricks(7);
			PlayerStateManager.PersistantData mine = PlayerStateManager.Instance.Data;
			// SavedState is the path where the server writes the posted save.
			string saved = first.SavedState;
			first.Quit();
			// Quit posts without waiting, so this polls; SavedCoins gives -1 until the file is
			// complete and parses.
			Assert.True(first.RunUntil(() => SavedCoins(saved) == mine.config.coins));

			// The same phone with its folder lost: a fresh folder on the same server.
			using (Device second = new Device(first.Server).Boot())
			{
				PlayerStateManager.PersistantData loaded = PlayerStateManager.Instance.Data;
				Assert.Equal(mine.config.coins, loaded.config.coins);
				Assert.Equal(mine.config.bricks, loaded.config.bricks);
				Assert.Equal(mine.config.level, loaded.config.level);
				Assert.Equal(mine.unlocked_items.kreons, loaded.unlocked_items.kreons);
				Assert.Equal(mine.in_progress_missions.Keys, loaded.in_progress_missions.Keys);
			}
		}
	}

	static void AssertTablesAsServed(string folder)
	{
		GameDataManager data = GameDataManager.Instance;
		List<Dictionary<string, string>> districts = Rows(folder, "Districts"), kreons = Rows(folder, "Kreons"), missions = Rows(folder, "Missions");
		Assert.Equal(districts.Select(r => r["id"]).OrderBy(x => x), data.districts.Keys.OrderBy(x => x));
		// Empty CSV cells read as "" while the tables hold null, hence the ?? "".
		Assert.All(districts, r => Assert.Equal(r["unlockMission"], data.districts[r["id"]].unlockMission ?? ""));
		Assert.Equal(kreons.Select(r => r["id"]).OrderBy(x => x), data.kreons.Keys.OrderBy(x => x));
		Assert.All(kreons, r => Assert.Equal(r["primaryWeapon"], data.kreons[r["id"]].primaryWeapon));
		Assert.Equal(missions.Select(r => r["id"]).OrderBy(x => x), data.missions.Keys.OrderBy(x => x));
		Assert.All(missions, r => Assert.Equal(r["nextMission"], data.missions[r["id"]].nextMission ?? ""));
	}

	// One table's rows as column -> cell (these tables have no quoted cells).
	static List<Dictionary<string, string>> Rows(string folder, string table)
	{
		// Blank lines are dropped; the first line is the header, and rows shorter than it get ""
		// for the missing columns.
		string[] lines = File.ReadAllLines(Path.Combine(folder, table + ".csv")).Where(l => l.Length > 0).ToArray();
		string[] head = lines[0].Split(',');
		return lines.Skip(1).Select(l => l.Split(',')).Select(c => head.Select((h, i) => new { h, v = i < c.Length ? c[i] : "" })
			.ToDictionary(x => x.h, x => x.v)).ToList();
	}

	// Another sign-in to the account, as a second client would make: creates it if new and replaces its token.
	public static void SignIn(StandInServer server, string user)
	{
		using (HttpClient client = new HttpClient())
		{
			FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> { { "username", user }, { "password", user } });
			// The sign-in blocks on Result and only checks that the reply contains a token.
			Assert.Contains("auth_token", client.PostAsync(server.Url + "sign_in", form).Result.Content.ReadAsStringAsync().Result);
		}
	}

	static int SavedCoins(string file)
	{
		try
		{
			// The save's "data" field is a string that itself holds the state JSON, so it is
			// parsed twice.
			return JsonMapper.ToObject<PlayerStateManager.PersistantData>((string)JsonNode.Parse(File.ReadAllText(file))["data"]).config.coins;
		}
		catch (Exception)
		{
			return -1;
		}
	}
}
