/*
 * Keeps a subclass's state string on disk and, optionally, on a server. Save waits
 * saveGracePeriod, then writes the string as reversed UTF-8 bytes compressed with CLZF2, copies
 * the result to a ".old" backup and stores a timestamp in PlayerPrefs under outputFileName. Load
 * either asks WebRequestManager for the remote copy, which is accepted only if it is not older
 * than that timestamp, or reads the local file, falling back to the backup when decompression
 * fails. Pausing or quitting starts an upload when uploadToServer is set. Start must run first,
 * because it sets the directory FullPath depends on.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text;
using System.IO;


public abstract class StateManagerBase : MonoBehaviour {
	public abstract string outputFileName {get;}

	public float saveGracePeriod = 2f;
	
	public bool disableSaving 		= false;
	public bool disableLocalSaving	= false;
	
	public bool loadFromServer = false;
	public bool uploadToServer = false;
	
	string pathToFile;

	/// <summary>
	/// DelayedSave and SaveToServer share this flag. While it is set, Save calls are dropped rather
	/// than queued, so repeated saves within the grace period produce a single write.
	/// </summary>
	bool saveInProgress = false;

	public virtual void Start()
	{
		pathToFile = Application.persistentDataPath + "/";
	}

	protected string FullPath
	{
		get {
			return pathToFile + outputFileName;
		}
	}

	protected abstract string StateBytes {
		get;
		set;
	}
	
	void OnApplicationPause(bool pauseStatus)
	{
		if(pauseStatus)
			StartCoroutine(SaveToServer());
	}
	
	public void ServerSave() {
		StartCoroutine(SaveToServer());
	}
	
	void OnApplicationQuit()
	{
		StartCoroutine(SaveToServer());
	}
	
	public void Save()
	{
		if(disableSaving)
		{
			return;
		}

		if(saveInProgress)
		{
			return;
		}

		StartCoroutine("DelayedSave");
	}

	IEnumerator DelayedSave()
	{
		saveInProgress = true;
		yield return new WaitForSeconds(saveGracePeriod);

		if(!disableLocalSaving)
		{
			SaveData(StateBytes, ComplexGuiUtilities.ToUnixTime(WebRequestManager.Instance.ServerTime));
		}

		saveInProgress = false;
	}

	IEnumerator SaveToServer()
	{
		saveInProgress = true;
		yield return new WaitForEndOfFrame();

		if(uploadToServer)
		{
			yield return StartCoroutine(UploadToRemote());
		}

		saveInProgress = false; 
	}
	
	public virtual void Reset() {
		File.Delete (FullPath);
	}
	
	public static void EditorReset() {
		File.Delete("Player.txt");
	}

	//UNITY NATIVE APPROACH TO LOADING THE USER'S DATA
	public IEnumerator Load()
	{
		if(loadFromServer)
		{
			yield return StartCoroutine(DownloadFromRemote());
		}
		else if(!disableLocalSaving)
		{
			LoadFromFile();
		}
	}

	protected void LoadFromFile() {
		if(File.Exists(FullPath)) {
			byte[] decompressed = null;
			try
			{
				decompressed = Decompress(File.ReadAllBytes(FullPath));
			}
			catch(Exception e) 
			{
				Debug.LogError (FullPath);
				Debug.LogError (e);
			}
			
			// The value stays null when Decompress threw, since that exception is caught above.
			if(decompressed == null)
			{
				LoadBackup();
			}
			else
			{
				var reversedBytes = ReverseBytes(decompressed);
				StateBytes = Encoding.UTF8.GetString( reversedBytes );
			}
			
			OnLoadComplete();
		}
		else 
		{
			Debug.LogWarning ("Unable to find " + FullPath);
		}
	}

	protected void LoadBackup()
	{
		if(File.Exists(FullPath + ".old")) {
			File.Copy(FullPath + ".old", FullPath, true);
			
			//this is how we want to load
			byte[] decompressed = Decompress(File.ReadAllBytes(FullPath + ".old"));
			var reversedBytes = ReverseBytes(decompressed);
			
			StateBytes = Encoding.UTF8.GetString( reversedBytes );
		}
		else {
			Debug.LogWarning("No backup to revert to!");
		}
	}

	protected void SaveData(string data, uint timestamp) {
		// For "ab", the UTF-8 bytes 61 62 become 62 61 before compression.
		var encryptedData = ReverseBytes(Encoding.UTF8.GetBytes(data));
		var compressedData = Compress(encryptedData);
		File.WriteAllBytes(FullPath, compressedData);
		// The backup is copied only after the main file is written, so LoadBackup reads the last
		// completed save.
		File.Copy(FullPath, FullPath + ".old", true);
		
		CurrentTimestamp = timestamp;
	}

	uint CurrentTimestamp 
	{
		get {
			// The uint is stored through an int cast, and the reverse cast restores the same bits,
			// so values above int.MaxValue round-trip. A missing key reads as 0.
			return (uint)PlayerPrefs.GetInt(outputFileName, 0);
		}
		set {
			PlayerPrefs.SetInt(outputFileName, (int)value);
		}
	}

	abstract protected void OnLoadComplete();

	private void OnDownloadFailure(string err)
	{
		Debug.LogError("Failed to download " + err);
		
		LoadFromFile();
	}
	
	private void OnDownloadComplete(FileDownload d)
	{
		Debug.Log ("data was " + d.data);
		Debug.Log ("timestamp was " + d.timestamp);
		
		// On equal timestamps the remote data wins. Null data or an older timestamp falls back to
		// the local file.
		if(d.data != null && d.timestamp >= CurrentTimestamp)
		{
			try
			{
				StateBytes = d.data;
				
				if(!disableLocalSaving)
				{
					SaveData(d.data, d.timestamp);
				}
			}
			finally
			{
				// This runs even when the StateBytes setter or SaveData throws, although the
				// exception still propagates.
				OnLoadComplete();
			}
		}
		else
		{
			Debug.LogWarning ("Data was null or timestamp was too old");
			LoadFromFile();
		}
	}
	
	private void OnUploadComplete()
	{
			
	}
	
	private void OnUploadFailure(string err)
	{
		Debug.LogError("Failed to upload " + err);
	}
	
	private IEnumerator DownloadFromRemote()
	{
		yield return StartCoroutine(WebRequestManager.Instance.DownloadStateFile(outputFileName, CurrentTimestamp, OnDownloadComplete, OnDownloadFailure));
	}

	private IEnumerator UploadToRemote()
	{
		yield return StartCoroutine(WebRequestManager.Instance.UploadStateFile(outputFileName, StateBytes, OnUploadComplete, OnUploadFailure));
	}

	protected static byte[] Compress(byte[] data)
	{
		return CLZF2.Compress(data);
	}
	
	protected static byte[] Decompress(byte[] compressedData)
	{
		return CLZF2.Decompress(compressedData);
	}
		
	protected static byte[] ReverseBytes(byte[] bytes)
	{
		byte[] tmp = new byte[bytes.Length];
		
		// For [1,2,3], i=2 writes tmp[0]=3 and i=0 writes tmp[2]=1. Applying this twice restores
		// the input, which is why loading can reuse it.
		for(var i = bytes.Length - 1; i >= 0; i--)
		{
			tmp[bytes.Length-(i+1)] = bytes[i];
		}
		
		return tmp;
	}

}
