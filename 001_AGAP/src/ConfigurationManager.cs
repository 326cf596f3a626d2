/*
 * Picks the Configuration in force and holds session and blacklist data that can be loaded from a
 * server JSON reply. A WifiDelegate is polled by CheckWifi, and the cached answer then decides
 * whether ActiveConfig returns wifi_config or cell_config.
 */
using LitJson;

namespace AGAP
{
    /// <summary>
    /// Returns true when the device is on Wi-Fi.
    /// </summary>
    public delegate bool WifiDelegate();

    class ConfigurationManager
    {
        /// <summary>
        /// Changed only by CheckWifi, so ActiveConfig keeps its last answer until CheckWifi is
        /// called again.
        /// </summary>
        private bool useWifi = false;

        public Configuration wifi_config = new Configuration();
        public Configuration cell_config = new Configuration();
        public string[] blacklist;
        
        public string session_id;
        public int session_count;
                        
        /// <summary>
        /// The default check returns false, so cell_config is used until a real Wi-Fi check is
        /// installed.
        /// </summary>
        public ConfigurationManager()
        {
            WiFiConnection = defaultWifiCheck;
        }
        
        public Configuration ActiveConfig
        {
            get
            {
                if(useWifi)
                    return wifi_config;
                return cell_config;
            }
        }

        /// <summary>
        /// LitJson maps JSON members onto fields and properties of the same name.
        /// </summary>
        public static ConfigurationManager HandleResponse(string json)
        {
            ConfigurationManager manager = LitJson.JsonMapper.ToObject<ConfigurationManager>(json);
			return manager;
        }

        private bool defaultWifiCheck()
        {
            return false;
        }
        /// <summary>
        /// A null delegate counts as no Wi-Fi.
        /// </summary>
        public void CheckWifi()
        {
            useWifi = WiFiConnection != null && WiFiConnection();
        }
        
        public WifiDelegate WiFiConnection { get; set; }
    }
}
