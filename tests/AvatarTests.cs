using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// Choosing an avatar: the HUD's avatar_blocker opens the selector, the tapped icon shows on the HUD and is kept in the save.
public class AvatarTests
{
	// The city's HUD with the avatar button and the player icon; the rest of its Start needs the city scene, so it stays off.
	internal static CityHUD CityHud()
	{
		CityHUD hud = new GameObject("CityHUD").AddComponent<CityHUD>();
		hud.enabled = false;
		hud.guiObjectsToDisableWhileMenuIsOpen = new List<GameObject>();
		hud.playerIcon = FirstScene.Child(hud.gameObject, "playerIcon").AddComponent<MeshRenderer>();
		FirstScene.Child(hud.gameObject, "avatar_blocker").AddComponent<GUIButton>();
		return hud;
	}

	static AvatarIconMenu Open(Device device, HUD hud)
	{
		hud.transform.Find("avatar_blocker").SendMessage("OnButtonClicked");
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
		using (Device device = new Device().Boot())
		{
			Assert.True(device.RunUntil(() => Application.loadedLevelName == "cityView"));
			CityHUD hud = CityHud();
			foreach (int avatar in new[] { 2, 5 })
			{
				AvatarIconMenu menu = Open(device, hud);
				Assert.Equal(9, menu.avatarScroller.NumberOfEntries);
				// The scroller names its buttons by place, "0" for avatar 1.
				menu.avatarScroller.Entries[avatar - 1].SendMessage("OnButtonClicked");
				device.Run(0.2f);
				Assert.Null(Object.FindObjectOfType(typeof(AvatarIconMenu)));
				Assert.Equal(Icon(avatar), hud.playerIcon.material.mainTexture.name);
			}

			Open(device, hud).closeButton.SendMessage("OnButtonClicked");
			device.Run(0.2f);
			Assert.Null(Object.FindObjectOfType(typeof(AvatarIconMenu)));
			Assert.Equal(Icon(5), hud.playerIcon.material.mainTexture.name);

			device.Run(PlayerStateManager.Instance.saveGracePeriod + 0.5f);
			device.Quit();
			string uploaded = Path.Combine(device.Server.AccountFolder(AccountManager.Instance.Username), "state", "Player.txt.json");
			Assert.True(device.RunUntil(() => File.Exists(uploaded) && File.ReadAllText(uploaded).Contains(Icon(5))));

			using (Device again = new Device(device).Boot())
			{
				// A HUD's own start shows the kept icon.
				HUD restarted = new GameObject("HUD").AddComponent<HUD>();
				restarted.superItemsMount = FirstScene.Child(restarted.gameObject, "superItemsMount").transform;
				restarted.playerIcon = FirstScene.Child(restarted.gameObject, "playerIcon").AddComponent<MeshRenderer>();
				again.Run(0.1f);
				Assert.Equal(Icon(5), restarted.playerIcon.material.mainTexture.name);
			}
		}
	}
}
