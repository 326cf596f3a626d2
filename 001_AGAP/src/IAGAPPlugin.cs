namespace AGAP
{
    /// <summary>
    ///  Defines core functionality required by Plugin Instances
    /// </summary>
    public interface IAGAPPlugin
    {
		/// <summary>
		/// Send a counter event to AGAP
		/// </summary>
		/// <param name="eventName">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="delta">
		/// A <see cref="System.Single"/>
		/// </param>
		/// <param name="level">
		/// A <see cref="EventLevel"/>
		/// </param>
		void SendCounterEvent(string eventName, float delta, EventLevel level);
		
		/// <summary>
		/// Send a gauge event to agap
		/// </summary>
		/// <param name="eventName">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="value">
		/// A <see cref="System.Single"/>
		/// </param>
		/// <param name="level">
		/// A <see cref="EventLevel"/>
		/// </param>
		void SendGaugeEvent(string eventName, float value, EventLevel level);
		
		/// <summary>
		/// Send a timer event to AGAP
		/// </summary>
		/// <param name="eventName">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="level">
		/// A <see cref="EventLevel"/>
		/// </param>
		void SendTimerEvent(string eventName, EventLevel level);
		
		
		/// <summary>
		/// Unlike the counter, gauge and timer sends, this takes neither a value nor an EventLevel,
		/// so implementers receive only the event name.
		/// </summary>
		void SendGeneralEvent(string eventName);
    }
}
