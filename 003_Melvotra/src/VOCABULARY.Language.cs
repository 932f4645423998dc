/*
 * Holds the interface language and fills in the vocabulary terms. On the first call to either
 * getter, the language comes from the saved "Lang" preference, or from the system language if
 * nothing is saved, and is then written back through SetLanguageCode. Both SetLanguageCode
 * overloads end in the enum overload, which marks the state initialized, sets CurrentLanguage and
 * stores its web code, so later runs reuse the choice. The static constructor fills each unset
 * term field from the launcher's term of the same name.
 */
extern alias launcher;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;



public static partial class VOCABULARY {
	/// <summary>
	/// The terms are declared without texts: each takes the launcher's four languages where the
	/// launcher holds the same term, else its own name as its English text.
	/// </summary>
	static VOCABULARY() {
		foreach (FieldInfo field in typeof(VOCABULARY).GetFields(BindingFlags.Public | BindingFlags.Static)) {
			// Fields that already have a value from an initializer keep it, and only null term
			// fields are filled.
			if (field.FieldType != typeof(VocabularyTerm) || field.GetValue(null) != null)
				continue;
			// This is null when the launcher has no public field of that name or the field holds
			// another type, and then the term falls back to its own name.
			launcher::VocabularyTerm known = typeof(launcher::VOCABULARY).GetField(field.Name)?.GetValue(null) as launcher::VocabularyTerm;
			field.SetValue(null, known != null ? new VocabularyTerm(known.English, known.French, known.German, known.Japanese) : new VocabularyTerm(field.Name));
		}
	}

	/// <summary>A page of the product's site in each language: its address holds the language's web code, as the web sign-in's does.</summary>
	private static VocabularyTerm WebPage(string page) {
		// The codes run in the same order as the cases in GetCurrentWebLangCode, so for page
		// "help" the fifth address ends in "/zh/help".
		string[] urls = Array.ConvertAll(new[] { "en", "fr", "de", "ja", "zh", "es", "pt", "it", "ko" }, code => "https://musicapp.example/" + code + "/" + page);
		return new VocabularyTerm(urls[0], urls[1], urls[2], urls[3], urls[4], urls[5], urls[6], urls[7], urls[8]);
	}

	private static void GenerateDefaultData() 	{
    	// GetString returns an empty string when the key was never saved, so the system language
    	// decides only on a first run.
    	if(PlayerPrefs.GetString("Lang") == "") {
			// Korean has no case here, so a Korean system starts in English, and only a saved "ko"
			// selects Korean.
			switch (Application.systemLanguage) {
			case SystemLanguage.French:
				CurrentLanguage = LANGUAGE_CODE.Fr;
				break;
			case SystemLanguage.German:
				CurrentLanguage = LANGUAGE_CODE.De;
				break;
			case SystemLanguage.Japanese:
				CurrentLanguage = LANGUAGE_CODE.Ja;
				break;
			case SystemLanguage.Chinese:
				CurrentLanguage = LANGUAGE_CODE.Zh;
				break;
			case SystemLanguage.ChineseSimplified:
				CurrentLanguage = LANGUAGE_CODE.Zh;
				break;
			case SystemLanguage.ChineseTraditional:
				CurrentLanguage = LANGUAGE_CODE.Zh;
				break;
			case SystemLanguage.Spanish:
				CurrentLanguage = LANGUAGE_CODE.Es;
				break;
			case SystemLanguage.Portuguese:
				CurrentLanguage = LANGUAGE_CODE.Pt;
				break;
			case SystemLanguage.Italian:
				CurrentLanguage = LANGUAGE_CODE.It;
				break;
			default:
				CurrentLanguage = LANGUAGE_CODE.En;
				break;
			}
		} else {
			// An unrecognised saved code falls back to English.
			switch (PlayerPrefs.GetString("Lang")) {
			case "en":
				CurrentLanguage = LANGUAGE_CODE.En;
				break;
			case "fr":
				CurrentLanguage = LANGUAGE_CODE.Fr;
				break;
			case "de":
				CurrentLanguage = LANGUAGE_CODE.De;
				break;
			case "ja":
				CurrentLanguage = LANGUAGE_CODE.Ja;
				break;
			case "zh":
				CurrentLanguage = LANGUAGE_CODE.Zh;
				break;
			case "es":
				CurrentLanguage = LANGUAGE_CODE.Es;
				break;
			case "pt":
				CurrentLanguage = LANGUAGE_CODE.Pt;
				break;
			case "it":
				CurrentLanguage = LANGUAGE_CODE.It;
				break;
			case "ko":
				CurrentLanguage = LANGUAGE_CODE.Ko;
				break;
			default:
				CurrentLanguage = LANGUAGE_CODE.En;
				break;
			}
		}
		
		Initialized = true;
		// Saves the chosen code, so the next run takes the saved-preference branch.
		SetLanguageCode(CurrentLanguage);
	}

	#region Language
	public static LANGUAGE_CODE GetCurrentLangCode() {
		if(!Initialized)
			GenerateDefaultData();
		
		return CurrentLanguage;
	}

	public static string GetCurrentWebLangCode() {
		if(!Initialized)
			GenerateDefaultData();
		
		switch (CurrentLanguage) {
		case LANGUAGE_CODE.En:
			return "en";
		case LANGUAGE_CODE.Fr:
			return "fr";
		case LANGUAGE_CODE.De:
			return "de";
		case LANGUAGE_CODE.Ja:
			return "ja";
		case LANGUAGE_CODE.Zh:
			return "zh";
		case LANGUAGE_CODE.Es:
			return "es";
		case LANGUAGE_CODE.Pt:
			return "pt";
		case LANGUAGE_CODE.It:
			return "it";
		case LANGUAGE_CODE.Ko:
			return "ko";
		}

		// Reached only for an enum value that none of the cases lists.
		return "en";
	}

	/// <summary>
	/// Any other code, including "en" and null, selects English.
	/// </summary>
	public static void SetLanguageCode(string webLang) {
		switch (webLang) {
		case "fr":
			SetLanguageCode(LANGUAGE_CODE.Fr);
			break;
		case "de":
			SetLanguageCode(LANGUAGE_CODE.De);
			break;
		case "ja":
			SetLanguageCode(LANGUAGE_CODE.Ja);
			break;
		case "zh":
			SetLanguageCode(LANGUAGE_CODE.Zh);
			break;
		case "es":
			SetLanguageCode(LANGUAGE_CODE.Es);
			break;
		case "pt":
			SetLanguageCode(LANGUAGE_CODE.Pt);
			break;
		case "it":
			SetLanguageCode(LANGUAGE_CODE.It);
			break;
		case "ko":
			SetLanguageCode(LANGUAGE_CODE.Ko);
			break;
		default:
			SetLanguageCode(LANGUAGE_CODE.En);
			break;
		}
	}

	public static void SetLanguageCode(LANGUAGE_CODE lang) {
		// This is set first because otherwise GetCurrentWebLangCode below would run
		// GenerateDefaultData, which overwrites CurrentLanguage from the preference and calls back
		// into this method.
		Initialized = true;
		CurrentLanguage = lang;
		PlayerPrefs.SetString("Lang", GetCurrentWebLangCode());
		PlayerPrefs.Save();
	}
	#endregion
}
