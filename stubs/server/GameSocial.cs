// Stands in for the game server's social calls: linked social ids, friends (none until social/friends/add finds
// accounts linked with those ids), sidekick kreons sent between friends (a few sends a day) and visits to a friend's save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public partial class StandInServer
	{
		const int SendsPerDay = 5, XpPerSend = 10;

		static string Today()
		{
			return DateTime.UtcNow.ToString("yyyy-MM-dd");
		}

		int SendsRemaining(Account me)
		{
			return Math.Max(0, SendsPerDay - me.sent_on.Values.Count(d => d == Today()));
		}

		string AddSocialAccount(Account me, string platform, string id)
		{
			if (string.IsNullOrEmpty(platform) || string.IsNullOrEmpty(id))
				return Error("platform and id are required");
			foreach (Account other in AllAccounts().Where(a => a.id != me.id && a.social.Any(s => s[0] == platform && s[1] == id)))
			{
				other.social.RemoveAll(s => s[0] == platform && s[1] == id);
				Save(other);
			}
			if (!me.social.Any(s => s[0] == platform && s[1] == id))
				me.social.Add(new[] { platform, id });
			Save(me);
			return new JsonObject { ["platform"] = platform, ["id"] = id }.ToJsonString();
		}

		string AddFriends(Account me, string platform, string friendsJson)
		{
			JsonArray ids = string.IsNullOrEmpty(friendsJson) ? null : JsonNode.Parse(friendsJson) as JsonArray;
			if (string.IsNullOrEmpty(platform) || ids == null)
				return Error("platform and friends (a JSON array of ids) are required");
			HashSet<string> wanted = new HashSet<string>(ids.Where(n => n != null).Select(n => n.ToString()));
			List<int> found = new List<int>();
			foreach (Account other in AllAccounts().Where(a => a.id != me.id && a.social.Any(s => s[0] == platform && wanted.Contains(s[1]))))
			{
				found.Add(other.id);
				if (!me.friends.Contains(other.id)) me.friends.Add(other.id);
				if (!other.friends.Contains(me.id)) { other.friends.Add(me.id); Save(other); }
			}
			Save(me);
			return JsonSerializer.Serialize(found);
		}

		string FriendList(Account me)
		{
			JsonArray friends = new JsonArray();
			foreach (int id in me.friends)
			{
				Account f = FindAccount(id);
				if (f == null)
					continue;
				JsonNode config = null;
				try { config = JsonNode.Parse(JsonNode.Parse(ReadState(f, "Player.txt"))["data"].ToString())["config"]; }
				catch (Exception) { }
				string sent;
				friends.Add(new JsonObject { ["id"] = f.id, ["aid_requested"] = false,
					["last_login"] = DateTimeOffset.FromUnixTimeSeconds(f.last_login).UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ"),
					["display_name"] = f.username.Split('@')[0], ["level"] = config?["level"] != null ? (int)config["level"] : 1,
					["icon"] = config?["player_icon"]?.ToString() ?? "", ["sidekick_count"] = f.sidekicks,
					["sidekick_sent_today"] = me.sent_on.TryGetValue(id.ToString(), out sent) && sent == Today() });
			}
			return new JsonObject { ["sends_remaining"] = SendsRemaining(me), ["friends"] = friends }.ToJsonString();
		}

		string UnfriendAll(Account me)
		{
			foreach (int id in me.friends)
			{
				Account f = FindAccount(id);
				if (f != null && f.friends.Remove(me.id))
					Save(f);
			}
			me.friends.Clear();
			Save(me);
			return FriendList(me);
		}

		string SendKreon(Account me, string friend)
		{
			int id;
			string sent;
			Account f = int.TryParse(friend, out id) && me.friends.Contains(id) ? FindAccount(id) : null;
			if (f == null)
				return Error("not a friend: " + friend);
			if (me.sent_on.TryGetValue(friend, out sent) && sent == Today())
				return Error("a kreon was already sent to this friend today");
			if (SendsRemaining(me) <= 0)
				return Error("no sends left today");
			f.sidekicks++;
			Save(f);
			me.sent_on[friend] = Today();
			Save(me);
			return new JsonObject { ["friend_id"] = f.id, ["sends_remaining"] = SendsRemaining(me), ["sidekick_count"] = f.sidekicks,
				["friends"] = new JsonArray(me.sent_on.Where(kv => kv.Value == Today()).Select(kv => (JsonNode)int.Parse(kv.Key)).ToArray()),
				["xp_earned"] = XpPerSend }.ToJsonString();
		}

		string UseKreon(Account me)
		{
			if (me.sidekicks <= 0)
				return Error("no sidekicks left");
			me.sidekicks--;
			Save(me);
			return me.sidekicks.ToString();
		}

		string VisitFriend(Account me, string friend)
		{
			int id;
			Account f = int.TryParse(friend, out id) && me.friends.Contains(id) ? FindAccount(id) : null;
			return f == null ? Error("not a friend: " + friend) : ReadState(f, "Player.txt");
		}
	}
}
