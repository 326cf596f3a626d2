// Stands in for Prime31's FacebookBinding: the phone's Facebook session. There is none: calls are logged and answer
// "no session".
using System.Collections.Generic;
using UnityEngine;

public static class FacebookBinding
{
	public static bool isSessionValid()
	{
		Debug.Log("FacebookBinding.isSessionValid()");
		return false;
	}

	public static List<object> getSessionPermissions()
	{
		Debug.Log("FacebookBinding.getSessionPermissions()");
		return new List<object>();
	}
}
