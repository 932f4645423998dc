/*
 * Chooses one of the per-language inspector strings for the current vocabulary language and writes
 * it into the sibling TMP_Text once in Awake, so a later language change shows only if
 * GetLocalizedText is called again.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class TMPTranslateBehaviour : MonoBehaviour
{ 
    [TextArea]
    public string Eng = "";

    [TextArea]
    public string Fr = "";

    [TextArea]
    public string De = "";

    [TextArea]
    public string Jp = "";

    [TextArea]
    public string Zh = "";

    [TextArea]
    public string Es ="";

    [TextArea]
    public string Pt="";

    [TextArea]
    public string It="";

    [TextArea]
    public string Ko = "";

    string current = "";

    public void Awake()
    {
        GetComponent<TMP_Text>().text = GetLocalizedText();
    }

    public string GetLocalizedText()
    {
        switch (VOCABULARY.GetCurrentLangCode())
        {
            case LANGUAGE_CODE.En:
                current = Eng;
                break;
            case LANGUAGE_CODE.Fr:
                current = Fr;
                break;
            case LANGUAGE_CODE.De:
                current = De;
                break;
            case LANGUAGE_CODE.Ja:
                current = Jp;
                break;
            case LANGUAGE_CODE.Zh:
                current = Zh;
                break;
            case LANGUAGE_CODE.Es:
                current = Es;
                break;
            case LANGUAGE_CODE.Pt:
                current = Pt;
                break;
            case LANGUAGE_CODE.It:
                current = It;
                break;
            case LANGUAGE_CODE.Ko:
                current = Ko;
                break;
            default:
                current = Eng;
                break;
        }

        // An empty translation, or a language with no field, falls back to the English text.
        if (current == "")
            current = Eng;

        // Both markers become line breaks, which lets single-line inspector text hold multi-line
        // strings.
        current = current.Replace("QQQ", "\n");
        current = current.Replace("|||", "\n");

        return current;
    }
}
