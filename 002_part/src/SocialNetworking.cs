using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Static hooks for Facebook and Game Center; the Facebook methods and SDK callbacks have empty
/// bodies, so none of the Action events fire from here.
/// </summary>
public class SocialNetworking {

	public class Facebook {
		
		public static Action onLoginSuccess;
		public static Action<string> onLoginFail;
		public static Action onPostSuccess;
		public static Action onPostFail;
		public static Action onInvitesComplete;

		/// <summary>
		/// Public mutable list; Friends returns this same instance, so callers share and can modify
		/// it.
		/// </summary>
		public static List<string> friends = new List<string>();
		private static string _userName = string.Empty;
		
		#region PROPERTIES
		/// <summary>
		/// Returns if the user is logged in or not.
		/// </summary>
		public static bool IsLoggedIn { get { return FacebookBinding.isSessionValid(); } }

		/// <summary>
		/// A string containing the user's name as it is on Facebook.
		/// </summary>
		public static string Username { get { return _userName; } }

		/// <summary>
		/// A list of session permissions requested by the user upon login.
		/// </summary>
		public static List<object> SessionPermissions { get { return FacebookBinding.getSessionPermissions(); } }

		/// <summary>
		/// A list of fbids for the user's friends on Facebook.
		/// </summary>
		public static List<string> Friends { get { return friends; } }
		#endregion

		#region METHODS
		public static void Login() {
		}
		
		public static void Logout()		{
		}
		
		public static void DisplayComposer() {
		}

		public static void InviteFriends() {
		}
		#endregion

		#region SDK EVENT CALLBACKS
		public static void OnLoginSuccess() {
		}

		public static void OnLoginFail(string error) {
		}
		
		public static void OnPostSuccess(string response) {
		}

		public static void OnPostFail(string error) {
		}
	
		private static void OnInviteCompleted(string response, object friendList) {
		}
		#endregion
	}
	
	public class GameCenter {
		#region PROPERTIES
		/// <summary>
		/// Reads authentication straight from Unity's Social API each time, so it reflects the live
		/// state.
		/// </summary>
		public static bool LoggedIn { get { return UnityEngine.Social.localUser.authenticated; } }
		public static List<UnityEngine.SocialPlatforms.IUserProfile> Friends { 
			// Builds a new list on every read; when not logged in it is empty rather than null.
			get { return (LoggedIn == true ? UnityEngine.Social.localUser.friends.ToList() : new List<UnityEngine.SocialPlatforms.IUserProfile>()); } 
		}
		#endregion
		
		#region METHODS
		public static void Login() {
			// LoadFriends runs as the authentication callback, so friends load only after a
			// successful login.
			UnityEngine.Social.localUser.Authenticate(LoadFriends);
		}

		private static void LoadFriends(bool loggedIn) {
			if (loggedIn == true) {
				// Failure of the friend load is silent; only success is logged.
				UnityEngine.Social.localUser.LoadFriends((bool friendsLoaded) => {
					if (friendsLoaded == true) {
						Debug.Log("Friends loaded successfully. Number of friends: " + (UnityEngine.Social.localUser.friends.Count()).ToString());
					}
				});
			}
		}
		#endregion
	}
}
