/*
 * Shows one unlocked-item card. Init sets its name and its locked and unlocked icons. Start then
 * runs the reveal, which passes from the locked to the unlocked state. Init has to be called right
 * after instantiation, before Start runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class StuffUnlocked : MonoBehaviour
{
	public List<Animation> UnlockAni;
	public ParticleSystem UnlockPart;
	public TextProcessor itemName;
	public GameObject lockedState;
	public GameObject unlockedState;
	public Renderer lockedIcon;
	public Renderer unlockedIcon;

	public void Init(string name, string pathToIcon, bool isDravotix)
	{
		itemName.OnSetText(name);
		
		Texture2D t = ResourceManager.Instance.Load(pathToIcon, true) as Texture2D;
		
		// Characters share one locked icon; other items use their own icon path with "_m"
		// appended.
		string lockedDravotixPath = isDravotix ? "Icons/Dravotix/heads/locked_dravotix_icon" : pathToIcon + "_m";
		
		Texture2D lockedIconTex = ResourceManager.Instance.Load(lockedDravotixPath, true) as Texture2D;
		
		lockedIcon.material.mainTexture = lockedIconTex;
		unlockedIcon.material.mainTexture = t;
	}
	
	void Start()
	{
		StartCoroutine("UnlockFX");
	}
	
	/// <summary>
	/// Shows the unlocked state at once and plays animations on active objects. Particles start
	/// after 0.4 seconds, and the locked state is hidden a second later.
	/// </summary>
	IEnumerator UnlockFX()
	{
		unlockedState.SetActive(true);
		if (null != UnlockAni)
		{
			foreach (Animation anim in UnlockAni)
			{
				if (anim.gameObject.activeInHierarchy)
				{
					anim.Play();
				}
			}
		}
		
		yield return new WaitForSeconds(0.4f);
		
		if (UnlockPart != null)
			UnlockPart.Play();
		
		yield return new WaitForSeconds(1);
		
		lockedState.SetActive(false);
		
	}
}
