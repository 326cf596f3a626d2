using UnityEngine;
using Xunit;

// The city HUD's menus: Options (sound and music kept across starts) and, in a developer's configuration, the cheat menu.
public class OptionsTests
{
	internal static void Tap(Component screen, string button)
	{
		ComplexGuiUtilities.FindRecursively(screen.transform, button).SendMessage("OnButtonClicked");
	}

	static OptionsPopup OpenOptions(Device device)
	{
		Tap(HUD.Instance, "btn_settings");
		device.Run(0.2f);
		return (OptionsPopup)Object.FindObjectOfType(typeof(OptionsPopup));
	}

	[Fact]
	public void TheSoundAndMusicTogglesAreKeptAfterARestart()
	{
		using (Device device = Scenes.InCity())
		{
			OptionsPopup options = OpenOptions(device);
			GameObject version = HUD.Instance.transform.Find("version").gameObject;
			Assert.False(version.activeSelf);
			Assert.True(options.sfxButton.IsOn && options.musicButton.IsOn);
			Assert.True(options.sfxButton.onObj.activeSelf && !options.sfxButton.offObj.activeSelf);
			options.sfxButton.SendMessage("OnButtonClicked");
			options.musicButton.SendMessage("OnButtonClicked");
			Assert.Equal(0f, SoundManager.Instance.GetEffectsVolume());
			Assert.Equal(0f, SoundManager.Instance.getMusicVolume());
			Tap(options, "btn_back");
			device.Run(0.2f);
			Assert.Null(Object.FindObjectOfType(typeof(OptionsPopup)));
			// The HUD's parts that the popup put away come back.
			Assert.True(version.activeSelf);

			// Closed, its calls in flight answered, and started again on the same device.
			device.Quit();
			Assert.True(device.RunUntil(() => !EngineLoop.RequestsPending));
			using (Device again = Scenes.InCity(new Device(device)))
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
		using (Device device = new Device())
		{
			// A developer's configuration; the README's start stays production, where the city's HUD drops the button.
			Scenes.Holds("cityView", () => ConfigurationManager.Instance.cheatModeEnabled = true);
			Scenes.InCity(device);
			Tap(HUD.Instance, "btn_cheat");
			device.Run(0.2f);
			CheatMenu menu = (CheatMenu)Object.FindObjectOfType(typeof(CheatMenu));

			AccountManager account = AccountManager.Instance;
			int coins = account.Coins, bricks = account.Bricks, tickets = account.Tickets, level = account.Level;
			foreach (string button in new[] { "coinsButton", "bricksButton", "ticketsButton", "levelButton", "missionChanceButton" })
				Tap(menu, button);
			Assert.Equal(new[] { coins + 1000000, bricks + 250000, tickets + 50, level + 1, 5 },
				new[] { account.Coins, account.Bricks, account.Tickets, account.Level, account.MissionChance });
			Tap(menu, "closeButton");
			device.Run(0.2f);
			Assert.Null(Object.FindObjectOfType(typeof(CheatMenu)));
		}
	}
}
