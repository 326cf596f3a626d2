using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The first-time tutorial: the city's story steps, the end of the tutorial's first fight, and the sequence of a district
// entered for the first time.
public class TutorialTests
{
	// The city's HUD with the objects its tutorial turns on (its own Start needs the whole city scene, so the tutorial is
	// started by name as Start starts it).
	static CityHUD CityTutorial()
	{
		CityHUD hud = AvatarTests.CityHud();
		hud.storyButton = FirstScene.Child(hud.gameObject, "btn_story");
		hud.storyButton.AddComponent<Animation>().clips = new[] { new AnimationClip { name = "tut_pulse", length = 1f } };
		foreach (string step in new[] { "tutorialStep2", "tutorialStep211", "tutorialStep3", "tutorialStep5", "tutorialStep51", "tutorialStep6" })
		{
			GameObject o = FirstScene.Child(hud.gameObject, step);
			o.SetActive(false);
			typeof(CityHUD).GetField(step).SetValue(hud, o);
		}
		hud.StartCoroutine("waitThenSpawnTutorials");
		return hud;
	}

	static Tutorial StoryStep(Device device, string step)
	{
		string text = GameDataManager.Instance.tutorialData[step][0].text;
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
		using (Device device = new Device().Boot())
		{
			Assert.True(device.RunUntil(() => Application.loadedLevelName == "cityView"));
			CityTutorial();
			foreach (string step in new[] { "tutorial_story_1", "tutorial_story_2" })
			{
				Tutorial shown = StoryStep(device, step);
				Assert.False(AccountManager.Instance.allowCityUI);
				shown.GetComponentInChildren<GUIButton>().SendMessage("OnButtonClicked");
				device.Run(0.1f);
				Assert.True(shown == null);
			}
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
			string uploaded = Path.Combine(device.Server.AccountFolder(AccountManager.Instance.Username), "state", "Player.txt.json");
			Assert.True(device.RunUntil(() => UploadedStep(uploaded, TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE)));
			using (Device again = new Device(device).Boot())
			{
				Assert.True(again.RunUntil(() => Application.loadedLevelName == "cityView"));
				Assert.True(TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE));
				CityHUD hud = CityTutorial();
				again.Run(3.5f);
				Assert.True(hud.tutorialStep211.activeSelf);
				Assert.Empty(Object.FindObjectsOfType(typeof(Tutorial)));
			}
		}
	}
}
