using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the player's friends by friend id and how many sidekick sends are left today. Each list
/// the server sends through WebRequestManager's social calls replaces the old one and fires
/// OnFriendsUpdated.
/// </summary>
public class FriendManager : MonoBehaviour
{
	public static FriendManager Instance { get; private set; }

	/// <summary>
	/// Sends a player has per day: the five Kreons of the friends popup's meter.
	/// </summary>
	public int sendsPerDay = 5;

	public event Action OnFriendsUpdated;

	public Dictionary<int, FriendRecord> Friends { get; private set; }

	private int sendsRemaining;

	/// <summary>
	/// Share of today's sends still left, e.g. 2 of 5 gives 0.4.
	/// </summary>
	public float SendsRemainingNormalized
	{
		get { return (float)sendsRemaining / sendsPerDay; }
	}

	void Awake()
	{
		Instance = this;
		Friends = new Dictionary<int, FriendRecord>();
	}

	public void Load()
	{
		WebRequestManager.Instance.GetFriends(OnGotFriends, (string err) => { Debug.LogError(err); });
	}

	public void OnGotFriends(FriendResult result)
	{
		sendsRemaining = result.sends_remaining;
		Friends = new Dictionary<int, FriendRecord>();
		foreach (FriendRecord friend in result.friends)
		{
			Friends[friend.id] = friend;
		}
		if (OnFriendsUpdated != null)
		{
			OnFriendsUpdated();
		}
	}
}
