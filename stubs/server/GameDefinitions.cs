// Stands in for the game server's definitions call: one CSV file per DefinitionResponse field, read from the definitions
// folder and sent as a JSON object of CSV texts, or "null" when the client's hash (MD5 of what it cached) is current.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public partial class StandInServer
	{
		static readonly string[] definitionTables = { "Achievements", "Installables", "Droppables", "Kreons", "Missions", "Items",
			"Constants", "InterpolationConstants", "StatusEffects", "Enemies", "EnemyGroups", "EnemyQuips", "Encounters", "RegSwarms",
			"Invasions", "LootGroups", "Objectives", "LevelExperience", "TutorialData", "Hats", "Weapons", "upgradeCosts", "SuperItems",
			"Suits", "Treasury", "Collections", "Districts", "AvatarIcons", "DailyBonusRewards", "NotificationData", "InitialRubble",
			"BoatSpeedTiers", "BoatSpeedTierDamage", "Localization", "QRCodeData" };

		string definitionsFolder;

		public StandInServer(int port, string dataFolder, string definitionsFolder) : this(port, dataFolder)
		{
			DefinitionsFolder = definitionsFolder;
		}

		// Set from the command line or a test; by default the first data/definitions found walking up from the current
		// directory, then from the program's own folder.
		public string DefinitionsFolder
		{
			get { return definitionsFolder ?? (definitionsFolder = FindUp(Directory.GetCurrentDirectory()) ?? FindUp(AppContext.BaseDirectory)); }
			set { definitionsFolder = string.IsNullOrEmpty(value) ? null : Path.GetFullPath(value); }
		}

		static string FindUp(string dir)
		{
			for (DirectoryInfo d = new DirectoryInfo(dir); d != null; d = d.Parent)
				if (Directory.Exists(Path.Combine(d.FullName, "data", "definitions")))
					return Path.Combine(d.FullName, "data", "definitions");
			return null;
		}

		public string DefinitionResponseJson()
		{
			if (DefinitionsFolder == null)
				throw new DirectoryNotFoundException("no data/definitions folder found");
			JsonObject response = new JsonObject();
			foreach (string table in definitionTables)
			{
				string file = Path.Combine(DefinitionsFolder, table + ".csv");
				response[table] = File.Exists(file) ? File.ReadAllText(file) : null;
			}
			return response.ToJsonString();
		}

		public static string Md5(string text)
		{
			return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
		}

		string Definitions(string hash)
		{
			string json = DefinitionResponseJson();
			return !string.IsNullOrEmpty(hash) && hash == Md5(json) ? "null" : json;
		}

		// Rows of one definition table as header -> cell maps (quoted cells with "" escapes, as the game's CSV reader reads them).
		List<Dictionary<string, string>> ReadTable(string table)
		{
			List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
			string file = DefinitionsFolder == null ? null : Path.Combine(DefinitionsFolder, table + ".csv");
			if (file == null || !File.Exists(file))
				return rows;
			List<List<string>> records = new List<List<string>> { new List<string>() };
			StringBuilder cell = new StringBuilder();
			string text = File.ReadAllText(file);
			bool quoted = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (quoted && c == '"' && i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
				else if (c == '"') quoted = !quoted;
				else if (!quoted && c == ',') { records[records.Count - 1].Add(cell.ToString()); cell.Clear(); }
				else if (!quoted && (c == '\n' || c == '\r'))
				{
					if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
					records[records.Count - 1].Add(cell.ToString()); cell.Clear();
					records.Add(new List<string>());
				}
				else cell.Append(c);
			}
			records[records.Count - 1].Add(cell.ToString());
			for (int r = 1; r < records.Count; r++)
			{
				if (records[r].Count == 1 && records[r][0] == "")
					continue;
				Dictionary<string, string> row = new Dictionary<string, string>();
				for (int i = 0; i < records[0].Count && i < records[r].Count; i++)
					row[records[0][i]] = records[r][i];
				rows.Add(row);
			}
			return rows;
		}
	}
}
