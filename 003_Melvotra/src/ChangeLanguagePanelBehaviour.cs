using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Profile panel listing the app languages by their own names. Picking another language switches
/// the app to it and reloads the scene.
/// </summary>
public class ChangeLanguagePanelBehaviour : PanelBase, ISelectButtonController
{
    public SelectOptionButtonBehaviour LanguageButtonPrefab;
    public RectTransform Content;

    private static readonly (LANGUAGE_CODE Code, string Name)[] Languages =
    {
        (LANGUAGE_CODE.En, "English"), (LANGUAGE_CODE.Fr, "Français"), (LANGUAGE_CODE.De, "Deutsch"),
        (LANGUAGE_CODE.Ja, "日本語"), (LANGUAGE_CODE.Zh, "中文"), (LANGUAGE_CODE.Es, "Español"),
        (LANGUAGE_CODE.Pt, "Português"), (LANGUAGE_CODE.It, "Italiano"), (LANGUAGE_CODE.Ko, "한국어")
    };

    private readonly List<SelectOptionButtonBehaviour> buttons = new List<SelectOptionButtonBehaviour>();

    public override void OnOpened()
    {
        base.OnOpened();

        if (buttons.Count == 0)
        {
            foreach (var language in Languages)
            {
                var button = Instantiate(LanguageButtonPrefab, Content);
                button.SetData((int)language.Code, language.Name, null, this);
                buttons.Add(button);
            }
        }

        var current = (int)VOCABULARY.GetCurrentLangCode();
        foreach (var button in buttons)
            button.MyState = button.Id == current ? VisualButtonBehaviour.State.Selected : VisualButtonBehaviour.State.Default;
    }

    /// <summary>
    /// The web language codes are the enum names in lower case, e.g. Fr gives "fr".
    /// </summary>
    public void OnButtonSelected(SelectOptionButtonBehaviour button)
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);

        var language = (LANGUAGE_CODE)button.Id;
        if (language != VOCABULARY.GetCurrentLangCode())
            BasicObjects.Instance.ScreenManager.Scores.OnLanguageSelected(language.ToString().ToLowerInvariant());
    }

    public void OnCloseClick()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }
}
