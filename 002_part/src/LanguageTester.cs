/*
 * Looks for English text that has no entry in the localization table, taking it from prefab text
 * meshes in the resources manifest, quoted literals in script files, game data definitions and
 * downloaded bundle content. The waitThenStartTest coroutine runs four passes in a fixed order,
 * and each pass sends text to processTranslationReference. That method turns the text into a key
 * and records each unknown key, with the place it was first seen, in two shared dictionaries.
 * After the last pass, the missing keys are logged as tab-separated rows, or a success message is
 * logged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;


public class LanguageTester : MonoBehaviour
{
	private const string CODE_SUB_DIRECTORY = "/Assets/Scripts/";
	/// <summary>
	/// Set in Awake, so the last instance to wake is the one Instance returns.
	/// </summary>
	private static LanguageTester _instance;
	public static LanguageTester Instance { get { return _instance; } }
	public List<string> nonTranslatingFieldToIgnore;
	public List<string> ignoreTutorialsUnderObjectsLabeled;
	public string[] codeFilesToIgnore;
	public List<string> approvedLinesWithPlusInThem;
	public bool performTestInStart = true;
	public string[] gameDataTypesToIgnore;
	public string[] gameDataIdsToSkipForTranslation;

	private Dictionary<string,string> missingKeys;
	private Dictionary<string,string> locationsWhereKeysWereFound;
	private string allLinesContents = string.Empty;
	/// <summary>
	/// Used as the search list for ReplaceAll in processTranslationReference, with
	/// TO_INSERT_INTO_VALUE as the matching replacement list, so that recorded text has spaces in
	/// place of line breaks.
	/// </summary>
	public static string[] TO_REMOVE_FROM_VALUES = new string[] {"\n","\r"};
	public static string[] TO_INSERT_INTO_VALUE = new string[] {" "," "};

	/// <summary>
	/// A script line that contains any of these starts a statement whose quoted literals are
	/// checked.
	/// </summary>
	private static string[] KEY_CODE_STRINGS = 
	{
		"GenericNoticePopupMenu",
		"YesNoPopupMenuScript",
		"getCurrentLanguageStringFromEnglishString",
		"OnSetText"
	};

	/// <summary>
	/// Checked after KEY_CODE_STRINGS. "OnSetTextNoLocalizing" also contains "OnSetText", so only
	/// this list keeps such lines out.
	/// </summary>
	private static string[] KEY_CODE_STRINGS_TO_IGNORE =
	{
		"OnSetTextNoLocalizing",
		"makeCantAffordPopup"
	};

	//************************************
	//Init
	//************************************	
	void Awake()
	{
		_instance = this;
	}
	//************************************
	//Runs the test on start when enabled
	//************************************ 	
	void Start ()
	{
		if (performTestInStart)
		{
			performTest();
		}
	}
	//**************************
	//beginning of the test process
	//**************************
	public void performTest()
	{
		StartCoroutine(waitThenStartTest());
	}

	//****************************************
	//Will make sure that all the managers and data are initialized and then run the language tester
	//******************************************
	public IEnumerator waitThenStartTest()
	{
		// Runs before any pass, so every lookup the passes make happens in test mode.
		LanguageManager.Instance.enableLangaugeTestMode();

		// Recreated on each run because every pass writes into these. They stay null until a run
		// starts.
		missingKeys = new Dictionary<string, string>();
		locationsWhereKeysWereFound = new Dictionary<string, string>();
		
		// Each pass is awaited in turn, so a later pass sees the keys that earlier passes
		// recorded.
		yield return StartCoroutine(processUITranslation());
		yield return StartCoroutine(processScriptTranslation());
		yield return StartCoroutine(getTranslationFromGameData());
		yield return StartCoroutine(getTranslationFromDownloadedAssetBundle());
		
		Debug.Log("Source Locations: ");
		string toPrint = string.Empty;
		foreach(string translationKey in missingKeys.Keys)
		{
			// A location is always present here, because processTranslationReference adds to both
			// dictionaries together.
			toPrint += translationKey + "\t" + missingKeys[translationKey] + "\t" + locationsWhereKeysWereFound[translationKey] + "\n";
		}
		if (toPrint.Length > 0)
		{
			Debug.Log(toPrint);
		}
		else
		{
			Debug.Log("All translation up to date!");
		}
	}

	/// <summary>
	/// The full name must match nonTranslatingFieldToIgnore exactly, but any substring match
	/// against ignoreTutorialsUnderObjectsLabeled is enough. For example, the label "Tutorial"
	/// matches every name that contains it.
	/// </summary>
	bool isIgnorableTextField(string fullName)
	{
		if (nonTranslatingFieldToIgnore.Contains(fullName))
		{
			return true;
		}
		foreach (string ignorableKey in ignoreTutorialsUnderObjectsLabeled)
		{
			if (fullName.Contains(ignorableKey))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// There are three outcomes. A key already in the localization table is accepted. A key already
	/// recorded as missing only logs a conflict when its normalized text differs. Any other key is
	/// recorded with this location as the first place it was seen. A null key is dropped.
	/// </summary>
	void processTranslationReference(string englishText, string foundLocation)
	{
		string key = LanguageManager.Instance.convertEnglishStringToKey(englishText, false);
		if (key == null)
			return;
		// must remove new lines, returns and replace with space.
		string aryCsvText = ComplexGuiUtilities.ReplaceAll(englishText, TO_REMOVE_FROM_VALUES, TO_INSERT_INTO_VALUE);

		if ( GameDataManager.Instance.localization.ContainsKey(key))
		{
			// then we know about this translation reference
		}
		else if (missingKeys.ContainsKey(key))
		{
			if ( missingKeys[key] != aryCsvText)
			{
				Debug.LogError("Translation Key Conflict on key: " + key + " between "
								+ foundLocation + ", and " + locationsWhereKeysWereFound[key]
								+ "\nFirst Text = " + missingKeys[key]
								+ "\nNew Text = " + aryCsvText);
			}
		}
		else
		{
			missingKeys.Add(key, aryCsvText);
			locationsWhereKeysWereFound.Add(key, foundLocation);
		}
	}

	IEnumerator processUITranslation()
	{
		// Yields once per root folder, so loading and scanning are spread over frames.
		IEnumerable<string> allFiles = ResourcesManifest.Instance.getAllRootFolders();
		foreach (string curFolder in allFiles)
		{
			List<string> allFolderFiles = ResourcesManifest.Instance.GetFolderContentsFullPath(curFolder, true);
			foreach (string curFile in allFolderFiles)
			{
				// A resource that is not a GameObject becomes null here, and
				// handleTranslationForALoadedResource skips it.
				GameObject curObject = ResourceManager.Instance.Load(curFile, true) as GameObject;
				handleTranslationForALoadedResource(curObject);
			}
			yield return null;
		}
	}

	IEnumerator getTranslationFromDownloadedAssetBundle()
	{
		Dictionary<string, string> fillAsDictionary = getAllDownloadedContentAsDictionary();
		foreach (string curFile in fillAsDictionary.Keys)
		{
			GameObject curObject = ResourceManager.Instance.Load(curFile, true) as GameObject;
			handleTranslationForALoadedResource(curObject);
		}
		yield return null;
	}

	/// <summary>
	/// Reads the manifest from the working directory. Only lines that contain the five-space
	/// separator are split, so header lines are skipped. Part 0 becomes the key and part 1 the
	/// value. Add throws if the same key appears twice. The caller only uses the keys.
	/// </summary>
	Dictionary<string,string> getAllDownloadedContentAsDictionary()
	{
		Dictionary<string, string> toReturn = new Dictionary<string, string>();

		string fileContents = File.ReadAllText("./assetBundle.manifest.txt");
		string[] fileByLine = fileContents.Split('\n');
		foreach (string curLine in fileByLine)
		{
			if (curLine.Contains("     ")) //kind of a hack to handle 'header'
			{
				string[] splitKeyValue = ComplexGuiUtilities.Split(curLine, "     ");
				toReturn.Add(splitKeyValue[0], splitKeyValue[1]);
			}
		}
		return toReturn;
	}

	private void handleTranslationForALoadedResource(GameObject curObject)
	{
		if (curObject != null)
		{
			// A copy is made and fully activated so that GetComponentsInChildren, which skips
			// inactive objects by default, finds every text mesh. The copy is destroyed after the
			// scan.
			GameObject toDestroy = Instantiate(curObject) as GameObject;
			ComplexGuiUtilities.SetActiveRecursively(toDestroy, true);
			TextMesh[] textFields = toDestroy.GetComponentsInChildren<TextMesh>();
			foreach(TextMesh curTextMesh in textFields)
			{	
				TextProcessor curTextProcessor = curTextMesh.GetComponent<TextProcessor>();
				if ( curTextProcessor == null)
				{
					Debug.LogError(curTextMesh.GetHierarchyName() + " doesn't have a TextProcessor attached");
					continue;
				}
				
				// A font error is only logged. The autoTranslate checks below still run.
				if ( !LanguageManager.Instance.knowsAboutThisFont(curTextProcessor.GetComponent<TextMesh>().font))
				{
					Debug.LogError(curTextProcessor.GetHierarchyName() + " has a font assigned that the LanguageManager doesn't know about font is: " + curTextProcessor.GetComponent<TextMesh>().font.name);
				}
				// A field with autoTranslate off is an error unless it is ignorable. An ignorable
				// field is skipped whether auto translation is on or off.
				if (curTextProcessor.autoTranslate == false && ! isIgnorableTextField(curTextMesh.GetHierarchyName()))
				{
					Debug.LogError(curTextMesh.GetHierarchyName() + " has a text field but it is set to not auto translate");
				}
				else if ( curTextProcessor.autoTranslate && ! isIgnorableTextField(curTextMesh.GetHierarchyName()))
				{
					processTranslationReference(curTextProcessor.Text, curTextProcessor.GetHierarchyName());
				}
			}
			Destroy(toDestroy);
		}
	}

	IEnumerator processScriptTranslation()
	{
		// The path is relative to the working directory, so the test expects to run from the
		// project root.
		DirectoryInfo di = new DirectoryInfo("." + CODE_SUB_DIRECTORY);
		FileInfo[] fileInfos = di.GetFiles("*", SearchOption.AllDirectories);

		foreach (FileInfo curFileInfo in fileInfos)
		{
			string fullFileName = curFileInfo.FullName;
			if (fullFileName.EndsWith(".meta"))
				continue;
			if ( ComplexGuiUtilities.containsAnySkipEmptyLines(fullFileName, codeFilesToIgnore))
				continue;
			StreamReader curFile = curFileInfo.OpenText();
			string fileContents = curFile.ReadToEnd();
			curFile.Close();

			// The display name is the path after the scripts folder. For example,
			// ".../Assets/Scripts/UI/Menu.cs" becomes "UI/Menu.cs".
			int codeSubDirectoryStarting =  fullFileName.IndexOf(CODE_SUB_DIRECTORY);
			string fileNameToDisplay = fullFileName.Substring(codeSubDirectoryStarting + CODE_SUB_DIRECTORY.Length);
			
			parseOneCodeFileForTranslation(fileContents, fileNameToDisplay);
			yield return null;
		}
		Debug.Log(allLinesContents);
	}

	/// <summary>
	/// A backslash skips the next character, so an escaped quote does not end a literal, but both
	/// characters are left out. Tracing Foo("a\"b") gives the single string ab. An unclosed quote
	/// at the end of the line is discarded.
	/// </summary>
	List<string> extractCodeStrings(string line)
	{
		List<string> toReturn = new List<string>();
		bool encounteredAQuote = false;
		string currentString = string.Empty;
		for (int i = 0; i < line.Length; i++)
		{
			char cur = line[i];
			if (cur == '\\')
			{
				i++;
				continue;
			}
			if (cur == '"')
			{
				if (encounteredAQuote)
				{
					toReturn.Add(currentString);
					encounteredAQuote = false;
					currentString = string.Empty;
				}
				else
				{
					encounteredAQuote = true;
				}
			}
			else if (encounteredAQuote)
			{
				currentString += cur;
			}
		}
		return toReturn;
	}

	void parseOneCodeFileForTranslation(string fileContents, string fileName)
	{
		string[] lines = fileContents.Split('\n');
		
		for (int lineNumber = 0; lineNumber < lines.Length; lineNumber++)
		{
			string curLine = lines[lineNumber];
			// Holds the first matching search string, or null when the line has none of them.
			string containsSearchString = curLine.containsAnyReturnFound(KEY_CODE_STRINGS);
			if ( containsSearchString != null && !curLine.containsAny(KEY_CODE_STRINGS_TO_IGNORE) )
			{
				// Uses a 1-based line number. It stays that of the first line even when later
				// lines are joined.
				string curFileLocation = fileName + ":" + (lineNumber + 1);
				// Joins the following lines until the text contains ";" or the file ends.
				// lineNumber moves forward, so joined lines are not scanned again.
				for (; !curLine.Contains(";") && lineNumber < lines.Length - 1 ; )
				{
					lineNumber++;
					curLine += lines[lineNumber];
				}
				ComplexGuiUtilities.RemoveAll(curLine, "\t", "\t", "\t", "\r", "\n");
				// String concatenation cannot be checked, so any "+" in the joined statement is
				// logged and the statement is skipped, unless its exact location (such as
				// "UI/Menu.cs:42") is approved.
				if (curLine.Contains("+") && ! approvedLinesWithPlusInThem.Contains(curFileLocation))
				{
					Debug.LogError(curFileLocation + "\t" + curLine + " contains a +");
					continue;
				}
				List<string> codeStrings = extractCodeStrings(curLine);
				if (codeStrings.Count > 0 )
				{
					for (int codeStringIndex = 0; codeStringIndex < codeStrings.Count; codeStringIndex++)
					{
						// Appends each literal's index, giving locations such as "UI/Menu.cs:42:0"
						// and "UI/Menu.cs:42:1".
						processTranslationReference(codeStrings[codeStringIndex], curFileLocation + ":" + codeStringIndex);
					}
				}
			}
		}
	}

	IEnumerator getTranslationFromGameData()
	{
		for (int i = 0; i < GameDataManager.Instance.allDefinitions.Count; i++)
		{
			DefinitionBase curDefinition = GameDataManager.Instance.allDefinitions[i];
			// A definition is skipped when its full type name or its id matches an entry in the
			// ignore lists.
			if ( curDefinition.GetType().ToString().containsAnySkipEmptyLines( gameDataTypesToIgnore) 
			    || curDefinition.id.containsAnySkipEmptyLines( gameDataIdsToSkipForTranslation))
			{
				continue;
			}
			

				Dictionary<string,string> allTranslationFields = curDefinition.getAllTranslationFields();
			// A count of one or less is treated as holding only the LOCATION_INFO entry, which
			// names the definition in the error.
			if ( allTranslationFields.Count <= 1)
			{
				Debug.LogError(allTranslationFields["LOCATION_INFO"] + " has no localization strings");
			}
			else
			{
				foreach(string translationKey in allTranslationFields.Keys)
				{
					if(translationKey != "LOCATION_INFO")
					{
						// The field key doubles as the reported location. The LOCATION_INFO entry
						// is metadata, so it is skipped.
						processTranslationReference(allTranslationFields[translationKey], translationKey);
					}
				}
			}
			// Yields after every tenth definition (i = 9, 19, 29, ...) to spread the work over
			// frames.
			if (i % 10 == 9)
			{
				yield return null;
			}
		}
	}
}
