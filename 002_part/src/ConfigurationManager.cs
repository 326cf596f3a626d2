/*
 * Holds the environment configurations set in the inspector. On Awake it normalizes every URL and
 * picks the first enabled entry whose config equals activeConfiguration as bestConfig. ActiveURL,
 * ActiveBranch and ActiveVersion all read that entry, so they are valid only after Awake and only
 * if a match was found; otherwise bestConfig stays null. Awake also sets the static Instance, and
 * a later instance replaces it.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ConfigEntry
{
    public Configurations config;
    public string url;
    public bool disabled;
    public bool overrideVersion;
    public string branch;
    public string version;
}

public class ConfigurationManager : MonoBehaviour
{

    public static ConfigurationManager Instance
    { get; private set; }

    public Configurations activeConfiguration;
    public string version;
    public bool unlockAllDistricts;
    public bool cheatModeEnabled = true;
    public List<ConfigEntry> configurations;

    public string ActiveURL
    { get { return bestConfig.url; } }
    /// <summary>
    /// With overrideVersion set, branch and version come from the entry; otherwise the branch
    /// follows the configuration type and the version is this manager's own version field.
    /// </summary>
    public string ActiveBranch
    { get { return bestConfig.overrideVersion ? bestConfig.branch : GetDataBranch(bestConfig.config); } }

    public string ActiveVersion
    { get { return bestConfig.overrideVersion ? bestConfig.version : version; } }

    private ConfigEntry bestConfig;

    private string GetDataBranch(Configurations c)
    {
        switch (c)
        {
            case Configurations.DEVELOPMENT:
            case Configurations.DEV_BACKUP:
                return "devel";
            case Configurations.STAGING:
                return "staging";
            default:
                return "master";
        }
    }

    void Awake()
    {
        Instance = this;
        foreach (ConfigEntry entry in configurations)
        {
            if (!entry.url.StartsWith("http://") && !entry.url.StartsWith("https://"))
                entry.url = "http://" + entry.url;
            if (!entry.url.EndsWith("/"))
                entry.url += "/";
        }
        foreach (ConfigEntry cfg in configurations)
        {
            if (cfg.disabled) 
				continue;
            if (cfg.config == activeConfiguration)
            {
                bestConfig = cfg;
                break;
            }
        }

    }

}
