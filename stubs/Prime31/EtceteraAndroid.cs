// Stands in for Prime31's EtceteraAndroid: the phone's web view and its rate-this-app prompt. Both are logged; the
// review prompts that the phone was asked to show are kept, as the phone would show them.
using System.Collections.Generic;
using UnityEngine;

public static class EtceteraAndroid
{
	public static readonly List<string> ReviewPrompts = new List<string>();

	public static void showWebView(string url)
	{
		Debug.Log("EtceteraAndroid.showWebView(" + url + ")");
	}

	public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore)
	{
		Debug.Log("EtceteraAndroid.askForReview(" + title + ": " + message + ")");
		ReviewPrompts.Add(title + ": " + message);
	}
}
