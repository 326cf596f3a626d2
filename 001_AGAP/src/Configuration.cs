/*
 * Holds per-connection tuning values for event collection, sending, batch and storage sizes,
 * timeouts, retry bounds and session windows.
 */
namespace AGAP
{
    internal class Configuration
    {
        public bool send_events = true;
        public bool collect_events = true;
        
        public int message_batch_size = 10;
        public int event_storage_limit = 100;
        public int wait_for_completion_timeout_ms = 2000;
        
        public float min_retry_time_s = 2;
        public float max_retry_time_s = 120;
        public float session_window_s = 300;
    }
}
