/*
 * Holds one term's text in nine languages and picks the one for a language code, either the
 * current one read from VOCABULARY or a given one. Every constructor funnels into the
 * nine-argument one, which backfills empty Spanish, Portuguese, Italian and Korean with English
 * and records terms whose Chinese equals English. Reads fall back to English for Chinese and the
 * later languages when they are empty, while GetRaw returns fields as stored.
 */
using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;

#region Secondary
[Serializable]
public class VocabularyTerm {
	/// <summary>
	/// Shared across all instances: the nine-argument constructor appends one English line per term
	/// whose Chinese text equals its English text, and nothing here clears it.
	/// </summary>
	public static string Untranslated = "";
	/// <summary>
	/// A single shared instance with every field "", built by the parameterless constructor, so it
	/// adds nothing to Untranslated.
	/// </summary>
	public static VocabularyTerm Empty = new VocabularyTerm();

	[XmlElementAttribute("English")] public string English;
	[XmlElementAttribute("French")] public string French;
	[XmlElementAttribute("German")] public string German;
	[XmlElementAttribute("Japanese")] public string Japanese;
	[XmlElementAttribute("Chinese")] public string Chinese;
	[XmlElementAttribute("Spanish")] public string Spanish;
	[XmlElementAttribute("Portuguese")] public string Portuguese;
	[XmlElementAttribute("Italian")] public string Italian;
	[XmlElementAttribute("Korean")] public string Korean;

	/// <summary>
	/// A shallow copy made without running a constructor, so unlike the copy constructor it never
	/// appends to Untranslated.
	/// </summary>
	public VocabularyTerm GetCopy() {
		return (VocabularyTerm)this.MemberwiseClone();
	}

    #region Init
    public VocabularyTerm()
	{
		English = "";
		French = "";
		German = "";
		Japanese = "";
		Chinese = "";
		Spanish = "";
		Portuguese = "";
		Italian = "";
		Korean = "";
	}

	/// <summary>
	/// True when any one of the nine fields equals text exactly; the case-insensitive branch
	/// lowercases text and each field before comparing.
	/// </summary>
	public bool Contains(string text, bool isCaseSensitive = true) {
		if(isCaseSensitive) {
			return (English == text ||
				French == text ||
				German == text ||
				Japanese == text ||
				Chinese == text ||
				Spanish == text ||
				Portuguese == text ||
				Italian == text ||
				Korean == text);
		} else {
			// text must be non-null here, since it is lowercased before any comparison.
			text = text.ToLower();
			return (English.ToLower() == text ||
				French.ToLower() == text ||
				German.ToLower() == text ||
				Japanese.ToLower() == text ||
				Chinese.ToLower() == text ||
				Spanish.ToLower() == text ||
				Portuguese.ToLower() == text ||
				Italian.ToLower() == text ||
				Korean.ToLower() == text);
		}
	}

	public VocabularyTerm(string englishName) {
		English = englishName;
		French = englishName;
		German = englishName;
		Japanese = englishName;
		Chinese = englishName;
		Spanish = englishName;
		Portuguese = englishName;
		Italian = englishName;
		Korean = englishName;
	}
	
	/// <summary>
	/// Only English is checked, so a term with French text but empty English counts as empty.
	/// </summary>
	public bool IsEmpty
	{
		get
		{
			return string.IsNullOrEmpty(English) == true;
		}
	}

    /// <summary>
    /// English also fills Chinese, so Chinese always equals English and the term is always appended
    /// to Untranslated.
    /// </summary>
    public VocabularyTerm(string englishName, string frenchName)
	: this(englishName, frenchName, englishName, englishName, englishName, englishName, englishName, englishName, englishName)
	{

	}

	/// <summary>
	/// Copies English into Chinese and the later languages.
	/// </summary>
	public VocabularyTerm(string englishName, string frenchName, string germanName, string japaneseName)
	: this(englishName, frenchName, germanName, japaneseName, englishName, englishName, englishName, englishName, englishName)
	{

	}

	/// <summary>
	/// Italian and Korean arrive as "" and are then backfilled with English by the nine-argument
	/// constructor.
	/// </summary>
	public VocabularyTerm(string englishName, string frenchName, string germanName, string japaneseName, string chineseName, string spanishName, string portugueseName)
	: this(englishName, frenchName, germanName, japaneseName, chineseName, spanishName, portugueseName, "", "")
	{

	}

	/// <summary>
	/// Needs at least two entries; isEnFirst false swaps which of the first two is English. Missing
	/// slots take English: with ["Cat","Chat","Katze"] and isEnFirst true, Japanese through Korean
	/// become "Cat", so the term is logged as untranslated.
	/// </summary>
	public VocabularyTerm(List<JSONObject> list, bool isEnFirst = true)
	: this(isEnFirst ? list[0].str : list[1].str, 
		  isEnFirst ? list[1].str : list[0].str, 
		   list.Count > 2 ? list[2].str : isEnFirst ? list[0].str : list[1].str, 
		   list.Count > 3 ? list[3].str : isEnFirst ? list[0].str : list[1].str, 
		   list.Count > 4 ? list[4].str : isEnFirst ? list[0].str : list[1].str, 
		   list.Count > 5 ? list[5].str : isEnFirst ? list[0].str : list[1].str, 
		   list.Count > 6 ? list[6].str : isEnFirst ? list[0].str : list[1].str,
		   list.Count > 7 ? list[7].str : isEnFirst ? list[0].str : list[1].str,
		   list.Count > 8 ? list[8].str : isEnFirst ? list[0].str : list[1].str		   )
	{

	}

    public VocabularyTerm(string englishName, string frenchName, string germanName, string japaneseName, string chineseName, string spanishName, string portugueseName, string italainName = "", string koreanName = "")
	{
		English = englishName;
		French = frenchName;
		German = germanName;
		Japanese = japaneseName;
		Chinese = chineseName;
		Spanish = spanishName;
		Portuguese = portugueseName;
		Italian = italainName;
		Korean = koreanName;

		// Runs before any backfill, so a null or empty Chinese is not logged unless English is the
		// same.
		if(chineseName == englishName)	{
			Untranslated += englishName + "\n";
			Chinese = englishName;
		}

		// Only these four languages are backfilled; empty French, German or Japanese stay empty
		// and Get returns them as they are.
		if(string.IsNullOrEmpty(Spanish))	Spanish = englishName;
		if(string.IsNullOrEmpty(Portuguese))	Portuguese = englishName;
		if(string.IsNullOrEmpty(Italian))	Italian = englishName;
		if(string.IsNullOrEmpty(Korean))	Korean = englishName;
	}

	/// <summary>
	/// Goes through the nine-argument constructor, so copying a term whose Chinese equals English
	/// appends it to Untranslated again.
	/// </summary>
	public VocabularyTerm(VocabularyTerm a)
	:this(a.English, a.French, a.German, a.Japanese, a.Chinese, a.Spanish, a.Portuguese, a.Italian, a.Korean)
	{
		
	}
    #endregion

    #region GETSET
    public string Get()
	{
		return Get(VOCABULARY.GetCurrentLangCode());
	}

	/// <summary>
	/// English, French, German and Japanese are returned as stored; the other five fall back to
	/// English when null or empty; an unlisted code yields English.
	/// </summary>
	public string Get(LANGUAGE_CODE lang)
	{
		switch (lang)
		{
			case LANGUAGE_CODE.En:
				return English;
			case LANGUAGE_CODE.Fr:
				return French;
			case LANGUAGE_CODE.De:
				return German;
			case LANGUAGE_CODE.Ja:
				return Japanese;
			case LANGUAGE_CODE.Zh:
				return string.IsNullOrEmpty(Chinese) ? English : Chinese;
			case LANGUAGE_CODE.Es:
				return (string.IsNullOrEmpty(Spanish) ? English : Spanish);
			case LANGUAGE_CODE.Pt:
				return (string.IsNullOrEmpty(Portuguese) ? English : Portuguese);
			case LANGUAGE_CODE.It:
				return (string.IsNullOrEmpty(Italian) ? English : Italian);
			case LANGUAGE_CODE.Ko:
				return (string.IsNullOrEmpty(Korean) ? English : Korean);
			default:
				return English;
		}
	}

	/// <summary>
	/// Same mapping as Get but with no fallback, so an empty Chinese returns "" rather than
	/// English.
	/// </summary>
	public string GetRaw(LANGUAGE_CODE lang)
	{
		switch (lang)
		{
			case LANGUAGE_CODE.En:
				return English;
			case LANGUAGE_CODE.Fr:
				return French;
			case LANGUAGE_CODE.De:
				return German;
			case LANGUAGE_CODE.Ja:
				return Japanese;
			case LANGUAGE_CODE.Zh:
				return Chinese;
			case LANGUAGE_CODE.Es:
				return Spanish;
			case LANGUAGE_CODE.Pt:
				return Portuguese;
			case LANGUAGE_CODE.It:
				return Italian;
			case LANGUAGE_CODE.Ko:
				return Korean;
			default:
				return English;
		}
	}

	public void Set(string text) {
		Set(text, VOCABULARY.GetCurrentLangCode());
	}

	/// <summary>
	/// An unlisted code matches no case and leaves the term unchanged.
	/// </summary>
	public void Set(string text, LANGUAGE_CODE langCode) {
		switch (langCode) {
		case LANGUAGE_CODE.En:
			English = text;
			break;
		case LANGUAGE_CODE.Fr:
			French = text;
			break;
		case LANGUAGE_CODE.De:
			German = text;
			break;
		case LANGUAGE_CODE.Ja:
			Japanese = text;
			break;
		case LANGUAGE_CODE.Zh:
			Chinese = text;
			break;
		case LANGUAGE_CODE.Es:
			Spanish = text;
			break;
		case LANGUAGE_CODE.Pt:
			Portuguese = text;
			break;
		case LANGUAGE_CODE.It:
			Italian = text;
			break;
		case LANGUAGE_CODE.Ko:
			Korean = text;
			break;
		}

	}
    #endregion

    /// <summary>
    /// Prefixes every language with a; for "My " + {Cat, Chat} French becomes "My Chat", and the
    /// new term may be logged as untranslated.
    /// </summary>
    public static VocabularyTerm operator +(string a, VocabularyTerm b)
	{
		return new VocabularyTerm(a + b.English, a + b.French, a + b.German, a + b.Japanese, a + b.Chinese, a + b.Spanish, a + b.Portuguese, a + b.Italian, a + b.Korean);
	}

	/// <summary>
	/// Equal non-blank text in the current language, or equal English, makes two terms common; two
	/// blank terms match only through English.
	/// </summary>
	public bool IsCommon(VocabularyTerm b)
	{
		return (string.IsNullOrWhiteSpace(Get()) == false && Get() == b.Get()) || English == b.English;
	}

	public override string ToString()
	{
		return Get();
	}
}
#endregion
