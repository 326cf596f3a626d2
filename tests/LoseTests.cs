using UnityEngine;
using Xunit;

// A lost invasion: the fight's HUD shows the failure popup, once.
public class LoseTests
{
	[Fact]
	public void AnInvasionOutOfTimeShowsTheFailurePopupOnce()
	{
		using (Device device = new Device().Boot())
		{
			DamageTests.Fight(device, "inv_bank_defend");
			RegimentRunner.Instance.OutOfTime();
			device.Run(0.5f);
			Object[] popups = Object.FindObjectsOfType(typeof(FailurePopup));
			Assert.Single(popups);
			FailurePopup popup = (FailurePopup)popups[0];
			Assert.Equal(GameDataManager.Instance.invasions["inv_bank_defend"].failedDescription, popup.newspaperTitle.Text);
			// The player's character stands on the popup, as the current build dresses it.
			Transform character = popup.dravotixMount.GetChild(0);
			Assert.Equal("kr_rookie_hat", ComplexGuiUtilities.FindRecursively(character, "mount_hat").GetChild(0).name);
			Assert.True(character.GetComponentInChildren<Animation>().IsPlaying("player_lose"));
			// Not after a retry: the retry shows no cost.
			Assert.Equal("0", popup.upCostText.Text);
			Assert.Equal(1, PopupManager.Instance.GetCurrentPopupCount());

			RegimentRunner.Instance.OutOfTime();
			device.Run(0.5f);
			Assert.Single(Object.FindObjectsOfType(typeof(FailurePopup)));
			Assert.Equal(1, PopupManager.Instance.GetCurrentPopupCount());
		}
	}
}
