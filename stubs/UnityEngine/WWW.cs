// Stands in for Unity's WWW: real HTTP GET/POST (and file:// reads) through one static HttpClient, asynchronous.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		internal static int pending;
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		volatile bool done;
		byte[] m_bytes = new byte[0];
		string m_error;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		WWW(string url, byte[] postData, Dictionary<string, string> requestHeaders)
		{
			this.url = url;
			Interlocked.Increment(ref pending);
			Task.Run(() => Fetch(postData, requestHeaders));
		}

		async Task Fetch(byte[] postData, Dictionary<string, string> requestHeaders)
		{
			try
			{
				Uri uri = new Uri(url);
				if (uri.IsFile) { m_bytes = File.ReadAllBytes(uri.LocalPath); return; }
				HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
				if (postData != null)
				{
					req.Content = new ByteArrayContent(postData);
					req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/x-www-form-urlencoded");
				}
				if (requestHeaders != null)
					foreach (KeyValuePair<string, string> h in requestHeaders)
					{
						if (req.Content != null && h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
						else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				using (HttpResponseMessage resp = await client.SendAsync(req, cancel.Token).ConfigureAwait(false))
				{
					m_bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					headers["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
					foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Content.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					if (!resp.IsSuccessStatusCode) m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (Exception e) { m_error = e.Message; }
			finally
			{
				done = true;
				Interlocked.Decrement(ref pending);
			}
		}

		public string url { get; private set; }
		public bool isDone { get { return done; } }
		/// <summary>
		/// Jumps from 0 to 1 on completion, where Unity's WWW reports download progress in between.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public string error { get { return done ? m_error : null; } }
		public byte[] bytes { get { return done ? m_bytes : new byte[0]; } }
		public string text
		{
			get
			{
				byte[] b = bytes;
				int bom = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, bom, b.Length - bom);
			}
		}
		public Dictionary<string, string> responseHeaders { get { return done ? headers : new Dictionary<string, string>(); } }
		/// <summary>
		/// Gives an empty bundle named after the url's file, never loaded from the bytes as Unity's
		/// is.
		/// </summary>
		public AssetBundle assetBundle { get { return done && m_error == null ? new AssetBundle { name = Path.GetFileName(url) } : null; } }

		public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }

		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }

		public void Dispose() { if (!done) cancel.Cancel(); }
	}
}
