/*
 * Tests of the UI layer, run on a reset EngineLoop or on a booted Device. The button test drives a
 * GUIButton with the messages a touch would send, through Tap, and expects the popup's cancel
 * callback to fire only once the button is enabled, active and not forced up. The other tests
 * check translated texts and their placeholders, encounter draws weighted by level, and that
 * server time and save stamps are Unix seconds under a zone far from UTC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The game's UI layer: button clicks, texts with placeholders, weighted picks and Unix time.
public class GuiTests
{
	[Fact]
	public void ADisabledOrInactiveButtonSendsNoClick()
	{
		EngineLoop.Reset();
		GameDataManager.globalButtonDownSfx = null;
		CancelPopupPrefab popup = new GameObject("CancelPopupPrefab").AddComponent<CancelPopupPrefab>();
		int cancels = 0;
		popup.cancelButtonPressed = () => cancels++;
		GUIButton button = FirstScene.Child(popup.gameObject, "btn_cancel").AddComponent<GUIButton>();
		GameObject up = FirstScene.Child(button.gameObject, "up"), grey = FirstScene.Child(button.gameObject, "grey");
		// The press child is made but not kept, so all three state children exist before the
		// button's Start runs on the next step.
		FirstScene.Child(button.gameObject, "press");
		button.disable(); // before Start, as a menu does right after making it
		// This step runs Start after disable(), so the asserts below show the disabled look
		// surviving Start.
		EngineLoop.Step(1f / 30f);
		Tap(button);
		Assert.True(grey.activeSelf && !up.activeSelf);
		Assert.Equal(0, cancels);

		button.enable();
		button.inactive = true;
		Tap(button);
		Assert.Equal(0, cancels);

		button.inactive = false;
		button.SendMessage("OnButtonPressed");
		// Pressed, then forced up before the click: the click must be dropped.
		button.forcedUp = true; // a Scroller took the touch over for a drag
		button.SendMessage("OnButtonClicked");
		Assert.Equal(0, cancels);

		Tap(button);
		Assert.Equal(1, cancels);
		Assert.True(up.activeSelf && !grey.activeSelf);
		EngineLoop.Step(1f / 30f);
		// Unity's overloaded == makes a destroyed object equal null, so this passes once the popup
		// is gone after a step.
		Assert.True(popup == null);
		EngineLoop.Reset();
	}

	[Fact]
	public void TextsAreTranslatedThenTheirPlaceholdersReplaced()
	{
		using (Device device = new Device().Boot())
		{
			GameObject go = new GameObject("finishnow_popup");
			FinishNowMenuPopupScript popup = go.AddComponent<FinishNowMenuPopupScript>();
			popup.titleText = FirstScene.Text(go, "title");
			popup.mainMessage = FirstScene.Text(go, "message");
			popup.buttonPriceDisplay = FirstScene.Text(go, "price");
			popup.tokenPopupSetup();
			string price = GameDataManager.Instance.integerConstants["TOKEN_REFILL"].ToString();
			Assert.Equal("Refill?", popup.titleText.Text);
			Assert.Equal("Refill tokens for " + price + " bricks?", popup.mainMessage.Text); // key cut to 25 characters
			Assert.Equal(price, popup.buttonPriceDisplay.Text);

			TextProcessor text = FirstScene.Text(go, "other");
			text.OnSetTextWithSingleReplace("(Level XXX)", "5"); // brackets left out of the key
			Assert.Equal("(Level 5)", text.Text);
			text.OnSetTextWithDoubleReplace("Replace XXX with YYY?", "Hat", "Suit");
			Assert.Equal("Replace Hat with Suit?", text.Text);
		}
	}

	[Fact]
	public void EncountersNeverDrawEnemiesWeightedToZero()
	{
		using (Device device = new Device().Boot())
		{
			GameDataManager data = GameDataManager.Instance;
			// This precondition makes the zero-weight claim meaningful: the slinger is above the
			// player's level.
			Assert.True(data.enemies["enemy_slinger"].minLevel > AccountManager.Instance.Level);
			// Members above the player's level weigh nothing.
			string[] drawn = data.GetEncounter("enc_grunts", "bankDistrict", 300, 0).Select(e => e.id).ToArray();
			// With 300 draws, both allowed members are all but sure to appear.
			Assert.DoesNotContain("enemy_slinger", drawn);
			Assert.Contains("enemy_thug", drawn);
			Assert.Contains("enemy_bandit", drawn);
			// With one id allowed, the ids not drawn first are weighted to zero for the rest.
			Assert.Single(data.GetEncounter("enc_grunts", "bankDistrict", 60, 1).Select(e => e.id).Distinct());
		}
	}

	[Fact]
	public void ServerTimeAndSaveStampsAreUnixTimeInAnyTimeZone()
	{
		using (Device device = new Device().Boot())
		{
			string zone = Environment.GetEnvironmentVariable("TZ");
			try
			{
				Environment.SetEnvironmentVariable("TZ", "Pacific/Auckland"); // a phone far from UTC
				// TimeZoneInfo caches the local zone, so the cache is cleared after changing TZ
				// here and again when restoring it.
				TimeZoneInfo.ClearCachedData();
				long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
				// The ±60 s window allows for the gap between the server's clock and this read.
				Assert.InRange(WebRequestManager.Instance.serverSecondsSinceEpoc, now - 60, now + 60);
				PlayerPrefs.DeleteKey("Player.txt");
				PlayerStateManager.Instance.Save();
				// Three seconds of running give the save time to reach PlayerPrefs before it is
				// read.
				device.Run(3f);
				Assert.InRange(PlayerPrefs.GetInt("Player.txt"), now - 60, now + 60);
			}
			finally
			{
				Environment.SetEnvironmentVariable("TZ", zone);
				TimeZoneInfo.ClearCachedData();
			}
		}
	}

	/// <summary>
	/// The three messages in a touch's order: press, click, release.
	/// </summary>
	static void Tap(GUIButton button)
	{
		button.SendMessage("OnButtonPressed");
		button.SendMessage("OnButtonClicked");
		button.SendMessage("OnButtonDepressed");
	}
}
