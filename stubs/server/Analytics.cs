// The analytics server's part of the stand-in: /api_sessions opens a session and hands out the client's settings;
// /general_metrics keeps the events it is sent, per session, in memory and in analytics.log in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public partial class StandInServer
	{
		public readonly Dictionary<string, List<string>> EventsBySession = new Dictionary<string, List<string>>();
		readonly Dictionary<string, int> sessionCountByDevice = new Dictionary<string, int>();

		string OpenAnalyticsSession(JsonObject request)
		{
			string apiKey = Text(request, "api_key");
			string device = Text(request, "device_ID");
			if (string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(device))
				return Error("api_key and device_ID are required");
			int count;
			sessionCountByDevice.TryGetValue(device, out count);
			sessionCountByDevice[device] = ++count;
			string session = Guid.NewGuid().ToString("N");
			EventsBySession[session] = new List<string>();
			Log("session " + session + " device " + device + " game_ver " + Text(request, "game_ver"));
			string config = "{\"send_events\":true,\"collect_events\":true,\"message_batch_size\":10,\"event_storage_limit\":100," +
				"\"wait_for_completion_timeout_ms\":2000,\"min_retry_time_s\":2.0,\"max_retry_time_s\":120.0,\"session_window_s\":300.0}";
			return "{\"wifi_config\":" + config + ",\"cell_config\":" + config + ",\"blacklist\":[],\"session_id\":\"" + session +
				"\",\"session_count\":" + count + "}";
		}

		string RecordAnalyticsEvents(JsonObject request)
		{
			string session = Text(request, "session_id");
			JsonArray events = request["events"] as JsonArray;
			if (string.IsNullOrEmpty(session) || events == null)
				return Error("session_id and events are required");
			List<string> kept;
			if (!EventsBySession.TryGetValue(session, out kept))
				EventsBySession[session] = kept = new List<string>();
			foreach (JsonNode e in events)
			{
				string name = Text(e.AsObject(), "event_name");
				kept.Add(name);
				Log("event " + session + " " + name + " " + Text(e.AsObject(), "params"));
			}
			return "{}";
		}

		void Log(string line)
		{
			File.AppendAllText(Path.Combine(DataFolder, "analytics.log"), DateTime.UtcNow.ToString("u") + " " + line + Environment.NewLine);
		}
	}
}
