// Stands in for Unity's Social API and its ILocalUser/IUserProfile: no social platform here, so sign-in fails (logged) and there are no friends.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		IUserProfile[] friends { get; }
		void Authenticate(Action<bool> callback);
		void LoadFriends(Action<bool> callback);
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public bool authenticated { get { return false; } }
			public IUserProfile[] friends { get { return new IUserProfile[0]; } }
			public void Authenticate(Action<bool> callback) { Debug.Log("Social: Authenticate (no platform)"); callback(false); }
			public void LoadFriends(Action<bool> callback) { Debug.Log("Social: LoadFriends (no platform)"); callback(false); }
		}

		static readonly ILocalUser user = new LocalUser();

		public static ILocalUser localUser { get { return user; } }
	}
}
