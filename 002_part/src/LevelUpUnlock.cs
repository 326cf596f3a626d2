/*
 * Shows one card on the level-up popup and handles its unlock. Init sets the name and cost, a
 * locked icon (a shared dravotix image, or the icon path with "_m" appended) and the unlocked
 * icon, then Refresh sets the cost color. A btn_unlock click charges coins or bricks, as chosen by
 * isCoinUnlocked. It plays the unlock effects, unlocks the data through DravotixManager, and asks
 * ancestors to run RefreshItems so every card on the menu updates its cost color. After that it
 * sends an analytics event. If the player can't pay, the coin treasury opens instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelUpUnlock : MonoBehaviour 
{
    public List<Animation> UnlockAni;
    public ParticleSystem UnlockPart;

    public TextProcessor itemName;
    public TextProcessor unlockCost;
    public GameObject lockedState;
    public GameObject unlockedState;
    public Renderer lockedIcon;
    public Renderer unlockedIcon;
    public GUIButton unlockButton;
    public Renderer coin;
    public Renderer brickIcon;
	
	public Material cantAffordMaterial;
	public Material originalCostMaterial;


    private int itemCost;
    private StoreData data;
	
	private bool isCoinUnlocked;
	
    public void Init(string name, string pathToIcon, int cost, StoreData data, bool isCoinUnlock = true)
    {
        itemName.OnSetText(name);
        itemCost = cost;
        this.data = data;
        Texture2D icon = ResourceManager.Instance.Load(pathToIcon) as Texture2D;
        // For a non-dravotix path such as "Icons/Weapon/a", the locked texture loads from
        // "Icons/Weapon/a_m".
        string mPath = data.Type == StoreType.Dravotix ? "Icons/Dravotix/heads/locked_dravotix_icon" : pathToIcon + "_m";
        Texture2D mIcon = ResourceManager.Instance.Load(mPath) as Texture2D;
        lockedIcon.material.mainTexture = mIcon;
        unlockedIcon.material.mainTexture = icon;
        unlockCost.OnSetTextNoLocalizing(cost);
		// Refresh runs before isCoinUnlocked is set and tests the cost against coins only,
		// whatever currency the card uses.
		Refresh();
		
		isCoinUnlocked = isCoinUnlock;
        if(isCoinUnlock)
            brickIcon.enabled = false;
        if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.TURRET_TUTORIAL)) {
            // GameObject.Find searches the whole scene by name, not only this card's children, and
            // it finds active objects only.
            GameObject.Find("btn_unlock").SetActive(false);
        }
    }

    private void OnGUIButtonClicked(GUIButton b)
    {
        if(b.name == "btn_unlock")
        {
            // Clicks do nothing at all while the AFTER_BUILDING tutorial step is still unseen.
            if(TutorialManager.Instance.hasntSeenTutorial(TutorialManager.TUTORIAL_STEPS.AFTER_BUILDING)) return;
            if((isCoinUnlocked && AccountManager.Instance.CanAffordCoinsCost(itemCost)) || (!isCoinUnlocked && AccountManager.Instance.CanAffordBricksCost(itemCost))) 
			{
				if(isCoinUnlocked)
				{
					AccountManager.Instance.UpdateCoins(-itemCost, true);
				}
				else
				{
					AccountManager.Instance.UpdateBricks(-itemCost, true);
				}
				
				SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load ("audio/sfx/unlock") as AudioClip, 
											Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
				
                unlockedState.SetActive(true);
                unlockButton.disable();
                StartCoroutine("UnlockFX");
                coin.enabled = false;
                brickIcon.enabled = false;
                unlockCost.renderer.enabled = false;
                DravotixManager.Instance.Unlock(data, true);

                // Runs after the balance has changed, so LevelUpMenu's RefreshItems colors each
                // card against the new total.
                this.gameObject.SendMessageUpwards("RefreshItems", SendMessageOptions.DontRequireReceiver);

                if(data.Type == StoreType.Dravotix) {

                    List<string> kreons_unlocked = PlayerStateManager.Instance.GetDataMapper().kreons_unlocked();
                    string dravotix_name = data.GetName();

                    Dictionary<string, object> parameters = new Dictionary<string, object>() {
                        {"unlock_method", "level_up_menu"},
                        {"coins", -itemCost},
                        {"kreons_unlocked", kreons_unlocked},
                        {"dravotix_name", dravotix_name}
                    };
                    UnityAgapPlugin.Instance.SendGeneralEvent("dravotix_unlocked", parameters);
                }
                else {

                    List<string> weapons_unlocked = PlayerStateManager.Instance.GetDataMapper().weapons_unlocked();
                    string inventory_item = data.GetName();

                    Dictionary<string, object> parameters = new Dictionary<string, object>() {
                        {"inventory_type", "weapon"},
                        {"coins", -itemCost},
                        {"weapons_unlocked", weapons_unlocked},
                        {"inventory_item", inventory_item}
                    };
                    UnityAgapPlugin.Instance.SendGeneralEvent("inventory_unlocked", parameters);
                }
            }
            else
            {
				// When the player can't afford the card, the coin treasury opens even for a
				// brick-priced card.
				DravotixStoreMenu.OpenTreasury(CurrencyType.COINS);
			}

            // Runs after every btn_unlock click that passes the tutorial check, whether or not
            // anything was bought.
            GameObject tutorial2 = GameObject.Find("tutorial2");
            if(tutorial2) {
                Destroy(tutorial2);
            }
        }
    }
	
	private void Refresh()
	{
		if(!AccountManager.Instance.CanAffordCoinsCost(itemCost))
		{	
			unlockCost.renderer.material = cantAffordMaterial;
		}
		else
		{
			unlockCost.renderer.material = originalCostMaterial;			
		}
        unlockCost.updateFontForCurrentLanguage();
	}

    /// <summary>
    /// Plays each animation whose object is active, starts the particles 0.4 seconds later, and
    /// hides the locked state after one more second, about 1.4 seconds in all.
    /// </summary>
    IEnumerator UnlockFX()
    {
        if (UnlockAni != null)
        {
            foreach(Animation a in UnlockAni)
            {
                if(a.gameObject.activeInHierarchy)
                    a.Play();
            }
        }
        yield return new WaitForSeconds(0.4f);
        if (UnlockPart != null)
            UnlockPart.Play();
        yield return new WaitForSeconds(1f);
        lockedState.SetActive(false);
    }
}
