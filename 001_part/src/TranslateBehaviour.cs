/*
 * Sets its Text component on start to the inspector string for the current language, falling back
 * to English when that string is empty.
 */
using UnityEngine;
using UnityEngine.UI;
public class TranslateBehaviour : MonoBehaviour
{
	public string Eng = "";

	public string Fr = "";

	public string De = "";

	public string Jp = "";

	private string current = "";

    public void Start()
	{
		GetComponent<Text>().text = GetLocalizedText();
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
		// Languages without their own field use the French string.
		default:
			current = Fr;
			break;
		}
		// An empty string falls back to English unchanged; otherwise "|||" marks line breaks, so
		// "a|||b" shows as two lines.
		if (current == "")
		{
			current = Eng;
		}
		else
		{
			current = current.Replace("|||", "\n");
		}
		return current;
	}
}
