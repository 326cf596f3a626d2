using System;
using LitJson;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.Remoting.Metadata.W3cXsd2001;

namespace AGAP
{
    /// <summary>
    /// AGAP (a)pplication (g)enerated (a)nalytics (p)latform
    /// This is the API class that should be invoked in your app
    /// to enable us to generate reports.
    /// </summary>
    internal class InitializeAPI
    {
        /// <summary>
        /// Platform specific details (arch info, model, etc.)
        /// </summary>
        public Dictionary<string, string> PlatformStats { get; private set;}
        
        // Current version of app running.
        private string GAME_VER;

        // When you sign up for our services you'll get an API key
        // that uniquely identifies you with our web services.
        private string API_Key;

        private string saltedID;
        

        // Used to announce/record various events to AGAP.
        private Metric metric;
        
        // session length
        public DateTime sessionStart = DateTime.MinValue;

        /// <summary>
        /// Whole seconds since Start_Session, rounded; 0 before any session has started. It is
        /// measured against UtcNow, so sessionStart must hold UTC. End_Session does not reset it.
        /// </summary>
        [AGAPData]
        public int sessionLength()
        {
            if (sessionStart == DateTime.MinValue)
            {
                return 0;
            }
            else
            {
                return (int)Math.Round((DateTime.UtcNow - sessionStart).TotalSeconds);
            }
        }

        public string deviceID
        {
            get{
                string device_ID = null;
                // After construction this is the salted hash, because CreateSaltedID overwrites
                // this key; null if the dictionary has no deviceUID.
                this.PlatformStats.TryGetValue("deviceUID",out device_ID);
                return device_ID;
            }
        }

        /// <summary>
        /// Hashes "deviceUID:API_Key" with SHA-256 into 64 hex characters and writes it back into
        /// the caller's dictionary. A missing deviceUID leaves null, so only ":" plus the key is
        /// hashed.
        /// </summary>
        void CreateSaltedID()
        {
            string unsalted_id = string.Empty;
            this.PlatformStats.TryGetValue("deviceUID",out unsalted_id);
            
            // add the API key
            unsalted_id += ":" + API_Key;
            
            // create the salted ID
            string salted_id = new SoapHexBinary(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(unsalted_id))).ToString();
            
            AGAPHelper.Log("Salted ID is " + salted_id);
            
            // update our platform stats
            PlatformStats["deviceUID"] = salted_id;
        }

        [AGAPData("timestamp",true, "*")]
        private string timestamp()
        {
            // The "u" format appends Z but does not convert, so the value must already be UTC.
            return DateTime.UtcNow.ToString("u");
        }

        [AGAPData("session_start", true, "*")]
        private string session_start()
        {
            // Before Start_Session this formats DateTime.MinValue.
            return sessionStart.ToString("u"); 
        }

        [AGAPData("platform", true, "*")]
        private string platform()
        {
            string platform = "unknown";
            this.PlatformStats.TryGetValue("platform",out platform);
            return platform;
        }
        
        /// <summary>
        /// Flag of authentication status
        /// </summary>
        public bool Authenticated {get; private set; }

        /// <summary>
        /// JsonWriter has no float overload; widening to double lets float values serialise.
        /// </summary>
        private void FloatExporter(float f, JsonWriter w)
        {
            w.Write((double)f);
        }

        private ConfigurationManager cManager = new ConfigurationManager();
        public ConfigurationManager ConfigManager
        {
            get
            {
                return cManager;
            }
        }
        
        /// <summary>
        /// The salted id is put into PlatformStats before the object is handed to AttributeManager.
        /// </summary>
        public InitializeAPI(string API_Key, string version, Dictionary<string, string> platform)
        {
            this.API_Key = API_Key;
            this.GAME_VER = version;
            this.PlatformStats = platform;
            
            CreateSaltedID();
            AttributeManager.ManageObject(this);
        }

        public bool Initialize(Metric metric)
        {
            // Keep a local reference to the metric so that it can flush the session info as well.
            this.metric = metric;
            
            // Ensure that we'll be able to export time correctly.
            LitJson.JsonMapper.RegisterExporter<float>(FloatExporter);
            
            return
                Authenticate();
        }

        /// <summary>
        /// Authenticate this session
        /// </summary>
        public bool Authenticate()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("api_key", API_Key);
            data.Add("game_ver", GAME_VER);
            data.Add("device_ID", deviceID);
            data.Add("platform", PlatformStats);

            // Synchronous; a connection failure or HTTP error status throws out of Authenticate
            // instead of returning false.
            string response = Server.PostEvent("/api_sessions", data).ToString();
            AGAPHelper.Log("Auth response :" + response);
            // The same body is parsed twice: first for an error field, then, on success, as a full
            // ConfigurationManager.
            ErrorResponse error = LitJson.JsonMapper.ToObject<ErrorResponse>(response);
            if (!string.IsNullOrEmpty(error.error))
            {
                Authenticated = false;
                AGAPHelper.LogError("Authenticate failed : " + error.error);
            }
            else
            {
                Authenticated = true;
                // The replacement manager runs its own constructor, so a WiFiConnection delegate
                // set on the old one is not carried over.
                ConfigurationManager manager = ConfigurationManager.HandleResponse(response);
                if(manager != null)
                    cManager = manager;
            }
            return Authenticated;
        }

        /// <summary>
        /// Starts a session. When this function is called, all events are wrapped
        /// into this session.
        /// </summary>
        public DateTime Start_Session()
        {
            // Resumes the old session when restarted within session_window_s of the last stop;
            // with 300 s, a stop and a start 200 s later keeps sessionStart. Without any
            // End_Session, lastStopTime is MinValue, so the gap is huge and a second call restarts
            // the session.
            if (this.sessionStart == DateTime.MinValue ||
                (DateTime.UtcNow - lastStopTime).TotalSeconds > cManager.ActiveConfig.session_window_s)
            {
                this.sessionStart = DateTime.UtcNow;
                AGAPHelper.Log("Updating session time to " + sessionStart);
            }
            return this.sessionStart;
        }

        DateTime lastStopTime = DateTime.MinValue;

        /// <summary>
        /// Ends the current session
        /// </summary>
        public int End_Session()
        {
            // The stop time is recorded before the length is read; sessionStart is kept so a quick
            // restart can resume it.
            lastStopTime = DateTime.UtcNow;
            DestroySession();

            return sessionLength();
        }

        private void DestroySession()
        {
            // Only the AttributeManager registration is removed; session times stay as they are.
            AttributeManager.RemoveObject(this);
        }

        /// <summary>
        /// Maps only the error field; other fields in the response are ignored here.
        /// </summary>
        private class ErrorResponse
        {
            public string error;
        }
    }
}
