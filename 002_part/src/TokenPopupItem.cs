/*
 * Fills one row of a token popup: SetupTokenItem picks the main icon from dravotixCodes, feeds
 * each TokenIcon an image and unlock state from the passed list, and sets the progress bar against
 * totalCost, which drops to 4 for five ids. A coroutine started at Start writes the
 * "progress/cost" text 0.1 s later. UnlockItem advances progress when a matching unlock arrives,
 * and unlockBigIcon reveals the finished icon and unlocks that item's collection rewards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TokenPopupItem : MonoBehaviour
{

    private int totalItems = 5;
    private int currentItems;

    public TextProcessor itemName;
    public TextProcessor itemProgress;

    public string tokenName;
    public int tokenProgress;
	
	public string itemID;

	public List<TokenIcon> itemIcons = new List<TokenIcon>();
	
    public GameObject mainIconLocked;
    public GameObject mainIconUnlocked;
    public GameObject checkMark;
    public GUIStatusBar bar;
	/// <summary>
	/// 5 by default; SetupTokenItem lowers it to 4 for k08, k09, e06, e07 and e08.
	/// </summary>
	public int totalCost = 5;

    public bool iconAlreadyUnlocked = false;
    
    private void Start()
    {
        StartCoroutine("delayedTextInit");
    }

    public IEnumerator delayedTextInit()
    {
        yield return new WaitForSeconds(0.1f);
        itemProgress.gameObject.SetActive(true);
        // Shows tokenProgress over totalCost, e.g. progress 3 with cost 4 gives "3/4".
        itemProgress.OnSetTextNoLocalizing(tokenProgress + "/" + totalCost);
    }

	/// <summary>
	/// Maps an item id to the Resources path of its main icon; an id missing here leaves both main
	/// icon textures as they were.
	/// </summary>
	public Dictionary<string, string> dravotixCodes = new Dictionary<string, string>
	{
		{"k01", "Icons/Dravotix/heads/mr_muscle_icon"},
		{"k02", "Icons/Dravotix/heads/kneedrops_icon"},
		{"k03", "Icons/Dravotix/heads/sgt_shades_icon"},
		{"k04", "Icons/Dravotix/heads/admiral_burnside_icon"},
		{"k05", "Icons/Dravotix/heads/skip_shred_icon"},
		{"k06", "Icons/Dravotix/heads/zimdoo_icon"},
		{"k07", "Icons/Dravotix/heads/bolt_man_icon"},
		{"k08", "Icons/Dravotix/heads/reed_digs_icon"},
		{"k09", "Icons/Dravotix/hats/topHat_icon"},
		{"e01", "Icons/Dravotix/hats/pilot_peteHat_icon"},
		{"e02", "Icons/Dravotix/hats/max_wheelsHat_icon"},
		{"e03", "Icons/Dravotix/hats/dr_mayhemHat_icon"},
		{"e04", "Icons/Dravotix/hats/skeletakerHat_icon"},
		{"e05", "Icons/Dravotix/hats/wavecrawlerHat_icon"},
		{"e06", "Icons/Dravotix/hats/chuckie_chumHat_icon"},
		{"e07", "Icons/Dravotix/hats/zapeHat_icon"},
		{"e08", "Icons/Dravotix/hats/sulphurHat_icon"}
	};

	/// <summary>
	/// This actually setups up the bigger token popup ui for a particular Dravotix/Enemy of the Day/Challenger
	/// </summary>
	/// <param name="myName">
	/// A <see cref="System.String"/>
	/// The name of the Dravotix
	/// </param>
	/// <param name="progress">
	/// A <see cref="System.Int32"/>
	/// The number heads they have already been awarded
	/// </param>
	/// <param name="list">
	/// A <see cref="List<System.String>"/>
	/// The list of Dravotix heads they can unlock
	/// </param>
	public void SetupTokenItem(string myName, int progress, List<string> list)
    {
        itemID = myName;
        
        foreach (KeyValuePair<string,string> kvp in dravotixCodes)
        {
            if (kvp.Key.Equals(myName))
            {
                // The locked and unlocked main icons get the same texture.
                mainIconLocked.renderer.material.mainTexture = ResourceManager.Instance.Load(kvp.Value, true) as Texture2D;
                mainIconUnlocked.renderer.material.mainTexture = ResourceManager.Instance.Load(kvp.Value, true) as Texture2D;

                // These five ids hide and drop the fifth icon, so itemIcons needs at least five
                // entries and only four are filled below.
                if (myName.Equals("k08") || myName.Equals("k09") || myName.Equals("e06") || myName.Equals("e07") || myName.Equals("e08"))
                {
                    itemIcons[4].gameObject.SetActive(false);
                    itemIcons.RemoveAt(4);
                    totalCost = 4;
                }
            }
        }

        tokenName = myName;
        tokenProgress = progress;
        int index = 0;
        // list needs at least as many entries as itemIcons, and entry i feeds icon i. An entry
        // containing "dravotix" loses its first nine characters, so "dravotix/abc" becomes "abc". Any
        // other entry gets "enemies/" prefixed.
        foreach (TokenIcon obj in itemIcons)
        {			
            string characterType = (list[index].Contains("dravotix")) ? list[index].Substring(9) : "enemies/" + list[index];
            
            //check if they've already won this icon
            if (PlayerStateManager.Instance.Data.tokenKreonsUnlocked[list[index]] > 0)
            {
                // Marks this icon unlocked using the token's iconOrder before its image is set.
                obj.unlockIcon(GameDataManager.Instance.tokens[list[index]].iconOrder);
            }
            
            // A non-dravotix entry such as "gob" loads "Icons/Dravotix/heads/enemies/gob_icon".
            obj.setIcon(ResourceManager.Instance.Load("Icons/Dravotix/heads/" + characterType + "_icon", true) as Texture2D);
            index++;
        }

        // Uses the saved progress, not the progress argument: the big icon opens at 5, or at 4 for
        // the five shorter items, matching totalCost.
        if (PlayerStateManager.Instance.Data.tokenDravotixProgress[itemID] >= 5
            || ((itemID.Equals("k08") || itemID.Equals("k09") || itemID.Equals("e06") || itemID.Equals("e07") || itemID.Equals("e08")) && PlayerStateManager.Instance.Data.tokenDravotixProgress[itemID] >= 4))
        {
            unlockBigIcon(itemID);
		}
        // Float division gives the bar fraction, e.g. 2 of 4 gives 0.5.
        bar.updateCompletionStatus((float)progress / (float)totalCost);
    }

    public void unlockBigIcon(string iconID)
    {
        // Ignores ids for other rows, so the same call can be sent to every row.
        if (itemID.Equals(iconID))
        {
            mainIconLocked.SetActive(false);
            mainIconUnlocked.SetActive(true);
            checkMark.SetActive(true);

			// Each reward tied to "collection:" plus this item id that is not yet unlocked is
			// queued on AccountManager and unlocked; a single Save follows only if something
			// changed.
			var collectedList = GameDataManager.Instance.GetKreonsUnlockedByEvent("collection:" + itemID);
			
			Debug.Log (itemID);
			if (collectedList != null)
			{
				Debug.Log("COUNT " + collectedList.Count);
				bool shouldsave = false;
				foreach (var dravotixToCollect in collectedList)
				{
					if (!DravotixManager.Instance.IsUnlocked(dravotixToCollect))
					{
						AccountManager.Instance.enqueuedDravotixUnlocks.Add(dravotixToCollect);
						DravotixManager.Instance.Unlock(StoreType.Dravotix, dravotixToCollect);
						shouldsave = true;
					}
				}
				if (shouldsave)
				{
					DravotixManager.Instance.Save();
				}
			}
        }
    }

    public void UnlockItem(List<string> list)
    {
        
        // Reads the flag from the TokenPopup found by ComplexGuiUtilities.GetComponentInAncestors
        // above this row.
        iconAlreadyUnlocked = ComplexGuiUtilities.GetComponentInAncestors<TokenPopup>(transform).iconAlreadyUnlocked;

        // list[0] must be this row's id; list[1] is passed to unlockIcon on this object and its
        // children.
        if (list[0].Equals(itemID))
        {
            // this is how we will change the icon that was to be unlocked.
            BroadcastMessage("unlockIcon", list[1], SendMessageOptions.DontRequireReceiver);
            
            // Counts only a new unlock, e.g. 3/5 becomes 4/5 and the bar moves to 0.8.
            if (!iconAlreadyUnlocked)
            {
                tokenProgress++;
                itemProgress.Text = tokenProgress + "/" + totalCost;
                bar.updateCompletionStatus((float)tokenProgress/(float)totalCost);
            }            
        }
    }
}
