using UnityEngine;

/// <summary>
/// The device's country as a two-letter code (e.g. "US"), read from the phone's default locale;
/// interstitial listings compare it, lower-cased, with their country lists.
/// </summary>
public class CountryDetection : MonoBehaviour
{
	public string countryName;

	void Awake()
	{
		using (AndroidJavaClass locale = new AndroidJavaClass("java.util.Locale"))
		{
			countryName = locale.CallStatic<AndroidJavaObject>("getDefault").Call<string>("getCountry");
		}
	}
}
