// Stands in for the game server's API that WebRequestManager calls: routing, sign-in and tokens, time, me, saved state
// files, the operator's modification queue and push-notification devices. Accounts live in <data>/accounts/<id>/.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public class Account
	{
		public int id;
		public string username, password, token;
		public long created, last_login;
		public int sidekicks = 3;
		public List<int> friends = new List<int>();
		public Dictionary<string, string> sent_on = new Dictionary<string, string>();
		public List<string[]> devices = new List<string[]>();
		public List<string[]> social = new List<string[]>();
	}

	public partial class StandInServer
	{
		static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

		partial void RouteGamePartial(string method, string path, HttpListenerRequest request, string body, ref string answer)
		{
			NameValueCollection p = method == "POST" ? ReadForm(request, body) : request.QueryString;
			string[] parts = path.Split('/');
			if (method == "POST" && path == "sign_in") { answer = SignIn(p["username"], p["password"]); return; }
			if (method == "GET" && path == "time") { answer = Now().ToString(); return; }
			string token = p["auth_token"];
			Account me = string.IsNullOrEmpty(token) ? null : AllAccounts().FirstOrDefault(a => a.token == token);
			if (method == "GET" && path == "definitions" && string.IsNullOrEmpty(token)) { answer = Definitions(p["hash"]); return; }
			if (me == null) { answer = Error(string.IsNullOrEmpty(token) ? "auth_token is required" : "auth_token is not valid"); return; }
			string route = path;
			if (parts[0] == "state" && parts.Length == 2)
				route = "state/*";
			else if (parts[0] == "state" && parts.Length == 3 && parts[1] == "friend")
				route = "state/friend/*";
			else if (parts[0] == "devices" && parts.Length == 3)
				route = "devices/*/" + parts[2];
			switch (method + " " + route)
			{
				case "GET definitions": answer = Definitions(p["hash"]); break;
				case "GET me": answer = JsonSerializer.Serialize(new { me.id, me.username, me.created, me.last_login, friends = me.friends.Count }); break;
				case "GET state/*": answer = ReadState(me, parts[1]); break;
				case "POST state/*": answer = WriteState(me, parts[1], p["timestamp"], p["data"], p["force"]); break;
				case "GET modifications": answer = TakeModifications(me); break;
				case "POST devices/*/add": case "POST devices/*/remove": answer = Device(me, parts[1], p["device_id"], parts[2] == "add"); break;
				case "GET state/friend/*": answer = VisitFriend(me, parts[2]); break;
				case "GET social/friends": case "POST social/friend_all": answer = FriendList(me); break;
				case "POST social/unfriend_all": answer = UnfriendAll(me); break;
				case "POST social/accounts/add": answer = AddSocialAccount(me, p["platform"], p["id"]); break;
				case "POST social/friends/add": answer = AddFriends(me, p["platform"], p["friends"]); break;
				case "POST social/kreons/send": answer = SendKreon(me, p["friend"]); break;
				case "GET social/kreons": answer = me.sidekicks.ToString(); break;
				case "POST social/kreons/use": answer = UseKreon(me); break;
				case "GET purchases": answer = PurchaseItems(p["platform"]); break;
				case "POST purchases": answer = Redeem(me, p["orderId"], p["product_id"], p["purchaseTime"], p["platform"]); break;
				case "POST purchases/redeem": answer = RedeemPaid(me); break;
			}
		}

		// The folder of the account signed in with this username, or null; a test can put modifications.json there.
		public string AccountFolder(string username)
		{
			lock (gate)
			{
				Account a = AllAccounts().FirstOrDefault(x => x.username == username);
				return a == null ? null : AccountDir(a.id);
			}
		}

		string SignIn(string username, string password)
		{
			if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
				return Error("username and password are required");
			List<Account> all = AllAccounts();
			Account a = all.FirstOrDefault(x => x.username == username);
			if (a == null)
				a = new Account { id = all.Count == 0 ? 1 : all.Max(x => x.id) + 1, username = username, password = password, created = Now() };
			else if (a.password != password)
				return Error("wrong password");
			a.token = Guid.NewGuid().ToString("N");
			a.last_login = Now();
			Save(a);
			return JsonSerializer.Serialize(new { auth_token = a.token, id = a.id });
		}

		string ReadState(Account me, string file)
		{
			string path = StateFile(me.id, file);
			return path != null && File.Exists(path) ? File.ReadAllText(path) : "{\"timestamp\":0,\"data\":null}";
		}

		string WriteState(Account me, string file, string timestamp, string data, string force)
		{
			string path = StateFile(me.id, file);
			long stamp;
			if (path == null || data == null || !long.TryParse(timestamp, out stamp))
				return Error("a file name, timestamp and data are required");
			uint time = (uint)stamp;
			if (!string.Equals(force, "true", StringComparison.OrdinalIgnoreCase) && File.Exists(path)
				&& (uint)JsonNode.Parse(File.ReadAllText(path))["timestamp"] > time)
				return Error("the saved copy is newer");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, new JsonObject { ["timestamp"] = time, ["data"] = data }.ToJsonString());
			return new JsonObject { ["timestamp"] = time }.ToJsonString();
		}

		// <data>/accounts/<id>/modifications.json: the operator's queue for that account, sent and then deleted by GET
		// modifications. A JSON array of {"name": MODIFY_VALUE_TYPE, "value": number|true|false|"text", "operation": MODIFY_TYPE},
		// e.g. [{"name":"COINS","value":500,"operation":"ADD"},{"name":"SKIP_FTUE","value":true,"operation":"RESET"}].
		string TakeModifications(Account me)
		{
			string path = Path.Combine(AccountDir(me.id), "modifications.json");
			if (!File.Exists(path))
				return "[]";
			JsonArray queued = JsonNode.Parse(File.ReadAllText(path)) as JsonArray;
			File.Delete(path);
			JsonArray sent = new JsonArray();
			foreach (JsonNode n in queued ?? new JsonArray())
			{
				JsonObject o = n as JsonObject;
				if (o != null && o["name"] is JsonValue && o["operation"] is JsonValue && o["value"] != null)
					sent.Add(new JsonObject { ["name"] = o["name"].ToString(), ["value"] = o["value"].DeepClone(), ["operation"] = o["operation"].ToString() });
				else
					Console.WriteLine("modification skipped for account " + me.id + ": " + (n == null ? "null" : n.ToJsonString()));
			}
			return sent.ToJsonString();
		}

		string Device(Account me, string platform, string deviceId, bool add)
		{
			if (string.IsNullOrEmpty(platform) || string.IsNullOrEmpty(deviceId))
				return Error("platform and device_id are required");
			me.devices.RemoveAll(d => d[0] == platform && d[1] == deviceId);
			if (add)
				me.devices.Add(new[] { platform, deviceId });
			Save(me);
			return JsonSerializer.Serialize(new { devices = me.devices.Select(d => new { platform = d[0], device_id = d[1] }) });
		}

		static NameValueCollection ReadForm(HttpListenerRequest request, string body)
		{
			NameValueCollection form = new NameValueCollection(request.QueryString);
			string type = request.ContentType ?? "";
			int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && b >= 0)
			{
				string boundary = "--" + type.Substring(b + 9).Split(';')[0].Trim('"');
				foreach (string part in body.Split(boundary))
				{
					int headEnd = part.IndexOf("\r\n\r\n");
					int nameAt = part.IndexOf("name=\"");
					if (headEnd < 0 || nameAt < 0 || nameAt > headEnd)
						continue;
					string name = part.Substring(nameAt + 6, part.IndexOf('"', nameAt + 6) - nameAt - 6);
					string value = part.Substring(headEnd + 4);
					form[name] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
				}
			}
			else
			{
				foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
				{
					int eq = pair.IndexOf('=');
					form[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
				}
			}
			return form;
		}

		string AccountDir(int id)
		{
			return Path.Combine(DataFolder, "accounts", id.ToString());
		}

		string StateFile(int id, string file)
		{
			if (string.IsNullOrEmpty(file) || file.StartsWith(".") || file.Any(c => !char.IsLetterOrDigit(c) && c != '.' && c != '_' && c != '-'))
				return null;
			return Path.Combine(AccountDir(id), "state", file + ".json");
		}

		List<Account> AllAccounts()
		{
			string root = Path.Combine(DataFolder, "accounts");
			if (!Directory.Exists(root))
				return new List<Account>();
			return Directory.GetDirectories(root).Select(d => Path.Combine(d, "account.json")).Where(File.Exists)
				.Select(f => JsonSerializer.Deserialize<Account>(File.ReadAllText(f), jsonOptions)).ToList();
		}

		Account FindAccount(int id)
		{
			string path = Path.Combine(AccountDir(id), "account.json");
			return File.Exists(path) ? JsonSerializer.Deserialize<Account>(File.ReadAllText(path), jsonOptions) : null;
		}

		void Save(Account a)
		{
			Directory.CreateDirectory(AccountDir(a.id));
			File.WriteAllText(Path.Combine(AccountDir(a.id), "account.json"), JsonSerializer.Serialize(a, jsonOptions));
		}

		// The server's clock: this machine's, moved on by Advance.
		long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + (long)advanced;
		}

		double advanced;

		// A test's device runs its frames faster than time passes: the server's clock moves on with them.
		public void Advance(double seconds)
		{
			lock (gate) advanced += seconds;
		}
	}
}
