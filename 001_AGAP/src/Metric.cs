/*
 * Queues general events in memory, mirrors the newest of them to a JSON file under the data root,
 * and sends them to the server in batches. RecordGeneralEvent appends an event; ProcessEventBatch
 * posts the oldest ones and removes them only if the post succeeds. Every change to the queue goes
 * through CacheEventListData, which serializes it, and then through SaveEvents, which writes that
 * cached text. Failed sends start a doubling retry delay that callers check through Waiting, and
 * successful ones clear it. The InitializeAPI passed in supplies the active configuration that
 * sets how many events are kept on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using LitJson;
using System.Timers;

namespace AGAP
{
    /// <summary>
    /// Calls that change eventList take a lock on it, and the JSON snapshot is refreshed after each
    /// change.
    /// </summary>
    internal class Metric
    {
        
        // Minmum time to wait before retrying, in seconds
        const float MIN_DELAY = 2f;

        // Maximum time to wait before retrying, in seconds
        const float MAX_DELAY = 120f;

        /// <summary>
        /// Keyed by event name; filled when events are sent and written to the log by DumpEvents.
        /// </summary>
        private Dictionary<string,MetricTracker> event_log = new Dictionary<string, MetricTracker>();
        // Local data root, some platforms (like iphone) have differing
        // definitions of what constitutes a writable directory.
        private string log_filepath;
        private string blacklist_filepath;

        /// <summary>
        /// Oldest events come first, so batches are taken from the front and new events are added
        /// at the end.
        /// </summary>
        private List<AGAP.Events.General> eventList = new List<AGAP.Events.General>();
        /// <summary>
        /// The text SaveEvents writes. It is valid only after CacheEventListData has run, so that
        /// call must come before each save.
        /// </summary>
        private string eventListData = string.Empty;
        private int eventListDataCount;
        
        // time at which to stop delaying transmission attempt
        private DateTime nextRetry = DateTime.MinValue;
        
        // current delay time in seconds
        private float delayCount = MIN_DELAY;

        private InitializeAPI api;

        /// <summary>
        /// LoadEvents runs last because its caching step reads api.ConfigManager and writes to
        /// log_filepath. The ProcessExit handler writes the queue out again when the process ends.
        /// </summary>
        public Metric(string dataRoot, string uid, InitializeAPI api)
        {
            this.api = api;
            lastEventsSent = 0;

            this.log_filepath = dataRoot + "/eventlog.txt";

            blacklist_filepath = dataRoot + "/blacklist.txt";

            AppDomain.CurrentDomain.ProcessExit += new EventHandler(EnsureWriteCompleted);
            
            LoadEvents();
            
        }

        public int lastEventsSent { get; private set; }

        /// <summary>
        /// nextRetry is DateTime.MinValue when no delay is pending, so this is false in that case.
        /// </summary>
        public bool Waiting
        {
            get
            {
                AGAPHelper.Log ("now = " + DateTime.Now + " nextRetry = " + nextRetry);
                return DateTime.Now < nextRetry;
            }
        }

        public int NumOfflineEvents
        {
            get
            {
                return eventList.Count;
            }
        }

        /// <summary>
        /// The current delay is applied first and then doubled for the next failure, capped at
        /// MAX_DELAY. Starting from 2 s, repeated failures wait 2, 4, 8, 16, 32 and 64 s, then 120
        /// s, because the doubled 128 is cut back to the cap.
        /// </summary>
        public void SetRetryDelay()
        {
            AGAPHelper.Log("Next retry in " + delayCount + " seconds");
            nextRetry = DateTime.Now.AddSeconds(delayCount);
            delayCount *= 2;
            if(delayCount > MAX_DELAY)
            {
                delayCount = MAX_DELAY;
            }
        }

        /// <summary>
        /// Returns early when no delay is set, so the log line and the reset to MIN_DELAY happen
        /// only after a failure.
        /// </summary>
        public void ClearRetryDelay()
        {
            if(nextRetry == DateTime.MinValue)
            {
                return;
            }

            nextRetry = DateTime.MinValue;
            delayCount = MIN_DELAY;
            AGAPHelper.Log("Clearing retry delay");
        }
        
        private void EnsureWriteCompleted(object sender, EventArgs e)
        {
			AGAPHelper.Log ("In Ensure Write Completed");
            SaveEvents();
        }
        
        /// <summary>
        /// Caching an empty list writes an empty JSON array, so the file on disk is emptied as
        /// well.
        /// </summary>
        public void PurgeOfflineEvents()
        {
            eventList = new List<AGAP.Events.General>();
            CacheEventListData();

            SaveEvents();
        }

        public void UpdateBlacklist(string blacklist)
        {
            Logs.Store_BlacklistEvents(blacklist_filepath, blacklist);
        }

        public bool HasBatch(int batchSize)
        {
            return eventList.Count >= batchSize;
        }
        
        /// <summary>
        /// Sends up to batchSize events from the front of the queue and blocks until the server
        /// answers. For example, with 25 queued events and a batch size of 10, the first 10 are
        /// posted; on OK they are removed, leaving 15, and lastEventsSent is 10. On any other
        /// result the events stay queued for the next attempt and the retry delay grows.
        /// </summary>
        public Error ProcessEventBatch(int batchSize, string sessionKey)
        {
            lastEventsSent = 0;
            List<AGAP.Events.General> eventBatch = null;
            int count = 0;

            count = Math.Min(batchSize, eventList.Count);
            if(count == 0)
            {
                return Error.OK;
        }

            eventBatch = eventList.GetRange(0, count);
            if(eventBatch == null)
            {
                return Error.OK;
            }
            
            Error sentStatus = _SendGeneralEvents(eventBatch, sessionKey);
            
            switch(sentStatus)
            {
                case Error.OK:
                    lastEventsSent = count;
                    // Removing from the front still removes the events that were sent, because
                    // events recorded during the post are added at the end.
                    lock(eventList)
                    {
                        eventList.RemoveRange(0, count);
                    }
                    CacheEventListData();
                    ClearRetryDelay();
                    SaveEvents();
                    break;
                default:
                    SetRetryDelay();
                    break;
            }
            
            return sentStatus;
        }
                
        public SendResult ProcessEvents(bool storeOffline, string sessionKey, out int nProcessed)
        {
            nProcessed = 0;
            int countStart = eventList.Count;
            bool success = false;
            
            if(!success)
            {
                return SendResult.TRANSMITTED;
            }
            return SendResult.FAILED;
        }

        public void DumpEvents()
        {
            foreach(KeyValuePair<string, MetricTracker> kvp in event_log)
        {
                AGAPHelper.Log("Event " + kvp.Key + " " + kvp.Value.ToString());
            }
        }

        /// <summary>
        /// A missing directory, file or isolated-storage entry leaves the queue empty. Unparseable
        /// JSON empties the queue and the file.
        /// </summary>
        private void LoadEvents()
        {

            lock (eventList)
            {
                try
                {
					AGAPHelper.Log ("Loading events from " + log_filepath);
                    using (StreamReader reader = new StreamReader(log_filepath))
                    {
                        string json = reader.ReadToEnd();
                        try{
                            eventList = LitJson.JsonMapper.ToObject< List<AGAP.Events.General>>(json);
                        }
                        catch(JsonException e) 
                        {
                            AGAPHelper.LogError("Exception "+e.ToString()+" while loading events, purging event file");
                            // The reader is closed first so that SaveEvents, called by
                            // PurgeOfflineEvents, can open the same file for writing.
                            reader.Close();
                            PurgeOfflineEvents();
                        }
                        
                        // Covers a file whose JSON gives null, such as an empty file.
                        if(eventList == null)
                            eventList = new List<AGAP.Events.General>();
                        CacheEventListData();
                        
                        AGAPHelper.Log("Loaded " + eventList.Count + " events from previous run");
                    }
                }
                catch(DirectoryNotFoundException)
                {
                    AGAPHelper.Log("Event list file not found, skipping load");
                }
                catch(FileNotFoundException)
                {
                    AGAPHelper.Log("Event list file not found, skipping load");
                }
                catch(IsolatedStorageException)
                {
                    AGAPHelper.Log("Event list file not found, skipping load");
                }
            }
                    }
        
        /// <summary>
        /// Overwrites the file (append is false) with the cached JSON, not with the live list.
        /// </summary>
        private void SaveEvents()
        {
            using (StreamWriter writer = new StreamWriter(log_filepath, false))
        {
                writer.Write(eventListData);
                writer.Flush();
                writer.Close();
            }
        }

        /// <summary>
        /// Each call rewrites the whole event file, so the cost grows with the number of stored
        /// events.
        /// </summary>
        public AGAP.Events.General RecordGeneralEvent(string name, string jsonMetaData, long encodeTime)
        {
            AGAPHelper.DEBUG_LAST_STRING_SENT = jsonMetaData;
            AGAP.Events.General e = new AGAP.Events.General(name, jsonMetaData, encodeTime);
            
            lock (eventList)
        {
                eventList.Add(e);
            }
            CacheEventListData();
            SaveEvents();
            
            return e;
            }
        
		/// <summary>
		/// Only the newest event_storage_limit events are serialized, while the in-memory list is
		/// not trimmed. With a limit of 100 and 130 queued events, GetRange(30, 100) is saved, so a
		/// restart reloads just those 100.
		/// </summary>
		private void CacheEventListData()
		{
			int count = api.ConfigManager.ActiveConfig.event_storage_limit;
            lock (eventList)
            {
                if(count > eventList.Count)
                    count = eventList.Count;
                
                AGAPHelper.Log("Saving event data");
                eventListData = LitJson.JsonMapper.ToJson(eventList.GetRange( eventList.Count - count, count));
                eventListDataCount = count;
            }
            
        }

        private void OnTimedEvent(object source, ElapsedEventArgs e) { }

        /// <summary>
        /// Creates a tracker the first time a name is seen, then records the length of the event's
        /// Value and its encode time.
        /// </summary>
        private void AddLoggingMetric(AGAP.Events.General evt)
        {
            if (!event_log.ContainsKey(evt.Name))
            {
                event_log.Add(evt.Name, new MetricTracker());
            }
            event_log[evt.Name].Track(evt.Value.Length, evt.EncodeTime);
        }

        /// <summary>
        /// Builds {"events": [{"event_name", "params"}...], "session_id"} and posts it to
        /// /general_metrics, blocking until the send finishes. Events are tracked in event_log
        /// before the post, whatever its outcome.
        /// </summary>
        private Error _SendGeneralEvents(List<AGAP.Events.General> events, string session)
        {
            // Create the parameter name/value map
            List<System.Collections.Generic.Dictionary<string, object>> eventdata = new List<System.Collections.Generic.Dictionary<string, object>>();
            foreach (AGAP.Events.General e in events)
            {
                Dictionary<string, object> eventEntry = new Dictionary<string, object>();
                eventEntry.Add("event_name", e.Name);
                eventEntry.Add("params", e.Value);
                AddLoggingMetric(e);
                eventdata.Add(eventEntry);
            }

            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("events", eventdata);
            data.Add("session_id", session);

            return Server.PostEventAsync("/general_metrics", data);
        }
    }
}
