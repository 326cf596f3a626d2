using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ServerStandIn;
using UnityEngine;
using Xunit;

// Friends and reinforcements: two phones on one server, linked through the game's social calls, see each other in the
// friends popup, send each other sidekicks, and use them as reinforcements.
public class FriendTests
{
	// A phone of its own (its device id names its account), booted into the city.
	static Device Phone(string deviceId, Func<Device> make)
	{
		SystemInfo.deviceUniqueIdentifier = deviceId;
		return Scenes.InCity(make());
	}

	// A new phone whose player the operator has moved past the first-time tutorial (a reset that skips it, taken at its
	// start), after which a fight opens with the pre-battle popup.
	static Device Veteran()
	{
		Device device = new Device();
		device.Queue(Device.SkipTutorial);
		return device;
	}

	static void Link(Device device, string socialId)
	{
		bool linked = false;
		WebRequestManager.Instance.RegisterSocialAccount("facebook", socialId, () => linked = true, Assert.Fail);
		Assert.True(device.RunUntil(() => linked));
	}

	// Closing the game uploads its save, from which the server tells friends the player's level and icon.
	static void Close(Device device, string icon)
	{
		device.Quit();
		string uploaded = device.SavedState;
		Assert.True(device.RunUntil(() => File.Exists(uploaded) && File.ReadAllText(uploaded).Contains(icon)));
	}

	static FriendPopup OpenFriends(Device device)
	{
		HUD.Instance.transform.Find("btn_friends").SendMessage("OnButtonClicked");
		device.Run(0.2f);
		return (FriendPopup)UnityEngine.Object.FindObjectOfType(typeof(FriendPopup));
	}

	// The pre-battle popup of the story invasion, as the story list's play button opens it in the story mission's district.
	static PreBattlePopup PreBattle(Device device)
	{
		Scenes.InDistrict(MissionManager.Instance.getCurrentStoryMissionData().locationID, null, device);
		MapManager.Instance.StartStoryInvasion();
		Assert.True(device.RunUntil(() => UnityEngine.Object.FindObjectOfType(typeof(PreBattlePopup)) != null));
		device.Run(0.5f);
		return (PreBattlePopup)UnityEngine.Object.FindObjectOfType(typeof(PreBattlePopup));
	}

	static T Answer<T>(Device device, Action<Action<T>, Action<string>> call) where T : class
	{
		T answer = null;
		call(a => answer = a, Assert.Fail);
		Assert.True(device.RunUntil(() => answer != null));
		return answer;
	}

	static string Refusal(Device device, Action<Action<string>> call)
	{
		string error = null;
		call(e => error = e);
		Assert.True(device.RunUntil(() => error != null));
		return error;
	}

	[Fact]
	public void LinkedFriendsSeeEachOtherAndASentSidekickIsAReinforcement()
	{
		string ownId = SystemInfo.deviceUniqueIdentifier;
		try
		{
			using (Device a = Phone("phone-a", Veteran))
			{
				Link(a, "fb-a");
				HUD.Instance.changeAvatarIcon("avatar_03");
				AccountManager.Instance.SetLevel(4);
				Close(a, "avatar_03");

				using (Device b = Phone("phone-b", () => new Device(a.Server)))
				{
					Link(b, "fb-b");
					HUD.Instance.changeAvatarIcon("avatar_07");
					int friendA = Assert.Single(Answer<List<int>>(b, (ok, fail) => WebRequestManager.Instance.RegisterFriends("facebook", new List<string> { "fb-a" }, ok, fail)));
					SendDravotixResult sent = Answer<SendDravotixResult>(b, (ok, fail) => WebRequestManager.Instance.SendSidekick(friendA, ok, fail));
					Assert.Equal(new[] { 4, 4 }, new[] { sent.sends_remaining, sent.sidekick_count });
					Refusal(b, fail => WebRequestManager.Instance.SendSidekick(friendA, r => { }, fail));
					FriendManager.Instance.Load();
					Assert.True(b.RunUntil(() => FriendManager.Instance.Friends.Count == 1));

					FriendPopup popup = OpenFriends(b);
					FriendItem item = Assert.Single(popup.GetComponentsInChildren<FriendItem>());
					Assert.Equal(new[] { "phone-a", "4", "avatar_03" }, new[] { item.nameText.Text, item.levelText.Text, item.icon.material.mainTexture.name });
					// One of today's five sends is used.
					Assert.Equal(0.2f, popup.transform.GetComponentsInChildren<GUIStatusBar>().Single(s => s.name == "charger01").Value, 3);
					Close(b, "avatar_07");

					using (Device again = Phone("phone-a", () => new Device(a)))
					{
						// The sidekick that B sent is A's fourth reinforcement, counted by the server.
						Assert.True(again.RunUntil(() => AccountManager.Instance.Reinforcements == 4));
						popup = OpenFriends(again);
						item = Assert.Single(popup.GetComponentsInChildren<FriendItem>());
						Assert.Equal(new[] { "phone-b", "1", "avatar_07" }, new[] { item.nameText.Text, item.levelText.Text, item.icon.material.mainTexture.name });
						popup.closeButton.SendMessage("OnButtonClicked");

						PreBattlePopup preBattle = PreBattle(again);
						Assert.Equal("4", preBattle.friendCount.Text);
						preBattle.useFriendButton.SendMessage("OnButtonClicked");
						Assert.True(again.RunUntil(() => AccountManager.Instance.IsReinforcementIncoming));
						Assert.Equal(3, AccountManager.Instance.Reinforcements);
						Assert.Equal("3", preBattle.friendCount.Text);
						Assert.True(preBattle.friendCheckmark.activeSelf);
						Assert.True(preBattle.useFriendButton.isDisabled());
					}
				}
			}
		}
		finally
		{
			SystemInfo.deviceUniqueIdentifier = ownId;
		}
	}

	[Fact]
	public void SidekicksGoOnlyToFriendsAndNoReinforcementIsLeftAtZero()
	{
		using (Device device = Veteran().Boot())
		{
			Assert.Contains("not a friend", Refusal(device, fail => WebRequestManager.Instance.SendSidekick(2, r => { }, fail)));
			// The server's three sidekicks are used up; a fourth is refused.
			for (int left = 2; left >= 0; left--)
			{
				int answer = -1;
				WebRequestManager.Instance.UseSidekick(n => answer = n, Assert.Fail);
				Assert.True(device.RunUntil(() => answer == left));
			}
			Refusal(device, fail => WebRequestManager.Instance.UseSidekick(n => { }, fail));

			using (Device again = new Device(device).Boot())
			{
				Assert.True(again.RunUntil(() => AccountManager.Instance.Reinforcements == 0));
				PreBattlePopup preBattle = PreBattle(again);
				preBattle.useFriendButton.SendMessage("OnButtonClicked");
				again.Run(0.5f);
				Assert.False(AccountManager.Instance.IsReinforcementIncoming);
				Assert.True(preBattle.useFriendButton.isDisabled());
			}
		}
	}
}
