using System.IO;
using UnityEngine;
using Xunit;

// Choosing an avatar: the HUD's avatar_blocker opens the selector, the tapped icon shows on the HUD and is kept in the save.
public class AvatarTests
{
	static AvatarIconMenu Open(Device device)
	{
		HUD.Instance.transform.Find("avatar_blocker").SendMessage("OnButtonClicked");
		device.Run(0.2f);
		return (AvatarIconMenu)Object.FindObjectOfType(typeof(AvatarIconMenu));
	}

	static string Icon(int avatar)
	{
		return GameDataManager.Instance.avatarIcons[avatar.ToString()].iconIdentifier;
	}

	[Fact]
	public void TheChosenAvatarShowsOnTheHudAndStaysAfterARestart()
	{
		using (Device device = Scenes.InCity())
		{
			HUD hud = HUD.Instance;
			foreach (int avatar in new[] { 2, 5 })
			{
				AvatarIconMenu menu = Open(device);
				Assert.Equal(9, menu.avatarScroller.NumberOfEntries);
				// The scroller names its buttons by place, "0" for avatar 1.
				menu.avatarScroller.Entries[avatar - 1].SendMessage("OnButtonClicked");
				device.Run(0.2f);
				Assert.Null(Object.FindObjectOfType(typeof(AvatarIconMenu)));
				Assert.Equal(Icon(avatar), hud.playerIcon.material.mainTexture.name);
			}

			Open(device).closeButton.SendMessage("OnButtonClicked");
			device.Run(0.2f);
			Assert.Null(Object.FindObjectOfType(typeof(AvatarIconMenu)));
			Assert.Equal(Icon(5), hud.playerIcon.material.mainTexture.name);

			device.Run(PlayerStateManager.Instance.saveGracePeriod + 0.5f);
			device.Quit();
			string uploaded = device.SavedState;
			Assert.True(device.RunUntil(() => File.Exists(uploaded) && File.ReadAllText(uploaded).Contains(Icon(5))));

			// The city's HUD, started again, shows the kept icon.
			using (Device again = Scenes.InCity(new Device(device)))
				Assert.Equal(Icon(5), HUD.Instance.playerIcon.material.mainTexture.name);
		}
	}
}
