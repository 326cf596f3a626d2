/*
 * Builds a StatusEffect from text columns. Each private FromString method parses one value into
 * compiledEffect, using invariant culture for numbers.
 */
using System;
using System.Reflection;

using UnityEngine;

public class StatusEffectData : DefinitionBase {
    public StatusEffect compiledEffect;

    public StatusEffectData() { }

    void idFromString(string toParse) {
        id = toParse;
        // Keeps the effect's key in step with the definition id.
        compiledEffect.key = id;
    }

    void canStackFromString(string toParse) {
        compiledEffect.canStack = bool.Parse(toParse);
    }

    void statModsFromString(string toParse) {
        // Stats start from the multiplicative identity, so any stat not listed keeps its identity
        // value. The input is "name=value" pairs such as "a=0.5,b=2".
        compiledEffect.stats = CharacterStats.MultiplicativeIdentity;
        object tempStats = compiledEffect.stats;
        Type statsType = typeof(CharacterStats);
        string[] mods = toParse.Split(',');
        foreach (string mod in mods) {
            string[] keyval = mod.Split('=');
            FieldInfo modField = statsType.GetField(keyval[0]);
            // Unknown stat names are logged and skipped.
            if (modField == null) {
                Debug.LogError(string.Format("StatusEffects don't know about stat-({0})", keyval[0]));
                continue;
            }
            modField.SetValue(tempStats, float.Parse(keyval[1], System.Globalization.CultureInfo.InvariantCulture));
            // Writing through the boxed copy and casting back lets the reflected change reach
            // compiledEffect, even if CharacterStats is a value type.
            compiledEffect.stats = (CharacterStats)tempStats;
        }
    }

    void durationFromString(string toParse) {
        compiledEffect.secondsRemaining = float.Parse(toParse, System.Globalization.CultureInfo.InvariantCulture);
    }

}
