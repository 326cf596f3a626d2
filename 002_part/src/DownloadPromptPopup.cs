/*
 * Downloads a district's scene bundle, the shared `Resources` bundle, or both, then sends the
 * player on. The district `Init` looks up the district and records where the player came from. The
 * other `Init` runs in a resources-only mode with a `WaitOnSignal` to fire at the end. Starting
 * measures the total size of the pending bundles, then downloads the scene first, chaining
 * `Resources` through `DownloadResources` when both are needed. Progress, completion and failure
 * callbacks update the bar and buttons. Failure re-reads the download flags from
 * `ResourceManager`, so a retry fetches only what is still missing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DownloadPromptPopup : MonoBehaviour
{
    public GameObject checkMark;
    public GUIButton downloadButton;
    public GUIButton districtButton;
    public GUIButton closeButton;
    public GUIStatusBar progressBar;
    public TextProcessor downloadingText;
    public TextProcessor errorText;
    public TextProcessor titleText;
    private DistrictData districtData;
    private bool isDownloading;
    private bool resourcesDownload;
    private bool sceneDownloaded;
    private int downloadSize;
    private int downloadedTotal;
    private WaitOnSignal completeSignal;

    public List<TextProcessor> goToDistrictText = new List<TextProcessor>();

    private bool comingFromCity = true;
    private string districtId = string.Empty;

    /// <summary>
    /// The two flags say what is already on disk; `OnStartDownload` uses them to decide what to
    /// measure and fetch.
    /// </summary>
    public void Init(string districtId, bool comingFromCity = true, bool resourcesDownloaded = false, bool sceneDownloaded = false)
    {
        districtData = GameDataManager.Instance.districts[districtId];
        this.comingFromCity = comingFromCity;
        resourcesDownload = resourcesDownloaded;
        this.sceneDownloaded = sceneDownloaded;
        this.districtId = districtId;
        WebRequestManager.Instance.GetServerTime();
    }

    public void Init(bool resourcesDownloaded, bool sceneDownloaded, WaitOnSignal completedSignal)
    {
        foreach (var district in goToDistrictText)
        {
            district.OnSetText("Start!");
        }

        if (closeButton != null)
        {
            closeButton.gameObject.SetActive(false);
        }
        resourcesDownload = resourcesDownloaded;
        this.sceneDownloaded = sceneDownloaded;
        completeSignal = completedSignal;
        // Setting this id lets `OnStartDownload`'s guard pass without district data, and makes
        // `OnDownloadComplete` mark the `Resources` entry up to date.
        districtId = "Resources";

        WebRequestManager.Instance.GetServerTime();
    }

    #region gui

    private void OnGUIButtonClicked(GUIButton b)
    {
        if (b.name == "btn_StartDownload")
        {
            StartCoroutine("OnStartDownload");
            return;
        }

        if (b.name == "btn_GoDistrict")
        {
            // A signal is present only in resources-only mode; it is fired instead of loading any
            // scene.
            if (completeSignal != null)
            {
                completeSignal.Fire();
                PopupManager.Instance.GetActivePopupCamera().depth = 1.1f;
                SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
            }
            else if (!comingFromCity)
            {
                Debug.Log("Going to " + districtData.sceneName);
                SceneManager.Instance.OnLoadScene(districtData.sceneName, SceneManager.FadeOutType.FADE_OUT, SceneManager.FadeInType.FADE_IN, null);
                HUD.Instance.lockOutHUDReturning(); // making sure that once things are downloaded, pressing back doesn't rollback
				
                PopupManager.Instance.OnRemovePopup(gameObject);
            }
            else
            {
                HUD.Instance.lockOutHUDReturning(); // making sure that once things are downloaded, pressing back doesn't rollback
                PopupManager.Instance.OnRemovePopup(gameObject);
                DistrictCameraPoint cameraPoint = null;

                // Finds the city camera point whose district id matches, for the tunnel animation.
                foreach (var point in CityUI.Instance.districtCameraPoints)
                {
                    if (point.districtId == districtData.id)
                    {
                        cameraPoint = point;
                        break;
                    }
                }

                AccountManager.Instance.isTunnelAnimator = true;
                cameraPoint.tunnelAnimation.transform.parent.gameObject.GetComponent<TunnelAnimator>().StartLoadScene(districtData.sceneName, districtData.id, cameraPoint);
            }
            return;
        }

        if (b.name == "btn_close")
        {
            // During a download, closing asks first: yes cancels the download and closes, no
            // removes only the question popup.
            if (isDownloading)
            {
                var popup = YesNoPopupMenuScript.makeNewPopup("Cancel Download?", "Closing will cancel download.", "OK", "Cancel");
                popup.yesButtonPressed += () =>
                {
                    ResourceManager.Instance.CancelCurrentDownload();
                    SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
                };
                popup.noButtonPressed += () =>
                {
                    Destroy(popup.gameObject);
                };
            }
            else
            {
                SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    private IEnumerator OnStartDownload()
    {
        // Proceeds only with a district that has a scene name, or in resources-only mode.
        if ((districtData != null && !string.IsNullOrEmpty(districtData.sceneName)) || districtId == "Resources")
        {
            downloadingText.renderer.enabled = true;
            isDownloading = true;
            StartCoroutine(DownloadAnimation());
            downloadButton.gameObject.SetActive(false);
            districtButton.gameObject.SetActive(true);

            // The district button is shown but stays disabled until `OnDownloadComplete` enables
            // it.
            districtButton.disable();

            // The size list holds `Resources` plus the scene when both are pending, otherwise just
            // the scene, so `downloadSize` covers every bundle the progress bar tracks.
            if (!resourcesDownload)
            {
                var files = new List<string>() { "Resources" };
                if (!sceneDownloaded)
                {
                    Debug.Log("ADDING SCENE " + districtData.sceneName);
                    files.Add(districtData.sceneName);
                }

                Debug.Log("GeT DOWNLOAD SIZE!!");

                yield return StartCoroutine(GetDownloadSize(files));
            }
            else
            {
                var files = new List<string>() { districtData.sceneName };
                yield return StartCoroutine(GetDownloadSize(files));
            }
            Debug.Log("Total Size = " + downloadSize);

            Debug.Log("SCENE DOWNLOADED ? " + sceneDownloaded + " RESOURECES DOWNLOADED? " + resourcesDownload);
            // Scene first: with both pending, `DownloadResources` is the scene's completion
            // callback, so `Resources` follows it and only that second download calls
            // `OnDownloadComplete`.
            if (!sceneDownloaded)
            {
                //need to download the scene - resources downloaded
                if (resourcesDownload)
                {
                    // Any running download is cancelled before each new request.
                    ResourceManager.Instance.CancelCurrentDownload();
                    ResourceManager.Instance.Download(districtData.sceneName, OnDownloadProgress, OnDownloadComplete, OnDownloadFail, string.Empty, null);
                }
                else
                {
                    ResourceManager.Instance.CancelCurrentDownload();
                    ResourceManager.Instance.Download(districtData.sceneName, OnDownloadProgress, DownloadResources, OnDownloadFail, string.Empty, null);
                }
            }
            else if (!resourcesDownload)
            {
                ResourceManager.Instance.CancelCurrentDownload();
                ResourceManager.Instance.Download("Resources", OnDownloadProgress, OnDownloadComplete, OnDownloadFail, string.Empty, null);
            }
        }
    }

    /// <summary>
    /// Completion callback of the scene download; it ignores the size and starts the `Resources`
    /// download.
    /// </summary>
    private void DownloadResources(int finalSize)
    {
        ResourceManager.Instance.CancelCurrentDownload();
        ResourceManager.Instance.Download("Resources", OnDownloadProgress, OnDownloadComplete, OnDownloadFail, string.Empty, null);
    }

    #endregion

    /// <summary>
    /// Adds up the sizes reported for each file. If a size request fails, it calls itself over the
    /// whole list, which resets `downloadSize` to zero and measures again.
    /// </summary>
    private IEnumerator GetDownloadSize(List<string> filesToDownload)
    {
        downloadSize = 0;
        bool failed;
        foreach (string file in filesToDownload)
        {
            Debug.Log(file);
            failed = false;
            yield return StartCoroutine(ResourceManager.Instance.GetDownloadSize(file,
                (int size) => { Debug.Log(size); downloadSize += size; },
                () => { failed = true; }));

            if (failed)
            {
                yield return StartCoroutine(GetDownloadSize(filesToDownload));
            }
        }
    }

	
	
    /// <summary>
    /// Starts far below zero so the first progress report always passes the redraw threshold.
    /// </summary>
    private float prev = -1000;

    private void OnDownloadProgress(float progress, int downloaded)
    {
        // The reported progress value is ignored and recomputed from bytes. For example, with size
        // 1000, `downloadedTotal` 0 and 250 downloaded, 750 are left and progress is 0.25.
        int totalLeftToDownload = downloadSize - (downloadedTotal + downloaded);
        Debug.Log("DOWNLOADED " + downloaded + " SIZE " + downloadSize + " TOTAL " + downloadedTotal);

        progress = Mathf.Clamp01(1f - ((float)totalLeftToDownload / (float)downloadSize));

        // Redraws only when progress has risen by more than one percent since the last redraw.
        if (progress - prev > .01f)
        {
            prev = progress;
            progressBar.updateCompletionStatus(progress);
            Debug.Log(string.Format("{0:P2}", progress));
        }
    }

    /// <summary>
    /// Adds one dot per second to the localized label and resets after three, cycling through zero
    /// to three dots while the download runs.
    /// </summary>
    private IEnumerator DownloadAnimation()
    {
        string baseString = LanguageManager.Instance.getCurrentLanguageStringFromEnglishString(downloadingText.Text);
        string currentString = baseString;
        while (isDownloading)
        {
            downloadingText.OnSetTextNoLocalizing(currentString);
            currentString += ".";
            if (currentString.Length > baseString.Length + 3)
            {
                currentString = baseString;
            }
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Marks this download's entry up to date and enables the district button.
    /// </summary>
    private void OnDownloadComplete(int finalSize)
    {
        downloadingText.renderer.enabled = false;
        isDownloading = false;
        checkMark.SetActive(true);
        ResourceManager.Instance.districtsUpToDate[districtId] = true;
        districtButton.enable();
    }
    private void OnDownloadFail(string error)
    {
        // Stops `OnStartDownload` by name, which works because it was started by name.
        StopCoroutine("OnStartDownload");
        isDownloading = false;
        ResourceManager.Instance.CancelCurrentDownload();
        downloadingText.gameObject.SetActive(false);
        // `Resources` counts as done only if it is on disk and marked up to date; a timeout with
        // the bundle missing always sets it to false.
        if (ResourceManager.Instance.timeoutCheck && !ResourceManager.Instance.IsAssetBundleDownloaded("Resources"))
            resourcesDownload = false;
        else
            resourcesDownload = (ResourceManager.Instance.IsAssetBundleDownloaded("Resources") && ResourceManager.Instance.districtsUpToDate["Resources"]);
        Debug.LogError("RESOURCE DOWNLOAD IS : " + resourcesDownload);
        if (districtData != null)
        {
            // A scene-name entry that is up to date also marks the district id as up to date, and
            // the scene flag then depends on that id entry.
            if (ResourceManager.Instance.districtsUpToDate.ContainsKey(districtData.sceneName) && ResourceManager.Instance.districtsUpToDate[districtData.sceneName])
                ResourceManager.Instance.districtsUpToDate[districtData.id] = true;
            sceneDownloaded = ResourceManager.Instance.IsAssetBundleDownloaded(districtData.sceneName) && ResourceManager.Instance.districtsUpToDate[districtData.id];
            Debug.Log("SCENE DOWNLOADED: " + sceneDownloaded);
            Debug.Log("isDownloaded?? " + ResourceManager.Instance.IsAssetBundleDownloaded(districtData.sceneName));
            Debug.Log("isUpToDate?? " + ResourceManager.Instance.districtsUpToDate[districtData.id]);
        }
        // Resets progress state so the next attempt starts the bar from zero.
        prev = 0;
        downloadedTotal = 0;
        downloadButton.gameObject.SetActive(true);
        districtButton.gameObject.SetActive(false);
        progressBar.updateCompletionStatus(0);
    }
}
