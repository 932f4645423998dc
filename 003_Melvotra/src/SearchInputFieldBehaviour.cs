/*
 * Wraps a search InputField. OnValueChanged restores the placeholder when the field is empty and
 * unfocused, and shows the clear cross and border only while text is present. Update raises
 * onFocus once each time the field gains focus.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class SearchInputFieldBehaviour : MonoBehaviour
{
	public Text Placeholder;
	public Text Text;
	public InputField Input;
	public GameObject ClearCross;
	public Image Border;
	private bool wasFocused;

	public UnityEvent onFocus;

	// Use this for initialization
	void Start ()
    {
        OnValueChanged();
	} 

    public void OnValueChanged()
    {
        // The placeholder is only switched on here, never off.
        if(Text.text.Length == 0 && Placeholder.enabled == false && Input.isFocused == false)
        {
            Placeholder.enabled = true;
        }

		if (ClearCross != null)
		{
			ClearCross.SetActive(Input.text.Length > 0);
		}

		if (Border != null)
		{
			Border.gameObject.SetActive(Input.text.Length > 0);
		}
        
    }

    public void OnClearClick()
    {
        OnClearClick(false);
    }

    /// <summary>
    /// A silent clear skips the field's listeners and only refreshes the visuals. Otherwise,
    /// assigning the text notifies value-change listeners, and onEndEdit is raised explicitly with
    /// the empty string.
    /// </summary>
    public void OnClearClick(bool isSilent)
    {
        if(isSilent)
        {
            Input.SetTextWithoutNotify("");
            OnValueChanged();
        }
        else
        {
            Input.text = "";
            Input.onEndEdit.Invoke(Input.text);
        }
    }

	public void SetFocus()
	{
		Input.Select();
		Input.ActivateInputField();
	}

    void Update()
    {
        // Comparing with the previous frame's focus fires the event only on the frame focus
        // begins, not on every focused frame.
        if (!wasFocused && Input.isFocused)
        {
			onFocus?.Invoke();
        }

		wasFocused = Input.isFocused;
    }

    public void SetTextWithoutNotify(string text)
    {
		Input.SetTextWithoutNotify(text);
		OnValueChanged();
	}
}
