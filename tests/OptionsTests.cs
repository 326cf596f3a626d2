using UnityEngine;
using Xunit;

// The city HUD's menus: Options (sound and music kept across starts) and, in a developer's configuration, the cheat menu.
public class OptionsTests
{
	// A button of the city view's HUD. The rest of the HUD's Start needs the city scene, so the HUD stays disabled; the
	// button's click reaches it as a message reaches a disabled script.
	internal static GUIButton CityHudButton(Device device, string name)
	{
		Assert.True(device.RunUntil(() => Application.loadedLevelName == "cityView"));
		CityHUD hud = new GameObject("CityHUD").AddComponent<CityHUD>();
		hud.enabled = false;
		return FirstScene.Child(hud.gameObject, name).AddComponent<GUIButton>();
	}

	static OptionsPopup OpenOptions(Device device)
	{
		CityHudButton(device, "btn_settings").SendMessage("OnButtonClicked");
		device.Run(0.2f);
		return (OptionsPopup)Object.FindObjectOfType(typeof(OptionsPopup));
	}

	[Fact]
	public void TheSoundAndMusicTogglesAreKeptAfterARestart()
	{
		using (Device device = new Device().Boot())
		{
			OptionsPopup options = OpenOptions(device);
			Assert.True(options.sfxButton.IsOn && options.musicButton.IsOn);
			options.sfxButton.SendMessage("OnButtonClicked");
			options.musicButton.SendMessage("OnButtonClicked");
			Assert.Equal(0f, SoundManager.Instance.GetEffectsVolume());
			Assert.Equal(0f, SoundManager.Instance.getMusicVolume());
			ComplexGuiUtilities.FindRecursively(options.transform, "btn_back").SendMessage("OnButtonClicked");
			device.Run(0.2f);
			Assert.Null(Object.FindObjectOfType(typeof(OptionsPopup)));

			// Closed, its calls in flight answered, and started again on the same device.
			device.Quit();
			Assert.True(device.RunUntil(() => !EngineLoop.RequestsPending));
			using (Device again = new Device(device).Boot())
			{
				Assert.Equal(0f, SoundManager.Instance.GetEffectsVolume());
				options = OpenOptions(again);
				Assert.False(options.sfxButton.IsOn || options.musicButton.IsOn);
				options.musicButton.SendMessage("OnButtonClicked");
				Assert.Equal(0.4f, SoundManager.Instance.getMusicVolume());
			}
		}
	}

	[Fact]
	public void WithCheatModeOnTheCheatButtonOpensTheCheatMenuAndItsButtonsGrant()
	{
		using (Device device = new Device().Boot())
		{
			ConfigurationManager.Instance.cheatModeEnabled = true; // a developer's configuration
			GUIButton cheat = CityHudButton(device, "btn_cheat");
			cheat.GetComponentInParent<CityHUD>().cheatButton = cheat.gameObject;
			cheat.SendMessage("OnButtonClicked");
			device.Run(0.2f);
			CheatMenu menu = (CheatMenu)Object.FindObjectOfType(typeof(CheatMenu));
			System.Action<string> tap = name => ComplexGuiUtilities.FindRecursively(menu.transform, name).SendMessage("OnButtonClicked");

			AccountManager account = AccountManager.Instance;
			int coins = account.Coins, bricks = account.Bricks, tickets = account.Tickets, level = account.Level;
			tap("coinsButton");
			tap("bricksButton");
			tap("ticketsButton");
			tap("levelButton");
			tap("missionChanceButton");
			Assert.Equal(new[] { coins + 1000000, bricks + 250000, tickets + 50, level + 1, 5 },
				new[] { account.Coins, account.Bricks, account.Tickets, account.Level, account.MissionChance });
			tap("closeButton");
			device.Run(0.2f);
			Assert.Null(Object.FindObjectOfType(typeof(CheatMenu)));
		}
	}
}
