/*
 * Static file writers for stored events. Offline events are appended as one JSON line per event,
 * while the blacklist file is emptied first and rewritten with one comma-separated entry per line.
 */
using System;
using System.IO;
using System.Collections.Generic;
using AGAP.Events;

namespace AGAP
{
	class Logs
	{
		public Logs()
		{
		}

		public static void Store_OfflineEvents( string path, IEnumerable<Event> events )
		{
			using ( var sw = new StreamWriter( path, append: true ) )
			{
				foreach ( Event e in events )
				{
					sw.WriteLine( LitJson.JsonMapper.ToJson( e ) ) ;
				}
			}
		}

		public static void Store_BlacklistEvents( string path, String events )
		{               
			File.WriteAllText(path, string.Empty);
			using ( var sw = new StreamWriter( path, append: true ) )
			{
				string[] split = events.Split(',');
				foreach (string s in split)
				{
					sw.WriteLine(s);
				}

			}
		}
	}
}
