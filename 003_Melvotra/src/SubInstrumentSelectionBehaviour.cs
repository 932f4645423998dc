/*
 * Drives a popup where the player picks a variant of one of five main instruments, and stores that
 * choice in PlayerPrefs. SetSubInstrument(int) takes a main instrument id and shows the two-,
 * three- or four-slot selector group that fits it through EnableInstruments. It then fills each
 * slot with a texture and a localized name from the matching arrays. OnSubInstrumentSelected turns
 * a 1-based local id into a real sub-instrument id, writes it and its English short name to
 * PlayerPrefs through the static SetSubInstrument, and then tells SelectInstrumentsMenu. The
 * static getters read back the same keys, so key names must stay in step between the writer and
 * both readers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Obsolete("Use SettingsManagerBehaviour or InstrumentDataConverter instead")]
public class SubInstrumentSelectionBehaviour : MonoBehaviour
{
  /// <summary>
  /// Filled by the static constructor with the same five ids that both SetSubInstrument overloads
  /// switch on.
  /// </summary>
  public static List<int> InstrumentIdsWithSubInstruments;

  public bool IsInShop;

  public SelectInstrumentsMenuBehaviour SelectInstrumentsMenu;

  /// <summary>
  /// Slot groups for instruments with two, three or four variants, of which EnableInstruments keeps
  /// just one active; slot i of the active group gets texture i and name i of the chosen
  /// instrument's arrays.
  /// </summary>
  public GameObject[] TwoInstrumentsSelectors,
                      ThreeInstrumentsSelectors,
                      FourInstrumentsSelectors;
  public RawImage AllInstrumentsSelectorRI;
  public Text AllInstrumentsSelectorText;
  /// <summary>
  /// Set by SetSubInstrument(int) and read later by OnSubInstrumentSelected, so the popup must be
  /// set up for an instrument before a slot is chosen.
  /// </summary>
  public int SelectedMainInstrumentId;

  /// <summary>
  /// Entries from 0 up to the slot count feed the slots, and the last entry of each array feeds the
  /// all-variants selector.
  /// </summary>
  public Texture2D[] SaxTextures,
                     RecorderTextures,
                     ClarinetTextures,
                     TrumpetTextures,
                     TromboneTextures;

  public RectTransform BottomContainer;
  public RectTransform MainContainer;

  /// <summary>
  /// Each name array follows slot order; GetRealSubInstrumentName reads its English text with the
  /// local id shifted down by one.
  /// </summary>
  public VocabularyTerm[] SaxNames =
                          { VOCABULARY.SaxSub1,
                            VOCABULARY.SaxSub2,
                            VOCABULARY.SaxSub3,
                            VOCABULARY.SaxSub4 };

  public VocabularyTerm[] RecorderNames =
                          { VOCABULARY.RecorderSub1,
                            VOCABULARY.RecorderSub2,
                            VOCABULARY.RecorderSub3 };

  public VocabularyTerm[] ClarinetNames =
                          { VOCABULARY.ClarinetSub1,
                            VOCABULARY.ClarinetSub2,
                            VOCABULARY.ClarinetSub3 };

  public VocabularyTerm[] TrumpetNames =
                          { VOCABULARY.TrumpetSub1,
                            VOCABULARY.TrumpetSub2};

  public VocabularyTerm[] TromboneNames =
                          { VOCABULARY.TromboneSub1,
                            VOCABULARY.TromboneSub2 };
  
  static SubInstrumentSelectionBehaviour()
  {
    InstrumentIdsWithSubInstruments = new List<int>
                                       {
                                         97,
                                         295,
                                         46,
                                         198,
                                         220
                                       };
  }

  private void Start()
  {
    // Runs once when the component starts; in the shop layout both containers move up 130 units,
    // added to whatever anchored offset they already have.
    if (IsInShop)
    {
      BottomContainer.anchoredPosition += Vector2.up * 130;
      MainContainer.anchoredPosition += Vector2.up * 130;
    }
  }
  public void CancelSelection()
  {
      BasicObjects.Instance.ScreenManager.CloseCurrentPopup();
  }

  /// <summary>
  /// An id missing from the switch leaves the previous layout in place but still overwrites
  /// SelectedMainInstrumentId.
  /// </summary>
  public void SetSubInstrument(int instrumentId)
  {
    SelectedMainInstrumentId = instrumentId;
    switch (SelectedMainInstrumentId)
    {
      case 97:
        InitForSaxophone();
        break;
      case 295:
        InitForRecorder();
        break;
      case 46:
        InitForClarinet();
        break;
      case 198:
        InitForTrumpet();
        break;
      case 220:
        InitForTrombone();
        break;
    }
  }

  /// <summary>
  /// Each InitFor method follows the same steps: pick the group size, then for each slot set the
  /// texture, resize the RawImage to the texture's native size, and set the localized label. The
  /// loop count must not exceed the slot, texture or name array lengths, or indexing throws.
  /// </summary>
  public void InitForSaxophone()
  {
    EnableInstruments(4);
    for (int i = 0; i < 4; i++)
    {
      FourInstrumentsSelectors[i].GetComponentInChildren<RawImage>().texture =
        SaxTextures[i];
      FourInstrumentsSelectors[i].GetComponentInChildren<RawImage>().
        SetNativeSize();
      FourInstrumentsSelectors[i].GetComponentInChildren<Text>().text =
        SaxNames[i].Get();
    }
    AllInstrumentsSelectorText.text = VOCABULARY.AllSax.Get();
    // Takes the last texture; for example, index 4 if SaxTextures holds five entries.
    AllInstrumentsSelectorRI.texture =
      SaxTextures[SaxTextures.Length - 1];
    AllInstrumentsSelectorRI.SetNativeSize();
  }

  public void InitForRecorder()
  {
    EnableInstruments(3);
    for (int i = 0; i < 3; i++)
    {
      ThreeInstrumentsSelectors[i].GetComponentInChildren<RawImage>().texture =
        RecorderTextures[i];
      ThreeInstrumentsSelectors[i].GetComponentInChildren<RawImage>().
        SetNativeSize();
      ThreeInstrumentsSelectors[i].GetComponentInChildren<Text>().text =
        RecorderNames[i].Get();
    }
    AllInstrumentsSelectorText.text = VOCABULARY.AllRecorder.Get();
    AllInstrumentsSelectorRI.texture =
      RecorderTextures[RecorderTextures.Length - 1];
    AllInstrumentsSelectorRI.SetNativeSize();
  }

  public void InitForClarinet()
  {
    EnableInstruments(3);
    for (int i = 0; i < 3; i++)
    {
      ThreeInstrumentsSelectors[i].GetComponentInChildren<RawImage>().texture =
        ClarinetTextures[i];
      ThreeInstrumentsSelectors[i].GetComponentInChildren<RawImage>().
        SetNativeSize();
      ThreeInstrumentsSelectors[i].GetComponentInChildren<Text>().text =
        ClarinetNames[i].Get();
    }
    AllInstrumentsSelectorText.text = VOCABULARY.AllClarinet.Get();
    AllInstrumentsSelectorRI.texture =
      ClarinetTextures[ClarinetTextures.Length - 1];
    AllInstrumentsSelectorRI.SetNativeSize();
  }

  public void InitForTrumpet()
  {
    EnableInstruments(2);
    for (int i = 0; i < 2; i++)
    {
      TwoInstrumentsSelectors[i].GetComponentInChildren<RawImage>().texture =
        TrumpetTextures[i];
      TwoInstrumentsSelectors[i].GetComponentInChildren<RawImage>().
        SetNativeSize();
      TwoInstrumentsSelectors[i].GetComponentInChildren<Text>().text =
        TrumpetNames[i].Get();
    }
    AllInstrumentsSelectorText.text = VOCABULARY.AllTrumpet.Get();
    AllInstrumentsSelectorRI.texture =
      TrumpetTextures[TrumpetTextures.Length - 1];
    AllInstrumentsSelectorRI.SetNativeSize();
  }

  public void InitForTrombone()
  {
    EnableInstruments(2);
    for (int i = 0; i < 2; i++)
    {
      TwoInstrumentsSelectors[i].GetComponentInChildren<RawImage>().texture =
        TromboneTextures[i];
      TwoInstrumentsSelectors[i].GetComponentInChildren<RawImage>().
        SetNativeSize();
      TwoInstrumentsSelectors[i].GetComponentInChildren<Text>().text =
        TromboneNames[i].Get();
    }
    AllInstrumentsSelectorText.text = VOCABULARY.AllTrombone.Get();
    AllInstrumentsSelectorRI.texture =
      TromboneTextures[TromboneTextures.Length - 1];
    AllInstrumentsSelectorRI.SetNativeSize();
  }

  /// <summary>
  /// A count other than 2, 3 or 4 deactivates every group.
  /// </summary>
  public void EnableInstruments(int numberOfElements)
  {
    foreach (GameObject element in FourInstrumentsSelectors)
    {
      element.SetActive(numberOfElements == 4);
    }
    foreach (GameObject element in ThreeInstrumentsSelectors)
    {
      element.SetActive(numberOfElements == 3);
    }
    foreach (GameObject element in TwoInstrumentsSelectors)
    {
      element.SetActive(numberOfElements == 2);
    }
  }

  /// <summary>
  /// Example: with saxophone selected, localId 2 becomes real id 1, which is saved to PlayerPrefs
  /// first and then passed on to the menu.
  /// </summary>
  public void OnSubInstrumentSelected(int localId)
  {
	Debug.Log("OnSubInstrumentSelected");
    SetSubInstrument(SelectedMainInstrumentId, GetRealSubInstrumentId(SelectedMainInstrumentId, localId));
    SelectInstrumentsMenu.OnSubInstrumentSelected(SelectedMainInstrumentId, GetRealSubInstrumentId(SelectedMainInstrumentId, localId));
  }

  /// <summary>
  /// Does nothing when InstrumentDataConverter reports no sub-instrument for the id. Otherwise it
  /// writes the id as a string and the English short name under the instrument's key pair, and
  /// calls PlayerPrefs.Save so the choice is written to disk at once.
  /// </summary>
  [System.Obsolete("Use SettingsManagerBehaviour instead")]
  public static void SetSubInstrument(int instrumentId, int subInstrumentId = 0)
  {
    if (!InstrumentDataConverter.InstrumentHasSubInstrument(instrumentId, false))
    {
      return;
    }

    string instrumentKeyName = "";
    string instrumentNameKeyName = "";
    switch (instrumentId)
    {
      case 97:
        instrumentKeyName = "SaxSubInstrument3";
        instrumentNameKeyName = "SaxSubInstrument3Name";
        break;
      case 295:
        instrumentKeyName = "RecorderSubInstrument";
        instrumentNameKeyName = "RecorderSubInstrumentName";
        break;
      case 46:
        instrumentKeyName = "ClarinetSubInstrument";
        instrumentNameKeyName = "ClarinetSubInstrumentName";
        break;
      case 198:
        instrumentKeyName = "TrumpetSubInstrument";
        instrumentNameKeyName = "TrumpetSubInstrumentName";
        break;
      case 220:
        instrumentKeyName = "TromboneSubInstrument";
        instrumentNameKeyName = "TromboneSubInstrumentName";
        break;
    }

    PlayerPrefs.SetString(instrumentKeyName, subInstrumentId.ToString());
    // The "Name" key gets the English short name that GetSelectedSubInstrumentEnglishName returns.
    PlayerPrefs.SetString(instrumentNameKeyName, InstrumentDataConverter.GetSubInstrumentData(instrumentId, subInstrumentId).ShortName.English);
    PlayerPrefs.Save();
  }

  /// <summary>
  /// localId 0 gives "All", and other ids are 1-based, so localId 3 for the recorder reads
  /// RecorderNames[2]. Ids beyond the array length throw, and unknown instruments give an empty
  /// string.
  /// </summary>
  public string GetRealSubInstrumentName(int instrumentId, int localId)
  {
    if(localId == 0)
        return "All";

    localId--;

    if (instrumentId == InstrumentDataConverter.SaxophoneID)
    {
      return SaxNames[localId].English;
    }

    if (instrumentId == InstrumentDataConverter.RecorderID)
    {
      return RecorderNames[localId].English;
    }

    if (instrumentId == InstrumentDataConverter.ClarinetID)
    {
      return ClarinetNames[localId].English;
    }

    if (instrumentId == InstrumentDataConverter.TrumpetID)
    {
      return TrumpetNames[localId].English;
    }

    if (instrumentId == InstrumentDataConverter.TromboneID)
    {
      return TromboneNames[localId].English;
    }

    return "";
  }
  /// <summary>
  /// Maps 1-based slot positions to the real sub-instrument ids stored in PlayerPrefs, and the
  /// numbers do not follow slot order: saxophone slot 1 gives 3 and slot 2 gives 1. Local 0, any
  /// unlisted local id and any unknown instrument give 0.
  /// </summary>
  public int GetRealSubInstrumentId(int instrumentId, int localId)
  {
    if (instrumentId == InstrumentDataConverter.SaxophoneID)
    {
      switch (localId)
      {
        case 1:
          return 3;
        case 2:
          return 1;
        case 3:
          return 2;
        case 4:
          return 53;
      }

      return 0;
    } 

    if (instrumentId == InstrumentDataConverter.RecorderID)
    {
      switch (localId)
      {
        case 1:
          return 13;
        case 2:
          return 12;
        case 3:
          return 54;
      }
      return 0;
    } 

    if (instrumentId == InstrumentDataConverter.ClarinetID)
    {
      switch (localId)
      {
        case 1:
          return 55;
        case 2:
          return 56;
        case 3:
          return 57;
      }
      return 0;
    }

    if (instrumentId == InstrumentDataConverter.TrumpetID)
    {
      switch (localId)
      {
        case 1:
          return 59;
        case 2:
          return 58;
      }
      return 0;
    }

    if (instrumentId == InstrumentDataConverter.TromboneID)
    {
      switch (localId)
      {
        case 1:
          return 60;
        case 2:
          return 61;
      }
      return 0;
    }

    return 0;
  }

  /// <summary>
  /// Reads back what the static SetSubInstrument wrote. defaultValue is returned only when the key
  /// is missing, while an unlisted main id gives "0" whatever defaultValue is. The id is matched as
  /// exact text, so "097" does not match "97".
  /// </summary>
  [System.Obsolete("Use SettingsManagerBehaviour instead")]
  public static string GetSelectedSubInstrumentId(string mainInstrumentId, string defaultValue)
  {
    switch (mainInstrumentId)
    {
      case "97":
        return PlayerPrefs.GetString("SaxSubInstrument3", defaultValue);
      case "295":
        return PlayerPrefs.GetString("RecorderSubInstrument", defaultValue);
      case "46":
        return PlayerPrefs.GetString("ClarinetSubInstrument", defaultValue);
      case "198":
        return PlayerPrefs.GetString("TrumpetSubInstrument", defaultValue);
      case "220":
        return PlayerPrefs.GetString("TromboneSubInstrument", defaultValue);
      default:
        return "0";
    }
  }

  /// <summary>
  /// Looks up the stored English short name under the same keys; unlisted ids give an empty string
  /// rather than defaultValue.
  /// </summary>
  [System.Obsolete("Use SettingsManagerBehaviour instead")]
  public static string GetSelectedSubInstrumentEnglishName(string mainInstrumentId, string defaultValue = "None")
  {
    switch (mainInstrumentId)
    {
      case "97":
        return PlayerPrefs.GetString("SaxSubInstrument3Name", defaultValue);
      case "295":
        return PlayerPrefs.GetString("RecorderSubInstrumentName", defaultValue);
      case "46":
        return PlayerPrefs.GetString("ClarinetSubInstrumentName", defaultValue);
      case "198":
        return PlayerPrefs.GetString("TrumpetSubInstrumentName", defaultValue);
      case "220":
        return PlayerPrefs.GetString("TromboneSubInstrumentName", defaultValue);
      default:
        return "";
    }
  }

    public void OnClosed()
    {
    }
}
