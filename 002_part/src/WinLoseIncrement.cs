/*
 * Runs the end-of-invasion results screen, counting kills, invasion XP and invasion coins up from
 * zero toward the totals that RegimentRunner recorded for the invasion. init works out the
 * starting XP and coins as the account's current values minus the invasion gains, computes the
 * victory and building bonuses, credits the building coin bonus to the account, and then starts
 * the incrementStats coroutine. incrementStats counts each stat in turn, in tiered steps, and
 * refreshes the text fields and the XP bar through UpdateExperience after every step. Between
 * stages it starts the bonus-effect coroutines, and at the end it shows the story-mission time,
 * the stars and the tokens. All coroutines share the running counters and the single
 * bonusFXApplied flag, and init must run before any of them, because it resets the counters and
 * sets Instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The public fields are scene wiring set in the Unity inspector, and the private fields are
/// running state for one results sequence. No work happens until some other object calls init;
/// Start does nothing.
/// </summary>
public class WinLoseIncrement : MonoBehaviour
{                       public TextProcessor enemiesKilledBoxTextProcessor;
                        public TextProcessor xpGainedTextProcessor;
                        public TextProcessor coinsGainedTextProcessor;
                        public TextProcessor tokensGainedTextProcessor;
                        public GameObject tokenGameObject;
                        /// <summary>
                        /// Stays 0 until the very end of incrementStats, when it is set in one step
                        /// to RegimentRunner's token count instead of being counted up like the
                        /// other stats.
                        /// </summary>
                        private int tokens;
                        public GameObject timeTitleObj;
                        /// <summary>
                        /// The coin count on screen. It starts at 0 in init and is capped at
                        /// coinsGainedDuringInvasion while counting, and the truncated building
                        /// coin bonus is then added on top in coinBuildingBonusEffects.
                        /// GetCoinsFromInvasion returns whatever value it has reached at the moment
                        /// of the call.
                        /// </summary>
                        private int coins;
                        public TextProcessor timeTakenText;
                        /// <summary>
                        /// Indexed from 0 up to the star count returned by ScoreManager, so it must
                        /// hold at least as many entries as that score can reach.
                        /// </summary>
                        public List<GameObject> starObjs;

                        public GameObject xpMax;
                        public GUIStatusBar overallXPGained;
                        public TextProcessor overallCoinsGainedTextProcessor;
                        public TextProcessor levelTextTextProcessor;
                        /// <summary>
                        /// These four mesh lists are hidden in init and shown only while the
                        /// matching bonus coroutine runs. init checks them for null, but the bonus
                        /// coroutines loop over them directly, so any list whose bonus can play
                        /// must be assigned.
                        /// </summary>
                        public List<MeshRenderer> coin_victory_bonus;
                        public List<MeshRenderer> xp_victory_bonus;
                        public List<MeshRenderer> coin_building_bonus;
                        public List<MeshRenderer> xp_building_bonus;
                        public GameObject textName_Convenience;
                        public GameObject textName_Museum;
                        /// <summary>
                        /// Running counters for the invasion-only XP and kill totals. Both start at
                        /// 0 in init and never pass the matching RegimentRunner value, except that
                        /// the bonus coroutines add to xp after counting ends.
                        /// </summary>
                        private int xp;
                        private int kills;
                        /// <summary>
                        /// The lifetime totals on screen. init seeds them with the pre-invasion
                        /// values, and counting then raises them toward the account's current
                        /// values. For overallXP, UpdateExperience may also set it back to 0 when
                        /// the bar wraps past a level.
                        /// </summary>
                        private int overallCoins;
                        private int overallXP;
                        private float xpFrac;
                        /// <summary>
                        /// The victory bonus is the full invasion coin amount, so a victory shows
                        /// the invasion coins twice over. It is set only when victoryBonus is true
                        /// at the time init runs.
                        /// </summary>
                        private int coinsVictoryBonus;
                        private int xpVictoryBonus;
                        /// <summary>
                        /// Kept as floats because they are products of multipliers. Each is
                        /// truncated with an int cast wherever it is added to a counter or credited
                        /// to the account.
                        /// </summary>
                        private float coinsBuildingBonus;
                        private float xpBuildingBonus;
                        public List<Animation> xpAni;
                        public List<Animation> coinAni;
                        public List<Animation> killsAni;
                        public Animation coinBuildingBonusAnimation;
                        public Animation xpBuildingBonusAnimation;
                        public List<Animation> coinBonusAnimation;
                        public List<Animation> xpBonusAnimation;
                        public ParticleSystem XPBonusFX;
                        public ParticleSystem CoinBonusFX;
                        public ParticleSystem coinFX;
                        public ParticleSystem coinAuraFX;
                        public ParticleSystem starFX;
                        public ParticleSystem starAuraFX;
                        public ParticleSystem enemyFX;
                        /// <summary>
                        /// These flags make the "countup_ani" clip start only once per stat, and
                        /// not on every counting step.
                        /// </summary>
                        private bool coinAnimationAlreadyPlaying;
                        private bool xpAnimationAlreadyPlaying;
                        private bool killsAnimationAlreadyPlaying;
                        /// <summary>
                        /// Public so that other code can set it before calling init. init reads it
                        /// there to decide whether victory bonus amounts are computed, and
                        /// incrementStats reads it again to decide whether the bonus effect plays.
                        /// </summary>
                        public bool victoryBonus;
                        /// <summary>
                        /// Set in init when either map multiplier is above zero. Nothing shown
                        /// resets it to false, so it stays true for the life of the component once
                        /// it has been set.
                        /// </summary>
                        private bool buildingBonus;
                        public bool bonusAlreadyApplied;
                        /// <summary>
                        /// A single flag shared by all four bonus coroutines, which run at the same
                        /// time as incrementStats. Each coroutine sets it to false before testing
                        /// it, so a value left by another coroutine does not block its own effect.
                        /// </summary>
                        private bool bonusFXApplied;
                        /// <summary>
                        /// True when init finds the account at an early progression stage. In that
                        /// case the XP bar is driven by xpBarFirstLevels and the victory XP bonus,
                        /// not by the normal counting loop, and UpdateExperience adds a fixed 0.22
                        /// to the bar fraction.
                        /// </summary>
                        private bool firstLevels;
                        public Animation LevelUpAni;
                        public ParticleSystem LevelUpFX;
                        /// <summary>
                        /// The step size depends on the current count. Below 5 the step is 1, from
                        /// 5 to 24 it is 3, from 25 to 49 it is 5, from 50 to 99 it is 10, and from
                        /// 100 up it is 20. Counting to 60 goes 0 to 5 in five steps, then 8, 11
                        /// and so on up to 26, then 31 through 51, then 61, which is capped to 60.
                        /// That is 18 steps in all.
                        /// </summary>
                        private int tier1Increment;
                        private int tier2Increment;
                        private int tier3Increment;
                        private int tier4Increment;
                        private int incrementAmount1;
                        private int incrementAmount2;
                        private int incrementAmount3;
                        private int incrementAmount4;
                        private int incrementAmount5;
                        /// <summary>
                        /// Coin steps are 100 below 1000, 200 from 1000 to 4999, 400 from 5000 to
                        /// 9999 and 600 from 10000 to 19999. Above 20000 the step is 1000, and
                        /// because the test there is strict, a count of exactly 20000 falls to the
                        /// final branch and adds 100.
                        /// </summary>
                        private int coinTier1;
                        private int coinTier2;
                        private int coinTier3;
                        private int coinTier4;
                        private int coinIncrement1;
                        private int coinIncrement2;
                        private int coinIncrement3;
                        private int coinIncrement4;
                        private int coinIncrement5;
                        /// <summary>
                        /// Holds the account experience by default. In early progression it holds
                        /// the XP needed for the next level instead, and it is then used both as
                        /// the victory XP bonus for the bar and, halved, as the fill target of
                        /// xpBarFirstLevels.
                        /// </summary>
                        private int expFirstLevels;
                        /// <summary>
                        /// The level shown on screen. It starts at the account level and is raised
                        /// by one at most, because checkLevel is cleared the first time the bar
                        /// wraps.
                        /// </summary>
                        private int currentLevel;
                        private bool coinAnimationStop = true;
                        private bool killsAnimationStop = true;
                        private bool checkLevel = true;

    /// <summary>
    /// Assigned inside init, not in Awake. Until init has run on some instance, it is null.
    /// </summary>
    public static WinLoseIncrement Instance { get; private set; }

    /// <summary>
    /// Sets the fixed tier thresholds and step sizes for the counting loops. These are private, so
    /// the inspector cannot change them.
    /// </summary>
    public WinLoseIncrement()
    {
        this.tier1Increment = 5;
        this.tier2Increment = 25;
        this.tier3Increment = 50;
        this.tier4Increment = 100;
        this.incrementAmount1 = 1;
        this.incrementAmount2 = 3;
        this.incrementAmount3 = 5;
        this.incrementAmount4 = 10;
        this.incrementAmount5 = 20;
        this.coinTier1 = 1000;
        this.coinTier2 = 5000;
        this.coinTier3 = 10000;
        this.coinTier4 = 20000;
        this.coinIncrement1 = 100;
        this.coinIncrement2 = 200;
        this.coinIncrement3 = 400;
        this.coinIncrement4 = 600;
        this.coinIncrement5 = 1000;
        this.coinAnimationStop = true;
        this.killsAnimationStop = true;
        this.checkLevel = true;
    }

    /// <summary>
    /// Returns the animated counter, not RegimentRunner's total. Called before counting has
    /// finished, it gives a partial amount; called after the coin building bonus has played, it
    /// includes that bonus.
    /// </summary>
    public int GetCoinsFromInvasion()
    {
        return this.coins;
    }

                        public void Start()
                        {
                        }

                        /// <summary>
                        /// Must run once the invasion totals in RegimentRunner and the account
                        /// values in AccountManager are final. The pre-invasion values are found by
                        /// subtraction, so a later change to either source would skew the starting
                        /// figures.
                        /// </summary>
                        public void init()
                        {
                                                // Default value for the normal path. Each of the
                                                // four checks below replaces it when its stage of
                                                // early progression matches.
                                                expFirstLevels = AccountManager.Instance.Experience;

                                                // The four conditions each test for a range of
                                                // completed missions, and the last one tests for
                                                // account level below 5. Whichever matches, the
                                                // result is the same: the bar uses the first-levels
                                                // path, and one level's worth of XP becomes the
                                                // bonus amount.
                                                if (MissionManager.Instance.hasCompleted("tutorial_01_a") && !MissionManager.Instance.hasCompleted("story_01_02_billy_bandit"))
                                                {
                                                        expFirstLevels = AccountManager.Instance.LevelUpExperienceRequired;
                                                        firstLevels = true;
                                                }
                                                if (MissionManager.Instance.hasCompleted("story_01_02_billy_bandit") && !MissionManager.Instance.hasCompleted("story_01_03_jack_jewels"))
                                                {
                                                        expFirstLevels = AccountManager.Instance.LevelUpExperienceRequired;
                                                        firstLevels = true;
                                                }
                                                if (MissionManager.Instance.hasCompleted("story_01_03_jack_jewels") && !MissionManager.Instance.hasCompleted("story_01_04_harry_holdup"))
                                                {
                                                        expFirstLevels = AccountManager.Instance.LevelUpExperienceRequired;
                                                        firstLevels = true;
                                                }
                                                if (MissionManager.Instance.hasCompleted("story_01_04_harry_holdup") && AccountManager.Instance.Level < 5)
                                                {
                                                        expFirstLevels = AccountManager.Instance.LevelUpExperienceRequired;
                                                        firstLevels = true;
                                                }

							// Shows one of the two building labels. Any bonusString other than
							// "Convenience", including an empty string, shows the Museum label.
							if (MapManager.Instance.bonusString=="Convenience")
							{
								textName_Convenience.SetActive(true);
                                textName_Museum.SetActive(false);
							} else {
								textName_Convenience.SetActive(false);
                                textName_Museum.SetActive(true);
							}
                                                currentLevel = AccountManager.Instance.Level;
                                                // Rebuilds the XP held before the invasion. For
                                                // example, an account at 340 XP that gained 120
                                                // starts the bar at 220. If the gain is larger than
                                                // the current total, the result is clamped to 0.
                                                this.overallXP = AccountManager.Instance.Experience - RegimentRunner.Instance.xpGainedDuringInvasion;
                                                if (this.overallXP < 0)
                                                {
                                                        this.overallXP = 0;
                                                }
                                                // In first-levels mode the bar always starts empty,
                                                // and the 0.22 offset in UpdateExperience then shows
                                                // it partly filled.
                                                if (firstLevels)
                                                {
                                                        this.overallXP = 0;
                                                }
                                                // Read before UpdateCoins below, so the starting
                                                // coin total leaves out both the invasion coins and
                                                // the building coin bonus that is about to be
                                                // credited.
                                                this.overallCoins = AccountManager.Instance.Coins - RegimentRunner.Instance.coinsGainedDuringInvasion;
                                                // Hides every bonus mesh at the start. Each is shown
                                                // again only by its own bonus coroutine.
                                                if (this.xp_victory_bonus != null)
                                                {
                                                        foreach (MeshRenderer mesh in this.xp_victory_bonus)
                                                        {
                                                                mesh.enabled = false;

                                                        }
                                                }
                                                if (this.coin_victory_bonus != null)
                                                {
                                                        foreach (MeshRenderer mesh in this.coin_victory_bonus)
                                                        {

                                                                mesh.enabled = false;
                                                        }
                                                }
                                                if (this.xp_building_bonus != null)
                                                {
                                                        foreach (MeshRenderer mesh in this.xp_building_bonus)
                                                        {
                                                                mesh.enabled = false;
                                                        }
                                                }
                                                if (this.coin_building_bonus != null)
                                                {
                                                        foreach (MeshRenderer mesh in this.coin_building_bonus)
                                                        {
                                                                mesh.enabled = false;
                                                        }
                                                }
                                                // For example, 45 invasion XP with a constant of 0.5
                                                // gives 22.5, which rounds up to a victory bonus of
                                                // 23. The coin victory bonus simply copies the
                                                // invasion coin amount.
                                                if (this.victoryBonus)
                                                {
							// Both particle systems are stopped here so that they stay idle until
							// a bonus coroutine calls Play on them.
							this.XPBonusFX.Stop();
							this.CoinBonusFX.Stop();

                                                        this.coinsVictoryBonus = RegimentRunner.Instance.coinsGainedDuringInvasion;
                                                        this.xpVictoryBonus = Mathf.CeilToInt((float) RegimentRunner.Instance.xpGainedDuringInvasion * (float) GameDataManager.Instance.floatConstants["INVASION_VICTORY_BONUS_AMOUNT"]);
                                                }
                                                // Either multiplier alone is enough to turn on the
                                                // building bonus. A multiplier of zero then gives a
                                                // bonus of zero for that currency, and
                                                // incrementStats skips that effect because it
                                                // requires at least 1.
                                                if (MapManager.Instance.bonusCoins > 0.0f || MapManager.Instance.bonusXp > 0.0f)
                                                {
                                                        this.buildingBonus = true;
                                                }
                                                if (this.buildingBonus)
                                                {
							// For example, 200 coins with a multiplier of 0.25 gives 50 coins, and
							// 45 XP plus a 23 victory bonus with a multiplier of 0.1 gives 6.8,
							// which rounds up to 7. Only the coin bonus is credited to the account
							// here, truncated to int; the XP bonus is only added to the on-screen
							// counter later.
							this.coinsBuildingBonus = (float)RegimentRunner.Instance.coinsGainedDuringInvasion * MapManager.Instance.bonusCoins;
                                                        this.xpBuildingBonus = Mathf.CeilToInt((RegimentRunner.Instance.xpGainedDuringInvasion + xpVictoryBonus) * MapManager.Instance.bonusXp);
                                                        AccountManager.Instance.UpdateCoins((int)this.coinsBuildingBonus, true);
                                                        // Logs the same truncated amount that was just
                                                        // credited, so the event always matches the account
                                                        // change.
                                                        OmnitureHandleCredit((int)this.coinsBuildingBonus);
                                                }
                                                // Set only now, after the bonus amounts exist, so
                                                // other code that reaches this instance through
                                                // Instance sees the computed values.
                                                WinLoseIncrement.Instance = this;
                                                // Resetting the counters here lets a second call to
                                                // init restart the count from zero, not from where
                                                // the last run stopped.
                                                this.coins = 0;
                                                this.xp = 0;
                                                this.kills = 0;
                                                this.tokens = 0;
                                                // Shows the level and the zeroed counters before the
                                                // first counting step, so no field shows stale text
                                                // for the first frame.
                                                this.levelTextTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(this.currentLevel));
                                                this.coinsGainedTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(this.coins));
                                                this.xpGainedTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(this.xp));
                                                this.enemiesKilledBoxTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(this.kills));
                                                this.overallCoinsGainedTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(this.overallCoins));
                                                this.UpdateExperience(this.overallXP);
                                                // Started by name, so the string must match the
                                                // method name exactly, and StopCoroutine with the
                                                // same string can end it.
                                                base.StartCoroutine("incrementStats");
                        }

                        /// <summary>
                        /// Turns an XP amount into a bar fraction: the amount divided by the XP
                        /// required for the next level. With 500 required, 220 shows 0.44. At 560
                        /// the fraction is 1.12, so overallXP is reset to 0, the bar empties, and
                        /// the first such wrap raises the displayed level by one. A fraction of
                        /// exactly 1.0 does not wrap.
                        /// </summary>
                        private void UpdateExperience(int amount)
                        {
                                bool levelUp = false;
                                float num = (float) amount / (float) AccountManager.Instance.LevelUpExperienceRequired;
                                if (this.firstLevels)
                                {
                                        num += 0.22f;
                                }
                                if (num > 1f)
                                {
                                        // Writes the shared overallXP, so any counting loop that
                                        // calls this method continues from 0 after a wrap, not
                                        // from its previous value.
                                        this.overallXP = 0;
                                        num = 0f;
                                        if (this.checkLevel)
                                        {
                                        levelUp = true;
                                        this.checkLevel = false;
                                        }
                                }
                                // checkLevel allows this only once per component, so however many
                                // times the bar wraps during counting, the level shown rises by at
                                // most one and the FX plays once.
                                if (levelUp)
                                {
                                this.currentLevel++;
                                this.LevelUpFX.Play();
                                }
                                if (num < 0f)
                                {
                                        num = 0f;
                                }
                                this.levelTextTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(this.currentLevel));
                                // At the maximum level the bar is drawn empty and the max marker
                                // is shown instead, whatever the fraction works out to be.
                                if (AccountManager.Instance.IsAtMaxLevel)
                                {
                                        this.overallXPGained.updateCompletionStatus(0f);
                                        this.xpMax.SetActive(true);
                                }
                                else
                                {
                                        this.overallXPGained.updateCompletionStatus(num);
                                        this.xpMax.SetActive(false);
                                }
                        }

                        /// <summary>
                        /// Shows the victory XP bonus: it turns on the bonus meshes, plays the FX
                        /// and the expand animation, and adds the bonus to the counters. It then
                        /// holds the display for 1 s, collapses it, and hides the meshes after a
                        /// further delay.
                        /// </summary>
                        private IEnumerator xpBonusEffects()
                        {
                                foreach (MeshRenderer mesh in this.xp_victory_bonus)
                                {
                                        mesh.enabled = true;

                                }
                                // Because the flag is cleared just before the test and nothing
                                // yields in between, the expand block always runs here.
                                this.bonusFXApplied = false;

                                if (!bonusFXApplied)
                                {
                                        XPBonusFX.Play();

                                        foreach (Animation xpBonusAni in this.xpBonusAnimation)
                                        {
                                                // Only animations on active objects are played;
                                                // entries on inactive objects are skipped without
                                                // error.
                                                if (xpBonusAni.animation.gameObject.activeInHierarchy)
                                                {
                                                        xpBonusAni.Play("expandbounce");
                                                }
                                        }
                                        this.bonusFXApplied = true;
                                }
                                this.xp += this.xpVictoryBonus;
                                this.xpGainedTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(this.xp));
                                // In first-levels mode, a full level's worth of XP is added. With
                                // the 0.22 offset in UpdateExperience the fraction then goes past
                                // 1, so the bar wraps and the level-up plays.
                                if (firstLevels)
                                {
                                        this.overallXP += this.expFirstLevels;
                                }
                                else
                                {
                                        this.overallXP += this.xpVictoryBonus;
                                }
                                this.UpdateExperience(this.overallXP);
                                SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/buyorupgrade", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
                                yield return new WaitForSeconds(1f);
                                this.bonusFXApplied = false;
                                XPBonusFX.Stop();
                                // The flag is set after the first active entry has played, so
                                // "collapsebounce" plays on that one entry only, while
                                // "expandbounce" played on every active entry.
                                foreach (Animation xpBonusAni2 in this.xpBonusAnimation)
                                {
                                        if (!bonusFXApplied && xpBonusAni2.animation.gameObject.activeInHierarchy)
                                        {
                                                xpBonusAni2.Play("collapsebounce");
                                                this.bonusFXApplied = true;
                                        }
                                }
                                // When a building bonus follows, the meshes stay visible for 4.3 s
                                // instead of 0.5 s before they are hidden.
                                yield return (object) (!this.buildingBonus ? (object)new WaitForSeconds(0.5f) : (object)new WaitForSeconds(4.3f));
                                this.bonusFXApplied = false;
                                foreach (MeshRenderer mesh in this.xp_victory_bonus)
                                {
                                        mesh.enabled = false;
                                }
                        }

                        /// <summary>
                        /// The coin version of xpBonusEffects. It adds coinsVictoryBonus to both
                        /// the invasion coin counter and the overall coin total, and follows the
                        /// same timing and the same rule of collapsing only the first active entry.
                        /// </summary>
                        private IEnumerator coinBonusEffects()
                        {
                                foreach (MeshRenderer mesh in this.coin_victory_bonus)
                                {
                                        mesh.enabled = true;
                                }
                                this.bonusFXApplied = false;

                                if (!bonusFXApplied)
                                {
                                        CoinBonusFX.Play();
                                        foreach (Animation coinBonusAni in this.coinBonusAnimation)
                                        {
                                                if (coinBonusAni.animation.gameObject.activeInHierarchy)
                                                {
                                                        coinBonusAni.Play("expandbounce");
                                                }
                                        }
                                        this.bonusFXApplied = true;
                                }
                                this.coins += this.coinsVictoryBonus;
                                this.coinsGainedTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(this.coins));
                                this.overallCoins += this.coinsVictoryBonus;
                                this.overallCoinsGainedTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(this.overallCoins));
                                SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/buyorupgrade", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
                                yield return new WaitForSeconds(1f);
                                this.bonusFXApplied = false;
                                CoinBonusFX.Stop();
                                foreach (Animation coinBonusAni2 in this.coinBonusAnimation)
                                {
                                        if (!bonusFXApplied && coinBonusAni2.animation.gameObject.activeInHierarchy)
                                        {
                                                coinBonusAni2.Play("collapsebounce");
                                                this.bonusFXApplied = true;
                                        }
                                }

                                yield return (object) (!this.buildingBonus ? (object)new WaitForSeconds(0.5f) : (object)new WaitForSeconds(4.3f));
                                this.bonusFXApplied = false;
                                foreach (MeshRenderer MR in coin_victory_bonus)
                                {
                                        MR.enabled = false;
                                }
                        }

                        /// <summary>
                        /// After a 0.5 s delay, shows the building XP bonus with its single
                        /// animation and adds the truncated bonus to the invasion XP counter only.
                        /// overallXP and the bar are not changed here.
                        /// </summary>
                        private IEnumerator xpBuildingBonusEffects()
                        {
                                yield return new WaitForSeconds(0.5f);
                                this.bonusFXApplied = false;

                                foreach (MeshRenderer mesh in this.xp_building_bonus)
                                {
                                        mesh.enabled = true;
                                }
                                if (!this.bonusFXApplied)
                                {
                                        XPBonusFX.Play();
                                        this.xpBuildingBonusAnimation.Play("expandbounce");
                                        this.bonusFXApplied = true;
                                }
                                this.xp += (int) this.xpBuildingBonus;
                                this.xpGainedTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(this.xp));
                                SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/buyorupgrade", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
                                yield return new WaitForSeconds(1f);

                                XPBonusFX.Stop();
                                this.bonusFXApplied = false;

                                // The flag was set to false just above, so this collapse always
                                // plays.
                                if (!bonusFXApplied)
                                {
                                        this.xpBuildingBonusAnimation.Play("collapsebounce");
                                        this.bonusFXApplied = true;
                                }
                                yield return new WaitForSeconds(0.5f);
                                this.bonusFXApplied = false;
                                foreach (MeshRenderer MR in this.xp_building_bonus)
                                {
                                        MR.enabled = false;
                                }
                        }

                        /// <summary>
                        /// Waits 0.5 s, then shows the building coin bonus. The meshes appear only
                        /// if some coins were counted, but the FX, the animation and the coin
                        /// update run either way.
                        /// </summary>
                        private IEnumerator coinBuildingBonusEffects()
                        {
                                yield return new WaitForSeconds(0.5f);
                                if (coins > 0)
                                {
                                        foreach (MeshRenderer MR in this.coin_building_bonus)
                                        {
                                                MR.enabled = true;
                                        }
                                }
                                this.bonusFXApplied = false;

                                CoinBonusFX.Play();
                                this.coinBuildingBonusAnimation.Play("expandbounce");
                                this.bonusFXApplied = true;
                                // The truncated bonus goes on top of the already capped invasion
                                // count. For example, 200 counted coins plus a 50 bonus shows 250.
                                this.coins += (int) this.coinsBuildingBonus;

                                this.coinsGainedTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(this.coins));
                                // Jumps straight to the account balance, which already includes
                                // this bonus because init credited it, instead of adding the bonus
                                // to the running total.
                                this.overallCoins = AccountManager.Instance.Coins;
                                this.overallCoinsGainedTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(this.overallCoins));
                                SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/buyorupgrade", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
                                yield return new WaitForSeconds(1f);

                                CoinBonusFX.Stop();
                                this.bonusFXApplied = false;

                                this.coinBuildingBonusAnimation.Play("collapsebounce");
                                this.bonusFXApplied = true;

                                // Both building labels are hidden together once the coin building
                                // bonus has collapsed.
                                this.textName_Convenience.SetActive(false);
                                this.textName_Museum.SetActive(false);

                                yield return new WaitForSeconds(0.5f);
                                this.bonusFXApplied = false;
                                foreach (MeshRenderer MR in this.coin_building_bonus)
                                {
                                        MR.enabled = false;
                                }
                        }

                        /// <summary>
                        /// Runs the whole results sequence in a fixed order: kills, then XP, then
                        /// the XP bonuses, then coins, then the coin building bonus, then the
                        /// mission time and stars, then tokens. Each stage waits for the previous
                        /// counting loop to finish, but the bonus coroutines it starts run
                        /// alongside the stages that follow.
                        /// </summary>
                        private IEnumerator incrementStats()
                        {

                                // If no enemies were killed, this loop is skipped, and neither the
                                // kill FX nor the count animation starts.
                                while (this.kills < RegimentRunner.Instance.enemiesKilledDuringInvasion)
                                {
                                        // The FX and the count animation start from the second
                                        // step on, so a single kill shows no counting effect.
                                        if (this.kills > 0)
                                        {
                                                this.enemyFX.Play();
                                                foreach (Animation killsAni in this.killsAni)
                                                {
                                                        // The flag is set after the first list entry,
                                                        // whether or not that entry is active, so only the
                                                        // first entry in killsAni can ever play
                                                        // "countup_ani".
                                                        if (!killsAnimationAlreadyPlaying)
                                                        {
                                                                if (killsAni.animation.gameObject.activeInHierarchy)
                                                                {
                                                                        killsAni.Play("countup_ani");
                                                                }
                                                                killsAnimationAlreadyPlaying = true;
                                                        }
                                                }
                                        }
                                        if (this.kills >= tier1Increment && this.kills < tier2Increment)
                                        {
                                                this.kills += incrementAmount2;
                                        }
                                        else
                                                if (this.kills >= tier2Increment && this.kills < tier3Increment)
                                                {
                                                        this.kills += incrementAmount3;
                                                }
                                                else
                                                        if (this.kills >= tier3Increment && this.kills < tier4Increment)
                                                        {
                                                                this.kills += incrementAmount4;
                                                        }
                                                        else
                                                                if (this.kills >= tier4Increment)
                                                                {
                                                                        this.kills += incrementAmount5;
                                                                }
                                                                else
                                                                {
                                                                        this.kills += incrementAmount1;
                                                                }
                                        // Capping keeps a large step from overshooting the total.
                                        // For example, a step of 10 from 51 toward 60 would reach
                                        // 61 and is cut back to 60.
                                        if (this.kills > RegimentRunner.Instance.enemiesKilledDuringInvasion)
                                        {
                                                this.kills = RegimentRunner.Instance.enemiesKilledDuringInvasion;
                                        }
                                        this.enemiesKilledBoxTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(kills));
                                        // At 0.03 s per step, the 18 steps needed to count to 60
                                        // take about 0.54 s.
                                        yield return new WaitForSeconds(0.03f);
                                }

                                SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/ui_place_building", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
                                enemyFX.Stop();
                                yield return new WaitForSeconds(0.1f);
                                // In first-levels mode the bar fills through a separate coroutine
                                // running at the same time as this loop, and the loop below leaves
                                // the bar alone.
                                if (firstLevels)
                                {
                                        base.StartCoroutine("xpBarFirstLevels");
                                }
                                while (this.xp < RegimentRunner.Instance.xpGainedDuringInvasion)
                                {
                                        this.starFX.Play();
                                        this.starAuraFX.Play();
                                        // killsAnimationStop is tested once before the foreach, so
                                        // every active kill animation plays its finish clip on the
                                        // first XP step, and never again after that.
                                        if (killsAnimationStop)
                                        {
                                                foreach (Animation killsAni in this.killsAni)
                                                {
                                                        if (killsAni.animation.gameObject.activeInHierarchy)
                                                        {
                                                                killsAni.Play("countup_finish_ani");
                                                                killsAnimationStop = false;
                                                        }
                                                }
                                        }
                                        if (!xpAnimationAlreadyPlaying)
                                        {
                                                foreach (Animation xpAni in this.xpAni)
                                                {
                                                        if (xpAni.animation.gameObject.activeInHierarchy)
                                                        {
                                                                xpAni.Play("countup_ani");
                                                        }
                                                }
                                                xpAnimationAlreadyPlaying = true;
                                        }
                                        // The XP counter and the overall total move by the same
                                        // tier step, chosen from the invasion counter. The overall
                                        // total stops growing once it passes the account XP plus
                                        // the invasion XP scaled by the building multiplier. For
                                        // example, 340 + (int)(120 × 1.1) gives a cap of 472.
                                        if (this.xp >= tier1Increment && this.xp < tier2Increment)
                                        {
                                                this.xp += incrementAmount2;
                                                if (this.overallXP <= AccountManager.Instance.Experience + (int) (RegimentRunner.Instance.xpGainedDuringInvasion * (1 + MapManager.Instance.bonusXp)))
                                                {
                                                        this.overallXP += incrementAmount2;
                                                }
                                        }
                                        else
                                                if (this.xp >= tier2Increment && this.xp < tier3Increment)
                                                {
                                                        this.xp += incrementAmount3;
                                                        if (this.overallXP <= AccountManager.Instance.Experience + (int) (RegimentRunner.Instance.xpGainedDuringInvasion * (1 + MapManager.Instance.bonusXp)))
                                                        {
                                                                this.overallXP += incrementAmount3;
                                                        }
                                                }
                                                else
                                                        if (this.xp >= tier3Increment && this.xp < tier4Increment)
                                                        {
                                                                this.xp += incrementAmount4;
                                                                if (this.overallXP <= AccountManager.Instance.Experience + (int) (RegimentRunner.Instance.xpGainedDuringInvasion * (1 + MapManager.Instance.bonusXp)))
                                                                {
                                                                        this.overallXP += incrementAmount4;
                                                                }
                                                        }
                                                        else
                                                                if (this.xp >= tier4Increment)
                                                                {
                                                                        this.xp += incrementAmount5;
                                                                        if (this.overallXP <= AccountManager.Instance.Experience + (int) (RegimentRunner.Instance.xpGainedDuringInvasion * (1 + MapManager.Instance.bonusXp)))
                                                                        {
                                                                                this.overallXP += incrementAmount5;
                                                                        }
                                                                }
                                                                else
                                                                {
                                                                        this.xp += incrementAmount1;
                                                                        if (this.overallXP <= AccountManager.Instance.Experience + (int) (RegimentRunner.Instance.xpGainedDuringInvasion * (1 + MapManager.Instance.bonusXp)))
                                                                        {
                                                                                this.overallXP += incrementAmount1;
                                                                        }
                                                                }
                                        // Both values are clamped after every step: the invasion
                                        // counter to the invasion gain, and the overall total to
                                        // the same cap as above.
                                        if (this.xp > RegimentRunner.Instance.xpGainedDuringInvasion)
                                        {
                                                this.xp = RegimentRunner.Instance.xpGainedDuringInvasion;
                                        }
                                        if (this.overallXP > AccountManager.Instance.Experience + (int) (RegimentRunner.Instance.xpGainedDuringInvasion * (1 + MapManager.Instance.bonusXp)))
                                        {
                                                this.overallXP = AccountManager.Instance.Experience + (int) (RegimentRunner.Instance.xpGainedDuringInvasion * (1 + MapManager.Instance.bonusXp));
                                        }
                                        // When the bar wraps past a level here, UpdateExperience
                                        // sets overallXP back to 0, and counting continues from
                                        // there.
                                        if (!firstLevels)
                                        {
                                                UpdateExperience(overallXP);
                                        }
                                        this.xpGainedTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(this.xp));
                                        yield return new WaitForSeconds(0.05f);
                                }

                                SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/ui_place_building", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
                                // Once counting ends, the overall XP is snapped to the cap and
                                // drawn once more, so the bar's final state does not depend on
                                // step rounding.
                                if (!firstLevels)
                                {
                                        this.overallXP = AccountManager.Instance.Experience + (int) (RegimentRunner.Instance.xpGainedDuringInvasion * (1 + MapManager.Instance.bonusXp));
                                        this.UpdateExperience(this.overallXP);
                                }
                                this.starFX.Stop();
                                this.starAuraFX.Stop();
                                // The bonus coroutines are started but not awaited. The fixed
                                // waits below give them time to play before the coin count begins.
                                if (this.victoryBonus && this.xp > 0)
                                {
                                        yield return new WaitForSeconds(0.5f);
                                        base.StartCoroutine("xpBonusEffects");
                                }

                                // Because xpBuildingBonus is rounded up in init, any positive XP
                                // multiplier with some invasion XP reaches 1 and plays this
                                // effect.
                                if (this.xpBuildingBonus >= 1f && this.buildingBonus)
                                {
                                        yield return new WaitForSeconds(0.5f);
                                        base.StartCoroutine("xpBuildingBonusEffects");
                                }
                                // The extra waits add 1 s after a victory bonus, then 1 s more if
                                // there is building XP, or 0.5 s if not.
                                if (this.victoryBonus)
                                {
                                        yield return new WaitForSeconds(1f);
                                }
                                if (this.xpBuildingBonus > 0.0f)
                                {
                                        yield return new WaitForSeconds(1f);
                                }
                                else
                                {
                                        yield return new WaitForSeconds(0.5f);
                                }
                                // The finish clip plays only if some XP was counted, matching the
                                // loop above, which starts the count-up clip only when it runs at
                                // least once.
                                if (this.xp > 0)
                                {
                                        foreach (Animation xpAni in this.xpAni)
                                        {
                                                if (xpAni.animation.gameObject.activeInHierarchy)
                                                {
                                                        xpAni.Play("countup_finish_ani");
                                                }
                                        }
                                }
                                // The overall coin total grows with each step until it passes the
                                // account balance, and is then clamped to it. Because the building
                                // coin bonus was already credited, the balance includes it, so the
                                // total can stop above the invasion gain alone.
                                while (this.coins < RegimentRunner.Instance.coinsGainedDuringInvasion)
                                {
                                        this.coinFX.Play();
                                        this.coinAuraFX.Play();
                                        if (!this.coinAnimationAlreadyPlaying)
                                        {
                                                foreach (Animation coinAni in this.coinAni)
                                                {
                                                        if (coinAni.animation.gameObject.activeInHierarchy)
                                                        {
                                                                coinAni.Play("countup_ani");
                                                        }
                                                }
                                                this.coinAnimationAlreadyPlaying = true;
                                        }
                                        if (this.coins >= coinTier1 && this.coins < coinTier2)
                                        {
                                                this.coins += coinIncrement2;
                                                if (this.overallCoins <= AccountManager.Instance.Coins)
                                                {
                                                        this.overallCoins += coinIncrement2;
                                                }
                                        }
                                        else
                                                if (this.coins >= coinTier2 && this.coins < coinTier3)
                                                {
                                                        this.coins += coinIncrement3;
                                                        if (this.overallCoins <= AccountManager.Instance.Coins)
                                                        {
                                                                this.overallCoins += coinIncrement3;
                                                        }
                                                }
                                                else
                                                        if (this.coins >= coinTier3 && this.coins < coinTier4)
                                                        {
                                                                this.coins += coinIncrement4;
                                                                if (this.overallCoins <= AccountManager.Instance.Coins)
                                                                {
                                                                        this.overallCoins += coinIncrement4;
                                                                }
                                                        }
                                                        else
                                                                if (this.coins > coinTier4)
                                                                {
                                                                        this.coins += coinIncrement5;
                                                                        if (this.overallCoins <= AccountManager.Instance.Coins)
                                                                        {
                                                                                this.overallCoins += coinIncrement5;
                                                                        }
                                                                }
                                                                else
                                                                {
                                                                        this.coins += coinIncrement1;
                                                                        if (this.overallCoins <= AccountManager.Instance.Coins)
                                                                        {
                                                                                this.overallCoins += coinIncrement1;
                                                                        }
                                                                }
                                        if (this.coins > RegimentRunner.Instance.coinsGainedDuringInvasion)
                                        {
                                                this.coins = RegimentRunner.Instance.coinsGainedDuringInvasion;
                                        }
                                        if (this.overallCoins > AccountManager.Instance.Coins)
                                        {
                                                this.overallCoins = AccountManager.Instance.Coins;
                                        }
                                        this.overallCoinsGainedTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(this.overallCoins));
                                        this.coinsGainedTextProcessor.OnSetTextNoLocalizing(LanguageManager.Instance.formatIntNumber(this.coins));
                                        // Below 5000 counted coins, each step waits 0.01 s; at
                                        // 5000 or more, the final branch waits 0.1 s. For example,
                                        // 1500 coins take 10 steps of 100 and then 3 steps of 200,
                                        // with the last one capped, which is 13 short waits.
                                        if (this.coins < 5000)
                                        {
                                                yield return new WaitForSeconds(0.01f);
                                        }
                                        else
                                                if (this.coins > 1000 && this.coins < 2000)
                                                {
                                                        yield return new WaitForSeconds(0.05f);
                                                }
                                                else
                                                        if (this.coins > 2000 && this.coins < 5000)
                                                        {
                                                                yield return new WaitForSeconds(0.03f);
                                                        }
                                                        else
                                                        {
                                                                yield return new WaitForSeconds(0.1f);
                                                        }
                                }

                                SoundManager.Instance.PlayClipAtPoint(ResourceManager.Instance.Load("audio/sfx/ui_place_building", true) as AudioClip, Vector3.zero, SoundManager.AudioType.SOUND_EFFECT);
                                this.coinFX.Stop();
                                this.coinAuraFX.Stop();
                                // Only a building coin bonus of at least 1 after multiplying is
                                // shown. Smaller products are skipped, though init still credited
                                // their truncated value, which is 0.
                                if (this.coinsBuildingBonus >= 1f && this.buildingBonus)
                                {
                                        yield return new WaitForSeconds(0.5f);
                                        base.StartCoroutine("coinBuildingBonusEffects");
                                }
                                // This 1.5 s pause covers the building coin bonus coroutine's 0.5
                                // s start delay and 1 s display, so the finish clips below play
                                // after the bonus has been added.
                                yield return new WaitForSeconds(1.5f);
                                // The flag is cleared inside the loop but not checked again there,
                                // so every active coin animation plays its finish clip once.
                                if (this.coins != 0 && this.coinAnimationStop)
                                {
                                        foreach (Animation coinAni in this.coinAni)
                                        {
                                                if (coinAni.animation.gameObject.activeInHierarchy)
                                                {
                                                        coinAni.Play("countup_finish_ani");
                                                        this.coinAnimationStop = false;
                                                }
                                        }
                                }
						// The time and stars appear only for story missions, and only when the
						// time title object is assigned.
						if(MapManager.Instance.isDoingStoryMission && timeTitleObj) {

								timeTitleObj.SetActive (true);
								// Waits until the end of the frame after activating the title
								// before writing the time text into it.
								yield return new WaitForEndOfFrame();
								// For example, 125 s shows as " 2:05".
								int mins = (int)(ScoreManager.Instance.totalSeconds/60f);
								int secs = (int)(ScoreManager.Instance.totalSeconds%60f);

								timeTakenText.OnSetTextNoLocalizing (" " + mins + ":" + secs.ToString("00"));
				yield return new WaitForSeconds(0.5f);
				// The score value is truncated to a whole number of stars. The stars then appear
				// one at a time, half a second apart.
				int starNo = (int)ScoreManager.Instance.loadTotalScore(string.Empty);
				for (int i=0; i<starNo; i++) {
							starObjs[i].SetActive(true);
					yield return new WaitForSeconds(0.5f);
				}
						}
                                yield return new WaitForSeconds(1f);
                                Debug.Log("ACTivATE!");
                                // Tokens are shown in one step, not counted up. The first XP and
                                // coin animation objects are hidden to make room, so both lists
                                // must contain at least one entry.
                                this.tokens = RegimentRunner.Instance.tokensGainedDuringInvasion;
                                this.xpAni[0].gameObject.SetActive(false);
								this.coinAni[0].gameObject.SetActive(false);
								this.tokenGameObject.SetActive(true);
								this.tokensGainedTextProcessor.OnSetTextNoLocalizing (LanguageManager.Instance.formatIntNumber(this.tokens));
                                yield return new WaitForSeconds(1f);
                                // Plays the finish clip on the token object's own Animation
                                // component one second after its count is shown.
                                tokenGameObject.animation.Play("countup_finish_ani");

                        }

                        /// <summary>
                        /// In first-levels mode, fills the bar in tiered steps until overallXP
                        /// reaches half of expFirstLevels. With 500 XP required, the target is 250,
                        /// which UpdateExperience draws as 0.5 plus 0.22, or 0.72 of the bar. A
                        /// step is added only while overallXP is at or below the account's
                        /// experience, and the bar is redrawn only while the main XP count is still
                        /// running.
                        /// </summary>
                        private IEnumerator xpBarFirstLevels()
                        {
                                while (this.overallXP < (this.expFirstLevels / 2))
                                {
                                        if (this.overallXP >= tier1Increment && this.xp < tier2Increment)
                                        {
                                                if (this.overallXP <= AccountManager.Instance.Experience)
                                                {
                                                        this.overallXP += incrementAmount2;
                                                }
                                        }
                                        else if (this.overallXP >= tier2Increment && this.xp < tier3Increment)
                                        {
                                                if (this.overallXP <= AccountManager.Instance.Experience)
                                                {
                                                        this.overallXP += incrementAmount3;
                                                }
                                        }
                                        else if (this.overallXP >= tier3Increment && this.xp < tier4Increment)
                                        {
                                                if (this.overallXP <= AccountManager.Instance.Experience)
                                                {
                                                        this.overallXP += incrementAmount4;
                                                }
                                        }
                                        else if (this.overallXP >= tier4Increment)
                                        {
                                                if (this.overallXP <= AccountManager.Instance.Experience)
                                                {
                                                        this.overallXP += incrementAmount5;
                                                }
                                        }
                                        else if (this.overallXP <= AccountManager.Instance.Experience)
                                        {
                                                this.overallXP += incrementAmount1;
                                        }
                                        // After the main XP count has reached the invasion gain,
                                        // this coroutine keeps raising overallXP but no longer
                                        // redraws the bar. The next redraw comes from
                                        // xpBonusEffects.
                                        if (this.xp < RegimentRunner.Instance.xpGainedDuringInvasion)
                                        {
                                                UpdateExperience(overallXP);
                                        }
                                        yield return new WaitForSeconds(0.05f);
                        }
                }

                /// <summary>
                /// Reports a coin credit by sending the same five key-value pairs to two event
                /// handlers. The amount is passed as a string to both, even though the second
                /// dictionary allows object values. It is called only from init, with the truncated
                /// building coin bonus.
                /// </summary>
                private void OmnitureHandleCredit(int amount)
                {
                        OmnitureHandler.Instance.logEvent("ztrack_economy", new Dictionary<string, string> {
                                {
                                        "Amount",
                                        amount.ToString()
                                },
                                {
                                        "Currency",
                                        "kcvi_coins"
                                },
                                {
                                        "Currency_flow",
                                        "free_credit"
                                },
                                {
                                        "Kingdom",
                                        "earned"
                                },
                                {
                                        "Phylum",
                                        "end_of_round"
                                }
                        });

                        UnityAgapPlugin.Instance.SendGeneralEvent("ztrack_economy", new Dictionary<string, object> {
                                {
                                        "Amount",
                                        amount.ToString()
                                },
                                {
                                        "Currency",
                                        "kcvi_coins"
                                },
                                {
                                        "Currency_flow",
                                        "free_credit"
                                },
                                {
                                        "Kingdom",
                                        "earned"
                                },
                                {
                                        "Phylum",
                                        "end_of_round"
                                }
                        });
                }
}
