/*
 * Holds one language's metadata and its key-to-translation map as a ScriptableObject. InitLanguage
 * must run first to set the name, neutral ISO code, default flag and both CultureInfo objects.
 * Entries are then added one key at a time, and the map is created on the first add.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class LORRARIALocalizationLanguage : ScriptableObject {
	private string _LanguageName;
	private string _LanguageISO;
	/// <summary>
	/// Public so the manager can assign a whole loaded map at once; it stays null until a map is
	/// assigned or the first entry is added.
	/// </summary>
	public Dictionary<string, string> LanguageDictionary;
	private CultureInfo _NeutralCulture;
	private CultureInfo _SpecificCulture;
	private bool _IsDefaultLanguage;
	
	public string LanguageName {
		get { return _LanguageName; }
		private set { _LanguageName = value; }	
	}
	
	public string LanguageISO {
		get { return _LanguageISO; }
		private set { _LanguageISO = value; }	
	}
	
	public CultureInfo NeutralCulture {
		get { return _NeutralCulture; }
		private set { _NeutralCulture = value; }	
	}
	
	public CultureInfo SpecificCulture {
		get { return _SpecificCulture; }
		private set { _SpecificCulture = value; }	
	}
	
	public bool IsDefaultLanguage {
		get { return _IsDefaultLanguage; }
		private set { _IsDefaultLanguage = value; }	
	}
	
	public void InitLanguage(string name, string neutralISO, string specificISO, bool isDefaultLanguage) {
		Debug.Log("LORRARIALocalizationLanguage constructor");
		LanguageName = name; 
		LanguageISO = neutralISO; 
		IsDefaultLanguage = isDefaultLanguage;
		// The specific culture comes from its own code, while LanguageISO and NeutralCulture both
		// use the neutral code; an unrecognised code makes either culture call throw.
		SpecificCulture = CultureInfo.CreateSpecificCulture(specificISO);
		NeutralCulture = new CultureInfo(neutralISO);
	}
	
	public bool AddEntryToDictionary(string key, string value) {
		if (ReferenceEquals (LanguageDictionary, null)) {
			LanguageDictionary = new Dictionary<string, string>();
		}
		// A duplicate key is rejected and the first value kept; the return value tells the caller
		// whether the entry was stored.
		if(LanguageDictionary.ContainsKey(key)) {
			return false;
		}
		else {
			LanguageDictionary.Add(key, value);
			return true;
		}
	}
}
