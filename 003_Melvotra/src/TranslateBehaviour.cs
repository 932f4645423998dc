/*
 * Holds one Inspector-set text per language and, on Awake, writes the one for the current language
 * code to a text component on the same GameObject. A TextWrapperBehaviour, if present, receives it
 * alone; otherwise a legacy Text and a TextMeshProUGUI are each set when found.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TranslateBehaviour : MonoBehaviour
{
    [TextArea()]
    public string Eng = "";

    [TextArea()]
    public string Fr = "";

    [TextArea()]
    public string De = "";

    [TextArea()]
    public string Jp = "";

    [TextArea()]
    public string Zh = "";

    [TextArea()]
    public string Es = "";

    [TextArea()]
    public string Pt = "";

    [TextArea()]
    public string It = "";

    [TextArea()]
    public string Ko = "";


    /// <summary>
    /// Set true after Translate runs, even when no text component was found.
    /// </summary>
    public bool IsTranslated { get; private set; }

    private string current = "";

    public void Awake()
    {
        Translate();
    }

    public void Translate()
    {
        if(TryGetComponent(out TextWrapperBehaviour textWrapper))
        {
            textWrapper.SetText(GetLocalizedText());
        }
        else
        {
            if (TryGetComponent(out Text txt))
            {
                txt.text = GetLocalizedText();
            }
            if (TryGetComponent(out TextMeshProUGUI txtNew))
            {
                txtNew.text = GetLocalizedText();
            }
        }

        IsTranslated = true;
    }

    public string GetLocalizedText()
    {
        // Jp serves the Ja code; codes not listed fall back to Eng.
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

        // Only an exactly empty entry falls back to Eng; whitespace-only text is kept as is.
        if (current == "")
        {
            current = Eng;
        }

        // Unescape string
        current = current.Replace("QQQ", "\n");
        // Both "QQQ" and "|||" become line breaks, so either can be typed in a single-line field;
        // the result is also kept in current.
        current = current.Replace("|||", "\n");

        return current;
    }
}
