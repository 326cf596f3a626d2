using UnityEngine;
using Xunit;

// The phone's language: the game's texts read in it, and in English for a language that the game lacks.
public class LanguageTests
{
	[Fact]
	public void AFrenchPhoneReadsTheCityAndADistrictInFrenchAndAnUnknownLanguageReadsEnglish()
	{
		Device device = BuildMenuTests.Veteran();
		Application.systemLanguage = SystemLanguage.French;
		using (Scenes.InCity(device))
		{
			// The city's story button shows the story mission's objective; the bank district's payout menu its name and
			// capacity.
			CityHUD city = (CityHUD)HUD.Instance;
			city.storyButton.SendMessage("OnButtonClicked");
			Assert.True(device.RunUntil(() => city.missionObjectiveDisplay.displayTitle.Text == "Reprendre le Quartier de la Police", 5f));
			Scenes.InDistrict("bankDistrict", null, device);
			PayOutMenuScript payout = ((MapCustomizationHud)HUD.Instance).PayOutMenu.GetComponent<PayOutMenuScript>();
			Assert.Equal("Banque municipale", payout.titleText.Text);
			Assert.Equal("Capacité : 0 / 200", payout.statusbarCurrent.Text);
			device.Quit();

			using (Device again = new Device(device))
			{
				Application.systemLanguage = SystemLanguage.Unknown;
				Scenes.InCity(again);
				city = (CityHUD)HUD.Instance;
				city.storyButton.SendMessage("OnButtonClicked");
				Assert.True(again.RunUntil(() => city.missionObjectiveDisplay.displayTitle.Text == "Take back the Police District", 5f));
			}
		}
	}
}
