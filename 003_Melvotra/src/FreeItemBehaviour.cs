/*
 * Shows a language-specific picture: on Start it puts one of eight assigned textures on the
 * RawImage of the same GameObject, chosen by the current vocabulary language code.
 */
using UnityEngine;

public class FreeItemBehaviour : MonoBehaviour {

    public Texture2D En;
    public Texture2D Fr;
    public Texture2D De;
    public Texture2D Ja;
    public Texture2D Zh;
    public Texture2D Es;
    public Texture2D Pt;
    public Texture2D It;

    void Start () {
	    // The choice is made once in Start, so a later language change does not swap the texture
	    // on this instance.
	    switch (VOCABULARY.GetCurrentLangCode()) {
	    case LANGUAGE_CODE.En:
            GetComponent<UnityEngine.UI.RawImage>().texture = En;
	            break;
	    case LANGUAGE_CODE.Fr:
            GetComponent<UnityEngine.UI.RawImage>().texture = Fr;
	            break;
	    case LANGUAGE_CODE.De:
            GetComponent<UnityEngine.UI.RawImage>().texture = De;
	            break;
	    case LANGUAGE_CODE.Ja:
            GetComponent<UnityEngine.UI.RawImage>().texture = Ja;
	            break;
	    case LANGUAGE_CODE.Zh:
            GetComponent<UnityEngine.UI.RawImage>().texture = Zh;
	            break;
	    case LANGUAGE_CODE.Es:
            GetComponent<UnityEngine.UI.RawImage>().texture = Es;
	            break;
	    case LANGUAGE_CODE.Pt:
            GetComponent<UnityEngine.UI.RawImage>().texture = Pt;
	            break;
	    case LANGUAGE_CODE.It:
            GetComponent<UnityEngine.UI.RawImage>().texture = It;
	            break;
	    // Any language code not listed falls back to the English texture.
	    default:
            GetComponent<UnityEngine.UI.RawImage>().texture = En;
	            break;
	    }
    }
}
