/*
 * Sends JSON to paths under BASE_URL and reads the replies. PostEventRaw is fully synchronous and
 * returns the reply body. PostEventRawAsync uses the Begin/End request calls, but its caller waits
 * on the static allDone event until a callback sets it, then reads the static success code. That
 * code is OK when the reply has an empty "error" member, AUTHENTICATION_FAILED when the member has
 * text, and UNREACHABLE on a WebException. DeleteSession sends a DELETE and discards the reply.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;
using LitJson;


namespace AGAP
{
    /// <summary>
    /// Handles all interaction with the AGAP server
    /// </summary>
    internal class Server
    {
        /// <summary>
        /// Carries the request and its body into WriteCallback, because the body can be written
        /// only once the request stream has been obtained.
        /// </summary>
        private class PostSyncState
        {
            public PostSyncState(HttpWebRequest r, string j)
            {
                request = r;
                json = j;
            }
            
            public HttpWebRequest request { get; private set; }
            public string json { get; private set; }
        }
        
        internal static string BASE_URL = "http://203.0.113.10/";
        internal static string DEBUG_LAST_TRANSMISSION_STRING;

        /// <summary>
        /// In milliseconds; applied by GetWebRequest, so DELETE requests keep the default timeout.
        /// </summary>
        public static int BASE_TIMEOUT = 20000;
        
        
        public Server()
        {
        }

        /// <summary>
        /// Shared by all async posts: set by WriteCallback on failure or by ReadCallback, and
        /// waited on and reset by PostEventRawAsync.
        /// </summary>
        private static ManualResetEvent allDone = new ManualResetEvent(false);
        private static Error success = Error.OK;

        /// <summary>
        /// Any exception from the synchronous request reaches the caller, since PostEventRaw
        /// catches nothing.
        /// </summary>
        public static string PostEvent(string pageuri, object data)
        {
            string json = JsonMapper.ToJson(data);
            return PostEventRaw(pageuri, json);  
        }

        public static Error PostEventAsync(string pageuri, object data)
        {
            string json = JsonMapper.ToJson(data);
            return PostEventRawAsync(pageuri, json);  
        }

        /// <summary>
        /// A null or empty id sends nothing.
        /// </summary>
        public static void DeleteSession(string session_id)
        {
            if (string.IsNullOrEmpty(session_id))
                return;

            string page = string.Format("/api_sessions/{0}", session_id);
            DeleteEventRaw(page);
        }

        private class AGAPResponse
        {
            public string error;
        }

        /// <summary>
        /// Writes the body as ASCII bytes, then asks for the response with ReadCallback as its
        /// handler. On a WebException ReadCallback will never run, so this method sets UNREACHABLE
        /// and releases the waiting caller itself.
        /// </summary>
        private static void WriteCallback(IAsyncResult result)
        {
            AGAPHelper.Log("Writing AGAP messagse to server");
            PostSyncState state = (PostSyncState)result.AsyncState;
            HttpWebRequest req = state.request;
            string json = state.json;

            try
            {
                using (Stream stream = req.EndGetRequestStream(result))
                {
                    stream.Write(Encoding.ASCII.GetBytes(json), 0, json.Length);
                }
                        
                AGAPHelper.Log("Data written, waiting for response");
                req.BeginGetResponse(ReadCallback, req);
            }
            catch(WebException)
            {
                AGAPHelper.LogError("Transmission failed, unable to reach host");
                success = Error.UNREACHABLE;
                allDone.Set();
            }
        }

        /// <summary>
        /// Any non-empty error text becomes AUTHENTICATION_FAILED, whatever the message says.
        /// </summary>
        private static void HandleResponse(AGAPResponse r)
        {
            AGAPHelper.Log("Response is : " + r.error);
            if(string.IsNullOrEmpty(r.error))
            {
                success = Error.OK;
            }
            else
            {
                success = Error.AUTHENTICATION_FAILED;
            }
        }

        /// <summary>
        /// The finally block releases the waiting caller in every case, including after a failed
        /// read.
        /// </summary>
        private static void ReadCallback(IAsyncResult result)
        {
            AGAPHelper.Log("Reading AGAP messagse from server");
            HttpWebRequest req = (HttpWebRequest)result.AsyncState;
            try
            {
            using(HttpWebResponse resp = (HttpWebResponse)req.EndGetResponse(result))
            {
                using (Stream stream = resp.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        string json = streamReader.ReadToEnd();
                        AGAPResponse response = LitJson.JsonMapper.ToObject<AGAPResponse>(json);

                        AGAPHelper.Log("Read response data");
                        HandleResponse(response);
                    }

                }
            }
            }
            catch(WebException)
            {
                AGAPHelper.LogError("Transmission failed, no valid response from host");
                success = Error.UNREACHABLE;
            }
            finally
            {
                allDone.Set();
            }
        }

        /// <summary>
        /// success is reset before the request starts so that an earlier failure is not returned.
        /// Reset after WaitOne makes the next call block again.
        /// </summary>
        private static Error PostEventRawAsync(string pageuri, string json)
        {
            HttpWebRequest request = GetWebRequest(pageuri, json);
			success = Error.OK;

            AGAPHelper.Log("Starting event transmission");
            request.BeginGetRequestStream(WriteCallback, new PostSyncState(request, json));
            allDone.WaitOne();
            allDone.Reset();
            
			return success;
        }

        /// <summary>
        /// The server path replaces the path of BASE_URL. ContentLength is json.Length, so the body
        /// writers must send exactly that many bytes, one per character with ASCII.
        /// </summary>
        private static HttpWebRequest GetWebRequest(string uri, string json)
        {
            UriBuilder builder = new UriBuilder(BASE_URL);
            builder.Path = uri;
            
            var request = (HttpWebRequest)WebRequest.Create(builder.Uri);
            request.Accept = "application/json";
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = BASE_TIMEOUT;
            request.ContentLength = json.Length;

            return request;
        }

        /// <summary>
        /// Closing the StreamWriter flushes the body before GetResponse is called. The raw body
        /// text is returned to the caller for parsing.
        /// </summary>
        public static string PostEventRaw(string pageuri, string json)
        {
            HttpWebRequest request = GetWebRequest(pageuri, json);
            DEBUG_LAST_TRANSMISSION_STRING = json;
            using (Stream stream = request.GetRequestStream())
            {
                var sw = new StreamWriter(stream, Encoding.ASCII);
                sw.Write(json);
                sw.Close();

                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    using (Stream rstream = response.GetResponseStream())
                    {
                        StreamReader streambReader = new StreamReader(rstream);
                        return streambReader.ReadToEnd();
                    }
                } 
            }
        }

        /// <summary>
        /// When there is no response object, such as when the host can't be reached, the method
        /// returns quietly; otherwise the error body is read and discarded.
        /// </summary>
        public static void DeleteEventRaw(string url)
        {
            UriBuilder builder = new UriBuilder(BASE_URL);
            builder.Path = url;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(builder.Uri);
            request.Method = "DELETE";
            request.Accept = "application/json";
            request.ContentType = "application/json";

            try
            {
                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    StreamReader streambReader = new StreamReader(response.GetResponseStream());
                    string tmp = streambReader.ReadToEnd();
                }  
            }
            // It seems that C# treats a 404 response code as an error
            catch (System.Net.WebException e)
            {
                if (e.Response == null)
                    return;
                StreamReader streambReader = new StreamReader(
                    e.Response.GetResponseStream());
                string tmp = streambReader.ReadToEnd();
            }
        }
    }
}
