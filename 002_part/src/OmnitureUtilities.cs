/*
 * Builds analytics payloads for UI, ad, gameplay, tutorial, notification and association events.
 * Each method fills a fresh dictionary with a fixed set of taxonomy keys, sometimes with a preset
 * Counter label. It then passes the dictionary with an event id to OmnitureHandler.Instance, which
 * adds the shared identifiers before sending. Every method except OmnitureAssociateEvent sends
 * ztrack_count. Instance and OmnitureHandler.Instance are only set in Awake, so calls need both
 * components to have awoken.
 */
using UnityEngine;
using System.Collections.Generic;

public class OmnitureUtilities : MonoBehaviour {

	private static Dictionary<string, int> vd;

	public static OmnitureUtilities Instance
	{
		get;
		private set;
	}

	private void Awake() {
		Instance = this;
	}
	
	/* UI TRACKING */
	
	public void OmnitureUIEvent(string kingdom,string phylum,string omniClass, string family, string genus){
		// Full UI form with all five taxonomy levels; the shorter overloads leave levels out.
		OmnitureHandler omnitureHandler = OmnitureHandler.Instance;
		string eventId = "ztrack_count";	
		
		Dictionary<string, string> vd = new Dictionary<string, string>();
		
		vd.Add("Kingdom", kingdom);
		vd.Add("Phylum", phylum);
		vd.Add("Class", omniClass);
		vd.Add("Family", family);
		vd.Add("Genus", genus);

		omnitureHandler.logEvent(eventId, vd);
	}
	
	public void OmnitureUIEvent(string kingdom,string phylum,string omniClass, string family){
		OmnitureHandler omnitureHandler = OmnitureHandler.Instance;
		string eventId = "ztrack_count";	
		
		Dictionary<string, string> vd = new Dictionary<string, string>();
		
		vd.Add("Kingdom", kingdom);
		vd.Add("Phylum", phylum);
		vd.Add("Class", omniClass);
		vd.Add("Family", family);

		omnitureHandler.logEvent(eventId, vd);
	}
	
	/// <summary>
	/// This three-argument form leaves out Class rather than Family, so its third argument is a
	/// family.
	/// </summary>
	public void OmnitureUIEvent(string kingdom,string phylum, string family){
		OmnitureHandler omnitureHandler = OmnitureHandler.Instance;
		string eventId = "ztrack_count";	
		
		Dictionary<string, string> vd = new Dictionary<string, string>();
		
		vd.Add("Kingdom", kingdom);
		vd.Add("Phylum", phylum);
		vd.Add("Family", family);

		omnitureHandler.logEvent(eventId, vd);
	}
	
	/// <summary>
	/// Two-level form carrying only Kingdom and Family.
	/// </summary>
	public void OmnitureUIEvent(string kingdom, string family){
		OmnitureHandler omnitureHandler = OmnitureHandler.Instance;
		string eventId = "ztrack_count";	
		
		Dictionary<string, string> vd = new Dictionary<string, string>();
		
		vd.Add("Kingdom", kingdom);
		vd.Add("Family", family);

		omnitureHandler.logEvent(eventId, vd);
	}

	/* ADVERTISEMENT TRACKING */
	
	public void OmnitureAdEvent(string kingdom, string phylum, string omniClass){
		// Counter is fixed to advertisement; callers supply the first three levels.
		OmnitureHandler omnitureHandler = OmnitureHandler.Instance;
		string eventId = "ztrack_count";	
		
		Dictionary<string, string> vd = new Dictionary<string, string>();
		
		vd.Add("Counter", "advertisement");
		vd.Add("Kingdom", kingdom);
		vd.Add("Phylum", phylum);
		vd.Add("Class", omniClass);
		
		omnitureHandler.logEvent(eventId, vd);
	}
	
	/* TYPE I VD TRACKING */
	
	public void OmnitureGameplayPlayerEvent(string kingdom, string phylum, string omniClass,string family ,string genus, string Value){
		// Player statistics carry all five levels plus a Value string under a fixed player_stats
		// counter.
		OmnitureHandler omnitureHandler = OmnitureHandler.Instance;
		string eventId = "ztrack_count";	
		
		Dictionary<string, string> vd = new Dictionary<string, string>();
		
		vd.Add("Counter", "player_stats");
		vd.Add("Kingdom", kingdom);
		vd.Add("Phylum", phylum);
		vd.Add("Class", omniClass);
		vd.Add("Family", family);
		vd.Add("Genus", genus);
		vd.Add("Value", Value);
		
		omnitureHandler.logEvent(eventId, vd);
	}
	
	/* TYPE II VD TRACKING */
	
	public void OmnitureGameplayEconomicEvent(string counter, string kingdom, string phylum, string omniClass, string family, string genus, string Value) {
		// Same fields as the player and battle forms, but here the caller chooses the Counter
		// label.
		OmnitureHandler omnitureHandler = OmnitureHandler.Instance;
		string eventId = "ztrack_count";	
		
		Dictionary<string, string> vd = new Dictionary<string, string>();
		
		vd.Add("Counter", counter);
		vd.Add("Kingdom", kingdom);
		vd.Add("Phylum", phylum);
		vd.Add("Class", omniClass);
		vd.Add("Family", family);
		vd.Add("Genus", genus);
		vd.Add("Value", Value);

		omnitureHandler.logEvent(eventId, vd);
	}
	
	/* TYPE III - IV VD TRACKING */
	public void OmnitureGameplayBattleEvent(string kingdom, string phylum, string omniClass, string family, string genus, string Value) {
		OmnitureHandler omnitureHandler = OmnitureHandler.Instance;
		string eventId = "ztrack_count";	
		
		Dictionary<string, string> vd = new Dictionary<string, string>();
		
		vd.Add("Counter", "battle_stats");
		vd.Add("Kingdom", kingdom);
		vd.Add("Phylum", phylum);
		vd.Add("Class", omniClass);
		vd.Add("Family", family);
		vd.Add("Genus", genus);
		vd.Add("Value", Value);
		
		omnitureHandler.logEvent(eventId, vd);
	}
	
	/* TYPE V-VI VD TRACKING */
	public void OmnitureFTUEEvent (string phylum, string omniClass) {
		// Kingdom and Family are fixed, so only Phylum and Class vary between tutorial events.
		OmnitureHandler omnitureHandler = OmnitureHandler.Instance;
		string eventId = "ztrack_count";	
		
		Dictionary<string, string> vd = new Dictionary<string, string>();
		
		vd.Add("Counter", "guided_playthrough");
		vd.Add("Kingdom", "via_guidedplaythrough_button");
		vd.Add("Phylum", phylum);
		vd.Add("Class", omniClass);
		vd.Add("Family", "ok");
		
		omnitureHandler.logEvent(eventId, vd);
	}
	
	/// <summary>
	/// Notification events send only a counter and two levels.
	/// </summary>
	public void OmnitureNotificationEvent (string kingdom, string phylum) {
		OmnitureHandler omnitureHandler = OmnitureHandler.Instance;
		string eventId = "ztrack_count";	
		
		Dictionary<string, string> vd = new Dictionary<string, string>();
		
		vd.Add("Counter", "notification");
		vd.Add("Kingdom", kingdom);
		vd.Add("Phylum", phylum);
		
		omnitureHandler.logEvent(eventId, vd);
	}
	
	/* TYPE VII VD TRACKING */
	public void OmnitureAssociateEvent(string key, string kingdom, string phylum, string omniClass, string Value) {
		// Sends ztrack_associate with a caller-supplied Key in place of a Counter, and no Family
		// or Genus level.
		OmnitureHandler omnitureHandler = OmnitureHandler.Instance;
		string eventId = "ztrack_associate";	
		
		Dictionary<string, string> vd = new Dictionary<string, string>();
		
		vd.Add("Key", key);
		vd.Add("Kingdom", kingdom);
		vd.Add("Phylum", phylum);
		vd.Add("Class", omniClass);
		vd.Add("Value", Value);
		
		omnitureHandler.logEvent(eventId, vd);
	}
	
	/// <summary>
	/// Maps one of five district names to its numbered label; for example, policeDistrict becomes
	/// district_2. The match is exact and case-sensitive, and any other name, null included, yields
	/// an empty string.
	/// </summary>
	public string districtNumberFromName(string districtName){
		string districtNumber = string.Empty;
		switch(districtName){
			case "bankDistrict":
				districtNumber = "district_1";
				break;
			case "policeDistrict":
				districtNumber = "district_2";
				break;
			case "fireDistrict":
				districtNumber = "district_3";
				break;
			case "dockDistrict":
				districtNumber = "district_4";
				break;
			case "towerDistrict":
				districtNumber = "district_5";
				break;
			default:
				break;
		}
		return districtNumber;
	}

}
