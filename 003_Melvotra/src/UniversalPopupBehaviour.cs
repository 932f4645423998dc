/*
 * Shows a general message popup with a title, an optional image, a scrollable message and either
 * one button or two. SetData fills in the texts and resets every callback to closing the popup. It
 * then chooses the button layout from which ButtonData values are given and runs UpdateLayout.
 * UpdateLayout stacks the elements from the top and shrinks the message area so the popup fits its
 * parent, leaving MinVerticalPanelPadding above and below. Button and back clicks run the stored
 * callbacks, and a button with isClosingPopup also closes the popup afterwards.
 */
using System;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;


public class UniversalPopupBehaviour: PanelBase
{
  /// <summary>
  /// Describes one popup button: its caption, whether it uses the highlighted font, the action run
  /// on click, and whether the popup closes after that action.
  /// </summary>
  public struct ButtonData
  {
    public string caption;
    public bool   isHighlighted;
    public Action callback;
    public bool   isClosingPopup;

    public ButtonData(string caption, Action callback = null, bool isHighlighted = false, bool isClosingPopup = false)
    {
      this.caption = caption;
      this.callback = callback;
      this.isHighlighted = isHighlighted;
      this.isClosingPopup = isClosingPopup;
    }
  }

  [Header("UI")] public  RectTransform        Container;
  public                 Image                Illustration;
  public                 Text                 Title;
  public                 ScrollableContentBehaviour MessageScroll;
  public                 TMPro.TextMeshProUGUI                Message;
  public                 Text                 ButtonOnly;
  public                 RectTransform        ButtonsContainer;
  public                 Text                 Button1;
  public                 Text                 Button2;
  [FormerlySerializedAs("Paddings")] public                 RectOffset           ContentPaddings;
  public                 Vector2              Spacings;
  public                 Font                 DefaultFont;
  public                 Font                 HighlightedFont;

  /// <summary>
  /// Callbacks and closing flags for the current content; SetData resets them through
  /// SetDefaultCallbacks before applying new ButtonData.
  /// </summary>
  private                Action               button1Callback = null;
  private                bool                 isButton1ClosingPopup;
  private                Action               button2Callback = null;
  private                bool                 isButton2ClosingPopup;
  private                Action               backCallback    = null;

  [Header("Settings")]
  public                 float                MinVerticalPanelPadding = 200f;
  // -----------------------------------------------------------------------------------------------------------------
  public void SetData(string title, string message, ButtonData? button1Data = null, ButtonData? button2Data = null)
  {
    // In both short overloads, back closes the popup.
    SetData(title, message, null, button1Data, button2Data, DefaultCallback);
  }

  public void SetData(string title, string message, Sprite image, ButtonData? button1Data = null, ButtonData? button2Data = null)
  {
    SetData(title, message, image, button1Data, button2Data, DefaultCallback);
  }
  // -----------------------------------------------------------------------------------------------------------------
  public void SetData(string title,
    string message, 
    Sprite image,
    ButtonData? button1Data, 
    ButtonData? button2Data,
    Action backCallback)
  {
    if (Illustration != null)
    {
      // The image is hidden when none is given; otherwise it is shown at its native size, which
      // UpdateLayout then uses for spacing.
      Illustration.gameObject.SetActive(image != null);
      if(image != null)
      {
        Illustration.sprite = image;
        Illustration.SetNativeSize();
      }
    }

    Title.text = title;
    Message.text = message;
    SetDefaultCallbacks();

    // Without button1Data a single highlighted OK button is shown and its callback stays the
    // closing default; any button2Data is ignored.
    if ( !button1Data.HasValue )
    {
      ButtonOnly.gameObject.SetActive(true);
      ButtonsContainer.gameObject.SetActive(false);

      ButtonOnly.text = VOCABULARY.OK.Get();
      SetButtonHighlighted(ButtonOnly, true);
    }
    else if ( button2Data.HasValue )
    {
      ButtonOnly.gameObject.SetActive(false);
      ButtonsContainer.gameObject.SetActive(true);

      Button1.text = button1Data.Value.caption;
      SetButtonHighlighted(Button1, button1Data.Value.isHighlighted);
      isButton1ClosingPopup = button1Data.Value.isClosingPopup;
      // A null callback falls back to DefaultCallback, which closes the popup.
      button1Callback = button1Data.Value.callback ?? DefaultCallback;

      Button2.text = button2Data.Value.caption;
      SetButtonHighlighted(Button2, button2Data.Value.isHighlighted);
      isButton2ClosingPopup = button2Data.Value.isClosingPopup;
      button2Callback = button2Data.Value.callback ?? DefaultCallback;
    }
    else
    {
      ButtonOnly.gameObject.SetActive(true);
      ButtonsContainer.gameObject.SetActive(false);

      ButtonOnly.text = button1Data.Value.caption;
      SetButtonHighlighted(ButtonOnly, button1Data.Value.isHighlighted);
      isButton1ClosingPopup = button1Data.Value.isClosingPopup;
      button1Callback = button1Data.Value.callback ?? DefaultCallback;
    }

    this.backCallback = backCallback ?? DefaultCallback;

    UpdateLayout();
  }
  // -----------------------------------------------------------------------------------------------------------------
  private void SetButtonHighlighted(Text text, bool state)
  {
    text.font = state ? HighlightedFont : DefaultFont;
  }
  // -----------------------------------------------------------------------------------------------------------------
  [UnityEngine.ContextMenu("UpdateLayout")]
  public void UpdateLayoutInspector() => UpdateLayout();
  public override void UpdateLayout(bool hasResolutionChanged = false, bool hasOrientationChanged = false)
  {
    base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);

    // y is the running distance from the container's top edge, starting at the top padding.
    float y = ContentPaddings.top;

    if (Illustration != null && Illustration.gameObject.activeSelf)
    {
      Illustration.rectTransform().anchoredPosition =
        Illustration.rectTransform().anchoredPosition.GetChanged(y: -y);
      y += Illustration.rectTransform().rect.height + Spacings.y;
    }

    y += FitHeight(Title, y) + Spacings.y;

    Message.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Message.preferredHeight);

    var messageY = y;
    // bottomTotal is the height the popup would need to show the whole message: the message top,
    // its preferred height, a spacing, the button height and the bottom padding.
    float bottomTotal = messageY + MessageScroll.PreferredHeight + Spacings.y;

    float buttonHeight = 0f;

    if (ButtonsContainer.gameObject.activeSelf)
    {
      // Both buttons get the taller of the two preferred heights.
      buttonHeight = Mathf.Max(Button1.preferredHeight, Button2.preferredHeight);
      Button1.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, buttonHeight);
      Button2.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, buttonHeight);
    }

    if (ButtonOnly.gameObject.activeSelf)
    {
      buttonHeight = ButtonOnly.preferredHeight;
    }

    bottomTotal += buttonHeight;
    bottomTotal += ContentPaddings.bottom;

    // Height allowed for the popup: the parent's height minus MinVerticalPanelPadding at the top
    // and at the bottom.
    var bottomAvailable = this.rectTransform().parent.rectTransform().rect.height - (MinVerticalPanelPadding*2f);

    if ((bottomAvailable < bottomTotal))
    {
      // If the popup is too tall, the message area shrinks by the overflow: a parent of 1920 with
      // padding 200 leaves 1520, so a total of 1700 cuts 180 from the message height.
      MessageScroll.rectTransform().SetInsetAndSizeFromParentEdge(
        RectTransform.Edge.Top, messageY, MessageScroll.PreferredHeight - (bottomTotal - bottomAvailable));
    }
    else
    {
      MessageScroll.rectTransform().SetInsetAndSizeFromParentEdge(
        RectTransform.Edge.Top, messageY, MessageScroll.PreferredHeight);
    }

    // Advances by the actual, possibly shrunk, message height rather than its preferred height.
    y += MessageScroll.rectTransform().rect.height + Spacings.y;

    // Runs only after the message area has its final height.
    MessageScroll.UpdateScrolling();

    if (ButtonsContainer.gameObject.activeSelf)
    {
      ButtonsContainer.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top,
                                                     y, buttonHeight);
    }

    if (ButtonOnly.gameObject.activeSelf)
    {
      ButtonOnly.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top,
                                                             y, buttonHeight);
    }

    y += buttonHeight + ContentPaddings.bottom;

    // The container's height is the full stacked height, ending with the bottom padding.
    Container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y);
  }
  // -----------------------------------------------------------------------------------------------------------------
  private float FitHeight(Text text, float yMax)
  {
    // Puts the text's top edge yMax below its parent's top, sizes it to its preferred height and
    // returns that height.
    float height = text.preferredHeight;
    text.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top,
                                                     yMax, height);
    return height;
  }
  // -----------------------------------------------------------------------------------------------------------------
  public void SetDefaultCallbacks()
  {
    // Resets every action to closing the popup and clears both closing flags, so nothing from
    // earlier content carries over.
    backCallback = DefaultCallback;
    button1Callback = DefaultCallback;
    isButton1ClosingPopup = false;
    button2Callback = DefaultCallback;
    isButton2ClosingPopup = false;
  }

  public void DefaultCallback()
  {
    BasicObjects.Instance.ScreenManager.ClosePanel(this);
  }
  // -----------------------------------------------------------------------------------------------------------------
  public void OnButton1Click()
  {
    button1Callback?.Invoke();
    if (isButton1ClosingPopup)
      DefaultCallback();
  }
  // -----------------------------------------------------------------------------------------------------------------
  public void OnButton2Click()
  {
    button2Callback?.Invoke();
    if (isButton2ClosingPopup)
      DefaultCallback();
  }
  // -----------------------------------------------------------------------------------------------------------------
  public void OnBackClick()
  {
    // Back has no closing flag; it closes the popup only if its callback does, as the default one
    // does.
    backCallback?.Invoke();
  }
  // -----------------------------------------------------------------------------------------------------------------
}
