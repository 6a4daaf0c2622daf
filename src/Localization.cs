/*
 * Loads per-language word lists and looks up text by key, falling back to the default language
 * when a word is missing or blank. Localization picks a language from the saved "Lang" preference
 * or from the system language, moves on to the next enabled language if needed, and then
 * initializes that language and the default language. Localize is the static entry point and can
 * find and set up the component on its own. The other static calls read Instance, so Awaken or
 * Localize must run before them.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Language
{
	
	

	public enum eLanguage{English,French,Italian,German,Spanish,Portugal,Russian,Korean,Chinese,Japanese,Hungarian,Klingon,MAX};
	public eLanguage language;
	
	
	public bool Enabled;
	public bool PreloadTextures;
	
	[System.Serializable]
	public class Word{
		public string key;
		public string val;
		public bool isPic;
		public string fontName;
		
		public Word(string key,string val,bool isPic,string fontName){
			this.key = key;
			this.val = val;
			this.isPic = isPic;
			this.fontName = fontName;
		}
		
		public Word(string key,string val,bool isPic){
			this.key = key;
			this.val = val;
			this.isPic = isPic;
			this.fontName = "default";
		}
	}
	
	public List<Word> dictionary = new List<Word>();
	
	Dictionary<string,Texture2D> textures = new Dictionary<string, Texture2D>();
	
	Dictionary<string,Word> dict_fast  = new Dictionary<string, Word>();
	
	
	
	/// <summary>
	/// Duplicate keys keep the first entry. Calling Init again loads the pictures anew.
	/// </summary>
	public void Init(){
		foreach(Word w in this.dictionary){
			if(!dict_fast.ContainsKey(w.key))dict_fast.Add(w.key,w);
		}
		if(PreloadTextures){
			foreach(Word w in this.dictionary){
				if(w.isPic){
					// The path is the enum name, a slash and the word's value, for example
					// "French/" followed by val; a missing resource stores null.
					Texture2D t = (Texture2D)Resources.Load(language.ToString() + "/" + w.val,typeof(Texture2D));
					textures[w.key] = t;
				}
			}
		}
	}
	
	
	
	public string GetWord(string key){
		if(key != null && dict_fast.ContainsKey(key)){
			// A blank value defers to the default language, and that call stops there because its
			// id equals defaultLanguageId.
			if(dict_fast[key].val.Trim() == string.Empty && language != Localization.Instance.defaultLanguageId){
				return Localization.Instance.defaultLanguage.GetWord(key);
			}
			// Turns literal backslash-n sequences from the data into real line breaks.
			return string.Empty + dict_fast[key].val.Replace("\\n","\n");
		} else {
			if(language != Localization.Instance.defaultLanguageId){
				return Localization.Instance.defaultLanguage.GetWord(key);
			} else {
				return string.Empty;
			}
		}
	}
	
	/// <summary>
	/// Throws KeyNotFoundException unless Init loaded this key with PreloadTextures on.
	/// </summary>
	public Texture2D GetPic(string key){
		return textures[key];
	}
	
	
}


public class Localization:MonoBehaviour
{

	public string layerName;
	public Language.eLanguage defaultLanguageId = Language.eLanguage.English;
	[System.NonSerialized]
	public Language defaultLanguage;	
	
	private Language.eLanguage currentLanguageId;
	
	public List<Language> languages = new List<Language>();
	
	private Language currentLanguage;
	
	public static Localization Instance = null;
	
	/// <summary>
	/// This is not a Unity message name, so it runs only when called explicitly.
	/// </summary>
	public void Awaken() {
		
		Instance = this;		
		SetAutomatic();
	}
	
	
	void  SetAutomatic()
	{
		

		// -1 means no choice has been saved yet; the system language then picks one, with English
		// for anything unmapped.
		int l = PlayerPrefs.GetInt("Lang",-1);
		
		if(l == -1)
		{
			switch(Application.systemLanguage)
			{
			case SystemLanguage.French:l = (int)Language.eLanguage.French;break;
			case SystemLanguage.Italian:l = (int)Language.eLanguage.Italian;break;
			case SystemLanguage.German:l = (int)Language.eLanguage.German;break;
			case SystemLanguage.Spanish:l = (int)Language.eLanguage.Spanish;break;
			case SystemLanguage.Portuguese:l = (int)Language.eLanguage.Portugal;break;
			case SystemLanguage.Russian:l = (int)Language.eLanguage.Russian;break;
			case SystemLanguage.Korean:l = (int)Language.eLanguage.Korean;break;
			case SystemLanguage.Chinese:l = (int)Language.eLanguage.Chinese;break;
			case SystemLanguage.Japanese:l = (int)Language.eLanguage.Japanese;break;
			case SystemLanguage.Hungarian:l = (int)Language.eLanguage.Hungarian;break;
			default:l = (int)Language.eLanguage.English;break;
			}
		}

		if(!GetLanguage((Language.eLanguage)l).Enabled){
			// Starting at -1 makes ChangeNextLanguage's first step land on English (0).
			// ChangeNextLanguage already calls SetLanguage, and the SetLanguage call below repeats
			// it.
			currentLanguageId = (Language.eLanguage)(-1);
			ChangeNextLanguage();
			l = (int)currentLanguageId;
		}

		PlayerPrefs.SetInt("Lang",l);
		
		SetLanguage((Language.eLanguage)l);
		
		
		// GetWord's fallbacks read defaultLanguage, so lookups are complete only after
		// SetAutomatic returns.
		defaultLanguage = GetLanguage(this.defaultLanguageId);
		defaultLanguage.Init();
	}
	
	
	public Language.eLanguage CurrentLanguageId{
		get{
			return currentLanguageId;
		}
		
		// Sets only the id; the loaded language and the saved "Lang" value stay unchanged until
		// SetLanguage runs.
		set{
			currentLanguageId = value;
		}
	} 
	
	
	public void SetLanguage(Language.eLanguage language){

		currentLanguageId = language;
		currentLanguage = GetLanguage(currentLanguageId);
		currentLanguage.Init();
		
		PlayerPrefs.SetInt("Lang",(int)currentLanguageId);
	}
	
	/// <summary>
	/// Returns null for an id absent from languages, so any caller reading Enabled needs every id
	/// it tries to be in the list.
	/// </summary>
	Language GetLanguage(Language.eLanguage langId){
		foreach(Language l in languages){
			if(l.language == langId){
				return l;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Needs at least one enabled language in the list. From Hungarian, the next id tried is
	/// Klingon, and after that MAX wraps to English.
	/// </summary>
	public void ChangeNextLanguage() {
		while(true)
		{
			currentLanguageId = (Language.eLanguage)((int)currentLanguageId + 1);
			if(currentLanguageId == Language.eLanguage.MAX)
			{	
				currentLanguageId = Language.eLanguage.English;
			}
			
			if(GetLanguage(currentLanguageId).Enabled)
				break;
			
		}
		
		ResetFont();
		SetLanguage(currentLanguageId);
	}
	
	
	/// <summary>
	/// Returns true for every language member and false only for MAX or out-of-range values; it
	/// does not check Enabled.
	/// </summary>
	bool IsEnabledLanguage(Language.eLanguage langId){
		switch(langId){
		case Language.eLanguage.English:return true;	
		case Language.eLanguage.French:return true;
		case Language.eLanguage.Italian:return true;
		case Language.eLanguage.German:return true;
		case Language.eLanguage.Spanish:return true;
		case Language.eLanguage.Portugal:return true;
		case Language.eLanguage.Russian:return true;	
		case Language.eLanguage.Korean:return true;	
		case Language.eLanguage.Japanese:return true;
		case Language.eLanguage.Chinese:return true;
		case Language.eLanguage.Hungarian:return true;			
		case Language.eLanguage.Klingon:return true;		
		}
		return false;
	}
	
	public  bool IsLocalizableLanguage()
	{
		return true;
	}
	
	/// <summary>
	/// If Instance is unset, this finds a Localization in the scene and runs SetAutomatic on it, or
	/// returns "N/A" when there is none.
	/// </summary>
	public static string Localize(string key){

		if(Instance == null) {
			Instance = FindObjectOfType( typeof(Localization) ) as Localization;
			if (Instance != null) {
				Instance.SetAutomatic();
			} else {
				return "N/A";
			}
		}
		string cur = string.Empty;
		return cur + string.Empty + Instance.currentLanguage.GetWord(key);
	}
	
	static Font general_font;
	static Material general_material;
	
	/// <summary>
	/// Clears the cached font and material so the next GetFont or GetMaterial call loads them
	/// again.
	/// </summary>
	public static void ResetFont(){
		general_font = null;
		general_material = null;
			
	}
	
	public static Font GetFont(){
		Language.eLanguage l = Instance.currentLanguageId;
		if(general_font == null){
			
			general_font = Resources.Load<Font >("SANSITAONE");

		}

		return general_font;
	}
	
	
	
	public static Material GetMaterial(){
		Language.eLanguage l = Instance.currentLanguageId;
		if(general_material == null){
			
			if(general_material == null){
				general_material = Resources.Load<Material>("SANSITAONE");
			}
			
		}
		
		return general_material;
	}
	
	
}
