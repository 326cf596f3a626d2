/*
 * Describes one interstitial listing read from data: targeting by comma-separated countries and
 * languages, an optional start and end day, and image, video and tap URLs for each device size.
 * getAdCategory combines the checks. A listing with no image for this device, or outside its date
 * window, is unusable; otherwise it is ranked by how its country and language lists match the
 * player. URLs map to local file names by dropping the scheme, ResourceManager turns those names
 * into paths of downloaded files, and the image can be loaded from there as a texture.
 */
using System;
using LitJson;
using System.IO;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class InterstitalListing : JsonDictionary<InterstitalListing>
{
		public enum AdCategory
		{
				UNUSABLE,
				FALLBACK_AD,
				LANGUAGE,
				COUNTRY,
				COUNTRY_AND_LANGUAGE,
		};

		public string country;
		public string language;
		public string startDate;
		public string endDate;
		public string iOSPhoneVideoURL;
		public string iOSPadVideoURL;
		public string androidPhoneVideoURL;
		public string androidPadVideoURL;
		public string phoneImageURL;
		public string padImageURL;
		public string iOSOnTapURL;
		public string androidOnTapURL;

		/// <summary>
		/// Parsed from country and language on the first match call and then cached, so later edits
		/// to those strings are not seen.
		/// </summary>
		private List<String>	countryList;
		private List<String>	languageList;

		/// <summary>
		/// A listing with neither country nor language set targets everyone.
		/// </summary>
		public bool isFallbackAd()
		{
				return string.IsNullOrEmpty(country) && string.IsNullOrEmpty(language);
		}

		/// <summary>
		/// Splits on commas, then trims and lowercases each part: " US, De" gives us and de.
		/// </summary>
		private static List<String> convertItemListStringToStringList(string items)
		{
				List<string> returnList = new List<string>(items.Split(','));
				for (int i = 0; i < returnList.Count; i++)
						returnList[i] = returnList[i].Trim().ToLower();				
				return returnList;
		}

		public bool matchesCurrentCountry()
		{
				// An empty country list, a missing detection object or an empty detected name all
				// count as no match.
				if (string.IsNullOrEmpty(country) || AccountManager.Instance.countryDetection == null || string.IsNullOrEmpty(AccountManager.Instance.countryDetection.countryName))
						return false;
				if (null == countryList) {
						countryList = convertItemListStringToStringList(country);
				}
				return countryList.Contains(AccountManager.Instance.countryDetection.countryName.ToLower());
		}

		public bool matchesCurrentLanguage()
		{
				if (string.IsNullOrEmpty(language))
						return false;
				if (null == languageList) {
						languageList = convertItemListStringToStringList(language);
				}
				return languageList.Contains(LanguageManager.Instance.currentLanguage.ToString().ToLower());
		}
		
		/// <summary>
		/// Parses year.month.day with dot separators; any other shape, or numbers that form no
		/// valid day, yields null. An end date is moved to the next midnight, so the listing stays
		/// current through its whole last day.
		/// </summary>
		private static DateTime? convertStringToDateTime(string date, bool endingDate)
		{
				if (string.IsNullOrEmpty(date) || !date.Contains("."))
						return null;
				string[] dateParts = date.Split('.');
				if (dateParts.Length != 3)
						return null;
				try {
						int year = int.Parse(dateParts[0]);
						int month = int.Parse(dateParts[1]);
						int day = int.Parse(dateParts[2]);
						DateTime result = new DateTime(year, month, day);
						if (endingDate)
								result = result.AddDays(1);
						return result;
				} catch (System.Exception exception) {
						Debug.LogError("trying to parse date: " + date + " and got exception: " + exception);
						return null;
				}
		}
	
		/// <summary>
		/// A null bound means no limit, so an unparsable date never excludes a listing; the
		/// comparison uses local time.
		/// </summary>
		public bool isCurrentOnDate()
		{
				DateTime? currentDate = InterstitalListing.convertStringToDateTime(this.startDate,false);
				DateTime? endingDate = InterstitalListing.convertStringToDateTime(this.endDate,true);
				if (currentDate != null && DateTime.Compare(currentDate.Value, System.DateTime.Now) > 0)
						return false;
				if (endingDate != null && DateTime.Compare(endingDate.Value, System.DateTime.Now) < 0)
						return false;
				return true;
		}

		private static string getFileNameAndDirectoriesFromURL(string url)
		{
				int indexOfBegin = url.IndexOf("//");
				if (indexOfBegin < 0)
						return url;
				url = url.Substring(indexOfBegin + 2);
				return url;
		}
		
		public bool hasVideoForCurrentDevice()
		{
				return (!string.IsNullOrEmpty(getVideoURLForCurrentDevice()));
		}

		public string getVideoURLForCurrentDevice()
		{
				// Bootloader decides between tablet and phone; only the android URL fields are
				// read here.
				if (Bootloader.Instance.IsTablet()) {
						return androidPadVideoURL;
				} else {
						return androidPhoneVideoURL;
				}
		}

		public string getLocalFileNameForVideoURL()
		{
				if (!hasVideoForCurrentDevice())
						return null;
				return InterstitalListing.getFileNameAndDirectoriesFromURL(getVideoURLForCurrentDevice());
		}

		public string getAbsoluteLocalPathForVideoURL()
		{
				return ResourceManager.Instance.getFileLocationForDownloadedFileByName(this.getLocalFileNameForVideoURL());
		}
		
		public bool hasPictureForCurrentDevice()
		{
				return (!string.IsNullOrEmpty(getPictureURLForCurrentDevice()));
		}

		public string getPictureURLForCurrentDevice()
		{
				if (Bootloader.Instance.IsTablet()) {
						return padImageURL;
				} else {
						return phoneImageURL;
				}
		}

		public string getLocalFileNameForPictureURL()
		{
				if (!hasPictureForCurrentDevice())
						return null;
				return InterstitalListing.getFileNameAndDirectoriesFromURL(this.getPictureURLForCurrentDevice());
		}

		/// <summary>
		/// Returns null when there is no image URL or the file has not been downloaded yet. The 4x4
		/// size is a placeholder that LoadImage replaces with the image's own size, and a path
		/// ending in png gets a format with alpha.
		/// </summary>
		public Texture2D getOurLoadedTextureForThisDevice()
		{
				if (!hasPictureForCurrentDevice())
						return null;
				string fullPath = ResourceManager.Instance.getFileLocationForDownloadedFileByName(getLocalFileNameForPictureURL());
				if (!File.Exists(fullPath))
						return null;
				Texture2D result = null;
				if (fullPath.EndsWith("png")) {
						result = new Texture2D(4, 4, TextureFormat.ARGB32, false);
				} else {
						result = new Texture2D(4, 4, TextureFormat.RGB24, false);
				}
				result.LoadImage(File.ReadAllBytes(fullPath));
				return result;
		}

		public bool hasOnTapURL()
		{
				return (!string.IsNullOrEmpty(getOnTapURL()));
		}

		public string getOnTapURL()
		{
				Debug.Log("Returning from getOnTapURL: "+androidOnTapURL);
				return androidOnTapURL;
		}

		/// <summary>
		/// A listing with no start date is never more recent, one with a start date beats one
		/// without, and equal dates return false.
		/// </summary>
		public bool isMoreRecentThan(InterstitalListing other)
		{
				DateTime? ourStartDate = InterstitalListing.convertStringToDateTime(this.startDate,false);
				DateTime? otherStartDate = InterstitalListing.convertStringToDateTime(other.startDate,false);
				Debug.Log("ourStartDate = " + ourStartDate + ", otherStartDate = " + otherStartDate);
				if (ourStartDate == null)
						return false;
				if (ourStartDate != null && otherStartDate == null)
						return true;
				return( DateTime.Compare(ourStartDate.Value,otherStartDate.Value) > 0 );
		}

		/// <summary>
		/// Cases are checked in order: both lists match, country matches with no language list,
		/// language matches with no country list, then no lists at all. For example, country us,ca
		/// with no language and a player in us gives COUNTRY; a listing that restricts both and
		/// matches only the country falls through to UNUSABLE.
		/// </summary>
		public AdCategory getAdCategory()
		{
				if (!this.hasPictureForCurrentDevice() || !this.isCurrentOnDate())
						return AdCategory.UNUSABLE;
				bool doesMatchCountry = this.matchesCurrentCountry();
				bool doesMatchLanguage = this.matchesCurrentLanguage();
				bool restrictsCountry = !string.IsNullOrEmpty(this.country);
				bool restrictsLanguage = !string.IsNullOrEmpty(this.language);

				if (doesMatchCountry && doesMatchLanguage)
						return AdCategory.COUNTRY_AND_LANGUAGE;
				if (doesMatchCountry && !restrictsLanguage)
						return AdCategory.COUNTRY;
				if (doesMatchLanguage && !restrictsCountry)
						return AdCategory.LANGUAGE;
				if (this.isFallbackAd())
						return AdCategory.FALLBACK_AD;
				return AdCategory.UNUSABLE;
		}

		/// <summary>
		/// Includes getAdCategory, so logging a listing queries the device, country detection and
		/// language managers.
		/// </summary>
		public override string ToString()
		{
				return "InterstitalListing: country = " + this.country + ", language = " + this.language + ", startDate = " + this.startDate + ", endDate = " + this.endDate + ", iOSPhoneVideoURL = " + this.iOSPhoneVideoURL + ", iOSPadVideoURL = " + this.iOSPadVideoURL + ", androidPhoneVideoURL = " + this.androidPhoneVideoURL + ", androidPadVideoURL = " + this.androidPadVideoURL + ", phoneImageURL = " + this.phoneImageURL + ", padImageURL = " + this.padImageURL + ", iOSOnTapURL = " + this.iOSOnTapURL + ", androidOnTapURL = " + this.androidOnTapURL + ", adCategory = " + this.getAdCategory().ToString();
		}
}
