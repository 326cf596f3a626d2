using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The first-time tutorial: a new account led by taps from the city's story to the end of the flow, the popups of a
// story sequence, and the sequence of a district entered for the first time.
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
		Assert.True(device.RunUntil(() => (shown = Object.FindObjectsOfType(typeof(Tutorial)).Cast<Tutorial>().FirstOrDefault(t => t.speech != null && t.speech.Text == text)) != null));
		return shown;
	}

	// A step as the save uploaded to the server holds it (read while the server may still be writing it).
	static bool UploadedStep(string file, TutorialManager.TUTORIAL_STEPS step)
	{
		try { return (bool)JsonNode.Parse((string)JsonNode.Parse(File.ReadAllText(file))["data"])["tutorial_states"][(int)step]; }
		catch (System.Exception) { return false; }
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

	// A tutorial object of the HUD up now (the district's, made again after each fight), once it shows.
	static GameObject Step<T>(Device device, System.Func<T, GameObject> step) where T : HUD
	{
		T hud = null;
		Assert.True(device.RunUntil(() => (hud = HUD.Instance as T) != null && step(hud) != null && step(hud).activeSelf));
		return step(hud);
	}

	// A tutorial object of a view, once it shows.
	static GameObject Shows(Device device, GameObject step)
	{
		Assert.True(device.RunUntil(() => step != null && step.activeSelf));
		return step;
	}

	// A tutorial's button, or a button, tapped.
	static void Tap(Component step)
	{
		step.GetComponentInChildren<GUIButton>().SendMessage("OnButtonClicked");
	}

	static void Tap(GameObject step)
	{
		Tap(step.transform);
	}

	// The bank district's scene: the fight's HUD, a plot for a turret and one for a building that holds a rubble.
	static void Bank()
	{
		Scenes.Holds("Level_1_Bank", () => Scenes.District("bankDistrict", map =>
		{
			map.gameHUD = Scenes.Load("ShootingHUD");
			Scenes.Plot(map, "plot_01", Building.BUILDING_TYPE.TURRET);
			Scenes.Plot(map, "plot_03", Building.BUILDING_TYPE.SUPPLY_BUILDING, "rubble_small");
		}));
	}

	// The city's story button shows the bank's indicator, whose tap enters the district.
	static void IntoTheBank(Device device)
	{
		CityHUD city = null;
		Assert.True(device.RunUntil(() => (city = HUD.Instance as CityHUD) != null && city.unpinnedRoot.childCount > 0));
		city.storyButton.SendMessage("OnButtonClicked");
		CityDistrictIndicator bank = null;
		Assert.True(device.RunUntil(() => (bank = city.unpinnedRoot.GetComponentsInChildren<CityDistrictIndicator>().SingleOrDefault()) != null));
		Assert.Equal("btn_LocationBLUE", bank.name);
		bank.SendMessage("OnButtonClicked");
		Assert.True(device.RunUntil(() => HUD.Instance is MapCustomizationHud && HUD.Instance.gameObject.activeInHierarchy));
	}

	// A timer finished at once with bricks, from the context HUD's button.
	internal static void FinishNow(Device device, GameObject button)
	{
		button.SendMessage("OnButtonClicked");
		InvasionTests.Shown<FinishNowMenuPopupScript>(device).transform.Find("btn_confirm").SendMessage("OnButtonClicked");
	}

	// The fight started from the pre-battle popup and won: a survive runs out its time with the player standing; a defend
	// (the supply plot is a target) has no clock and is won once the enemies it sends are beaten, each hit by the player
	// a few frames after it came (it makes its corpse in its first 0.1 s). The victory's finish returns to the district.
	static void Win(Device device, PreBattlePopup popup)
	{
		Beat(device, popup).finishBtn.SendMessage("OnButtonClicked");
	}

	// The same, up to the victory shown; the caller may wait its own way (InvasionTests.Stories closes a story's popups).
	internal static VictoryPopup Beat(Device device, PreBattlePopup popup, System.Func<Device, System.Func<bool>, bool> wait = null)
	{
		popup.startBattleButton.SendMessage("OnButtonClicked");
		int frame = 0;
		Zombie[] come = new Zombie[0];
		Assert.True((wait ?? ((d, until) => d.RunUntil(until)))(device, () =>
		{
			if (frame++ % 5 > 0) return Object.FindObjectOfType(typeof(VictoryPopup)) != null;
			bool defend = MapManager.Shooting && MapManager.Instance.targetedPlot != null;
			foreach (Zombie enemy in come.Where(e => e != null && defend))
				enemy.SendMessage("OnTakeDamage", new DamageEvent(DamageEvent.DamageSourceType.PLAYER_WEAPON, "kr_dartGun", 10000f, PlayerCharacter.Instance.gameObject, enemy.transform.position));
			come = defend ? InvasionTests.Enemies() : new Zombie[0];
			return Object.FindObjectOfType(typeof(VictoryPopup)) != null;
		}));
		return InvasionTests.Shown<VictoryPopup>(device);
	}

	static bool Seen(TutorialManager.TUTORIAL_STEPS step)
	{
		return TutorialManager.Instance.hasSeenTutorial(step);
	}

	// A new account is led by taps from the city's story through the first fight, the turret, the HQ store, the rubble
	// and the building steps and the FTUE fight to the step after the first mission-complete popup (AFTER_FTUE). Started
	// again after its first fight, the game resumes at the step reached; the daily bonus is offered from the first start
	// after the flow.
	[Fact]
	public void ANewAccountIsLedByTapsThroughTheFirstTimeFlow()
	{
		using (Device device = Scenes.InCity())
		{
			// The city's story popups, with the city's UI held back; the invasion cloud moves over the bank; the HUD's
			// bubbles follow, the second closed by the story button, which leads into the bank.
			foreach (string step in new[] { "tutorial_story_1", "tutorial_story_2", "tutorial_story_9", "tutorial_story_10" })
			{
				Tap(StoryStep(device, step));
				Assert.False(AccountManager.Instance.allowCityUI);
			}
			Assert.Same(CityUI.Instance.cityLocationsByDistrictId["bankDistrict"].cloudMount, CityUI.Instance.plotInvasion.transform.parent);
			Tap(Step<CityHUD>(device, h => h.tutorialStep51));
			Step<CityHUD>(device, h => h.tutorialStep211);
			Bank();
			IntoTheBank(device);
			Assert.True(AccountManager.Instance.allowCityUI);

			// In the bank its story popup, then the spotlight on the story button; the story's play opens the pre-battle
			// popup, whose start leads into the first fight and its popups. Won, the tutorial is complete; the victory
			// levels the player up.
			Tap(StoryStep(device, "tutorial_story_14"));
			Step<MapCustomizationHud>(device, h => h.tutorialStepSpotlight);
			InvasionTests.StoryItem(device).playButton.SendMessage("OnButtonClicked");
			InvasionTests.Shown<PreBattlePopup>(device).startBattleButton.SendMessage("OnButtonClicked");
			Tap(StoryStep(device, "tutorial_story_17"));
			Tap(StoryStep(device, "tutorial_story_18"));
			Assert.True(device.RunUntil(() => Seen(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE)));
			InvasionTests.Shown<VictoryPopup>(device).finishBtn.SendMessage("OnButtonClicked");
			Transform levelUp = InvasionTests.Shown<LevelUpMenu>(device).transform.Find("btn_continue");
			levelUp.SendMessage("OnButtonClicked");
			levelUp.SendMessage("OnButtonClicked");
			device.Quit();
			string uploaded = device.SavedState;
			Assert.True(device.RunUntil(() => UploadedStep(uploaded, TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE)));

			// Started again, the city offers no daily bonus yet and resumes at its store step, which leads into the bank again.
			using (Device again = Scenes.InCity(new Device(device)))
			{
				Bank();
				Step<CityHUD>(again, h => h.tutorialStep211);
				Assert.Null(Object.FindObjectOfType(typeof(DailyBonusPopup)));
				IntoTheBank(again);

				// The turret: two popups, the bubble on the turret plot, whose menu's popup is tapped away before the turret
				// is bought; after the congratulations a bubble waits for a fight.
				Tap(StoryStep(again, "tutorial_story_33"));
				Tap(StoryStep(again, "tutorial_story_34"));
				Step<MapCustomizationHud>(again, h => h.tutorialStep6);
				BuyOnSpotMenuScript menu = BuildMenuTests.Menu(again, "plot_01");
				Tap(Shows(again, menu.tutorial6));
				Shows(again, menu.tutorial3);
				BuildMenuTests.Buy(again, menu, "turret_basic");
				Tap(Step<MapCustomizationHud>(again, h => h.congratsTutorial2));
				Step<MapCustomizationHud>(again, h => h.lastTutorial3);
				Tap(Step<MapCustomizationHud>(again, h => h.genericStartButton));
				Win(again, InvasionTests.Shown<PreBattlePopup>(again));

				// The HQ store: its steps tapped away until its close button shows; a fight after its popup, whose pre-battle
				// popup shows the health steps, the first closed by the next kreon.
				Step<MapCustomizationHud>(again, h => h.lastTutorial);
				HUD.Instance.transform.Find("btn_dravotixHQ").SendMessage("OnButtonClicked");
				DravotixStoreMenu store = InvasionTests.Shown<DravotixStoreMenu>(again);
				GameObject shown = null;
				while (again.RunUntil(() => (shown = store.tutorials1.FirstOrDefault(t => t != null && t.activeSelf)) != null || store.closeBtn.activeSelf) && shown != null)
				{
					Tap(shown);
					again.Run(0.1f);
				}
				store.closeBtn.SendMessage("OnButtonClicked");
				Assert.True(again.RunUntil(() => Seen(TutorialManager.TUTORIAL_STEPS.STORE_TUTORIAL)));
				Tap(Step<MapCustomizationHud>(again, h => h.afterStoreTutorial));
				Tap(Step<MapCustomizationHud>(again, h => h.genericStartButton));
				PreBattlePopup preBattle = InvasionTests.Shown<PreBattlePopup>(again);
				Shows(again, preBattle.tutorialhealth1);
				preBattle.nextBtn.SendMessage("OnButtonClicked");
				Shows(again, preBattle.tutorialhealth2);
				Win(again, preBattle);

				// The rubble: its plot's context HUD points at the clear button, then at the finish, paid with bricks.
				Step<MapCustomizationHud>(again, h => h.tutorialStep7);
				Scenes.Plot("plot_03").SendMessage("OnButtonClicked");
				BuildingContextHUD context = BuildMenuTests.Context;
				Shows(again, context.tutorial11);
				context.clearRubbleButton.SendMessage("OnButtonClicked");
				Shows(again, context.tutorial21);
				FinishNow(again, context.rubbleFinishButton);
				Assert.True(again.RunUntil(() => Seen(TutorialManager.TUTORIAL_STEPS.RUBBLE_TUTORIAL)));

				// The building on the cleared plot: the menu's popups tapped away, the building bought and finished with bricks.
				Step<MapCustomizationHud>(again, h => h.tutorialStep8);
				menu = BuildMenuTests.Menu(again, "plot_03");
				foreach (GameObject step in new[] { menu.tutorial0, menu.tutorial1, menu.tutorial5 })
					Tap(Shows(again, step));
				Shows(again, menu.tutorial11);
				BuildMenuTests.Buy(again, menu, "bldg_supplyDepot");
				Assert.True(again.RunUntil(() => ((MapCustomizationHud)HUD.Instance).tutorialStep8 == null));
				FinishNow(again, context.finishBuildButton);
				Assert.True(again.RunUntil(() => Seen(TutorialManager.TUTORIAL_STEPS.BUILD_TUTORIAL2)));

				// Back from the city the district congratulates; after a fight, the steps before the invasion point at the
				// start button, whose pre-battle popup shows the last two popups: the FTUE fight.
				HUD.Instance.transform.Find("btn_cityView").SendMessage("OnButtonClicked");
				IntoTheBank(again);
				Tap(Step<MapCustomizationHud>(again, h => h.congratsTutorial));
				Tap(Step<MapCustomizationHud>(again, h => h.congratsTutorial2));
				Tap(Step<MapCustomizationHud>(again, h => h.genericStartButton));
				Win(again, InvasionTests.Shown<PreBattlePopup>(again));
				foreach (System.Func<MapCustomizationHud, GameObject> step in new System.Func<MapCustomizationHud, GameObject>[] {
					h => h.tutorialStep9, h => h.preInvasion, h => h.tutorials[2], h => h.tutorials[4], h => h.genericStartButton })
					Tap(Step(again, step));
				preBattle = InvasionTests.Shown<PreBattlePopup>(again);
				Tap(StoryStep(again, "tutorial_story_80"));
				Tap(StoryStep(again, "tutorial_story_81"));
				Assert.True(again.RunUntil(() => Seen(TutorialManager.TUTORIAL_STEPS.FTUE)));
				Win(again, preBattle);

				// A story mission won then (the first fight's, played again) shows its complete popup; once it closes the flow
				// is over, and the district says so.
				Tap(Step<MapCustomizationHud>(again, h => h.storyStartButton.gameObject));
				InvasionTests.Shown<StorySelectPopup>(again).GetComponentsInChildren<StorySelectItem>().Single(i => i.replayStoryText.gameObject.activeSelf).playButton.SendMessage("OnButtonClicked");
				InvasionTests.Shown<PreBattlePopup>(again).startBattleButton.SendMessage("OnButtonClicked");
				MissionCompleteDisplay complete = InvasionTests.Shown<MissionCompleteDisplay>(again);
				Assert.False(Seen(TutorialManager.TUTORIAL_STEPS.AFTER_FTUE));
				InvasionTests.Shown<VictoryPopup>(again).finishBtn.SendMessage("OnButtonClicked");
				Tap(StoryStep(again, "ftue_finish_1"));
				Assert.True(complete == null && Seen(TutorialManager.TUTORIAL_STEPS.AFTER_FTUE));

				// The next start offers the daily bonus.
				again.Quit();
				Assert.True(again.RunUntil(() => UploadedStep(uploaded, TutorialManager.TUTORIAL_STEPS.AFTER_FTUE)));
				using (Device next = Scenes.InCity(new Device(again)))
					InvasionTests.Shown<DailyBonusPopup>(next);
			}
		}
	}
}
