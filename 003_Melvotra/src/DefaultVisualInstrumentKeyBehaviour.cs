using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One key, pad or hole of a visual instrument: a highlight that is shown while its note sounds.
/// </summary>
public class DefaultVisualInstrumentKeyBehaviour : MonoBehaviour
{
    public int KeyId { get; private set; } = -1;
    public RawImage Highlight;

    public void SetKeyId(int keyId)
    {
        KeyId = keyId;
        ResetKey();
    }

    public void ResetKey()
    {
        Hide();
    }

    public void Display()
    {
        Highlight.gameObject.SetActive(true);
    }

    public void Hide()
    {
        Highlight.gameObject.SetActive(false);
    }
}
