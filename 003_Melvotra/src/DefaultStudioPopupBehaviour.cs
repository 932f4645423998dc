/*
 * Shows a generic title-and-message popup with one action button, white or pink, whose click
 * closes the popup after optionally opening a URL or a settings page and running a callback. One
 * of three FillData methods must be called before showing it. Each FillData method resets the URL
 * and callback, so values from an earlier showing do not carry over.
 */
using UnityEngine;
using UnityEngine.UI;

public class DefaultStudioPopupBehaviour : MonoBehaviour {
    public Text Title;
    public Text MainText;
    [Header("White Button")]
    public GameObject ButtonWhite;
    public Text ButtonWhiteCaption;
    [Header("Pink Button")]
    public GameObject ButtonPink;
    public Text ButtonPinkCaption;
    string RedirectionUrl = "";

    /// <summary>
    /// Sentinel values for RedirectionUrl, compared by equality in OnButtonClick to pick a native
    /// settings redirect instead of opening a URL.
    /// </summary>
    public static string Settings_Camera = "Settings_Camera";
    public static string Settings_Microphone = "Settings_Microphone";

    public void FillData(string title, string message) {
        this.Title.text = title;
        this.MainText.text = message;
        SetButton(false);
        RedirectionUrl = "";
        callback = null;
    }

    public void FillDataWithUrl(string title, string message, string buttonCaption, string url, bool isPinkButton = false) {
        this.Title.text = title;
        this.MainText.text = message;
        SetButton(isPinkButton, buttonCaption);
        RedirectionUrl = url;
        callback = null;
    }

    public void FillDataWithCallback(string title, string message, string buttonCaption, System.Action callback, bool isPinkButton = false) {
        // FillData clears the callback and shows the white button, so the callback is assigned
        // last and SetButton runs again to pick the right colour.
        FillData(title, message);
        SetButton(isPinkButton, buttonCaption);
        this.callback = callback;
    }

    /// <summary>
    /// Exactly one of the two buttons is active afterwards; the caption goes to the active one.
    /// </summary>
    void SetButton(bool isPink = false, string caption = "") {
        Text Cap = isPink ? ButtonPinkCaption : ButtonWhiteCaption;
        ButtonPink.SetActive(isPink);
        ButtonWhite.SetActive(!isPink);
        // With an empty or whitespace caption the caption's TranslateBehaviour.Awake is run again
        // instead of writing any text into it.
        if (string.IsNullOrWhiteSpace(caption))
            Cap.GetComponent<TranslateBehaviour>().Awake();
        else
            Cap.text = caption;
    }

    System.Action callback;

    public void OnButtonClick() {
        // An empty URL means a plain close; otherwise the redirect happens first and the popup
        // closes afterwards.
        if (RedirectionUrl == "") {
            BasicObjects.Instance.PopupInitializer.ClosePopup(BasicObjects.Instance.PopupInitializer.DefaultStudioPopup);
        }
        else {
            if (RedirectionUrl == Settings_Camera) {
                NativeWrapper.RedirectToCameraAccessInSettings();
            }
            else if (RedirectionUrl == Settings_Microphone) {
                NativeWrapper.RedirectToMicrophoneAccessInSettings();
            }
            else {
                Application.OpenURL(RedirectionUrl);
            }
            BasicObjects.Instance.PopupInitializer.ClosePopup(BasicObjects.Instance.PopupInitializer.DefaultStudioPopup);
        }

        // The callback runs after the popup has been closed, in both branches.
        if (callback != null) {
            callback();
        }
    }

    void Update() {
        // Any of these four keys closes the popup directly, so neither a redirect nor the callback
        // happens.
        if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.KeypadEnter) || Input.GetKeyUp(KeyCode.Space) || Input.GetKeyUp(KeyCode.Return)) {
            BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponent<Canvas>());
        }
    }
}
