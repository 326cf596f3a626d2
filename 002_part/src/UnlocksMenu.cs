/*
 * Shows the characters and districts queued for unlocking, as at most three cards with characters
 * first, centered in a row. Any button click destroys it.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnlocksMenu : MonoBehaviour
{
	public TextProcessor nowAvailableText;
	public Transform unlockedItemsMount;
	public GameObject unlockPrefab;

	void Start() 
	{
		ShowAll();
	}
	
	void ShowAll() 
	{
		List<GameObject> all = new List<GameObject>();
		
		foreach (string k in AccountManager.Instance.enqueuedDravotixUnlocks)
		{
			if (all.Count < 3)
			{
				DravotixData dravotix = GameDataManager.Instance.GetDravotixData(k);
				
				GameObject go = GameObject.Instantiate(unlockPrefab) as GameObject;
				go.transform.parent = unlockedItemsMount;
				go.GetComponent<StuffUnlocked>().Init(dravotix.displayName, "Icons/Dravotix/"+dravotix.iconIdentifier, true);
		
				all.Add(go);

				Debug.Log("NOW UNLOCKED: " + dravotix.GetName());
			}
		}
		
		// Both queues are cleared, even when items past the third weren't shown.
		AccountManager.Instance.enqueuedDravotixUnlocks.Clear();
		
		foreach (string d in AccountManager.Instance.enqueuedDistrictUnlocks)
		{
			// Every queued district gets its new label, whether or not it gets a card.
			NewLabelDisplayManager.Instance.setDisplayOfNewLabelForDistrict(d, true);
			if (all.Count < 3)
			{
				DistrictData district = GameDataManager.Instance.districts[d];
				string n = district.displayName;
				string i = district.mainBuildingIcon;
				GameObject go = GameObject.Instantiate(unlockPrefab) as GameObject;
				go.transform.parent = unlockedItemsMount;
				go.GetComponent<StuffUnlocked>().Init(n, "Icons/buildings/"+i, false);
				all.Add(go);
				Debug.Log("NOW UNLOCKED: " + district.GetName());
				
				PersistantStateDataMapper state = PlayerStateManager.Instance.GetDataMapper();
				UnityAgapPlugin.Instance.SendGeneralEvent("area_unlocked", new object[]{state}, null);
			}
		}
		
		AccountManager.Instance.enqueuedDistrictUnlocks.Clear();
		
		if (all.Count > 0)
		{
			// Centers the cards using the first card's collider width w. With w 200 and three
			// cards, the total is 600 and the padding 200, so x = 200(i+1) - 200 - 200 gives -200,
			// 0 and 200. Two cards get padding 100 and sit at -100 and 100; one card sits at 0.
			int totalUnlocksPixelLength = ((int)(all[0].collider.bounds.size.x) * all.Count);
			float padding = (all.Count == 1) ? 0 : (all[0].collider.bounds.size.x / (3 - (all.Count - 1)));
			Debug.Log(padding);
			for (int i = 0; i < all.Count; i++)
			{
				float newX = (all[i].collider.bounds.size.x * (i + 1)) - (totalUnlocksPixelLength / all.Count) - padding;
				all[i].transform.localPosition = new Vector3(newX, 0, 0);
			}
		}
		
		// Released once both queues have been consumed.
		AccountManager.Instance.unlocksMutex = false;
	}
	
	void OnGUIButtonClicked(GUIButton b)
	{
		Close();
	}
	
	void Close()
	{
		Destroy(gameObject);
	}
}
