using System;
using System.Collections.Generic;

namespace AGAP
{
    /// <summary>
    /// Log general event. Passed to the LogGeneralEventHandler.
    /// </summary>
    public class LogGeneralEventArgs : EventArgs
    {
        /// <summary>
        /// May be null; the constructor stores whatever the caller passes.
        /// </summary>
        private Dictionary<string, object> _details;
        public Dictionary<string, object> Details
        {
            get { return this._details; }
            set { this._details = value; }
        }
        
        private string _eventName;
        public string EventName
        {
            get { return this._eventName; }
            set { this._eventName = value; }
        }
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="eventName">
        /// Name of the event.
        /// </param>
        /// <param name="details">
        /// Any additional details. Typically name value pairs.
        /// </param>
        public LogGeneralEventArgs(string eventName, Dictionary<string, object> details)
        {
            // Keeps the caller's dictionary reference, so later changes to it show through
            // Details.
            this._details = details;
            this._eventName = eventName;
        }
    }
}
