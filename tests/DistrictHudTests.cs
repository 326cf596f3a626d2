/*
 * Taps buttons under the district HUD that BuildMenuTests.Bank brings up, runs frames, and finds
 * each opened screen by its type; every screen but the story list is then closed with its own
 * button and must be gone.
 */
using UnityEngine;
using Xunit;

// The district's build HUD, entered as the game enters a district: its buttons open their screens.
public class DistrictHudTests
{
	static T Opens<T>(Device device, string button) where T : Component
	{
		HUD.Instance.transform.Find(button).SendMessage("OnButtonClicked");
		device.Run(1.5f);
		T screen = (T)Object.FindObjectOfType(typeof(T));
		Assert.NotNull(screen);
		return screen;
	}

	/// <summary>
	/// Passes only when no object of the screen's type is left after one second, not just this one.
	/// </summary>
	static void Closes(Device device, Component screen, string button)
	{
		System.Type type = screen.GetType();
		screen.transform.Find(button).SendMessage("OnButtonClicked");
		device.Run(1f);
		Assert.Null(Object.FindObjectOfType(type));
	}

	[Fact]
	public void TheBuildHudsButtonsOpenTheHQStoreAvatarsCollectionsAndStoryList()
	{
		using (Device device = BuildMenuTests.Bank(BuildMenuTests.Veteran(), map => { }))
		{
			Closes(device, Opens<DravotixStoreMenu>(device, "btn_dravotixHQ"), "CloseButton");
			Closes(device, Opens<AvatarIconMenu>(device, "avatar_blocker"), "btn_X");
			Closes(device, Opens<TokenPopup>(device, "btn_collections"), "btn_X");
			Opens<StorySelectPopup>(device, "btn_story");
		}
	}
}
