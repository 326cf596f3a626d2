using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The first-time tutorial: the city's story steps, the end of the tutorial's first fight, and the sequence of a district
// entered for the first time.
public class TutorialTests
{
	static string Text(string step)
	{
		return GameDataManager.Instance.tutorialData[step][0].text;
	}

	static Tutorial StoryStep(Device device, string step)
	{
		string text = Text(step);
		Tutorial shown = null;
		Assert.True(device.RunUntil(() => (shown = Object.FindObjectsOfType(typeof(Tutorial)).Cast<Tutorial>().FirstOrDefault(t => t.speech.Text == text)) != null));
		return shown;
	}

	// A step as the save uploaded to the server holds it (read while the server may still be writing it).
	static bool UploadedStep(string file, TutorialManager.TUTORIAL_STEPS step)
	{
		try { return (bool)JsonNode.Parse((string)JsonNode.Parse(File.ReadAllText(file))["data"])["tutorial_states"][(int)step]; }
		catch (System.Exception) { return false; }
	}

	[Fact]
	public void ANewAccountSeesTheCitysStoryStepsOneAfterAnother()
	{
		using (Device device = Scenes.InCity())
		{
			CityHUD hud = (CityHUD)HUD.Instance;
			foreach (string step in new[] { "tutorial_story_1", "tutorial_story_2", "tutorial_story_9", "tutorial_story_10" })
			{
				Tutorial shown = StoryStep(device, step);
				Assert.False(AccountManager.Instance.allowCityUI);
				shown.GetComponentInChildren<GUIButton>().SendMessage("OnButtonClicked");
				device.Run(0.1f);
				Assert.True(shown == null);
			}
			// The invasion cloud has moved over the bank; the HUD's own bubbles follow: the story button's, closed by its button,
			Assert.Same(CityUI.Instance.cityLocationsByDistrictId["bankDistrict"].cloudMount, CityUI.Instance.plotInvasion.transform.parent);
			Assert.True(device.RunUntil(() => hud.tutorialStep51.activeSelf));
			Assert.Equal(Text("tutorial_story_11"), hud.tutorialStep51.GetComponent<Tutorial>().speech.Text);
			hud.tutorialStep51.GetComponentInChildren<GUIButton>().SendMessage("OnButtonClicked");
			// then the next, closed by the story button, which opens the city and shows the bank's indicator,
			Assert.True(device.RunUntil(() => hud.tutorialStep211 != null && hud.tutorialStep211.activeSelf));
			Assert.Equal(Text("tutorial_story_12"), hud.tutorialStep211.GetComponent<Tutorial>().speech.Text);
			hud.storyButton.SendMessage("OnButtonClicked");
			Assert.True(device.RunUntil(() => hud.tutorialStep211 == null && hud.tutorialStep6.activeSelf));
			Assert.True(AccountManager.Instance.allowCityUI);
			Assert.Equal("btn_LocationBLUE", Assert.Single(hud.unpinnedRoot.GetComponentsInChildren<CityDistrictIndicator>()).name);
			// and the last asks for a district, which the player enters next.
			Assert.Equal(Text("tutorial_story_13"), hud.tutorialStep6.GetComponent<Tutorial>().speech.Text);
			device.Run(3f);
			Assert.True(hud.tutorialStep6.activeSelf && hud.tutorialStep3.activeSelf);
		}
	}

	// A sequence shows its rows in order, each in its side's popup (the enemy's is the bad one), each closed by its button.
	[Fact]
	public void ASequenceShowsItsRowsInOrderEachInItsSidesPopup()
	{
		using (Device device = new Device().Boot())
		{
			Assert.True(device.RunUntil(() => Application.loadedLevelName == "cityView"));
			TutorialManager.Instance.showTutorialSequence("story_pre_billy", "IndependantPopup");
			foreach (TutorialData row in GameDataManager.Instance.tutorialData["story_pre_billy"])
			{
				Tutorial shown = null;
				Assert.True(device.RunUntil(() => (shown = (Tutorial)Object.FindObjectOfType(typeof(Tutorial))) != null));
				Assert.Equal(row.tutorialType == TutorialType.ENEMY ? "popup_storyBad" : "popup_storyGood", shown.name);
				Assert.Equal(new[] { row.text, row.dravotixName }, new[] { shown.speech.Text, shown.dravotixName.Text });
				Assert.False(TutorialManager.Instance.tutorialSequenceDone);
				shown.GetComponentInChildren<GUIButton>().SendMessage("OnButtonClicked");
				device.Run(0.1f);
			}
			Assert.True(TutorialManager.Instance.tutorialSequenceDone);
			Assert.Null(Object.FindObjectOfType(typeof(Tutorial)));
		}
	}

	[Fact]
	public void EnteringThePoliceDistrictShowsItsSequenceOnce()
	{
		using (Device device = Scenes.InDistrict("policeDistrict"))
		{
			Tutorial shown = StoryStep(device, "district_open_police");
			// Outside the city the game pauses under the popup, which lights its spotlight.
			Assert.True(device.RunUntil(() => shown.spotlight.activeSelf));
			Assert.True(Time.timeScale < 1f);
			shown.GetComponentInChildren<GUIButton>().SendMessage("OnButtonClicked");
			device.Run(0.1f);
			Assert.True(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.OPEN_POLICE_DISTRICT));
			Assert.Equal(1f, Time.timeScale);

			// Back to the city and into the district again: its sequence is not shown again.
			SceneManager.Instance.OnLoadScene("cityView");
			Assert.True(device.RunUntil(() => Application.loadedLevelName == "cityView"));
			SceneManager.Instance.OnLoadScene(GameDataManager.Instance.districts["policeDistrict"].sceneName);
			Assert.True(device.RunUntil(() => HUD.Instance is MapCustomizationHud && HUD.Instance.gameObject.activeInHierarchy));
			device.Run(3f);
			Assert.DoesNotContain(GameDataManager.Instance.tutorialData["district_open_police"][0].text, Object.FindObjectsOfType(typeof(Tutorial)).Cast<Tutorial>().Select(t => t.speech.Text));
		}
	}

	// The tutorial's first fight is won when its last enemy is gone: from then on the tutorial is complete, also after a
	// restart, where the city goes on to its store step instead of the story.
	[Fact]
	public void WinningTheTutorialsFirstFightCompletesTheTutorialForGood()
	{
		using (Device device = new Device().Boot())
		{
			DamageTests.Fight(device, "inv_bank_defend");
			device.Run(0.1f);
			Assert.True(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE));
			RegimentRunner.Instance.SendMessage("OnSpawnDestroyed");
			device.Run(0.1f);
			Assert.True(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE));

			device.Quit();
			string uploaded = device.SavedState;
			Assert.True(device.RunUntil(() => UploadedStep(uploaded, TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE)));
			using (Device again = Scenes.InCity(new Device(device)))
			{
				Assert.True(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE));
				CityHUD hud = (CityHUD)HUD.Instance;
				again.Run(3.5f);
				Assert.Equal(new[] { hud.tutorialStep211 }, Object.FindObjectsOfType(typeof(Tutorial)).Select(t => ((Tutorial)t).gameObject));
			}
		}
	}
}
