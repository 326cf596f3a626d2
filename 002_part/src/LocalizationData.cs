/*
 * Stores one translated text per supported language and returns the one that matches a Unity
 * system language.
 */
using UnityEngine;
using System;

[System.Serializable]
public class LocalizationData : DefinitionBase
{
    public string english;
    public string french;
    public string german;
    public string spanish;
    public string korean;
    public string chinese;
    public string russian;
    public string japanese;
    public string portuguese;

    public LocalizationData() { }

    public string getStringByLanguage(SystemLanguage targetLanguage)
    {
        switch (targetLanguage)
        {
            case SystemLanguage.English:
                return this.english;
            case SystemLanguage.French:
                return this.french;
            case SystemLanguage.German:
                return this.german;
            case SystemLanguage.Spanish:
                return this.spanish;
            case SystemLanguage.Korean:
                return this.korean;
            case SystemLanguage.Chinese:
                return this.chinese;
            case SystemLanguage.Russian:
                return this.russian;
            case SystemLanguage.Japanese:
                return this.japanese;
            case SystemLanguage.Portuguese:
                return this.portuguese;            
            default:
                // A supported language with an empty column still returns that empty value. Only a
                // language without a column, such as Italian, logs an error and falls back to
                // English.
                Debug.LogError("Unsupported language: " + targetLanguage);
                return this.english;
        }
    }
}
