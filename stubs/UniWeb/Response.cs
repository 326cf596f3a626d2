// Stands in for UniWeb's HTTP.Response: the headers of a received response and its content length.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace HTTP
{
	public class Response
	{
		public int contentLength;
		private Dictionary<string, string> headers = new Dictionary<string, string>();

		public Response(HttpResponseMessage message)
		{
			foreach (KeyValuePair<string, IEnumerable<string>> header in message.Headers.Concat(message.Content.Headers))
			{
				headers[header.Key] = string.Join(", ", header.Value);
			}
			contentLength = (int)(message.Content.Headers.ContentLength ?? 0);
		}

		public List<string> AvailableHeaders()
		{
			return headers.Keys.ToList();
		}

		public string GetHeader(string name)
		{
			string value;
			return headers.TryGetValue(name, out value) ? value : string.Empty;
		}
	}
}
