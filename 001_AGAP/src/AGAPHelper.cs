/*
 * Runs an analytics session and sends its events. The constructor sets the server base URL, checks
 * the key, the version and the info dictionary, and builds the API and Metric objects.
 * StartSession records an "app_start" event and raises newSessionEvent. SendGeneralEvent collects
 * tagged data through AttributeManager, records it in Metric and then calls ProcessEvents.
 * ProcessEvents starts a background thread only if certain checks pass; that thread reconnects
 * when needed and sends batches until it hits an error, gets a stop request or runs short of a
 * full batch. StopSession flushes with force, waits for the thread, dumps events, ends the session
 * and clears the AttributeManager state.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Collections.Generic ;
using System.IO ;

namespace AGAP
{
public class AGAPHelper
{
	/// <summary>
	/// Backing fields for the logger properties; Log and LogError call through these only when they
	/// are set.
	/// </summary>
	private static Action< string > _logger = null ;
	private static Action< string > _errLogger = null ;

	/// <summary>
	/// Static hooks for getting, setting, checking and deleting preferences, typed by the delegates
	/// declared at the bottom of this class.
	/// </summary>
	public static SetPlayerPrefsDelegate set_playerprefs ;
	public static GetPlayerPrefsDelegate get_playerprefs ;
	public static HasKeyPlayerPrefsDelegate has_key ;
	public static DeleteKeyDelegate delete_key ;

	public static string DEBUG_LAST_STRING_SENT {get;set;}

	public static Action< string > logger
	{
		get { return _logger ; }
		set
		{
			// Assigning Log or LogError itself is ignored, because Log would then call itself
			// through the delegate without end.
			if ( value != Log && value != LogError )
			{
				_logger = value ;
			}
		}
	}

	public static Action< string > errLogger
	{
		get { return _errLogger ; }
		set
		{
			if ( value != Log && value != LogError )
			{
				_errLogger = value ;
			}
		}
	}

	public SendResult r ;

	private InitializeAPI api ;
	private Metric metric ;
	/// <summary>
	/// The sender thread polls stopSending while the caller's thread sets it, which is why the flag
	/// is volatile.
	/// </summary>
	private System.Threading.Thread transmissionThread ;
	private volatile bool stopSending ;

	public int EventsSent { get { return metric.lastEventsSent ; } }

	public Error LastError { get ; private set ; }

	static public event NewSessionEvent newSessionEvent ;

	/// <summary>
	/// key, version and info are kept so that InitSession can run again from StartSession after
	/// StopSession sets api to null.
	/// </summary>
	private string key ;
	private string version ;
	private Dictionary<string,string> info ;

	private WifiDelegate wifiCheckFunction ;

	private Stopwatch sw = new Stopwatch() ;

	public int EventsInQueue { get { return metric.NumOfflineEvents ; } }

	public string SessionID { get { return api.ConfigManager.session_id ; } }

	public bool ServerReachable { get; private set ; }
	/// <summary>
	/// Construct and Initialize the AGAP Analytics API
	/// </summary>

	public AGAPHelper(string host, string key, string version, Dictionary<string,string> info, WifiDelegate wifiFcn = null )
	{
		// initialize ServerReachable value
		Log("AGAPHelper() ServerReachable = false" ) ;
		ServerReachable = false ;

		ConnectToServer( host ) ;
		this.key = key ;
		this.version = version ;
		this.info = info ;
		wifiCheckFunction = wifiFcn ;
		// A validation failure is stored in LastError, not thrown. api then stays null, and
		// SendGeneralEvent and ProcessEvents return early.
		LastError = InitSession();
	}

	/// <summary>
	/// Convenience constructor that uses a fixed default host.
	/// </summary>
	public AGAPHelper(string key, string version, Dictionary<string,string> info,WifiDelegate wifiFcn) : this( "http://analytics-server.example", key, version, info, wifiFcn )
	{}

	private Error ValidateInfo( Dictionary<string, string> info )
	{
		if ( !info.ContainsKey( "applicationDataRoot" ) )
		{
			return Error.MISSING_DATA_ROOT ;
		}

		if ( !info.ContainsKey( "deviceUID" ) )
		{
			return Error.MISSING_UID ;
		}

		// The pattern is not anchored, so any value that contains a run of at least 32 hex digits
		// or hyphens passes; a 36-character hyphenated GUID is one example.
		if ( !Regex.IsMatch( info["deviceUID"], "[a-fA-F0-9\\-]{32,}" ) )
		{
			return Error.BAD_UID ;
		}
		return Error.OK ;
	}

	/// <summary>
	/// Builds api and metric only once. While api exists it returns SESSION_ALREADY_STARTED, and
	/// StartSession counts that as success. The key, version and info checks run before anything is
	/// created.
	/// </summary>
	private Error InitSession()
	{
		if ( api != null )
		{
			return Error.SESSION_ALREADY_STARTED ;
		}

		if ( key == null )
		{
			return Error.MISSING_KEY ;
		}

		if (  version == null )
		{
			return Error.MISSING_VERSION ;
		}

		Error rc = ValidateInfo( info ) ;
		if ( rc != Error.OK  )
		{
			return rc ;
		}


		api = new InitializeAPI( key, version, info ) ;


		Log( "Data Root: " + info[ "applicationDataRoot" ] ) ;
		metric = new Metric( info[ "applicationDataRoot" ], DeviceID, api) ;
		return Error.OK ;
	}


	/// <summary>
	/// Initializes the API with metric and maps the outcome to an Error. The result sets
	/// ServerReachable and tells metric to clear or set its retry delay. Exceptions other than the
	/// three caught here propagate to the caller.
	/// </summary>
	private Error AttemptConnection()
	{
		Error rc ;

		try
		{
			api.Initialize( metric ) ;
			if ( api.Authenticated == true )
			{
				rc = Error.OK ;
			}
			else
			{
				rc = Error.AUTHENTICATION_FAILED ;
			}
		}
		catch ( UnauthorizedAccessException )
		{
			rc = Error.BAD_DATA_ROOT ;
		}
		catch ( DirectoryNotFoundException )
		{
			rc = Error.BAD_DATA_ROOT ;
		}
		catch ( System.Net.WebException )
		{
			rc = Error.UNREACHABLE ;
		}
		Log( "Attempt connection returned = " + rc ) ;

		if ( rc == Error.OK )
		{
			Log( "AGAPHelper::AttemptConnection() ServerReachable = true" ) ;
			ServerReachable = true ;
			metric.ClearRetryDelay() ;
		}
		else
		{
			Log( "AGAPHelper::AttemptConnection() ServerReachable = false" ) ;
			ServerReachable = false ;
			metric.SetRetryDelay() ;
		}

		return rc ;
	}

	private bool sessionActive = false ;

	public Error StartSession()
	{
		if ( sessionActive == true )
		{
			return Error.SESSION_ALREADY_STARTED ;
		}

		// The flag is set before InitSession runs, so after a failed init, later calls return
		// SESSION_ALREADY_STARTED until StopSession clears it.
		sessionActive = true ;

		Error rc = InitSession() ;
		if ( rc == Error.OK || rc == Error.SESSION_ALREADY_STARTED )
		{

			// SESSION_ALREADY_STARTED here means the constructor already built api, so the two
			// results are merged into OK.
			rc = Error.OK ;
			api.Start_Session();
			SendGeneralEvent( "app_start" ) ;
			if ( newSessionEvent != null )
			{
				newSessionEvent() ;
			}
		}

		return rc ;
	}

	public void StopSession()
	{
		if ( sessionActive == false )
		{
			return ;
		}
		sessionActive = false ;

		if ( api == null )
		{
			return ;
		}
		SendGeneralEvent( "app_stop" ) ;
		// force skips the batch-size check so that queued events are sent. The thread is captured
		// before WaitForCompletion clears the field; if the timed join leaves it running, the
		// thread is told to stop and joined without a timeout.
		ProcessEvents( force : true ) ;
		System.Threading.Thread pending = transmissionThread ;
		WaitForCompletion();
		if ( pending != null && pending.IsAlive )
		{
			stopSending = true ;
			pending.Join() ;
		}
		// Runs only after any sender thread has finished.
		metric.DumpEvents();

		api.End_Session();

		Log( "AGAPHelper::StopSession() ServerReachable = false" ) ;
		ServerReachable = false ;

		Log( string.Format( "Session playtime: {0}", api.sessionLength() ) ) ;
		// Drops all tracked objects and types and all LogGeneralEvent callbacks, so they must be
		// registered again for the next session.
		AttributeManager.Reset() ;
		// A later StartSession rebuilds api through InitSession.
		api = null ;
	}

	/// <summary>
	/// The checks run in order: api exists, no sender is alive, sending is enabled after the wifi
	/// check, metric is not waiting, and enough events are queued unless force is set.
	/// </summary>
	public void ProcessEvents( bool force = false )
	{
		Log( "Process Events() force = " + force ) ;
		if ( api == null )
		{
			Log( "Quit because API is null" );
			return ;
		}

		ConfigurationManager c = api.ConfigManager ;

		if ( transmissionThread != null && transmissionThread.IsAlive == true )
		{
			Log( "Quit because we're already transmitting" ) ;
			return ;
		}

		c.CheckWifi() ;

		if ( c.ActiveConfig.send_events == false )
		{
			Log( "Quit because active config says don't send events" ) ;
			return ;
		}

		if ( metric.Waiting == true )
		{
			Log( "Quit because metric.Waiting = true" ) ;
			return ;
		}

		// For example, with message_batch_size 10 and 7 queued events, a call without force
		// returns here; the call made after the 10th event starts the thread.
		if ( EventsInQueue < c.ActiveConfig.message_batch_size && force == false )
		{
			Log( "Quit because not enough messages batched. Need " + c.ActiveConfig.message_batch_size + ", have " + EventsInQueue );
			return ;
		}

		Log( "All checks passed, starting process events thread" ) ;
		// The instance is passed as the thread argument because ProcessEventsThread is static.
		transmissionThread = new System.Threading.Thread( ProcessEventsThread );
		stopSending = false ;
		transmissionThread.Start( this ) ;
	}


	public void StopProcessingEvents()
	{
		stopSending = true ;
		WaitForCompletion() ;
	}

	/// <summary>
	/// Each pass reconnects if the server is unreachable, sends one batch, and continues only while
	/// the result is OK, no stop was requested and metric still holds a full batch.
	/// </summary>
	private static void ProcessEventsThread( object obj )
	{
		AGAPHelper self = obj as AGAPHelper ;
		if ( self == null )
		{
			return ;
		}

		while ( self.stopSending == false )
		{
			ConfigurationManager config = self.api.ConfigManager ;

			if ( self.ServerReachable == false )
			{
				self.LastError = self.AttemptConnection() ;

				if ( self.LastError != Error.OK )
				{
					break ;
				}
			}


			if ( config.ActiveConfig.send_events == false )
			{
				break ;
			}

			self.LastError =  self.metric.ProcessEventBatch( config.ActiveConfig.message_batch_size, self.SessionID ) ;

			// An UNREACHABLE result makes the next ProcessEvents thread try AttemptConnection
			// first.
			if ( self.LastError == Error.UNREACHABLE )
			{
				self.ServerReachable = false ;
			}

			// Keep processing until we pass a bad request, or until there are no more async messages to process
			self.stopSending = self.stopSending || ( self.LastError != Error.OK ) || ( self.metric.HasBatch( config.ActiveConfig.message_batch_size ) == false ) ;

		}
	}


	/// <summary>
	/// Objects in itemsToInclude are tracked only for this one event: they are registered before
	/// encoding and removed after it.
	/// </summary>
	public void SendGeneralEvent( string evtName, object[] itemsToInclude = null, Dictionary<string, object> extras = null )
	{
		if ( api == null )
		{
			if ( _errLogger != null )
			{
				_errLogger( "No API, won't collect events" ) ;
			}
			return ;;
		}

		ConfigurationManager config = api.ConfigManager ;

		if ( config == null || config.ActiveConfig.collect_events == false )
		{
			Log( "Skipping collection of event " + evtName + " because collect_events is false" ) ;
			return ;
		}

		if ( itemsToInclude != null )
		{
			foreach ( var i in itemsToInclude )
			{
				if ( i != null )
				{
					AttributeManager.ManageObject( i ) ;
				}
			}
		}

		// The stopwatch times only AttributeManager encoding, and Metric stores that time in
		// milliseconds with the event.
		sw.Reset() ;
		sw.Start() ;
		string data = AttributeManager.GetEventData( evtName, extras );
		sw.Stop() ;
		Log( "Encoding event " + evtName + " took " + sw.ElapsedMilliseconds + " ms" ) ;
		try
		{
			metric.RecordGeneralEvent(evtName, data,sw.ElapsedMilliseconds);
		}
		catch ( ObjectDisposedException ode )
		{
			LogError( "Caught disposed exception " + ode.ToString() ) ;
		}

		if ( itemsToInclude != null )
		{
			foreach ( var i in itemsToInclude )
			{
				if ( i != null )
				{
					AttributeManager.RemoveObject( i ) ;
				}
			}
		}

		// Every collected event may start a transmission once the queue reaches a full batch.
		ProcessEvents() ;
	}

	public string DeviceID
	{
		get { return api.deviceID ; }
	}

	public bool IsInitialized
	{
		get { return api != null && api.Authenticated ; }
	}

	public void SendSurvey( Dictionary<string,string> bundledsurvey )
	{
		Log( "Survey Results: " + Survey.RecordSurvey( bundledsurvey ) ) ;
	}


	/// <summary>
	/// Server.BASE_URL is static, so every instance shares the most recently constructed host.
	/// </summary>
	private void ConnectToServer( string url )
	{
		Server.BASE_URL = url ;
	}

	static public void Log( string str )
	{
		if ( logger != null )
		{
			logger( "AGAP: " + str ) ;
		}
	}

	static public void LogError( string str )
	{
		if ( errLogger != null )
		{
			errLogger( "AGAP: " + str ) ;
		}
	}

	public void TrackObject( object o )
	{
		AttributeManager.ManageObject( o ) ;
	}

	public bool IsTracking( object o )
	{
		return AttributeManager.IsWatching( o ) ;
	}

	public void UntrackObject( object o )
	{
		AttributeManager.RemoveObject( o ) ;
	}

	public void TrackType( Type t )
	{
		AttributeManager.ManageType( t ) ;
	}

	public void UntrackType( Type t )
	{
		AttributeManager.RemoveType( t ) ;
	}

	/// <summary>
	/// Waits at most wait_for_completion_timeout_ms, then drops the reference even if the thread is
	/// still alive; this is why StopSession captures the thread first.
	/// </summary>
	public void WaitForCompletion()
	{
		if ( transmissionThread == null )
		{
			return ;
		}

		transmissionThread.Join( api.ConfigManager.ActiveConfig.wait_for_completion_timeout_ms );
		transmissionThread = null;
	}

	public void DumpEventLog()
	{
		metric.DumpEvents() ;
	}

	public void RegisterGeneralEventCallback( LogGeneralEventHandler callback )
	{
		AttributeManager.LogGeneralEvent += callback ;
	}

	public void UnregisterGeneralEventCallback( LogGeneralEventHandler callback )
	{
		AttributeManager.LogGeneralEvent -= callback ;
	}

	/// <summary>
	/// Registers an exporter so that every Dictionary&lt;string,object&gt;, including event data
	/// and extras, is written as a JSON object with each value written directly.
	/// </summary>
	static AGAPHelper()
	{
		LitJson.JsonMapper.RegisterExporter<Dictionary<string,object>>(ExportDictionary);
	}

	private static void ExportDictionary( Dictionary<string,object> d, LitJson.JsonWriter w )
	{
		w.WriteObjectStart() ;
		foreach ( var pair in d )
		{
			w.WritePropertyName( pair.Key ) ;
			w.WritePropertyValue( pair.Value ) ;
		}
		w.WriteObjectEnd() ;
	}

	/// <summary>
	/// Returns only the "*" members of obj, through a temporary AttributeManager that is removed
	/// afterward.
	/// </summary>
	public Dictionary<string,object> GetDictionary( object obj )
	{
		return AttributeManager.GetObjectDictionary( obj ) ;
	}


	public delegate void DeleteKeyDelegate( string str ) ;
	public delegate string GetPlayerPrefsDelegate( string str ) ;
	public delegate bool HasKeyPlayerPrefsDelegate( string str ) ;
	public delegate void SetPlayerPrefsDelegate( string str, string value ) ;
	public delegate void SuccessCallBack( IDictionary<string,object> details );
}
}
