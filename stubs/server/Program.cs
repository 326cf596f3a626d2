// Starts the server stand-in: ServerStandIn <port> <data folder> [definitions folder]. Runs until the process is ended.
using System;
using System.Threading;

namespace ServerStandIn
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
			string data = args.Length > 1 ? args[1] : "server-data";
			StandInServer server = new StandInServer(port, data, args.Length > 2 ? args[2] : null);
			server.Start();
			Console.WriteLine("Server stand-in on " + server.Url + ", data in " + server.DataFolder + ", definitions from " + server.DefinitionsFolder);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
