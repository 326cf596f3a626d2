using System.Collections.Generic;
using System;
using System.IO;
using LumenWorks.Framework.IO.Csv;
using System.Reflection;

public class CSVMapper {

	public CSVMapper() {
	}
	
	/// <summary>
	/// Yields lazily, one record per CSV row whose GetId() is non-empty; rows without an id are
	/// dropped, and duplicates are still yielded.
	/// </summary>
	public static IEnumerable<T> ReadObjects<T>(string toRead, bool warnOnDuplicates=true) where T: ICSVReadable, new() {

		if(toRead == null) {
			yield break;
		} else {

			HashSet<string> idSet = new HashSet<string>();
		
			// The true argument makes the first CSV row the header row, whose names select the
			// fields or parser methods.
			CsvReader csv = new CsvReader(new StringReader(toRead), true);

			string[] headers = csv.GetFieldHeaders();
			foreach(string[] record in csv) {

				T parsedRecord = new T();

				for (int i = 0; i < headers.Length; i++) {

					// Blank cells are skipped, so the field keeps its initializer value.
					if(!string.IsNullOrEmpty(record[i])) {

						if(!headers[i].StartsWith("!")) { //A ! on any header means the column won't be imported
							SetCSVField(parsedRecord, headers[i], record[i]);
						} else {
							UnityEngine.Debug.LogWarning("Unused column detected, is there a problem with the exporter?");
						}
					}
				}

				string parsedId = parsedRecord.GetId();

				if(!string.IsNullOrEmpty(parsedId)) {
					//Due to the fact the seperate columns for id can be handled differently, we can get 
					//duplicate ids that may be okay, even if it's also okay to raise a warning
					if(idSet.Contains(parsedId)) {
						if(warnOnDuplicates) {
							UnityEngine.Debug.LogError(string.Format("Duplicate detected {0} for object {1}", parsedId, parsedRecord.GetType()));
						}
					} else {
						idSet.Add(parsedId);
					}
					yield return parsedRecord; //Only produce an object if it has an id
				}
			}
		}
	}

	private static void SetCSVField(object ob, string name, string val) {

		Type type = ob.GetType();
		// Parsers must be private instance methods named header + "FromString"; one found here
		// wins over a field of the same name.
		MethodInfo info = type.GetMethod(name + "FromString", BindingFlags.NonPublic | BindingFlags.Instance);

		if(info != null) { //If the type has a method for parsing the value, use that
			info.Invoke(ob, new object[] {val});
		} else {

			FieldInfo fieldInfo = type.GetField(name);

			if(fieldInfo == null) {
				UnityEngine.Debug.LogError(string.Format("Class {0} is missing field '{1}' or parsing method '{1}FromString'", type.ToString(), name));
				return;
			}

			if(fieldInfo.FieldType == typeof(string)) {
				fieldInfo.SetValue(ob, val);
			} else if(fieldInfo.FieldType == typeof(int)) {
				// A malformed value throws here, and the exception ends the enumeration.
				fieldInfo.SetValue(ob, int.Parse(val));
			} else if(fieldInfo.FieldType == typeof(float)) {
				fieldInfo.SetValue(ob, float.Parse(val, System.Globalization.CultureInfo.InvariantCulture));
			} else if(fieldInfo.FieldType == typeof(bool)) {
				fieldInfo.SetValue(ob, bool.Parse(val));
			} else if(fieldInfo.FieldType.IsEnum) {
				// Fields of any type not listed are left unassigned without a warning.
				fieldInfo.SetValue(ob, Enum.Parse(fieldInfo.FieldType, val));
			}
		}
	}
}
