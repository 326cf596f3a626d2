/*
 * Mission objective definition with a level window, a count range and a category specification.
 * getNewRandomCount draws a target count. parseSpecification turns the specification text into
 * tokens that matchesCategory evaluates against a list of categories, so it must run before
 * matchesCategory. isPossibleLevelMatch checks the account level against the inclusive window.
 */
using System.Collections.Generic;

using UnityEngine;

public class MissionObjective : DefinitionBase {
    public string description;
    public int minimumLevel;
    public int maximumLevel;
    public float weight;
    public int minCount;
    public int maxCount;
    public int roundFactor;
    public ObjectiveType type;
    public string specification;
    public string invasionId;
    public float coinMod;
    public float xpMod;
    public List<string> specificationEquation;

    public const string ANY = "ANY";

    public MissionObjective() { }

    public override string ToString() {
        return "id = " + id + "\ndescription = " + description + "\nminimumLevel = " + minimumLevel + "\nmaximumLevel = " + maximumLevel +
        "\nminCount = " + minCount + "\nmaxCount = " + maxCount + "\ntype = " + type +
        "\nspecification = " + specification + "\ninvasionId = " + invasionId;
    }

    public int getNewRandomCount() {
        // Equal bounds skip both the random draw and the rounding.
        if (minCount == maxCount) {
            return minCount;
        }
        // Integer Random.Range excludes its upper bound, so the + 1 makes maxCount reachable.
        int toReturn = Random.Range(minCount, maxCount + 1);

        if (roundFactor <= 1) {
            return toReturn;
        }
        // Rounds to the nearest multiple of roundFactor: a draw of 17 with factor 5 gives 3.4,
        // which rounds to 3 and returns 15. The result can land outside minCount..maxCount.
        float temp = ((float)toReturn) / ((float)roundFactor);
        return Mathf.RoundToInt(temp) * roundFactor;
    }

    public void parseSpecification() {
        if (!string.IsNullOrEmpty(specification)) {
            // Commas and colons are both rewritten to || before tokenizing, so "a,b:c" becomes
            // "a||b||c".
            specificationEquation = Tokenizer.tokenizeStatementForCategoryBooleanEvaluator(specification.Replace(",", "||").Replace(":", "||"));
        }
    }

    public bool matchesCategory(List<string> allMatchingCategories) {
        return Tokenizer.evaluateCategoryBooleanStatement(specificationEquation, allMatchingCategories);
    }

    #region Translation

    public override Dictionary<string, string> getAllTranslationFields()
    {
        Dictionary<string, string> toReturn = base.getAllTranslationFields();
        toReturn.Add(getLocationBase() + "description", description);
        return toReturn;
    }

    #endregion

    public bool isPossibleLevelMatch() {
        return (AccountManager.Instance.Level >= minimumLevel && AccountManager.Instance.Level <= maximumLevel);
    }
}
