// Stands in for UniWeb's HTTP.Request (as the game's copy has it), which ResourceManager downloads asset bundles and
// checks their ETags with. Real HTTP through HttpClient, on a thread of its own as UniWeb did: response is set once
// the headers are in, the body goes to the progress callback as it arrives, IsDone is set when the request ends
// (after the last callback), and a failure sets exception and calls onFail. Setting stop ends the download. The ETag
// of each completed GET is kept for GetEtag.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace HTTP
{
	public class Request
	{
		private static HttpClient client = new HttpClient();
		private static Dictionary<string, string> etags = new Dictionary<string, string>();

		public Uri uri;
		public volatile bool stop;
		private string method;
		private bool useCache;

		private volatile Response _response;
		private volatile Exception _exception;
		private volatile bool _isDone;
		private float _progress;

		public Response response { get { return _response; } }
		public Exception exception { get { return _exception; } }
		public bool IsDone { get { return _isDone; } }
		public float Progress { get { return Volatile.Read(ref _progress); } }

		public Request(string method, string uri, bool useCache)
		{
			this.method = method;
			this.uri = new Uri(uri);
			this.useCache = useCache;
		}

		public static string GetEtag(string url)
		{
			lock (etags)
			{
				string etag;
				return etags.TryGetValue(url, out etag) ? etag : string.Empty;
			}
		}

		public void Send(Action<byte[], int> progress, Action onFail)
		{
			Thread thread = new Thread(() => Run(progress, onFail));
			thread.IsBackground = true;
			thread.Start();
		}

		private void Run(Action<byte[], int> progress, Action onFail)
		{
			try
			{
				using (HttpResponseMessage message = client.Send(new HttpRequestMessage(new HttpMethod(method), uri), HttpCompletionOption.ResponseHeadersRead))
				{
					Response received = new Response(message);
					_response = received;
					long total = 0;
					byte[] buffer = new byte[16384];
					using (Stream body = message.Content.ReadAsStream())
					{
						int length;
						while (!stop && (length = body.Read(buffer, 0, buffer.Length)) > 0)
						{
							total += length;
							if (progress != null)
							{
								progress(buffer, length);
							}
							Volatile.Write(ref _progress, received.contentLength > 0 ? (float)total / received.contentLength : 0f);
						}
					}
					if (!stop)
					{
						Volatile.Write(ref _progress, 1f);
						if (useCache && method == "GET" && message.IsSuccessStatusCode && received.AvailableHeaders().Contains("ETag"))
						{
							lock (etags)
							{
								etags[uri.AbsoluteUri] = received.GetHeader("ETag");
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				_exception = e;
				if (onFail != null)
				{
					onFail();
				}
			}
			finally
			{
				_isDone = true;
			}
		}
	}
}
