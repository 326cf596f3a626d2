/*
 * Localizes text and numbers for the selected language and swaps text fonts to per-language
 * substitutes. LanguageManager picks the language in Awake, then indexes bundled localization
 * entries and font groups. Lookups check bundled entries before the game data localization table,
 * and the English-string helpers turn text into a loc_ key first and then fill the XXX and YYY
 * markers. swapToCurrentFont uses FontSubGroup and FontSet either to give a TextMesh a Unity font
 * and material or to add a configured SysFontText component, while
 * ChangeRendererAFrameAfterBeingEnabled reapplies shader, colour and render queue one frame after
 * enabling.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

[System.Serializable]
public class FontSet {
	public FontSubstitutionType fontSubstitutionType; //UNITY or SYSTEM
	
	//If we want to replace the GUI with a UNITY font, we need these:
	public Font font = null;
	public Material customMaterial = null;
	public string iOSFontName = string.Empty;
	public string androidFontName = string.Empty;
	/// <summary>
	/// Multiplies the TextMesh characterSize for UNITY sets and gives the system font size for
	/// SYSTEM sets.
	/// </summary>
	public float fontScaleFactor = 1f;
	public Shader overrideShader;
	
	
	/// <summary>
	/// A UNITY set needs both a font and a material and a SYSTEM set needs both platform font
	/// names; any other type logs an error and counts as invalid.
	/// </summary>
	public bool isValid() {
		switch(fontSubstitutionType) {
			case FontSubstitutionType.UNITY:
				if((font != null) && (customMaterial != null)) {
					return true;
				} else {
					return false;
				}
			case FontSubstitutionType.SYSTEM:
				if((!string.IsNullOrEmpty(iOSFontName)) && (!string.IsNullOrEmpty(androidFontName))) {
					return true;
				} else {
					return false;
				}
			default:
				Debug.LogError("How is our font substitution type not either UNITY or SYSTEM?");
				return false;
		}
	}
}

[System.Serializable]
public class FontSubGroup {
	/// <summary>
	/// Key in fontSubstitutionDict, compared with the font name passed to swapToCurrentFont and
	/// with Font.name in knowsAboutThisFont.
	/// </summary>
	public string baseFontName;
	public FontSet English;
	public FontSet French;
	public FontSet German;
	public FontSet Spanish;
	public FontSet Korean;
	public FontSet Chinese;
	public FontSet Russian;
	public FontSet Japanese;
	public FontSet Portuguese;
	
	public FontSet getFontSetByLanguage(SystemLanguage currentLanguage) {
		switch(currentLanguage) {
			case SystemLanguage.English:
				return English;
			case SystemLanguage.French:
				return French;
			case SystemLanguage.German:
				return German;
			case SystemLanguage.Spanish:
				return Spanish;
			case SystemLanguage.Korean:
				return Korean;
			case SystemLanguage.Chinese:
				return Chinese;
			case SystemLanguage.Russian:
				return Russian;
			case SystemLanguage.Japanese:
				return Japanese;
			case SystemLanguage.Portuguese:
				return Portuguese;
			default:
				return null;
		}
		
	}
}

/// <summary>
/// Applies a stored shader, colour and render queue to a renderer one frame after each enable.
/// Because the coroutine waits a frame, calling setup in the same frame that the component is added
/// and enabled is still in time.
/// </summary>
public class ChangeRendererAFrameAfterBeingEnabled : MonoBehaviour {
	
	private Renderer rendererToChange = null;
	private Shader originalShader;
	private Color colorToSetTo;
	private int renderQueueToSetTo;
	
	public void setup(Renderer rendererToChange, Shader originalShader, Color colorToSetTo, int renderQueueToSetTo) {
		this.rendererToChange = rendererToChange;
		this.originalShader = originalShader;
		this.colorToSetTo = colorToSetTo;
		this.renderQueueToSetTo = renderQueueToSetTo;
	}
	
	
	public void OnEnable() {
		StartCoroutine("waitAFrameThenChange");
	}
	
	private IEnumerator waitAFrameThenChange() {
		yield return null; //Wait for a frame!
		ChangeThisNow(rendererToChange, originalShader, colorToSetTo,renderQueueToSetTo);
	}
	
	/// <summary>
	/// Reading Renderer.material gives this renderer its own material instance, so these changes
	/// leave the shared material alone. A _Cutout property, where the shader has one, is set to
	/// 0.10.
	/// </summary>
	public static void ChangeThisNow(Renderer rendererToChange, Shader originalShader, Color colorToSetTo, int renderQueueToSetTo) {
		rendererToChange.material.shader = originalShader;
		rendererToChange.material.color = colorToSetTo;
		rendererToChange.material.renderQueue = renderQueueToSetTo;
		if (rendererToChange.material.HasProperty("_Cutout")) {
			rendererToChange.material.SetFloat("_Cutout", 0.10f);
		}
	}
	
} //End of class

//Handles translations and under the hood replacements of texts and fonts
public class LanguageManager : MonoBehaviour {
	/// <summary>
	/// Longest key body kept by convertEnglishStringToKey; with the loc_ prefix a generated key has
	/// at most 29 characters.
	/// </summary>
	private const int TRANSLATION_KEY_MAX_LENGTH = 25;

	private static LanguageManager _instance;
	public List<SystemLanguage> supportedLanguages;
	public List<FontSubGroup> fontSubstitutions;
	/// <summary>
	/// Built in Awake from fontSubstitutions and keyed by baseFontName; a duplicate name makes
	/// Dictionary.Add throw and ends Awake there.
	/// </summary>
	public Dictionary<string,FontSubGroup> fontSubstitutionDict;

	public List<LocalizationData> bundledLocalization;
	/// <summary>
	/// Keyed by LocalizationData.id and checked before the game data table, so a bundled entry wins
	/// over one with the same key there.
	/// </summary>
	Dictionary<string, LocalizationData> bundledLocalizationDict;
	
	public SystemLanguage currentLanguage;
	private bool languageTestMode;
	
	public List<string> CHINESE_BACK_JOIN_CHARACTERS;
	public List<string> CHINESE_FORWARD_JOIN_CHARACTERS;
	public List<string> CHINESE_BOTH_WAYS_JOIN_CHARACTERS;
	
	/// <summary>
	/// Languages for which swapToCurrentFont uses the caller's overrideColour instead of the
	/// renderer's current colour.
	/// </summary>
	public static List<SystemLanguage> OVERIDE_COLOUR_LANGUAGES = new List<SystemLanguage>() {
		SystemLanguage.Chinese,
		SystemLanguage.Korean
	};
	
	public static LanguageManager Instance {
		get {
			return _instance;
		}
	}
	
	void Awake() {
		_instance = this;
		
		// Runs before the dictionaries below are built, so supportedLanguages must already be set;
		// an unsupported system language becomes English even if English itself is not in the
		// list.
		OnSetLanguage(Application.systemLanguage);

		bundledLocalizationDict = new Dictionary<string, LocalizationData>();
		foreach(LocalizationData data in bundledLocalization) {
			bundledLocalizationDict.Add(data.id, data);
		}

		fontSubstitutionDict = new Dictionary<string, FontSubGroup>();
		foreach (FontSubGroup fontGroup in fontSubstitutions) {
			fontSubstitutionDict.Add(fontGroup.baseFontName, fontGroup);
		}
	}

	public void OnSetLanguage(SystemLanguage language) {
		if (supportedLanguages.Contains(language)) {
			currentLanguage = language;
		}
		else {
			currentLanguage = SystemLanguage.English;
		}
	}
	
	public void enableLangaugeTestMode() {
		Debug.LogWarning("***************************");
		Debug.LogWarning("LANGUAGE TEST MODE ENABLED!");
		Debug.LogWarning("***************************");
		// While set, missing keys and missing translations are still returned in their fallback
		// form but no error is logged.
		languageTestMode = true;
	}
	
	public bool isInLanguageTestMode() {
		return languageTestMode;
	}

	private static string[] TO_REMOVE_FROM_KEYS = {".", ",", "\n", "\r", "(", ")"};
	private static string[] TO_REMOVE_FROM_KEYS_FOR_REPLACEMENT = {" "};
	private static string[] TO_REPLACE_VALUSE_FOR_REPLACEMENT = {"_"};
	
	/// <summary>
	/// N0 rounds to a whole number and adds the culture's group separators, so 1234567.6 gives
	/// 1,234,568 under en and 1.234.568 under de; languages without a case use en.
	/// </summary>
	public string formatIntNumber(float inputPrice) {
		switch(currentLanguage) {
			case SystemLanguage.French:
				return inputPrice.ToString("N0", CultureInfo.CreateSpecificCulture("fr"));
			case SystemLanguage.English:
				return inputPrice.ToString("N0", CultureInfo.CreateSpecificCulture("en"));
			case SystemLanguage.German:
				return inputPrice.ToString("N0", CultureInfo.CreateSpecificCulture("de"));
			case SystemLanguage.Spanish:
				return inputPrice.ToString("N0", CultureInfo.CreateSpecificCulture("es"));
			case SystemLanguage.Chinese:
				return inputPrice.ToString("N0", CultureInfo.CreateSpecificCulture("zh-CN"));
			case SystemLanguage.Korean:
				return inputPrice.ToString("N0", CultureInfo.CreateSpecificCulture("ko"));
			case SystemLanguage.Russian:
				return inputPrice.ToString("N0", CultureInfo.CreateSpecificCulture("ru"));
			case SystemLanguage.Japanese:
				return inputPrice.ToString("N0", CultureInfo.CreateSpecificCulture("ja"));
			case SystemLanguage.Portuguese:
				return inputPrice.ToString("N0", CultureInfo.CreateSpecificCulture("pt-BR"));
			default:
				return inputPrice.ToString("N0", CultureInfo.CreateSpecificCulture("en"));
		}
	}
	
	public string formatFloatNumber(float inputPrice, int decimals) {
		switch(currentLanguage) {
			case SystemLanguage.French:
				return inputPrice.ToString("N" + decimals, CultureInfo.CreateSpecificCulture("fr"));
			case SystemLanguage.English:
				return inputPrice.ToString("N" + decimals, CultureInfo.CreateSpecificCulture("en"));
			case SystemLanguage.German:
				return inputPrice.ToString("N" + decimals.ToString(), CultureInfo.CreateSpecificCulture("de"));
			case SystemLanguage.Spanish:
				return inputPrice.ToString("N" + decimals.ToString(), CultureInfo.CreateSpecificCulture("es"));
			case SystemLanguage.Chinese:
				return inputPrice.ToString("N" + decimals.ToString(), CultureInfo.CreateSpecificCulture("zh-CN"));
			case SystemLanguage.Japanese:
				return inputPrice.ToString("N" + decimals.ToString(), CultureInfo.CreateSpecificCulture("ja"));
			case SystemLanguage.Portuguese:
				return inputPrice.ToString("N" + decimals.ToString(), CultureInfo.CreateSpecificCulture("pt-BR"));
			default:
				return inputPrice.ToString("N" + decimals.ToString(), CultureInfo.CreateSpecificCulture("en"));
		}
	}
	
	//little helper for converting seconds to:
	// <VAL>days <val>hours <val>minutes <val>seconds
	public string convertDoubleSecondsIntoReadableTime(double timeInSeconds, int maxSignificantNumber = 4, int maxPlacesToShow = 4) {
		string seconds = "0";
		string minutes = "0";
		string hours = "0";
		string days = "0";
		
		// Seconds are rounded up before building the TimeSpan, so 0.2 becomes 1 second; zero or
		// negative input leaves all four parts empty and returns an empty string.
		System.TimeSpan timeSpan = new System.TimeSpan(0, 0, Mathf.CeilToInt((float)timeInSeconds));
		
		// Each part is the component number plus its localized unit text, or empty while the total
		// is below one of that unit. Seconds appear whenever any time is left, so exactly 60
		// seconds gives a minutes part and a 0 seconds part.
		days = (timeSpan.TotalDays >= 1) ? (timeSpan.Days.ToString() + getCurrentLanguageStringFromKey("loc_time_display_days")) : string.Empty;
		hours = (timeSpan.TotalHours >= 1) ? (timeSpan.Hours.ToString() + getCurrentLanguageStringFromKey("loc_time_display_hours")) : string.Empty;
		minutes = (timeSpan.TotalMinutes >= 1) ? (timeSpan.Minutes.ToString() + getCurrentLanguageStringFromKey("loc_time_display_minutes")) : string.Empty;
		seconds = (timeSpan.TotalSeconds > 0) ? (timeSpan.Seconds.ToString() + getCurrentLanguageStringFromKey("loc_time_display_seconds")) : string.Empty;
		
		var formattedString = new StringBuilder();
		var placesShown = 0;

		// maxSignificantNumber caps how many units are shown, counting down from the largest
		// non-empty one. For 3725 seconds and a value of 2, days is empty, hours (1) and minutes
		// (2) pass their checks, and seconds (5) is dropped because hours is non-empty and the
		// value is below 3. Days, hours and minutes are followed by a space, seconds are not.
		if(days.Length > 0 && maxSignificantNumber >= 1) {
			placesShown++;
			formattedString.AppendFormat("{0} ", days);
		}
		if(hours.Length > 0) {
			if ((days.Length <= 0 && maxSignificantNumber >= 1) || maxSignificantNumber >= 2) {
				if (placesShown <= maxPlacesToShow) {
					placesShown++;
					formattedString.AppendFormat("{0} ", hours);
				}
			}
		}
		if(minutes.Length > 0) {
			if ((days.Length <= 0 && hours.Length <= 0 && maxSignificantNumber >= 1) || (days.Length <= 0 && hours.Length > 0 && maxSignificantNumber >= 2) || maxSignificantNumber >= 3) {
				if (placesShown <= maxPlacesToShow) {
					placesShown++;
					formattedString.AppendFormat("{0} ", minutes);
				}
			}
		}
		if(seconds.Length > 0) {
			if ((days.Length <= 0 && hours.Length <= 0 && minutes.Length <= 0 && maxSignificantNumber >= 1) || (days.Length <= 0 && hours.Length <= 0 && minutes.Length > 0 && maxSignificantNumber >= 2) || (days.Length <= 0 && hours.Length > 0 && maxSignificantNumber >= 3) || maxSignificantNumber >= 4) {
				if (placesShown <= maxPlacesToShow) {
					formattedString.AppendFormat("{0}", seconds);
				}
			}
		}
		
		return formattedString.ToString();
	}
	
	/// <summary>
	/// A key found in neither table is returned unchanged, and a found entry with no text for the
	/// current language returns the language name, a colon and the key, so gaps show on screen;
	/// both cases log an error unless test mode is on.
	/// </summary>
	public string getCurrentLanguageStringFromKey(string key) {
		LocalizationData data = null;
		if (key == null) {
			return string.Empty;
		}
		if (bundledLocalizationDict.ContainsKey(key)) {
			data = bundledLocalizationDict[key];
		} else if (GameDataManager.Instance != null && GameDataManager.Instance.localization != null && GameDataManager.Instance.localization.ContainsKey(key)) {
			data = GameDataManager.Instance.localization[key];
		}

		if (data == null) {
			if (!languageTestMode) {
				Debug.LogError("The key: " + key + " was not present in the localization files");
			}
			return key;
		}

		string localizedValue = data.getStringByLanguage(currentLanguage);

		if (string.IsNullOrEmpty(localizedValue)) {
			if (!languageTestMode) {
				Debug.LogError("The key: " + key + " for " + currentLanguage + " is missing");
			}
			return currentLanguage + ": " + key;
		}

		return localizedValue;
	}
	
	//Use this if you want to insert something into a string.
	//The "replacement" will be replacing "XXX" and replacement shouldn't be loc_'d.
	public string getCurrentLanguageStringFromKeyWithSingleReplace(string key, string replacement) {
		// Every XXX in the looked-up text is replaced with replacement as given; for a missing
		// key, the key itself serves as the template.
		string txt = getCurrentLanguageStringFromKey(key);
		return txt.Replace("XXX", replacement);
	}
	
	//Use this if you want to insert something into a string.
	//The "replacement" will be replacing "XXX" and replacement SHOULD be loc_'d.
	public string getCurrentLanguageStringFromKeyWithSingleLocalizedReplace(string key, string keyReplacement) {
		string txt = getCurrentLanguageStringFromKey(key);
		// The replacement key goes through the same lookup, so a missing one inserts the key text
		// itself.
		string strReplacement = getCurrentLanguageStringFromKey(keyReplacement);
		return txt.Replace("XXX", strReplacement);
	}
	
	//Replaces "XXX" and "YYY" with the localized texts of the two replacement keys.
	public string getCurrentLanguageStringFromKeyWithDoubleLocalizedReplace(string key, string keyReplacementA, string keyReplacementB) {
		string txt = getCurrentLanguageStringFromKey(key);
		string strReplacementA = getCurrentLanguageStringFromKey(keyReplacementA);
		string strReplacementB = getCurrentLanguageStringFromKey(keyReplacementB);
		// XXX is replaced before YYY, so a first replacement text that contains YYY is itself
		// replaced by the second.
		return txt.Replace("XXX", strReplacementA).Replace("YYY", strReplacementB);
	}
	
	public string getCurrentLanguageStringFromEnglishString(string text) {
		return getCurrentLanguageStringFromKey(convertEnglishStringToKey(text));
	}
	
	//Use when you want to put a single inserted text into an existing text.
	//"string text" is the English text containing a XXX element.
	//"string replacement" is an English text whose localized version is put instead of XXX.
	public string getCurrentLanguageStringFromEnglishStringWithSingleLocalizedReplaceFromEnglishString(string text, string replacement) {
		// The replacement English text is localized on its own, then inserted at XXX in the
		// localized form of text.
		return getCurrentLanguageStringFromEnglishStringWithReplace(text, getCurrentLanguageStringFromEnglishString(replacement));
	}
	
	//Use when you want to put a single inserted text into an existing text.
	//"string text" is the English text containing a XXX element.
	//"string keyReplacement" is the text that will be replacing "XXX"
	public string getCurrentLanguageStringFromEnglishStringWithSingleLocalizedReplaceFromKey(string text, string keyReplacement) {
		// keyReplacement is inserted as given, with no lookup, in place of XXX.
		return getCurrentLanguageStringFromEnglishStringWithReplace(text, keyReplacement);
	}
	
	//Same principle as the one above but instead of one this you want double. ;)
	public string getCurrentLanguageStringFromEnglishStringWithDoubleLocalizedReplace(string text, string keyReplacementA, string keyReplacementB) {
		// Only text is converted from English; keyReplacementA and keyReplacementB must already be
		// keys.
		return getCurrentLanguageStringFromKeyWithDoubleLocalizedReplace(convertEnglishStringToKey(text), keyReplacementA, keyReplacementB);
	}
	
	public string getCurrentLanguageStringFromEnglishStringWithReplace(string text, string replacement) {
		return getCurrentLanguageStringFromKeyWithSingleReplace(convertEnglishStringToKey(text), replacement);
	}
	
	//Converts an "English" string to loc_ word.
	public string convertEnglishStringToKey(string input, bool printErrorMessage = true) {
		if((input == null) || (input.Length <= 0)) {
			if (printErrorMessage) {
				Debug.LogError("Can't make key for an input string with length <= 0");
			}
			return null;
		}
		
		//First we convert " " to "_"
		string catchSpacesIniString = ComplexGuiUtilities.ReplaceAll(input, TO_REMOVE_FROM_KEYS_FOR_REPLACEMENT, TO_REPLACE_VALUSE_FOR_REPLACEMENT);
		
		//Then we remove the characters that don't belong in keys:
		string convertedString = ComplexGuiUtilities.RemoveAll(catchSpacesIniString, TO_REMOVE_FROM_KEYS);
		
		//if length is > TRANSLATION_KEY_MAX_LENGTH then cut it down.
		if(convertedString.Length > TRANSLATION_KEY_MAX_LENGTH) {
			// Truncation comes after the character cleanup, so two English strings that share
			// their first 25 cleaned characters map to the same key.
			convertedString = convertedString.Substring(0, TRANSLATION_KEY_MAX_LENGTH);
		}

		// Returns null for null or empty input. The lookup then gives an empty string for that
		// null key.
		return "loc_" + convertedString;
	}
	
	
	//Swaps the font of the text mesh to the one set up for the current language.
	//"overrideColour" is used instead of the current colour for languages in OVERIDE_COLOUR_LANGUAGES.
	public SysFontText swapToCurrentFont(SysFontText existingSysFontText, TextMesh textMeshToChange, Renderer rendererToChange, string currentFontName, float maxHorizontalSize, Color overrideColour) {
		//Current color. We usually keep this one yet there is an exception:
		Color textColor = rendererToChange.material.color;
		if(OVERIDE_COLOUR_LANGUAGES.Contains(LanguageManager.Instance.currentLanguage)) {
			textColor = overrideColour;
		}
		
		// An unknown font name logs an error and returns null without touching the text mesh.
		if(!fontSubstitutionDict.ContainsKey(currentFontName)) {
			Debug.LogError("Trying to swap fonts for: " + textMeshToChange.GetHierarchyName() + " but the font: " + currentFontName + " doesn't exist in our dict of fonts");
			return null;
		}
		FontSubGroup fontGroup = fontSubstitutionDict[currentFontName];

		FontSet fontSet = fontGroup.getFontSetByLanguage(currentLanguage);
		if(!fontSet.isValid()) {
			return null;
		}

		// A SetRenderQueue on this object or an ancestor sets the material's render queue first,
		// and the SYSTEM branch passes that queue on to the new component.
		SetRenderQueue renderQueue = textMeshToChange.GetComponentOnMeOrInAncestors<SetRenderQueue>();
		if (renderQueue != null) {
			rendererToChange.material.renderQueue = renderQueue.getFirstRenderQueueValue();
		}

		switch(fontSet.fontSubstitutionType) {			
			case FontSubstitutionType.UNITY:
				//Using UNITY font
				textMeshToChange.font = fontSet.font;
				
				// characterSize is multiplied in place, so swapping the same text mesh twice
				// applies the factor twice. This branch returns null; only the SYSTEM branch
				// returns a component to keep.
				textMeshToChange.characterSize *= fontSet.fontScaleFactor;
				rendererToChange.material = fontSet.customMaterial;
				rendererToChange.material.color = textColor;
				return null;
			case FontSubstitutionType.SYSTEM:
				//Using SYSTEM font
				SysFontText sysFontText = textMeshToChange.gameObject.AddComponent<SysFontText>();
				sysFontText.Text = textMeshToChange.text;
				sysFontText.AppleFontName = fontSet.iOSFontName;
				sysFontText.AndroidFontName = fontSet.androidFontName;
				// The system font size is the mesh's character size times the scale factor,
				// rounded: 0.5 × 20 = 10.
				sysFontText.FontSize = Mathf.RoundToInt(textMeshToChange.characterSize * fontSet.fontScaleFactor);
				
				//Only do this if it's a grey?
				if(Mathf.FloorToInt(textColor.r * 256f) == 128 && Mathf.FloorToInt(textColor.g * 256f) == 128 && Mathf.FloorToInt(textColor.b * 256f) == 128) {
					//Automatically set color to white to be used with shader later:
					textColor.r = 1f;
					textColor.g = 1f;
					textColor.b = 1f;
				}

				// A SYSTEM set needs overrideShader assigned, since its name is read here.
				sysFontText.shaderToUse = fontSet.overrideShader.name;
				sysFontText.FontColor = textColor;
				sysFontText.renderQueToUse = rendererToChange.material.renderQueue;
				
				sysFontText.MaxWidthPixels = Mathf.RoundToInt(maxHorizontalSize);
				
				// All nine TextAnchor values map to the matching pivot, with Lower becoming bottom
				// and Upper becoming top.
				switch(textMeshToChange.anchor) {
					case TextAnchor.LowerCenter:
						sysFontText.Pivot = SysFontText.PivotAlignment.BottomCenter;
						break;
					case TextAnchor.LowerLeft:
						sysFontText.Pivot = SysFontText.PivotAlignment.BottomLeft;
						break;
					case TextAnchor.LowerRight:
						sysFontText.Pivot = SysFontText.PivotAlignment.BottomRight;
						break;
					case TextAnchor.MiddleCenter:
						sysFontText.Pivot = SysFontText.PivotAlignment.MiddleCenter;
						break;
					case TextAnchor.MiddleLeft:
						sysFontText.Pivot = SysFontText.PivotAlignment.MiddleLeft;
						break;
					case TextAnchor.MiddleRight:
						sysFontText.Pivot = SysFontText.PivotAlignment.MiddleRight;
						break;
					case TextAnchor.UpperCenter:
						sysFontText.Pivot = SysFontText.PivotAlignment.TopCenter;
						break;
					case TextAnchor.UpperLeft:
						sysFontText.Pivot = SysFontText.PivotAlignment.TopLeft;
						break;
					case TextAnchor.UpperRight:
						sysFontText.Pivot = SysFontText.PivotAlignment.TopRight;
						break;
				}
				
				switch(textMeshToChange.alignment) {
					case TextAlignment.Center:
						sysFontText.Alignment = SysFont.Alignment.Center;
						break;
					case TextAlignment.Left:
						sysFontText.Alignment = SysFont.Alignment.Left;
						break;
					case TextAlignment.Right:
						sysFontText.Alignment = SysFont.Alignment.Right;
						break;
				}
				
				//If the text element was created inactive, we will make it update itself when it's activated
				if (sysFontText.gameObject.activeInHierarchy) {
					sysFontText.UpdateNow();
				}
				
				//Return this so that this can be stored
				return sysFontText;
			default:
				Debug.LogError("Um, our FontSubsitutionType isn't UNITY or SYSTEM?");
				return null;
		}
	}
	
	//a little function to be sure we hit the right type of font
	public bool knowsAboutThisFont(Font testFont) {
		// Matches the font's name against the baseFontName keys, so two fonts sharing a name are
		// treated alike.
		return fontSubstitutionDict.ContainsKey(testFont.name);
	}
} //end of class
