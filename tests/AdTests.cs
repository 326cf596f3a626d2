using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ServerStandIn;
using UnityEngine;
using Xunit;

// House ads: the listing and its picture fetched from the ad host (the server stand-in), and the rules of an ad offer.
public class AdTests
{
	// The tables name the ad host at the README's server port; a test's server has a port of its own, so the tables it
	// serves name that one. Booted, and waited for until the listing and its picture are on the phone.
	static Device AdDevice()
	{
		StandInServer server = new StandInServer(Device.FreePort(), Path.Combine(Path.GetTempPath(), "ads-" + Guid.NewGuid().ToString("N")));
		Device.ServeTables(server, (name, text) => text.Replace("127.0.0.1:8080", "127.0.0.1:" + server.Port));
		server.Start();
		// A player past the tutorial, set back to the first level by the operator.
		Device device = BuildMenuTests.Veteran("[{\"name\":\"LEVEL\",\"value\":1,\"operation\":\"SET\"}]", server).Boot();
		string picture = ResourceManager.Instance.getFileLocationForDownloadedFileByName("127.0.0.1:" + server.Port + "/ads/interstitial.png");
		Assert.True(device.RunUntil(() => File.Exists(picture) && new FileInfo(picture).Length > 0));
		return device;
	}

	// One level at a time, as the cheat menu's level button gives it.
	static void LevelUpTo(int level)
	{
		while (AccountManager.Instance.Level < level)
		{
			AccountManager.Instance.AddExperience(AccountManager.Instance.LevelUpExperienceRequired - AccountManager.Instance.Experience);
			AccountManager.Instance.UpdateExperience(true);
		}
	}

	// The bank district entered from the city as the game enters it (the first time through Scenes.InDistrict, which makes
	// the district's scene whenever its level loads): its HUD comes in and makes an ad offer. The ad popup shown, if any.
	static InterstitialPopup Enter(Device device)
	{
		if (HUD.Instance != null && HUD.Instance is MapCustomizationHud)
		{
			HUD.Instance.transform.Find("btn_cityView").SendMessage("OnButtonClicked");
			Assert.True(device.RunUntil(() => HUD.Instance == null && Application.loadedLevelName == "cityView"));
			SceneManager.Instance.OnLoadScene(GameDataManager.Instance.districts["bankDistrict"].sceneName);
			Assert.True(device.RunUntil(() => HUD.Instance != null && HUD.Instance.gameObject.activeInHierarchy));
		}
		else
			Scenes.InDistrict("bankDistrict", null, device);
		device.Run(0.5f);
		return UnityEngine.Object.FindObjectOfType(typeof(InterstitialPopup)) as InterstitialPopup;
	}

	static void Close(Device device, InterstitialPopup popup)
	{
		Assert.NotNull(popup);
		device.Run(GameDataManager.Instance.floatConstants["TIME_BEFORE_X_BUTTON_POPS_UP"] + 0.2f);
		popup.xButton.SendMessage("OnButtonClicked");
		device.Run(0.1f);
		Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(InterstitialPopup)));
	}

	// A listing that its host sends slowly is downloaded while the frames run on: the host holds the rest of the body back
	// until the game has run a second of frames. The host names no ETag in its answer to the update check (HEAD): a listing
	// never downloaded is fetched all the same.
	[Fact]
	public void ASlowlySentListingIsDownloadedWhileTheFramesRun()
	{
		TcpListener host = new TcpListener(IPAddress.Loopback, 0);
		host.Start();
		int port = ((IPEndPoint)host.LocalEndpoint).Port;
		using (Device device = new Device())
		{
			byte[] listing = new HttpClient().GetByteArrayAsync(device.Server.Url + "interstitials.json").Result;
			ManualResetEventSlim holding = new ManualResetEventSlim(), release = new ManualResetEventSlim();
			Task<bool> hosting = Task.Run(() =>
			{
				while (true)
					using (TcpClient client = host.AcceptTcpClient())
					{
						NetworkStream stream = client.GetStream();
						StreamReader request = new StreamReader(stream);
						bool head = request.ReadLine().StartsWith("HEAD");
						while (request.ReadLine() != "") { }
						stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n" + (head ? "" : "ETag: \"1\"\r\n") + "Content-Length: " + listing.Length + "\r\nConnection: close\r\n\r\n"));
						if (head) continue;
						stream.Write(listing, 0, 10);
						holding.Set();
						bool released = release.Wait(2000);
						stream.Write(listing, 10, listing.Length - 10);
						return released;
					}
			});
			Device.ServeTables(device.Server, (name, text) => text.Replace("127.0.0.1:8080/interstitials.json", "127.0.0.1:" + port + "/interstitials.json"));
			device.Boot();
			Assert.True(device.RunUntil(() => holding.IsSet));
			Assert.False(hosting.IsCompleted);
			device.Run(1f);
			release.Set();
			Assert.True(hosting.Result);
			string file = ResourceManager.Instance.getFileLocationForDownloadedFileByName("Interstitals.json");
			Assert.True(device.RunUntil(() => File.Exists(file) && File.ReadAllBytes(file).Length == listing.Length));
			Assert.Equal(listing, File.ReadAllBytes(file));
			host.Stop();
		}
	}

	[Fact]
	public void AtTheLevelForAdsAnOfferShowsTheHouseAdAndItsXClosesIt()
	{
		using (Device device = AdDevice())
		{
			LevelUpTo(GameDataManager.Instance.integerConstants["MIN_LEVEL_TO_START_INTERSTITIALS"]);
			InterstitialPopup popup = Enter(device);
			Assert.Equal(1, popup.imageDisplay.renderer.material.mainTexture.width); // the host's 1x1 picture, read from the phone
			Close(device, popup);
		}
	}

	// Below the level an offer shows nothing and counts nothing. At it, an ad shows, once for each time the district's HUD
	// is made (it comes in again when the ad closes); the offers after it are skipped until as many as the throttle says
	// have passed, or until the time between ads has.
	[Fact]
	public void AnAdWaitsForItsLevelThenForTheOffersOrTheTimeBetweenAds()
	{
		using (Device device = AdDevice())
		{
			PlayerStateManager.PersistantData data = PlayerStateManager.Instance.Data;
			Assert.Null(Enter(device));
			Assert.Equal(0, data.skippedOpportunitiesSinceShownInterstitial);

			LevelUpTo(GameDataManager.Instance.integerConstants["MIN_LEVEL_TO_START_INTERSTITIALS"]);
			Close(device, Enter(device));
			Assert.Equal(0, data.skippedOpportunitiesSinceShownInterstitial);
			int offers = GameDataManager.Instance.integerConstants["OPPORTUNITIES_BETWEEN_INTERSTITIAL_DISPLAY"];
			for (int i = 1; i <= offers; i++)
			{
				Assert.Null(Enter(device));
				Assert.Equal(i, data.skippedOpportunitiesSinceShownInterstitial);
			}
			Close(device, Enter(device));
			Assert.Equal(0, data.skippedOpportunitiesSinceShownInterstitial);

			Assert.Null(Enter(device));
			data.lastTimeShownInterstitial -= GameDataManager.Instance.integerConstants["SECONDS_BETWEEN_INTERSTITIAL_DISPLAY"];
			Close(device, Enter(device));
		}
	}
}
