/*
 * Runs the token prize-wheel popup. Start seeds or extends the saved progress and unlock maps,
 * then builds one scroller row per progress key. A token press spends one token, or offers a brick
 * refill, and starts SpinTheWheel. SpinTheWheel clears the per-spin fields with reset, calls
 * PrizeWheelSetup to draw and apply a weighted prize, then plays the effect that matches the flags
 * it set. Collection prizes go through DravotixPrize, which updates the saved maps and records the
 * row index, and scrollAndUnlockIcon later scrolls to that row and broadcasts the unlock.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class TokenPopup : MonoBehaviour {
	
	/// <summary>
	/// Decoy textures for the four side slots in RandomizeIcons. It must hold at least one texture,
	/// since an index is drawn from 0 to Count.
	/// </summary>
	public List<Texture2D> randomIconList = new List<Texture2D>();
	private static Dictionary<string, int> pk;
	private static Dictionary<string, int> pl;

	public Scroller scroller;
	public Animation wheelSpin;
	public Animation tokenAnimations;
	public Animation tokenPress;
	public Animation flashingLights;
	/// <summary>
	/// cantAffordText, tokenCost and cantAffordIcon are shown and hidden together as the
	/// out-of-tokens notice.
	/// </summary>
	public TextProcessor cantAffordText, tokenAmount, tokenCost;
	public TextProcessor chosenOneText;
	/// <summary>
	/// chosenOneString is the amount printed under the prize, and empty means no label.
	/// coinIncreaseAmount holds the amount for both coin and brick prizes.
	/// </summary>
	public string chosenOneString, coinIncreaseAmount;
	public GameObject cantAffordIcon, tokenBtn, chosenOne, chosenOneRing, randomTop1,randomTop2, randomBottom1, randomBottom2, poof, coinSpray, coinText, brickSpray, brickText, activateSpray, activateText;
	public Texture2D smallCoin, mediumCoin, largeCoin, smallBrick, mediumBrick, largeBrick, superCoin, superXP, freeToken;

	/// <summary>
	/// Zero-based row of dravotixID in the progress map, counted by DravotixPrize and read by
	/// scrollAndUnlockIcon.
	/// </summary>
	public int indexToScroll = 0;
	/// <summary>
	/// dravotixID is the collection row key, such as "k03". dravotixIconToUnlock is the drawn
	/// token's iconOrder within that row.
	/// </summary>
	public string dravotixIconToUnlock, dravotixID;
	/// <summary>
	/// Set by PrizeWheelSetup and DravotixPrize, read by SpinTheWheel and scrollAndUnlockIcon, and
	/// cleared by reset before each draw.
	/// </summary>
	public bool shouldUnlockIcon = false, shouldUnlockCoin = false, shouldUnlockBrick = false, shouldActivate = false, shouldFreeSpin = false, bigIconUnlocked = false, iconAlreadyUnlocked = false; 
	
	void Start () {

		// An empty progress map means a first visit. It is seeded with all 17 collection rows at
		// zero pieces. The insertion order sets the row order that PopulateMenu and DravotixPrize
		// depend on.
		if (PlayerStateManager.Instance.Data.tokenDravotixProgress.Count <= 0) {
			var progress = new Dictionary<string, int> {
				{"k01", 0}, {"k02", 0}, {"k03", 0}, {"k04", 0}, {"k05", 0}, {"k06", 0}, {"k07", 0}, {"k08", 0}, {"k09", 0},
				{"e01", 0}, {"e02", 0}, {"e03", 0}, {"e04", 0}, {"e05", 0}, {"e06", 0}, {"e07", 0}, {"e08", 0}
			};
			PlayerStateManager.Instance.Data.tokenDravotixProgress = progress;
		}
		else {
			// A non-empty map may come from a save made before rows e07 and e08 existed.
			checkPreviousTokenDataStructure();
		}

		// Every token piece starts locked (0). DravotixPrize reads these entries by name, so a
		// missing name would throw there.
		if (PlayerStateManager.Instance.Data.tokenKreonsUnlocked.Count <= 0) {
			foreach(KeyValuePair<string, Collections> pair in GameDataManager.Instance.tokens) {
				PlayerStateManager.Instance.Data.tokenKreonsUnlocked.Add(pair.Key, 0);
			}
		}
		// Must run after the progress map is complete, because it creates exactly one row per key.
		PopulateMenu();
		StartCoroutine ("tokenBalance");
		// The balance label reads, for example, "x3" for three tokens.
		tokenAmount.OnSetTextNoLocalizing("x" + AccountManager.Instance.Tokens);
		NewLabelDisplayManager.Instance.unsetDisplayOfNewLabelForUI(NewLocationUILabels.COLLECTIONS_TOKENS, true);
	}

	private void OnGUIButtonClicked(GUIButton b)
	{
		// Buttons are matched by their GameObject name.
		switch(b.name)
		{

		case "token_btn":
			if(AccountManager.Instance.CanAffordTokenCost(1)) 
			{
				// The token is deducted before the spin starts, so SpinTheWheel sees the new
				// balance.
				AccountManager.Instance.UpdateTokens(-1, true);
				tokenAmount.OnSetTextNoLocalizing("x" + AccountManager.Instance.Tokens);
				StartCoroutine ("SpinTheWheel");
			}
			else 
			{
				// On confirm, the refill adds 10 tokens if bricks cover TOKEN_REFILL, deducts that
				// brick cost and hides the out-of-tokens notice. Without enough bricks it opens
				// the brick treasury and closes this popup instead.
				var finishNowMenuPopup = FinishNowMenuPopupScript.makeTokenPopup();
				finishNowMenuPopup.confirmButtonPressed += () => 
				{
					if (AccountManager.Instance.CanAffordBricksCost(GameDataManager.Instance.integerConstants["TOKEN_REFILL"]))
					{
						AccountManager.Instance.UpdateTokens(10, true);
						AccountManager.Instance.UpdateBricks(-GameDataManager.Instance.integerConstants["TOKEN_REFILL"], true);
						cantAffordText.gameObject.SetActive(false);
						tokenCost.gameObject.SetActive(false);
						cantAffordIcon.SetActive(false);
						tokenAmount.OnSetTextNoLocalizing("x" + AccountManager.Instance.Tokens);
						SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load ("audio/sfx/entercitydistrict") as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
					}
					else 
					{
						DravotixStoreMenu.OpenTreasury(CurrencyType.BRICKS);
						SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
					}
				};
			}
			break;
		case "btn_X":
			SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
			break;
		}
		
	}
	
	void PopulateMenu() {

		// Running offset into the token key list, so each row takes the next consecutive slice.
		int iconListCount = 0;

		// One scroller entry per progress key. The position of dravotixID in this loop is what
		// DravotixPrize counts into indexToScroll.
		foreach (KeyValuePair<string, int> pair in PlayerStateManager.Instance.Data.tokenDravotixProgress) {
			TokenPopupItem it = (Instantiate (ResourceManager.Instance.Load ("Prefabs/Menus/collection_item_prefab")) as GameObject).GetComponent<TokenPopupItem>();
			// These five rows hold 4 tokens and the other twelve hold 5, so the slices need 12×5 +
			// 5×4 = 80 keys in row order. For example, k01–k07 use keys 0–34, k08 takes 35–38 and
			// k09 takes 39–42. With fewer keys, GetRange throws.
			if(pair.Key.Equals("k08") || pair.Key.Equals("k09") || pair.Key.Equals("e06") || pair.Key.Equals("e07") || pair.Key.Equals("e08")) {
				it.SetupTokenItem(pair.Key, pair.Value, GameDataManager.Instance.tokens.Keys.ToList().GetRange(iconListCount, 4));
				iconListCount += 4;
			}
			else {
				it.SetupTokenItem(pair.Key, pair.Value, GameDataManager.Instance.tokens.Keys.ToList().GetRange(iconListCount, 5));
				iconListCount += 5;
			}
			scroller.OnAddEntry(it.gameObject);
		}

		scroller.OnUpdate (true);
	}

	#region TokenTurn
	IEnumerator SpinTheWheel() {
		SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load ("audio/sfx/buyorupgrade") as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		tokenBtn.SetActive(false);
		// This runs after the deduction, so the notice appears as soon as the last token is spent.
		if(AccountManager.Instance.Tokens <= 0) { 
			cantAffordText.gameObject.SetActive(true);
			tokenCost.gameObject.SetActive(true);
			cantAffordIcon.SetActive(true);
	}
		// Must come before PrizeWheelSetup so flags and indexToScroll from the previous spin don't
		// carry over.
		reset();
		tokenPress.Play();
		yield return new WaitForSeconds(0.5f);
		tokenAnimations.Play("prize_token_deposit");
		yield return new WaitForSeconds(1f);

		SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load ("audio/sfx/spinqr") as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		wheelSpin.Play("prize_wheel_spin");
		flashingLights.Play("prize_lights_spin");
		chosenOneRing.SetActive(false);

		// The prize is drawn and credited here, while the wheel animates. It is revealed 3 s
		// later.
		PrizeWheelSetup();
		RandomizeIcons ();

		yield return new WaitForSeconds(3);

		// Samples the deposit clip at time 0 to put the token back in its starting pose before the
		// appear clip plays.
		tokenAnimations.gameObject.SampleAnimation(tokenAnimations["prize_token_deposit"].clip, 0);
		tokenAnimations.Play("prize_token_appear");

		// Only coin and brick prizes set chosenOneString. reset empties it for every other prize.
		if(!string.IsNullOrEmpty(chosenOneString)) {
			chosenOneText.gameObject.SetActive(true);
		    chosenOneText.OnSetTextNoLocalizing("x" + chosenOneString);
		}

		// The else-if chain plays one effect per spin. The icon unlock runs as a separate
		// coroutine so this one carries on without waiting.
		if(shouldUnlockCoin) {
			SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load ("audio/sfx/entercitydistrict") as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
			coinSpray.SetActive(true);
			coinText.SetActive(true);
			coinText.animation.Play();
			coinText.GetComponentInChildren<TextMesh>().text = "+"+coinIncreaseAmount;
		}
		else if(shouldUnlockBrick) {
			SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load ("audio/sfx/entercitydistrict") as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
			brickSpray.SetActive(true);
			brickText.SetActive(true);
			brickText.animation.Play();
			brickText.GetComponentInChildren<TextMesh>().text = "+"+coinIncreaseAmount;
		}
		else if(shouldActivate) {
			SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load ("audio/sfx/entercitydistrict") as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
			activateSpray.SetActive(true);
			activateText.SetActive(true);
			activateText.animation.Play();
			activateText.GetComponentInChildren<TextProcessor>().OnSetText("ACTIVATED");
		}
		else if(shouldUnlockIcon) {
			StartCoroutine("scrollAndUnlockIcon");
		}

		// A free spin starts a new run without spending a token and ends this one at once. The
		// idle restore below is skipped, and tokenBtn stays hidden until the new run reaches its
		// end.
		if(shouldFreeSpin) { 
			StartCoroutine("SpinTheWheel");
			yield break;
		}

		yield return new WaitForSeconds(1.5f);

		tokenAnimations.Play("prize_token_idle");
		flashingLights.Play("prize_lights_idle1");
		tokenBtn.SetActive(true);
	}

	void PrizeWheelSetup() {
		string coin = "COIN_", prizeWheel = "collections";
		
		// Draws from the "collections" loot group.
		LootGroup lg = GameDataManager.Instance.lootGroups[prizeWheel];
		if (lg != null)        
		{        
			// The drawn name, such as "COLLECTIONS_COIN_MEDIUM", also serves as the
			// integerConstants key for its amount and as the SetPrizeIcon case.
			string itemType = lg.GetWeightedGroupItem();
			
			// The first matching substring wins. "SUPER_COIN" has no "COIN_", so it falls past
			// this test to its own branch.
			if(itemType.Contains(coin)) {
				chosenOneString = GameDataManager.Instance.integerConstants[itemType].ToString();

				AccountManager.Instance.UpdateCoins( GameDataManager.Instance.integerConstants[itemType], true);
				coinIncreaseAmount = GameDataManager.Instance.integerConstants[itemType].ToString();
				shouldUnlockCoin = true;
			}

			else if(itemType.Contains("BRICK")) {
				chosenOneString = GameDataManager.Instance.integerConstants[itemType].ToString();
				AccountManager.Instance.UpdateBricks(GameDataManager.Instance.integerConstants[itemType], true);
				coinIncreaseAmount = GameDataManager.Instance.integerConstants[itemType].ToString();
				shouldUnlockBrick = true;
			}

			else if(itemType.Contains("DRAVOTIX")) {
				DravotixPrize();
			}

			else if (itemType.Contains("FREE")) { 
				// No reward is given here. SpinTheWheel reacts to the flag after the reveal.
				shouldFreeSpin = true;
			}

			else if (itemType.Contains("SUPER_COIN")) { 
				// Super prizes start a timed consumable by the id of a fixed superItems entry.
				AccountManager.Instance.startSuperConsumable(GameDataManager.Instance.superItems["kr_minionExtractor"].id, true);
				shouldActivate = true;
			}
				
			else if (itemType.Contains("SUPER_XP")) { 
				AccountManager.Instance.startSuperConsumable(GameDataManager.Instance.superItems["kr_experienceExtractor"].id, true);
				shouldActivate = true;
			}

			// Character prizes match none of these cases, so the head texture set in DravotixPrize
			// stays.
			SetPrizeIcon(itemType);
		}
	}

	void DravotixPrize() {

		// Draws a token name by weight from the collection.
		CollectionData cl = GameDataManager.Instance.collections["dravotix_enemy_collect"];

		if (cl != null) {
				
			var dravotixName = cl.GetWeightedGroupItem();
				
			Debug.Log ("Icons/Dravotix/heads/" + dravotixName);
			string k;
			// Substring(6) removes the first six characters of a "dravotix…" name to build the head
			// icon path. Any other name is looked up under enemies/.
			if(dravotixName.Contains("dravotix")) k = dravotixName.Substring(6);
			else k = "enemies/" + dravotixName;
			// The head texture is set before the unlock test, so duplicates also show the drawn
			// head.
			chosenOne.renderer.material.mainTexture = ResourceManager.Instance.Load("Icons/Dravotix/heads/" +k +"_icon") as Texture2D;
			chosenOneRing.SetActive(true);

			Debug.Log (GameDataManager.Instance.tokens[dravotixName].collectionID);
			dravotixID = GameDataManager.Instance.tokens[dravotixName].collectionID;

			// Walks the rows in insertion order until it reaches the drawn token's row.
			foreach(KeyValuePair<string, int> pair in PlayerStateManager.Instance.Data.tokenDravotixProgress) {
				if(pair.Key.Equals(dravotixID)) {
					// For an already-owned token, a medium coin amount is paid out and the row
					// still animates. Progress is not changed.
					if(PlayerStateManager.Instance.Data.tokenKreonsUnlocked[dravotixName] > 0) {
						AccountManager.Instance.UpdateCoins( GameDataManager.Instance.integerConstants["COLLECTIONS_COIN_MEDIUM"], true);
						coinIncreaseAmount = GameDataManager.Instance.integerConstants["COLLECTIONS_COIN_MEDIUM"].ToString();
						dravotixIconToUnlock = GameDataManager.Instance.tokens[dravotixName].iconOrder;
						shouldUnlockIcon = true;
						iconAlreadyUnlocked = true;
						break;
					}
					else {
						// For a new token, row progress goes up by one, the token is marked
						// unlocked with 1, and both maps are saved. For example, a 5-piece row at
						// 4 reaches 5, and a 4-piece row at 3 reaches 4, and either sets
						// bigIconUnlocked.
						shouldUnlockIcon = true;
						var count = pair.Value;
						count++;
						PlayerStateManager.Instance.Data.tokenDravotixProgress[pair.Key] = count;
						Debug.Log ("KEY: " + PlayerStateManager.Instance.Data.tokenDravotixProgress[pair.Key]);
						dravotixIconToUnlock = GameDataManager.Instance.tokens[dravotixName].iconOrder;
						PlayerStateManager.Instance.Data.tokenKreonsUnlocked[dravotixName] = 1;
						// && binds tighter than ||, so the test is count >= 5, or one of the
						// 4-piece rows (k08/k09/e06/e07/e08) with stored progress of at least 4.
						if(count >= 5 || (dravotixID.Equals("k08") || dravotixID.Equals("k09") || dravotixID.Equals("e06") || dravotixID.Equals("e07") || dravotixID.Equals("e08")) && 
						   (PlayerStateManager.Instance.Data.tokenDravotixProgress[dravotixID] >= 4)) {
							count = 5;
							bigIconUnlocked = true;
						}
						PlayerStateManager.Instance.Save();
						break;
					}
				}
				// Counts the rows before dravotixID. It is only correct if reset() has zeroed it
				// first, which SpinTheWheel does before PrizeWheelSetup.
				indexToScroll++;
			}
			Debug.Log ("Index:" +indexToScroll);
		} 
	}
	/// <summary>
	/// Maps an exact prize name to its texture on chosenOne.
	/// </summary>
	void SetPrizeIcon(string iconType) {

		switch(iconType) {
		case "COLLECTIONS_COIN_SINGLE":
			chosenOne.renderer.material.mainTexture = smallCoin;
			break;
		case "COLLECTIONS_COIN_MEDIUM":
			chosenOne.renderer.material.mainTexture = mediumCoin;
			break;
		case "COLLECTIONS_COIN_JACKPOT":
			chosenOne.renderer.material.mainTexture = largeCoin;
			break;
		case "COLLECTIONS_BRICK_SINGLE":
			chosenOne.renderer.material.mainTexture = smallBrick;
			break;
		case "COLLECTIONS_BRICK_MEDIUM":
			chosenOne.renderer.material.mainTexture = mediumBrick;
			break;
		case "COLLECTIONS_BRICK_JACKPOT":
			chosenOne.renderer.material.mainTexture = largeBrick;
			break;
		case "SUPER_COIN":
			chosenOne.renderer.material.mainTexture = superCoin;
			break;
		case "SUPER_XP":
			chosenOne.renderer.material.mainTexture = superXP;
			break;
		case "FREE_SPIN":
			chosenOne.renderer.material.mainTexture = freeToken;
			break;
		}

	}

	/// <summary>
	/// Sends a two-item list, the row id then the icon order, to UnlockItem on this object and its
	/// children.
	/// </summary>
	void unlockDravotixIcon() {
		List<string> dravotixList = new List<string>();
		dravotixList.Add (dravotixID);
		dravotixList.Add (dravotixIconToUnlock);

		BroadcastMessage("UnlockItem", dravotixList, SendMessageOptions.DontRequireReceiver);

		Debug.Log ("ICON:" + dravotixIconToUnlock);
	}

	void RandomizeIcons() {
		// Each slot is drawn on its own, so repeats are possible.
		randomTop1.renderer.material.mainTexture = randomIconList [UnityEngine.Random.Range (0, randomIconList.Count)];
		randomTop2.renderer.material.mainTexture = randomIconList [UnityEngine.Random.Range (0, randomIconList.Count)];
		randomBottom1.renderer.material.mainTexture = randomIconList [UnityEngine.Random.Range (0, randomIconList.Count)];
		randomBottom2.renderer.material.mainTexture = randomIconList [UnityEngine.Random.Range (0, randomIconList.Count)];
	}

	#endregion

	#region Coroutines

	/// <summary>
	/// Waits one second after the reveal before scrolling. Index 5 scrolls to 4, while index 0 or 1
	/// scrolls to itself.
	/// </summary>
	IEnumerator scrollAndUnlockIcon() {
		yield return new WaitForSeconds (1);
		if(indexToScroll > 1) scroller.OnScrollToIndex (indexToScroll-1);
		else scroller.OnScrollToIndex (indexToScroll);
		yield return new WaitForSeconds (1);
		unlockDravotixIcon ();
		// A completed row also receives unlockBigIcon with its id and gets the collect sound
		// instead of the unlock sound.
		if(bigIconUnlocked) {
			BroadcastMessage("unlockBigIcon", dravotixID, SendMessageOptions.DontRequireReceiver);
			SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load ("audio/sfx/collectkreon") as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		} else {
			SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load ("audio/sfx/unlock") as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
		}

	}

	/// <summary>
	/// Shows the out-of-tokens notice 0.1 s after Start if the balance is zero or less.
	/// </summary>
	IEnumerator tokenBalance() {
		yield return new WaitForSeconds(0.1f);

		if(AccountManager.Instance.Tokens <= 0) { 
			cantAffordText.gameObject.SetActive(true);
			tokenCost.gameObject.SetActive(true);
			cantAffordIcon.SetActive (true);
		}
	}
	#endregion

	/// <summary>
	/// Clears everything one spin can set, including the effect objects that were left visible from
	/// the last reveal.
	/// </summary>
	void reset() {
		chosenOneText.gameObject.SetActive (false);
		chosenOneString = string.Empty;
		indexToScroll = 0;

		shouldUnlockIcon = false;
		shouldUnlockCoin = false;
		shouldUnlockBrick = false;
		shouldActivate = false;
		shouldFreeSpin = false;
		bigIconUnlocked = false;
		iconAlreadyUnlocked = false;

		coinSpray.SetActive(false);
		brickSpray.SetActive(false);
		coinText.SetActive(false);
		brickText.SetActive(false);
		activateText.SetActive(false);
		activateSpray.SetActive(false);
		tokenBtn.SetActive (false);
	}

	void checkPreviousTokenDataStructure() {

		// Saves with fewer than 17 rows lack e07 and e08. This adds their tokens to the unlock map
		// and appends both rows at 0, matching the seeded order. Dictionary.Add throws on a
		// duplicate key, so this relies on those entries all being absent.
		if (PlayerStateManager.Instance.Data.tokenDravotixProgress.Count < 17) {
			foreach(KeyValuePair<string, Collections> pair in GameDataManager.Instance.tokens) {
				if (pair.Value.collectionID.Equals("e07") || pair.Value.collectionID.Equals("e08")) 
					PlayerStateManager.Instance.Data.tokenKreonsUnlocked.Add(pair.Key, 0);
			}
			
			PlayerStateManager.Instance.Data.tokenDravotixProgress.Add("e07", 0);
			PlayerStateManager.Instance.Data.tokenDravotixProgress.Add("e08", 0);
		}

	}
}
