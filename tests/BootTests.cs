using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void BootReachesTheCityWithANewAccount()
	{
		using (Device device = new Device().Boot())
		{
			Assert.True(device.RunUntil(() => Application.loadedLevelName == "cityView"));
			GameDataManager data = GameDataManager.Instance;
			Assert.Equal(data.integerConstants["STARTING_COINS"], AccountManager.Instance.Coins);
			Assert.Equal(data.integerConstants["INITIAL_BRICKS"], AccountManager.Instance.Bricks);
			Assert.Equal(data.integerConstants["STARTING_TICKETS"], AccountManager.Instance.Tickets);
			Assert.Equal(data.stringConstants["INITIAL_DRAVOTIX"], DravotixManager.Instance.GetCurrentDravotixData().id);
			Assert.Equal(data.stringConstants["INITIAL_MISSION"], MissionManager.Instance.getCurrentStoryMissionID());
			device.Quit();
			Assert.Contains("game_start", device.AnalyticsEvents());
		}
	}

	// With the server gone (its port answers only "unavailable"), the city's polls for the time (every 30 s) show the
	// no-internet notice and ask by one request at a time, retried every 1.5 s; with the server back, the notice goes.
	[Fact]
	public void WithTheServerGoneTheTimeIsAskedByOneRequestAtATimeUntilItIsBack()
	{
		using (Device device = new Device().Boot())
		{
			Assert.True(device.RunUntil(() => Application.loadedLevelName == "cityView"));
			// The server is stopped first so its port is free for the listener.
			device.Server.Stop();
			TcpListener gone = new TcpListener(IPAddress.Loopback, device.Server.Port);
			gone.Start();
			int asked = 0;
			// gone.Stop() makes the blocked AcceptTcpClient throw, which ends this loop.
			Task.Run(() =>
			{
				while (true)
					using (TcpClient client = gone.AcceptTcpClient())
					{
						// Only the request line, such as "GET /time HTTP/1.1", is read.
						if (new StreamReader(client.GetStream()).ReadLine().Contains("/time"))
							Interlocked.Increment(ref asked);
						client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 503 Service Unavailable\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
					}
			});
			// 95 s of game time spans three of the 30 s polls.
			device.Run(95f);
			Assert.True(SceneManager.Instance.noInternetErrorMessage.activeSelf);
			int before = asked;
			device.Run(3f);
			// 3 s at one request per 1.5 s gives about two requests; the range allows one either
			// way for timing.
			Assert.InRange(asked - before, 1, 3);

			gone.Stop();
			device.Server.Start();
			Assert.True(device.RunUntil(() => !SceneManager.Instance.noInternetErrorMessage.activeSelf));
		}
	}
}
