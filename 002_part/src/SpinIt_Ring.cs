/*
 * Puts a character's face icon on a ring's renderer. Icons load from the Icons/Dravotix resources
 * through a static cache, keyed by icon name and shared by every ring.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpinIt_Ring : MonoBehaviour {

	static Dictionary<string, Texture2D> loadedFaceTextures = new Dictionary<string, Texture2D>();
	static Texture2D getFaceTexture(string faceTextureName){
		if(loadedFaceTextures.ContainsKey(faceTextureName)){
			return loadedFaceTextures[faceTextureName];
		}else{
			Texture2D faceTexture = ResourceManager.Instance.Load("Icons/Dravotix/"+faceTextureName, true) as Texture2D;
			// A failed load returns null and is not cached, so the same name is loaded again on
			// the next request.
			if(faceTexture == null){
				Debug.LogError("We were requested to find the face texture: "+faceTextureName+" in Icons/kreons/ but it doesn't exist there");
				return null;
			}else{
				loadedFaceTextures.Add(faceTextureName,faceTexture);
				return faceTexture;
			}
		}
	}

	/// <summary>
	/// Empties the cache, then asks Unity to unload unused assets and the runtime to collect
	/// garbage, so cached icons can be freed.
	/// </summary>
	public static void CleanUpLoadedTextures(){
		loadedFaceTextures.Clear();
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}

	public Renderer ourFaceRenderer;

	public void setUpRing(DravotixData newDravotixData){
		// Reading material gives this renderer its own material instance, so other rings keep
		// their textures.
		ourFaceRenderer.material.mainTexture = getFaceTexture(newDravotixData.iconIdentifier);
	}
}
