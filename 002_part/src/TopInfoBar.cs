/*
 * Shows the account's coins, bricks and current district name in a top bar. Start draws the
 * current totals, then subscribes to the account's update events so later changes redraw;
 * OnDestroy removes those handlers so the destroyed bar is no longer called.
 */
using UnityEngine;

public class TopInfoBar : MonoBehaviour {

	public TextProcessor coinsDisplayTextProcessor;
	public TextProcessor bricksDisplayTextProcessor;
	public TextProcessor displayName;
	
	// Use this for initialization
	void Start () {
		coinsUpdated(AccountManager.Instance.Coins);
		AccountManager.Instance.coinsUpdated+=coinsUpdated;
		bricksUpdated(AccountManager.Instance.Bricks);
		AccountManager.Instance.bricksUpdated+=bricksUpdated;
		if(GameDataManager.Instance != null && MapManager.Instance != null){
			// The districts table is keyed by MapManager.Instance.name; if either manager is
			// missing a fixed name is shown instead.
			DistrictData d = (DistrictData)GameDataManager.Instance.districts[MapManager.Instance.name];
			displayName.OnSetText(d.displayName);
		}else{
			displayName.OnSetText("CityVille");
		}
	}
	
	public void coinsUpdated(int newAmount){
			if(coinsDisplayTextProcessor!=null){
				coinsDisplayTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(newAmount));
			}
	}

	public void bricksUpdated(int newAmount){
		if(bricksDisplayTextProcessor!=null){
			bricksDisplayTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(newAmount));
		}
	}

	void OnDestroy(){
			AccountManager.Instance.coinsUpdated-=coinsUpdated;
			AccountManager.Instance.bricksUpdated-=bricksUpdated;
	}
}
