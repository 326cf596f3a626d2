/*
 * Keeps a list of timed status effects and folds their stats over a character's base stats.
 * Elapsed time collects in timeSinceLastClean, and CleanStatuses takes it off every effect at
 * once. That cleanup drops expired effects, marks the compiled stats stale and finds the next
 * expiry. ProgressTime runs the cleanup and sends OnStatusEffectChange only once that expiry has
 * passed. GetModifiedStats cleans, recompiles when stale and returns compiledAlpha times
 * (compiledDelta plus base).
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusStacker : MonoBehaviour
{
    /// <summary>
    /// -1 marks no pending expiry; any negative value with effects present triggers a cleanup.
    /// </summary>
    float timeUntilNextChange = -1f;

    List<StatusEffect> statusEffects = new List<StatusEffect>();

    void Update()
    {
        ProgressTime(Time.deltaTime);
    }

    public void ProgressTime(float deltaTime)
    {
        timeSinceLastClean += deltaTime;
        timeUntilNextChange -= deltaTime;
        if (timeUntilNextChange < 0f && statusEffects.Count > 0) {
            CleanStatuses();
            SendMessage("OnStatusEffectChange", SendMessageOptions.DontRequireReceiver);
        }
    }

    public List<string> GetActiveStatusEffects()
    {
        List<string> retList = new List<string>();
        foreach (StatusEffect effect in statusEffects) {
            retList.Add(effect.key);
        }
        return retList;
    }

    /// <summary>
    /// Only multiplication takes effect, because Compile leaves compiledDelta at zeros. E.g. base
    /// speed 4 with effects of speed 1.5 and 0.5 gives 4 × 0.75 = 3.
    /// </summary>
    public CharacterStats GetModifiedStats(CharacterStats baseStats)
    {
        //cast out the dead here
        if (timeSinceLastClean > 0f) {
            CleanStatuses();
        }

        //compile our current conditions if need be
        if (!isCompiled) {
            Compile();
        }

        return CharacterStats.Multiply(compiledAlpha, CharacterStats.Add(compiledDelta, baseStats));
    }

    public void AddStatusEffect(string name) {
        AddStatusEffect(GameDataManager.Instance.statusEffects[name]);
    }

    public void AddStatusEffect(StatusEffect toAdd)
    {
        // Ages existing effects first so that any extension below adds to up-to-date times.
        CleanStatuses();

        bool changeMade = false;
        if (!toAdd.canStack) {
            for (int i = 0; i < statusEffects.Count; i++) {
                if (statusEffects[i].key == toAdd.key) {
                    StatusEffect current = statusEffects[i];
                    if (toAdd.key == "speedBoost")
                    {
                        // A non-stacking effect whose key is already present is extended, not
                        // added. Boosts also get a map bonus, e.g. 3 seconds left plus 5 with
                        // bonusSpeed 0.2 gives 3 + 5 + 1 = 9.
                        current.secondsRemaining += toAdd.secondsRemaining + (toAdd.secondsRemaining * MapManager.Instance.bonusSpeed);
                    }
                    else if(toAdd.key == "starPower")
                    {
                        current.secondsRemaining += toAdd.secondsRemaining + (toAdd.secondsRemaining * MapManager.Instance.bonusInvincibility);
                    }
                    else
                        current.secondsRemaining += toAdd.secondsRemaining;
                    
                    statusEffects[i] = current;

                    changeMade = true;
                }
            }
        }

        if (!changeMade) {
            statusEffects.Add(toAdd);
            isCompiled = false;
        
            int addedIndex = statusEffects.Count - 1;
            StatusEffect temp = statusEffects[addedIndex];
            // timeSinceLastClean is already 0 here, so this pass drops only the new effect, and
            // only if it came with no positive time. That is why the index is checked before the
            // bonus is written back.
            CleanStatuses();
            if (toAdd.key == "starPower")
            { 
                temp.secondsRemaining += toAdd.secondsRemaining * MapManager.Instance.bonusInvincibility;
            }
            else if (toAdd.key == "speedBoost")
            {
                temp.secondsRemaining += toAdd.secondsRemaining * MapManager.Instance.bonusSpeed;
            }
            if (addedIndex < statusEffects.Count)
            {
                statusEffects[addedIndex] = temp;
            }

            SendMessage("OnStatusEffectChange", SendMessageOptions.DontRequireReceiver);
        }
        else {
            // Elapsed time is 0 here, so this only recomputes timeUntilNextChange from the
            // extended times.
            CleanStatuses();
        }
    }
    #region Private

    float timeSinceLastClean;
    bool isCompiled;
    CharacterStats compiledDelta;
    CharacterStats compiledAlpha;

    /// <summary>
    /// E.g. effects with 2 and 5 seconds left, after 3 seconds: the first is removed, the second
    /// keeps 2, and timeUntilNextChange becomes 2.
    /// </summary>
    void CleanStatuses()
    {
        timeUntilNextChange = -1f;
        for (int i = 0; i < statusEffects.Count; i++) {
            StatusEffect se = statusEffects[i];
            se.secondsRemaining -= timeSinceLastClean;

            if (se.secondsRemaining > 0f) {
                if (timeUntilNextChange == -1f || se.secondsRemaining < timeUntilNextChange) {
                    timeUntilNextChange = se.secondsRemaining;
                }
            }

            statusEffects[i] = se;
        }
        // RemoveAll returns the number removed, and any removal makes the compiled stats stale.
        int oldCount = statusEffects.RemoveAll(delegate(StatusEffect x) {
            return x.secondsRemaining <= 0f;
        });
        if (oldCount > 0) {
            isCompiled = false;
        }
        timeSinceLastClean = 0;
    }

    void Compile()
    {
        compiledAlpha = CharacterStats.MultiplicativeIdentity;
        compiledDelta = CharacterStats.AdditiveIdentity;

        foreach (StatusEffect se in statusEffects) {
            compiledAlpha = CharacterStats.Multiply(compiledAlpha, se.stats);
        }

        isCompiled = true;
    }
    #endregion
}
