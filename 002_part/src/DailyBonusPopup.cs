using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Daily bonus popup, opened by CityHUD.CheckDailyBonus. The DailyBonusRewards rows, in table
/// order, are the days of a run; the streak (dailyRewardCount) picks today's row and starts the
/// table over after its last row. pastRewards keeps the coins given on each day of the current run.
/// </summary>
public class DailyBonusPopup : MonoBehaviour
{
	public TextProcessor dayText;
	public TextProcessor coinsText;
	public TextProcessor bricksText;
	public List<TextProcessor> pastRewardTexts = new List<TextProcessor>();
	public GUIButton closeButton;

	/// <summary>
	/// Grants today's coins and bricks, moves the streak on a day and saves, then shows the run.
	/// </summary>
	public void setup()
	{
		PlayerStateManager.PersistantData data = PlayerStateManager.Instance.Data;
		List<DailyBonusRewards> days = new List<DailyBonusRewards>(GameDataManager.Instance.dailyBonusRewards.Values);
		int day = data.dailyRewardCount % days.Count;
		DailyBonusRewards today = days[day];

		int coins = rollReward(today.coinBonusMin, today.coinBonusMax, today.roundFactor);
		int bricks = rollReward(today.brickBonusMin, today.brickBonusMax, today.roundFactor);

		// A new run, or a streak that CityHUD reset, starts an empty list.
		if (day == 0)
		{
			data.pastRewards.Clear();
		}
		data.pastRewards.Add(coins);
		data.dailyRewardCount++;
		data.lastTimeGivenReward = WebRequestManager.Instance.serverSecondsSinceEpoc;

		// Granting saves the player state, streak included.
		AccountManager.Instance.UpdateCoins(coins, true);
		AccountManager.Instance.UpdateBricks(bricks, true);

		dayText.OnSetText(today.stringValue);
		coinsText.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(coins));
		bricksText.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(bricks));
		for (int i = 0; i < pastRewardTexts.Count; i++)
		{
			pastRewardTexts[i].OnSetTextNoLocalizing(i < data.pastRewards.Count ? LanguageManager.Instance.formatIntNumber(data.pastRewards[i]) : string.Empty);
		}
	}

	/// <summary>
	/// A random amount between min and max, rounded to the nearest multiple of roundFactor and kept
	/// within min and max; a blank (zero) roundFactor rounds to whole units. E.g. min 100, max 200,
	/// factor 50 gives 100, 150 or 200.
	/// </summary>
	private static int rollReward(int min, int max, int roundFactor)
	{
		int step = Mathf.Max(1, roundFactor);
		int amount = Mathf.RoundToInt(Random.Range((float)min, (float)max) / step) * step;
		return Mathf.Clamp(amount, min, max);
	}

	private void OnGUIButtonClicked(GUIButton b)
	{
		if (b == closeButton)
		{
			SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
		}
	}
}
