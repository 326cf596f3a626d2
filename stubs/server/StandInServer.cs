// Stands in for the game's server and its analytics server: one HttpListener on 127.0.0.1 that answers the calls the
// game makes, keeping what it is sent in a data folder so that the next call (and a person) can read it back.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace ServerStandIn
{
	public partial class StandInServer
	{
		readonly HttpListener listener = new HttpListener();
		readonly object gate = new object();
		public readonly string DataFolder;
		public readonly int Port;

		public StandInServer(int port, string dataFolder)
		{
			Port = port;
			DataFolder = Path.GetFullPath(dataFolder);
			Directory.CreateDirectory(DataFolder);
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

		public void Start()
		{
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		// The calls being answered are answered first, as a server that shuts down does.
		public void Stop()
		{
			for (int i = 0; i < 200 && Volatile.Read(ref answering) > 0; i++) Thread.Sleep(10);
			listener.Stop();
		}

		int answering;

		void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				// A call whose caller is gone is dropped.
				Interlocked.Increment(ref answering);
				ThreadPool.QueueUserWorkItem(_ => { try { Answer(context); } catch (Exception) { } finally { Interlocked.Decrement(ref answering); } });
			}
		}

		void Answer(HttpListenerContext context)
		{
			string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
			string path = context.Request.Url.AbsolutePath.Trim('/');
			if (ServeAd(context, path))
				return;
			string answer;
			lock (gate)
			{
				try
				{
					answer = Route(context.Request.HttpMethod, path, context.Request, body);
				}
				catch (Exception e)
				{
					answer = Error(e.Message);
				}
			}
			Console.WriteLine(context.Request.HttpMethod + " /" + path + " -> " + (answer.Length > 200 ? answer.Substring(0, 200) + "..." : answer));
			byte[] bytes = Encoding.UTF8.GetBytes(answer);
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		string Route(string method, string path, HttpListenerRequest request, string body)
		{
			if (path == "api_sessions" && method == "POST")
				return OpenAnalyticsSession(JsonNode.Parse(body).AsObject());
			if (path == "general_metrics" && method == "POST")
				return RecordAnalyticsEvents(JsonNode.Parse(body).AsObject());
			return RouteGame(method, path, request, body);
		}

		partial void RouteGamePartial(string method, string path, HttpListenerRequest request, string body, ref string answer);

		string RouteGame(string method, string path, HttpListenerRequest request, string body)
		{
			string answer = null;
			RouteGamePartial(method, path, request, body, ref answer);
			return answer ?? Error("no such call: " + method + " /" + path);
		}

		static string Error(string message)
		{
			return new JsonObject { ["error"] = message }.ToJsonString();
		}

		static string Text(JsonObject o, string key)
		{
			JsonNode n;
			return o.TryGetPropertyValue(key, out n) && n != null ? n.ToString() : null;
		}
	}
}
