/*
 * Redirects asset bundle download addresses. Start fills a table that maps bundle file names to
 * fixed replacement addresses, and rewriteFinalURL swaps in the replacement when a URL's sixth
 * slash-separated segment matches a name. Awake publishes the component as Instance, but rewriting
 * only works once Start has built the table.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Asset bundle hack. A simple helper class to reroute asset bundle
/// URL's to a hard-coded list of primary level assetbundle urls.
/// 
/// </summary>
public class AssetBundleHack : MonoBehaviour
{
	/// <summary>
	/// Null until Start runs. Keys are matched by exact, case-sensitive string equality.
	/// </summary>
	private Dictionary<string, string> scenesAndUrls;

	/// <summary>
	/// Set in Awake; if several instances exist, the last one to wake wins.
	/// </summary>
	public static AssetBundleHack Instance { get; private set; }
	void Awake(){
		Instance = this;
	}

	// Use this for initialization
	void Start ()
	{
		scenesAndUrls = new Dictionary<string, string>() {
			{"Level_1_BankiOS.unity3d", "http://bundles.example:3005/asset_bundles/1.1.29/Level_1_BankiOS.unity3d"},
			{"Level_2_PoliceiOS.unity3d", "http://bundles.example:3005/asset_bundles/1.1.29/Level_2_PoliceiOS.unity3d"},
			{"Level_3_FireWalliOS.unity3d", "http://bundles.example:3005/asset_bundles/1.1.29/Level_3_FireWalliOS.unity3d"},
			{"Level_4_DockiOS.unity3d", "http://bundles.example:3005/asset_bundles/1.1.29/Level_4_DockiOS.unity3d"},
			{"Level_5_ToweriOS.unity3d", "http://bundles.example:3005/asset_bundles/1.1.29/Level_5_ToweriOS.unity3d"},
			{"Level_6_MansioniOS.unity3d", "http://bundles.example:3005/asset_bundles/1.1.30/Level_6_MansioniOS.unity3d"},
			
			{"Level_1_BankAndroid.unity3d", "http://bundles.example:3005/asset_bundles/1.1.30/Level_1_BankiOS.unity3d"},
			{"Level_2_PoliceAndroid.unity3d", "http://bundles.example:3005/asset_bundles/1.1.30/Level_2_PoliceiOS.unity3d"},
			{"Level_3_FireWallAndroid.unity3d", "http://bundles.example:3005/asset_bundles/1.1.30/Level_3_FireWalliOS.unity3d"},
			{"Level_4_DockAndroid.unity3d", "http://bundles.example:3005/asset_bundles/1.1.30/Level_4_DockiOS.unity3d"},
			{"Level_5_TowerAndroid.unity3d", "http://bundles.example:3005/asset_bundles/1.1.30/Level_5_ToweriOS.unity3d"},
			{"Level_6_MansionAndroid.unity3d", "http://bundles.example:3005/asset_bundles/1.1.30/Level_6_MansionAndroid.unity3d"}
		};
	}
	public string rewriteFinalURL (string url) {
		if(!string.IsNullOrEmpty(url))
		{
			string[] urlSplit = url.Split('/');
		
			foreach(KeyValuePair<string, string> kvp in scenesAndUrls)
			{
				// The segment must equal a key exactly, so any extra text on it prevents a match.
				if(urlSplit.Length > 5 && kvp.Key.Equals(urlSplit[5])){
					url = kvp.Value;
					Debug.Log ("RE-ROUTED FINAL URL TO : " + url);
					return url;
				}
			}
		}
		
		// Null, empty, too-short or unmatched input comes back unchanged.
		return url;
	}
}
