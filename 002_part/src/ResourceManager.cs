using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/*
 * Call NameOfInstance.Instance.Load("name here") instead of the normal resource.load calls!
 */

public class ResourceManager : MonoBehaviour {
	private const string ASSET_BUNDLE_DIRECTORY = "asset_bundles";
	private const string DOWNLOAD_FILE_NAMES = "BundlesDownloaded.txt";
	
	private List<string> scenesToIgnore;
	
	private static string BASE_DIRECTORY;
	private static string ORIGIANL_BASE_DIRECTORY;

	private static string ASSET_BUNDLE_URL = null;

	public bool downloadScenes = false;
	
	List<string> downloadedAssetBundles = new List<string>();

	public Dictionary<string, bool> districtsUpToDate = new Dictionary<string, bool>();

	private HTTP.Request currentRequest;
	private string currentFileBeingDownloaded = string.Empty;

	private AssetBundle currentlyLoadedScene;
	 
	private AssetBundle resourceAssetBundle;
	 
	private float previousProgress				= -10f;
	private float timeOutCounter 				= 10f;
	public bool timeoutCheck				 	= false;
	
	void Awake()
	{
		if(instance == null)
        {
            scenesToIgnore = new List<string>() { "Bootloader", "cityView"};
            instance = this;
            BASE_DIRECTORY = Application.persistentDataPath + "/";
            ORIGIANL_BASE_DIRECTORY = Application.persistentDataPath + "/";

            if (!Directory.Exists(BASE_DIRECTORY + ASSET_BUNDLE_DIRECTORY))
            {
                Directory.CreateDirectory(BASE_DIRECTORY + ASSET_BUNDLE_DIRECTORY);
            }

            //This code will handle the downloaded file lists used to track which filenames have been downloaded

            if (!File.Exists(BASE_DIRECTORY + ASSET_BUNDLE_DIRECTORY + DOWNLOAD_FILE_NAMES))
            {
                StreamWriter sr = File.CreateText(BASE_DIRECTORY + ASSET_BUNDLE_DIRECTORY + DOWNLOAD_FILE_NAMES);
                using (sr)
                {

                }
            }
            else
            {
                string[] lines = File.ReadAllText(BASE_DIRECTORY + ASSET_BUNDLE_DIRECTORY + DOWNLOAD_FILE_NAMES).Split('\n');

                foreach (string line in lines)
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        downloadedAssetBundles.Add(line);
                    }
                }
            }
        }
	}
	
	public static ResourceManager Instance
	{
		get
		{
			return instance;
		}
	}
	
	private static ResourceManager instance = null;
	
	// Use this for initialization
	void Start () {
		if(!downloadScenes)
		{
			BASE_DIRECTORY = Application.streamingAssetsPath + "/";
		}
		ASSET_BUNDLE_URL  = ConfigurationManager.Instance.activeConfiguration == Configurations.PRODUCTION ? "http://203.0.113.10" : "http://assets-staging.example";
		StartCoroutine(LoadResourcesAssetBundle());

		if(!downloadScenes)
		{
			downloadedAssetBundles.Add("Resources");
		}
	}

	public IEnumerator CheckScenesUpToDate()
	{
		districtsUpToDate["mansionDistrict"] = true;

		WaitOnSignal wosInitialDownload = new WaitOnSignal();
		WaitOnSignal wosBank = new WaitOnSignal();
		WaitOnSignal wosPolice = new WaitOnSignal();
		WaitOnSignal wosFire = new WaitOnSignal();
		WaitOnSignal wosDock = new WaitOnSignal();
		WaitOnSignal wosTower = new WaitOnSignal();

		var bankDistrictSceneName = GameDataManager.Instance.districts["bankDistrict"].sceneName;
		var policeDistrictSceneName = GameDataManager.Instance.districts["policeDistrict"].sceneName;
		var fireDistrictSceneName = GameDataManager.Instance.districts["fireDistrict"].sceneName;
		var dockDistrictSceneName = GameDataManager.Instance.districts["dockDistrict"].sceneName;
		var towerDistrictSceneName = GameDataManager.Instance.districts["towerDistrict"].sceneName;

		CheckAssetBundle("Resources", "Resources", wosInitialDownload);

		yield return new WaitForSeconds(0.1f);

		CheckAssetBundle(bankDistrictSceneName, "bankDistrict", wosBank);
		
		yield return new WaitForSeconds(0.1f);

		CheckAssetBundle(policeDistrictSceneName, "policeDistrict", wosPolice);

		yield return new WaitForSeconds(0.1f);

		CheckAssetBundle(fireDistrictSceneName, "fireDistrict", wosFire);

		yield return new WaitForSeconds(0.1f);

		CheckAssetBundle(dockDistrictSceneName, "dockDistrict", wosDock);

		yield return new WaitForSeconds(0.1f);

		CheckAssetBundle(towerDistrictSceneName, "towerDistrict", wosTower);

		if(!wosInitialDownload.IsReady)
			yield return wosInitialDownload;
		if(!wosBank.IsReady)
			yield return wosBank;
		if(!wosPolice.IsReady)
			yield return wosPolice;
		if(!wosFire.IsReady)
			yield return wosFire;
		if(!wosDock.IsReady)
			yield return wosDock;
		if(!wosTower.IsReady)
			yield return wosTower;
	}

	private void CheckAssetBundle(string sceneName, string districtId, WaitOnSignal signal)
	{
		AssetBundleRequiresUpdate(sceneName, needsUpdate => 
		{
			districtsUpToDate[districtId] = !needsUpdate;
			signal.Fire();
		},
		error =>
		{
			Debug.Log("Asset bundle check failed for " + sceneName);
			// Checked again after the game's retry delay, as its server calls are.
			StartCoroutine(Delayed(WebRequestManager.Instance.retryDelay, () => CheckAssetBundle(sceneName, districtId, signal)));
		});
	}

	IEnumerator Delayed(float delay, Action action) {
		yield return new WaitForSeconds(delay);
		action();
	}

	/*
	 * Simply load a resource
	 * i.e. Load("Animations/ani_Zzzz") to load a .anim file at Assets/Resources/Animations/ani_Zzzz.anim
	 */
	public UnityEngine.Object Load(string path, bool printMessageIfNotFound = true)
	{
		//before we load it, verify that a file exists at this "path"
		var resource = (UnityEngine.Object)null;
		if(ResourcesManifest.Instance.FileExists(path))
		{
			resource = Resources.Load(path);
		}
		else
		{
			//see if the file has been downloaded
			var targetExtension = string.Empty;
			#if UNITY_IOS
			targetExtension = "IOS";
			#elif UNITY_ANDROID
			targetExtension = "Android";
			#endif
			string assetBundleName = "Resources" + targetExtension + ".unity3d";

			if(downloadedAssetBundles.Contains("Resources") || File.Exists(BASE_DIRECTORY + ASSET_BUNDLE_DIRECTORY + assetBundleName))
			{
				if(resourceAssetBundle == null)
				{
					Debug.Log("Trying to load " + BASE_DIRECTORY + ASSET_BUNDLE_DIRECTORY + assetBundleName + " " + File.Exists(BASE_DIRECTORY + ASSET_BUNDLE_DIRECTORY + assetBundleName));
					resourceAssetBundle = AssetBundle.CreateFromFile(BASE_DIRECTORY + ASSET_BUNDLE_DIRECTORY + assetBundleName);
				}
				
				resource = resourceAssetBundle.Load(path);
			}
			else
			{
				if(printMessageIfNotFound)
				{
					Debug.LogError("Asset " + path + " has not been downloaded");
				}
			}
		}

		return resource;
	}
	
	public void UnloadScene(AssetBundle scene)
	{
		scene.Unload(true);
		currentlyLoadedScene = null;
		if(resourceAssetBundle != null)
		{
			resourceAssetBundle.Unload(false);
		}
		resourceAssetBundle = null;
	}
	 
	public void LoadScene(string sceneName)
	{
		if(!downloadScenes)
		{
			return;
		}
		
		if(scenesToIgnore.Contains(sceneName))
		{
			return;
		}
		if(currentlyLoadedScene !=  null)
		{
			UnloadScene(currentlyLoadedScene);
		}
		if(downloadedAssetBundles.Contains(sceneName))
		{
			//kind of hardcoding this but oh well
			var targetExtension = string.Empty;
			#if UNITY_IOS
			targetExtension = "IOS";
			#elif UNITY_ANDROID
			targetExtension = "Android";
			#endif
			currentlyLoadedScene = AssetBundle.CreateFromFile(BASE_DIRECTORY + ASSET_BUNDLE_DIRECTORY + sceneName + targetExtension + ".unity3d");
			currentlyLoadedScene.LoadAll();
		}
		else
		{
			Debug.LogError("Scene " + sceneName + " has not been downloaded");
		}
	}
	
	public bool IsAssetBundleDownloaded(string name)
	{
		if(!downloadScenes)
		{
			return true;
		}
		if(scenesToIgnore.Contains(name))
		{
			return true;
		}
		return downloadedAssetBundles.Contains(name);
	}
	
	public void CancelCurrentDownload()
	{
		Debug.Log("CancelCurrentDownload called!");
		if(!isCurrentlyDownloading())
		{
			Debug.Log("Oh, we aren't downloading anything, at the moment");
			return;
		}
		Debug.Log ("Stopping all downloads");
		StartCoroutine(_CancelCurrentDownload());
	}
	
	private IEnumerator _CancelCurrentDownload()
	{
		currentRequest.stop = true;
		yield return null;
		currentRequest = null;
		if(File.Exists(currentFileBeingDownloaded))
		{
			File.Delete(currentFileBeingDownloaded);
		}
	}
	
	public bool isCurrentlyDownloading()
	{
		return currentRequest != null;
	}

	public void AssetBundleRequiresUpdate(string name, Action<bool> success, Action<string> fail, string url = "", bool overrideDownloadScenes = false, bool overrideURLAdditions = false)
	{
		if(downloadScenes || overrideDownloadScenes)
		{
			StartCoroutine(_AssetBundleRequiresUpdate(name, success, fail, url, overrideURLAdditions));
		}
		else
		{
			success(false);
		}
	}
	
	private IEnumerator _AssetBundleRequiresUpdate(string name, Action<bool> success, Action<string> fail, string url, bool overrideURLAdditions = false)
	{
		var targetExtension = string.Empty;
		#if UNITY_IOS
		targetExtension = "IOS";
		#elif UNITY_ANDROID
		targetExtension = "Android";
		#endif
		var port = ConfigurationManager.Instance.activeConfiguration == Configurations.PRODUCTION ? "3005" : "3001";
		string urlToDownload = string.IsNullOrEmpty(url) ? ASSET_BUNDLE_URL + ":" + port + "/asset_bundles/" + ConfigurationManager.Instance.ActiveVersion + "/" : url;
		string finalURLToUse = overrideURLAdditions ? urlToDownload : urlToDownload + name + targetExtension + ".unity3d";
		Debug.Log("Final URL to use: " + finalURLToUse);
		HTTP.Request r = new HTTP.Request ("HEAD", finalURLToUse, true);
		var timeOut = false;
		r.Send((buffer, length) => {
			Debug.Log(r.Progress);
		},
			() =>
		{
			timeOut = true;
			Debug.Log("Exception thrown");
			Debug.Log("Exception: " + r.exception.ToString());
			fail(r.exception.ToString());
		});
		while(!timeOut && r.response == null)
		{
			if(r.exception != null)
			{
				Debug.Log("There was an exception! " + (fail != null));
				Debug.Log(r.exception.ToString());
				if(fail != null)
				{
					fail(r.exception.ToString());
					yield break;
				}
				else
					break;
			}
			yield return null;
		}
		// Waits for the answer to end, whether or not it names an ETag.
		while(r.response != null && !r.IsDone)
		{
			yield return null;
		}
		if(r.response == null)
		{
			Debug.Log("breaking out!");
			if(!timeOut) fail(r.exception.ToString());
			yield break;
		}

		if(success != null)
		{
			if(r.response.AvailableHeaders().Count > 0)
			{
				if(r.response.AvailableHeaders().Contains("ETag"))
				{
					string etag = r.response.GetHeader("ETag");
					string savedEtag = HTTP.Request.GetEtag(r.uri.AbsoluteUri);
					Debug.Log("saving etag! " + savedEtag + " : " + etag);
					success(savedEtag != etag);
				}
				else
				{
					string savedEtag = HTTP.Request.GetEtag(r.uri.AbsoluteUri);
					Debug.Log("no etag for " + name + " " + savedEtag);
					success(string.IsNullOrEmpty(savedEtag));//if savedEtag == empty, no saved, so update needed; if savedEtag != empty, already has and no update needed
				}
			}
			else
			{
				Debug.Log("No available headers for " + name);
				success (false);
			}
		}
	}
	
	public IEnumerator GetDownloadSize(string name, Action<int> complete, Action fail)
	{
		var targetExtension = string.Empty;
		#if UNITY_IOS
		targetExtension = "IOS";
		#elif UNITY_ANDROID
		targetExtension = "Android";
		#endif
		var port = ConfigurationManager.Instance.activeConfiguration == Configurations.PRODUCTION ? "3005" : "3001";
		string urlToDownload = ASSET_BUNDLE_URL + ":" + port + "/asset_bundles/" + ConfigurationManager.Instance.ActiveVersion + "/";
		
		HTTP.Request r = new HTTP.Request ("HEAD", urlToDownload + name + targetExtension + ".unity3d", true);
		r.Send((buffer, length) => {
			Debug.Log(r.Progress);
		}, null);
		while(r.response == null || r.response.contentLength == 0)
		{
			if(r.exception != null)
			{
				if(fail != null)
				{
					fail();
					Debug.Log(r.exception.ToString());
					yield break;
				}
			}
			yield return null;
		}
		
		if(complete != null)
		{
			if(r.response == null)
			{
				fail();
				yield break;
			}
			Debug.Log("Content Length = " + r.response.contentLength);
			complete(r.response.contentLength);
		}
	}

	public string getFileLocationForDownloadedFileByName(string fileName)
	{
		return ORIGIANL_BASE_DIRECTORY + fileName;
	}

	public string getCurrentFileLocationForDownloadedFiles(string fileName)
	{
		return BASE_DIRECTORY + fileName;
	}

	public void Download(string name, Action<float, int> progress, Action<int> success, Action<string> fail, string url = "",  string portOverride = null, bool fileNameIsFinalFile = false, bool urlProvidedIsFinalURL = false)
	{
		Debug.Log ("Downloading " + name);
		StartCoroutine(_Download(name, progress, success, fail, url, portOverride, fileNameIsFinalFile, urlProvidedIsFinalURL));
	}
	
	private IEnumerator _Download(string name, Action<float, int> progress, Action<int> success, Action<string> fail, string url = "",  string portOverride = null, bool fileNameIsFinalFile = false, bool urlProvidedIsFinalURL = false)
	{
		string fileName = name;
		string targetExtension = "";
		
		#if UNITY_IOS
		targetExtension = "IOS";
		#elif UNITY_ANDROID
		targetExtension = "Android";
		#endif
		string fileNameToUse = fileNameIsFinalFile ? fileName : fileName + targetExtension + ".unity3d";
		
		currentFileBeingDownloaded = fileNameIsFinalFile ? getFileLocationForDownloadedFileByName(fileName) : BASE_DIRECTORY + ASSET_BUNDLE_DIRECTORY + fileNameToUse;
		Directory.CreateDirectory(Path.GetDirectoryName(currentFileBeingDownloaded));
		
		var port = portOverride != null ? portOverride : ConfigurationManager.Instance.activeConfiguration == Configurations.PRODUCTION ? "3005" : "3001";
		string urlToDownload = string.IsNullOrEmpty(url) ? ASSET_BUNDLE_URL + ":" + port + "/asset_bundles/" + ConfigurationManager.Instance.ActiveVersion + "/" : url;

		string finalURLToUse = urlProvidedIsFinalURL ? url : urlToDownload + fileName + targetExtension + ".unity3d";
		Debug.Log("finalURLToUse" + finalURLToUse);
		HTTP.Request r = new HTTP.Request("GET", finalURLToUse, true);
		currentRequest = r;
		
		using(var output = new FileStream(currentFileBeingDownloaded, FileMode.Create))
		{
			r.Send((buffer, length) => {
				output.Write(buffer, 0, length);
			},
			       () => {
				fail("connection died");
			});
			
			while(r.response == null)
			{
				if(r.exception != null)
				{
					if(fail != null)
					{
						fail(r.exception.ToString());
						Debug.Log(r.exception.ToString());
						break;
					}
				}
				yield return null;
			}
			while( isCurrentlyDownloading() && (r.response != null))
			{
				timeoutCheck = false;
				if(previousProgress == r.Progress)
				{
					StartCoroutine("startTimeOut", fail);//if a timeout occurs (time elapsed without any progress) call the time out handler.
				}

				if(progress != null) progress(r.Progress, (int)r.response.contentLength);
				
				previousProgress = r.Progress;
				
				if(r.IsDone)
				{
					output.Flush();
					currentRequest = null;
					success((int)r.response.contentLength);
					
					if(!downloadedAssetBundles.Contains(fileName))
					{
						downloadedAssetBundles.Add(fileName);
						
						//need to rewrite the txt file so that it contains the new file name
						File.AppendAllText(ORIGIANL_BASE_DIRECTORY + ASSET_BUNDLE_DIRECTORY + DOWNLOAD_FILE_NAMES, fileName + "\n");
						
					}
					break;
				}
				yield return null;
			}
		}
		
		
		StopCoroutine("startTimeOut");
		yield return null;
		if(currentRequest == r) currentRequest = null;
	}

	void OnApplicationPause(bool isPaused)
	{
		if(isPaused)
		{
			timeoutCheck = true;
		}
		Debug.Log("I've PAUSED THE APPLICATION!!: " + isPaused);
	}

	/*
	 * Time out handler if, after a set period of time no progress has been achieved
	 */
	private IEnumerator startTimeOut(Action<string> fail)
	{
		yield return new WaitForSeconds(timeOutCounter);
		fail("FAILED!!");
		Debug.LogError("TIME-OUT!!!");
	}
	
	/*
	 * Load the resource asset bundle at the very start of the game
	 */
	private IEnumerator LoadResourcesAssetBundle()
	{
		//only do this if the asset bundles are being loaded locally
		if(downloadScenes || Application.isEditor)
		{
			yield break;
		}
		var targetExtension = string.Empty;
		//kind of hardcoding this but oh well
		#if UNITY_IOS
		targetExtension = "IOS";
		#elif UNITY_ANDROID
		targetExtension = "Android";
		#endif
		string assetBundleName = "Resources" + targetExtension + ".unity3d";

		WWW www = new WWW(BASE_DIRECTORY + ASSET_BUNDLE_DIRECTORY + assetBundleName);
		yield return www;
		
		resourceAssetBundle = www.assetBundle;
	}
}
