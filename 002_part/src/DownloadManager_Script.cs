/*
 * Fetches text or images by URL for coroutine callers, filling a DownloadResult that the caller
 * polls with isDone. getURL turns the URL into a flat file name, optionally checks a Documents
 * folder and then a TextureCache folder beside the data path, and otherwise downloads with WWW
 * while watching the result's cancelled flag. Awake must run before getURL, since it sets the
 * singleton and both folder paths.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;


public class DownloadResult 
{
	public Texture2D texture;
	public string error;
	public string text="";
	public byte[] byteArray;
	public bool cancelled;
	internal bool textReady;
	
	public DownloadResult()
	{
		error = null;
		text="";
		texture = null;
	}
	
	public void cancel()
	{
		cancelled = true;
	}
	
	public bool isDone()
	{
		// True once an error or a texture is set, or once downloaded text is stored with
		// textReady.
		return (error != null) || (texture != null) || textReady;
	}
}

public class DownloadManager : MonoBehaviour {
	
	static DownloadManager instance;
	public static DownloadManager Instance { get { return instance; } }

	string cachedDataPath = "";
	string rawDataPath = "";
	
	
	string GetiPhoneDocumentsPath()
	{
		// Drops the last five characters, then everything from the last slash, e.g.
		// "/x/Game.app/Data" gives "/x/Game.app", then "/x", then "/x/Documents/"; a dataPath
		// shorter than five characters throws.
		string path = Application.dataPath.Substring(0, Application.dataPath.Length - 5);
		path = path.Substring(0, path.LastIndexOf('/'));
		return path + "/Documents/";
	}
	
	public static byte[] StrToByteArray(string str)
	{
	    System.Text.UTF8Encoding encoding=new System.Text.UTF8Encoding();
	    return encoding.GetBytes(str);
	}

	public static string ByteArrayToStr(byte[] bytes)
	{
		System.Text.UTF8Encoding encoding=new System.Text.UTF8Encoding();
        return encoding.GetString(bytes);
	}
	
	void Awake()
	{
		instance = this;
		cachedDataPath = GetiPhoneDocumentsPath();
		rawDataPath = Application.dataPath + "/../TextureCache/";
	}
	
	public IEnumerator getURL(string url, bool useCache, DownloadResult r)
	{
		bool isTexture = url.EndsWith("png") || url.EndsWith("jpg") || url.EndsWith("jpeg");
		
		
		string strippedURL = url.Replace("/", "");
		strippedURL =strippedURL.Replace(":", "");
		strippedURL =strippedURL.Replace(".", "");
		strippedURL =strippedURL.Replace("_", "");
		
		string cacheFilepath;
		string rawFilepath;
		
		if (isTexture)
		{
			cacheFilepath = cachedDataPath + strippedURL + ".png";
			rawFilepath = rawDataPath + strippedURL + ".png";
		}
		else
		{
			cacheFilepath = cachedDataPath + strippedURL;
			rawFilepath = rawDataPath + strippedURL;
		}
		
		Texture2D newTex = null;
		// Only a texture counts as a hit for the check after this block, so text read from disk
		// still goes on to the download step.
		if (useCache)
		{
			if (System.IO.File.Exists(cacheFilepath))
			{
				if (isTexture)
				{
					if (strippedURL.EndsWith("png"))
					{
						newTex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
					}
					else
					{
						newTex = new Texture2D(4, 4, TextureFormat.RGB24, false);
					}
					
					newTex.LoadImage(System.IO.File.ReadAllBytes(cacheFilepath));					
					r.texture = newTex;
				}
				else
				{
					r.text = System.IO.File.ReadAllText(cacheFilepath);
				}
			}
			else if (System.IO.File.Exists(rawFilepath))
			{
				if (isTexture)
				{
					if (strippedURL.EndsWith("png"))
					{
						newTex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
					}
					else
					{
						newTex = new Texture2D(4, 4, TextureFormat.RGB24, false);
					}
					
					newTex.LoadImage(System.IO.File.ReadAllBytes(rawFilepath));					
					r.texture = newTex;
				}
				else
				{
					r.text = System.IO.File.ReadAllText(rawFilepath);
				}
			}
		}
		
		if (r.texture == null)
		{
			if (Application.internetReachability != NetworkReachability.NotReachable)
			{
				using (WWW www = new WWW(url))
				{
	            	// Polls every 0.01 s; once cancelled is set the request is disposed and the
	            	// coroutine ends without setting error or texture.
	            	while (!www.isDone)
					{
						if (!r.cancelled)
							yield return new WaitForSeconds(0.01f);
						else
						{
							www.Dispose();
							yield break;
						}
					}	
					

					
	            	if (www.error == null)
					{
						if (isTexture)
						{
							if (strippedURL.EndsWith("png"))
							{
								newTex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
							}
							else
							{
								newTex = new Texture2D(4, 4, TextureFormat.RGB24, false);
							}	
							www.LoadImageIntoTexture(newTex);
							
							r.texture = newTex;
	                	}
						else
						{
							r.text = www.text;
							r.textReady = true;
							// Only downloaded text is written to the Documents cache, and only on
							// iPhone; downloaded textures are not saved here.
							if (Application.platform == RuntimePlatform.IPhonePlayer)
							{
								System.IO.File.WriteAllText(cacheFilepath, r.text);
							}
						}
					}
					else
					{
						r.error = www.error;
					}
	        	}
			}
			else
			{
				r.error = "A working internet connection is needed to view the Strategy Guide.";
			}
		}
	}
	
	public void getURLBackground(string url, bool useCache, DownloadResult r)
	{
		StartCoroutine(getURL(url, useCache, r));
	}
}
