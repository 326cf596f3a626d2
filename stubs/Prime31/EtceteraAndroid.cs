// Stands in for Prime31's EtceteraAndroid: the phone's web view and its rate-this-app prompt. Both are logged.
using UnityEngine;

public static class EtceteraAndroid
{
	public static void showWebView(string url)
	{
		Debug.Log("EtceteraAndroid.showWebView(" + url + ")");
	}

	public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore)
	{
		Debug.Log("EtceteraAndroid.askForReview(" + title + ": " + message + ")");
	}
}
