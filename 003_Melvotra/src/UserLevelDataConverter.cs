/*
 * Maps user level ids to display names in eight languages and to an entry of MailChimpHash. Every
 * list runs parallel to Ids: the position of a level id in Ids is the index into each name list
 * and into MailChimpHash. Adding a level therefore means adding an entry at the same position in
 * all of them. Lookups find that position with IndexOf and fall back when the id is unknown.
 */
using System.Collections.Generic;
using UnityEngine;

public static class UserLevelDataConverter
{
  [System.Obsolete("Use cast to int from UserLevel enum instead")]
  public static List<int> Ids = new List<int>() { 0, 1, 2, 3,
                                                  -1,
                                                  -2 };

  [System.Obsolete("Use VOCABULARY translation instead")]
  public static List<string> EnglishNames =
    new List<string>() { "Beginner",
                         "Intermediate",
                         "Advanced",
                         "Virtuoso",
                         "I am a teacher",
                         "Choose your level" };

  [System.Obsolete("Use VOCABULARY translation instead")]
  public static List<string> FrenchNames =
    new List<string>() { "Débutant",
                         "Intermédiaire",
                         "Avancé",
                         "Virtuose",
                         "Je suis professeur",
                         "Sélectionnez votre niveau" };

  [System.Obsolete("Use VOCABULARY translation instead")]
  public static List<string> GermanNames =
     new List<string>() { "Anfänger",
                           "Fortgeschrittener Anfänger",
                           "Fortgeschrittener",
                           "Virtuose",
                           "Ich bin Lehrer",
                           "Wählen Sie Ihr Niveau" };

  [System.Obsolete("Use VOCABULARY translation instead")]
  public static List<string> JapaneseNames = 
    new List<string>() { "初級", 
                         "中級", 
                         "上級", 
                         "ヴィルトゥオーゾ", 
                         "教師用", 
                         "貴方のレベルを選択する" };

  [System.Obsolete("Use VOCABULARY translation instead")]
  public static List<string> ChineseNames =
    new List<string>() { "入门",
                         "中级",
                         "高级",
                         "专业",
                         "我是老师",
                         "选择你的水平"};

  [System.Obsolete("Use VOCABULARY translation instead")]
  public static List<string> SpanishNames =
    new List<string>() {"Principiante",
                        "Intermedio ",
                        "Avanzado",
                        "Virtuoso",
                        "Soy profesor",
                        "Selecciona\u00A0 tu nivel"};

  [System.Obsolete("Use VOCABULARY translation instead")]
  public static List<string> PortugueseNames =
    new List<string>() {"Iniciante",
                        "Intermediário ",
                        "Avançado",
                        "Virtuoso",
                        "Sou um professor",
                        "Selecione seu nível"};

  [System.Obsolete("Use VOCABULARY translation instead")]
  public static List<string> ItalianNames =
    new List<string>() {"Principiante",
                        "Intermedio",
                        "Avanzato",
                        "Virtuoso",
                        "Sono un insegnante",
                        "Seleziona il tuo livello"};

  /// <summary>
  /// Indexed by position in Ids like the name lists; its last entry is also the fallback for ids
  /// not in Ids.
  /// </summary>
  public static List<string> MailChimpHash =
    new List<string>() { "6dcd2a95e5",
                         "c77b753336",
                         "1772b306db",
                         "4b499d59bb",
                         "b736071b7e",
                         "d74e8254c9" };

  /// <summary>
  /// Returns the shared static list itself, so a caller that edits it changes the names for every
  /// later lookup. A language without a case logs an error and falls back to English.
  /// </summary>
  [System.Obsolete]
  public static List<string> GetUserLevelNames(LANGUAGE_CODE language)
  {
    switch (language)
    {
      case LANGUAGE_CODE.Fr:
        return FrenchNames;
      case LANGUAGE_CODE.En:
        return EnglishNames;
      case LANGUAGE_CODE.De:
        return GermanNames;
      case LANGUAGE_CODE.Ja:
        return JapaneseNames;
      case LANGUAGE_CODE.Zh:
        return ChineseNames;
      case LANGUAGE_CODE.Es:
        return SpanishNames;
      case LANGUAGE_CODE.Pt:
        return PortugueseNames;
      case LANGUAGE_CODE.It:
        return ItalianNames;
      default:
        {
          Debug.LogError("NO SUCH LANGUAGE");
          return EnglishNames;
        }
    }
  }

  [System.Obsolete]
  public static string GetUserLevelName(int userLevelId)
  {
    // Uses the language that VOCABULARY reports as current.
    return GetUserLevelName(userLevelId, VOCABULARY.GetCurrentLangCode());
  }

  [System.Obsolete]
  public static string GetUserLevelName(int userLevelId, LANGUAGE_CODE language)
  {
    // An id missing from Ids gives "unknown" in any language. A language without its own case
    // falls back to English without logging, unlike GetUserLevelNames.
    if (Ids.Contains(userLevelId))
    {
      int index = Ids.IndexOf(userLevelId);
      switch (language)
      {
        case LANGUAGE_CODE.En:
          return EnglishNames[index];
        case LANGUAGE_CODE.Fr:
          return FrenchNames[index];
        case LANGUAGE_CODE.De:
          return GermanNames[index];
        case LANGUAGE_CODE.Ja:
          return JapaneseNames[index];
        case LANGUAGE_CODE.Zh:
          return ChineseNames[index];
        case LANGUAGE_CODE.Es:
          return SpanishNames[index];
        case LANGUAGE_CODE.Pt:
          return PortugueseNames[index];
        case LANGUAGE_CODE.It:
          return ItalianNames[index];
        default:
          return EnglishNames[index];
      }
    }
    return "unknown";
  }

  public static string GetMailchimpHash(int levelId)
  {
    // Unknown ids get the last hash, the same one level -2 gets; for example, levelId 7 reads
    // index 5, while -1 reads index 4.
    if (!Ids.Contains(levelId))
    {
      return MailChimpHash[MailChimpHash.Count - 1];
    }
    return MailChimpHash[Ids.IndexOf(levelId)];
  }

}
