using System;
using System.IO;
using Xunit;

public class SavedStateTests
{
	// The player's state is saved to Player.txt as the game saves it, and read back whole when the game starts again.
	[Fact]
	public void SavedStateSurvivesASaveAndTheNextStart()
	{
		using (Device device = new Device().Boot())
		{
			// The start uploads the state once (game_start); what follows is saved after it.
			string uploaded = device.SavedState;
			Assert.True(device.RunUntil(() => File.Exists(uploaded)));
			PlayerStateManager.PersistantData data = PlayerStateManager.Instance.Data;
			data.consumable_state["item_grenade"] = new ConsumableState("item_grenade", 7);
			AccountManager.Instance.startSuperConsumable("kr_minionExtractor", false);
			double boostStart = data.super_consumable_state["kr_minionExtractor"].startTime;
			// Definitions come from the server: a boost whose item it no longer lists is still saved.
			data.super_consumable_state["kr_retired"] = new SuperConsumableState { id = "kr_retired", startTime = 1700000000.5 };
			data.in_progress_missions["story_01_03_jack_jewels"] = new MissionState { name = "story_01_03_jack_jewels", objective_progress = 3, objective_required = 9, xpMod = 1.1f, coinMod = 0.3f, missionStartTime = 1700000000.25 };
			data.recentPurchases.Add(new RecentPurchase { purhcaseTime = 1700000123.5, purchaseAmount = 4.99f });
			data.dravotix_builds["kr_blaze"] = new DravotixBuild("kr_blaze") { weapon_id = "kr_waterCannon" };
			data.weapon_upgrades["kr_waterCannon"] = new UpgradeStats { power = 2, upgradingStat = DravotixStoreData.POWER, upgradeStartTime = 1700000000.5, upgradeEndTime = 1700003600.75 };
			data.stageScores["bankDistrict"] = 0.7f;
			data.pastRewards.Add(150);

			PlayerStateManager.Instance.Save();
			device.Run(PlayerStateManager.Instance.saveGracePeriod + 0.5f);
			// Closing the game uploads the save, which the next start loads from the server; a short last frame gives the
			// close time a fraction of a second.
			UnityEngine.EngineLoop.Step(0.01f);
			device.Quit();
			Assert.True(device.RunUntil(() => File.Exists(uploaded) && File.ReadAllText(uploaded).Contains("kr_retired")));
			DateTime closed = data.config.last_close_time;
			Assert.NotEqual(0, closed.Ticks % TimeSpan.TicksPerSecond);

			using (Device again = new Device(device))
			{
				// The close time as loaded, before the start's own upload stamps it again.
				FirstScene.Build("127.0.0.1:" + again.Server.Port);
				Assert.True(again.RunUntil(() => PlayerStateManager.Instance.Data != null && PlayerStateManager.Instance.Data.config.last_close_time.Ticks == closed.Ticks));
				Assert.Equal(closed.Kind, PlayerStateManager.Instance.Data.config.last_close_time.Kind);
				Assert.True(again.RunUntil(() => Bootloader.Instance.hasFinishedLoading));
				PlayerStateManager.PersistantData loaded = PlayerStateManager.Instance.Data;
				Assert.NotSame(data, loaded);
				Assert.Equal(7, loaded.consumable_state["item_grenade"].count);
				Assert.Equal("item_grenade", loaded.consumable_state["item_grenade"].ent_id);
				Assert.Equal(boostStart, loaded.super_consumable_state["kr_minionExtractor"].startTime);
				Assert.Equal(1700000000.5, loaded.super_consumable_state["kr_retired"].startTime);
				MissionState mission = loaded.in_progress_missions["story_01_03_jack_jewels"];
				Assert.Equal(new object[] { 3, 9, 1.1f, 0.3f, 1700000000.25 }, new object[] { mission.objective_progress, mission.objective_required, mission.xpMod, mission.coinMod, mission.missionStartTime });
				RecentPurchase purchase = Assert.Single(loaded.recentPurchases);
				Assert.Equal(1700000123.5, purchase.purhcaseTime);
				Assert.Equal(4.99f, purchase.purchaseAmount);
				Assert.True(new DravotixBuild("kr_blaze") { weapon_id = "kr_waterCannon" }.Equals(loaded.dravotix_builds["kr_blaze"]));
				UpgradeStats upgrade = loaded.weapon_upgrades["kr_waterCannon"];
				Assert.Equal(new object[] { 2, DravotixStoreData.POWER, 1700000000.5, 1700003600.75 }, new object[] { upgrade.power, upgrade.upgradingStat, upgrade.upgradeStartTime, upgrade.upgradeEndTime });
				Assert.Equal(0.7f, loaded.stageScores["bankDistrict"]);
				Assert.Equal(new[] { 150 }, loaded.pastRewards);
			}
		}
	}
}
