using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class LORRARIALocalizationManager : ScriptableObject {
	public delegate void ChangeLanguageEventHandler(LORRARIALocalizationLanguage newLocalizationLanguage);
	
	private static volatile LORRARIALocalizationManager _Instance = null;
	
	public LORRARIALocalizationLanguage DefaultLanguage;
	public LORRARIALocalizationLanguage CurrentLanguage;
	private LORRARIALocalizationLanguage[] _SupportedLanguages;
	private bool _IsDestroyed;
	
	/// <summary>
	/// First looks for an existing manager, and only creates one if none is found. A new one is
	/// kept across scene loads and reads its XML at once, so the first access loads the resources.
	/// </summary>
	public static LORRARIALocalizationManager Instance {
		get {
			if(!HasInstance)
				_Instance = FindObjectOfType(typeof(LORRARIALocalizationManager)) as LORRARIALocalizationManager;
				
			
			if (!HasInstance) {
				Debug.Log("LORRARIALocalizationManager Instaciating");
				_Instance = CreateInstance<LORRARIALocalizationManager>();
				DontDestroyOnLoad(_Instance);
				_Instance.OnCreate();
				
			}
			return _Instance;
		}
		
		private set {
			_Instance = value;
		}
	}
	
	public event ChangeLanguageEventHandler OnChangeLanguageHandler;
	
	public static bool HasInstance {
		get {
			// ReferenceEquals skips UnityEngine.Object's == override, so only the C# reference
			// counts; Dealloc clears it.
			return !ReferenceEquals (_Instance, null);
		}
	}
	
	public LORRARIALocalizationLanguage[] SupportedLanguages {
		get { return _SupportedLanguages; }
		private set { _SupportedLanguages = value; }	
	}
	
	public bool IsDestroyed {
		get { return _IsDestroyed; }
		private set { _IsDestroyed = value; }	
	}
	
	private void OnCreate() {
		DefineApplicationsLanguage();
		LoadApplicationsLocalization();
	}

	/**
	 * Inits languagemanager attributes
	 * 
	 * */
	private void DefineApplicationsLanguage() {
		string systemLanguage = Application.systemLanguage.ToString();
		//Get supported languages and then find current and default languages
		SupportedLanguages = GetSupportedLanguages();
		// If several languages have default="true", the last one wins.
		foreach(LORRARIALocalizationLanguage language in SupportedLanguages) {
			if(language.IsDefaultLanguage) 
				DefaultLanguage = language;
			if(language.LanguageName.Equals(systemLanguage))
				CurrentLanguage = language;
		}
		// Falls back to the default language. If there is none, CurrentLanguage stays null and
		// every lookup returns null.
		if(ReferenceEquals(CurrentLanguage, null))
			CurrentLanguage = DefaultLanguage;
	}
	
	/**
	 * Loads translations for defalut language and current language
	 * */
	private void LoadApplicationsLocalization() {
		if(!ReferenceEquals(CurrentLanguage, null)) {
			CurrentLanguage.LanguageDictionary = GetLocalization(CurrentLanguage.LanguageISO);
		}
		// The default dictionary is loaded only when it differs from the current one.
		// GetTranslationForKey reads only CurrentLanguage.
		if(CurrentLanguage != DefaultLanguage && !ReferenceEquals(DefaultLanguage, null)) {
			DefaultLanguage.LanguageDictionary = GetLocalization(DefaultLanguage.LanguageISO);
		}
	}
	
	/**
	 * Loads related tranlaion entries from Localization/<languageISO>.
	 * Translations are stored in an string-string dictionary.
	 * 
	 * */
	private Dictionary<string, string> GetLocalization(string languageISO) {
		// The file is named after the neutral ISO, e.g. Resources/Localization/XX.xml.
		XmlDocument localizationXml = LoadXMLDocument("Localization/"+languageISO); //Get localization xml document
		XmlNodeList resources = localizationXml.GetElementsByTagName("translation"); //Get translations, they are in translation-tags
		Dictionary<string, string> localizationDictionary = new Dictionary<string, string>();
			
		//For each translation extract translation key and value and save them to string dictionary
		foreach(XmlElement resource in resources) {
			// Each translation element needs a key and a value child, or [0] is null and this
			// throws.
			string translationKey = resource.GetElementsByTagName("key")[0].InnerText;
			string translation = resource.GetElementsByTagName("value")[0].InnerText;
			// Add throws on a repeated key, so one duplicate in the XML stops the whole load.
			localizationDictionary.Add(translationKey, translation);
		}
		
		return localizationDictionary;
	}
	
	/**
	 * Loads supported languages and related properties
	 * 
	 * Returns array of supported languages.
	 * Element format
	 * <language default="true"><name>..</name><n-iso>XX</n-iso><s-iso>XX-XX</s-iso></language>
	 * 
	 * */
	private LORRARIALocalizationLanguage[] GetSupportedLanguages() {
		XmlDocument localizationXml = LoadXMLDocument("Localization/Languages");//Get localization xml
		XmlNodeList languages = localizationXml.GetElementsByTagName("language"); //Get supported languages
		LORRARIALocalizationLanguage[] supportedLanguages = new LORRARIALocalizationLanguage[languages.Count];
		//For each language element extract language properties
		for(int i = 0; i < languages.Count; i++) {
			XmlElement languageElement = languages[i] as XmlElement;
			string name = languageElement.GetElementsByTagName("name")[0].InnerText;
			string neutralISO = languageElement.GetElementsByTagName("n-iso")[0].InnerText;
			string specifiedISO = languageElement.GetElementsByTagName("s-iso")[0].InnerText;
			supportedLanguages[i] = CreateInstance<LORRARIALocalizationLanguage>();
			// Only an exact "true" marks the default; a missing attribute means false.
			supportedLanguages[i].InitLanguage(name, neutralISO, specifiedISO, languageElement.Attributes.GetNamedItem("default") != null ? languageElement.Attributes.GetNamedItem("default").Value.Equals("true") : false);
		}
		
		return supportedLanguages;
	}
	
	/**
	 * Loads xml document from given path in Resources-folder
	 * 
	 * resoursesPath is path in Resources-folder. Example Resources/Localization/en.xml, parameter value Localization/en
	 * 
	 * Returns XmlDocument for file in given path.
	 * 
	 * */
	private XmlDocument LoadXMLDocument(string resourcesPath) {
		TextAsset textAsset = Resources.Load(resourcesPath, typeof(TextAsset)) as TextAsset; //Open xlm as Text Asset
		
		//Create new XMLDocument and load xml from Text Asset
		XmlDocument xmlDocument = new XmlDocument();
		// With no resolver, external DTDs and entities are not fetched while parsing.
		xmlDocument.XmlResolver = null;
		// Resources.Load gives null for a missing file, which makes this line throw.
		xmlDocument.LoadXml(textAsset.text);
		
		return xmlDocument;
	}
	
	public string GetTranslationForKey(string key) {
		if(!ReferenceEquals(CurrentLanguage, null) && !ReferenceEquals(CurrentLanguage.LanguageDictionary, null)) {
			if(CurrentLanguage.LanguageDictionary.ContainsKey(key)) {
				return CurrentLanguage.LanguageDictionary[key];
			}
			else {
				// A missing key is logged and then returns null.
				Debug.LogError("LORRARIALocalization: Translation not found for key " + key);
			}
		}
		return null;
	}
	
	public void RegisterLanguageChangeEventHandler(ChangeLanguageEventHandler listener) {
		OnChangeLanguageHandler += listener;
	}
	
	public void RemoveLanguageChangeEventHandler(ChangeLanguageEventHandler listener) {
		if(!ReferenceEquals(OnChangeLanguageHandler, null)) {
			OnChangeLanguageHandler -= listener;
		}
	}
	
	public void Dealloc() {
		if(!IsDestroyed) {
			// The flag makes a second call do nothing. Once _Instance is cleared, the next
			// Instance access finds or creates a manager again.
			IsDestroyed = true;
			OnChangeLanguageHandler = null;
			_Instance = null;
		}
	}
	
	void OnDestroy() {
		Dealloc();
	}
}
