/*
 * Controls the studio annotation toolbar. A main bar and one sub-panel per tool slide by tween
 * between y 0 (shown) and PanelHeight (hidden), and the bar itself drops to -PanelHeight once a
 * tool menu opens. OnSelectMenu handles every menu change: each case shows one panel and sets up
 * the vector drawer, text annotation creator and annotation manager for that tool, and
 * CurrentState is written only at its end. Update polls the colour toggle groups, so picking or
 * clearing a colour starts or stops the active tool. Erase mode is entered and left through its
 * own pair of methods. An undo stack of APAction records is filled by AddAction and reversed one
 * entry per undo click.
 */
#region Using Directives

using System.Linq;
using DG.Tweening;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class StudioMenuBehaviour : MonoBehaviour {
    #region Var
    /// <summary>
    /// Static, so it is shared by every instance and readable without a reference; here only Start
    /// and the erase methods set it.
    /// </summary>
    public static bool EraseModeOn;

    /// <summary>
    /// Seconds each panel tween lasts.
    /// </summary>
    public const float PanelAnimationTime = 0.2f;
    /// <summary>
    /// Y offset of a hidden sub-panel; the main bar uses its negative while a tool menu is open.
    /// </summary>
    public float PanelHeight = 160;
    public RectTransform AnnotatePanel;
    public RectTransform DrawPanel;
    public RectTransform HighlightPanel;
    public RectTransform TextPanel;
    public RectTransform CommentBoxPanel;
    public RectTransform ErasePanel;
    /// <summary>
    /// Menu passed to the latest OnSelectMenu call; the checks at the top of that method read the
    /// previous value before the end of the method overwrites it.
    /// </summary>
    public STUDIO_MENUS CurrentState;
    public VectorDrawerBehaviour VectorDrawer;
    public TextAnnotationCreatorBehaviour TextAnnotationCreator;
    public AnnotationsManagerBehaviour AnnotationManager;

    public Slider DrawWidthSlider;
    public Slider HighlighterWidthSlider;
    public Slider TextFontSizeSlider;
    public ToggleGroup DrawToggleGroup;
    public ToggleGroup HighlightToggleGroup;
    public ToggleGroup TextToggleGroup;
    public ScrollRect ScoresScroller;

    /// <summary>
    /// Undo stack, newest last. It is replaced with an empty list when the toolbar closes through
    /// menu 0, so undo never reaches past that point.
    /// </summary>
    public System.Collections.Generic.List<APAction> APActions = new System.Collections.Generic.List<APAction>();

    public Texture UndoActive;
    public Texture UndoInactive;
    public RawImage UndoImage;

    public Texture EraseActive;
    public Texture EraseInactive;
    public RawImage EraseImage;

    /// <summary>
    /// When true at menu 0, the visual instrument is toggled once and the flag is cleared.
    /// </summary>
    private bool ClosedVisualInstrumentWhenOpenedPanel = false;

    /// <summary>
    /// Latch that Update shares across the Draw, Highlight and Text states. True means the tool was
    /// last started, so toggle state is acted on only when it changes.
    /// </summary>
    public bool DrawColorSelected = true;
    #endregion

    #region StartAndState

    public Toggle LoopToggle;
    
    public GameObject ScrollModeBottomPanelBlocker;

    public GameObject PrintButton;
    
    void Start() {
        // The blocker is optional and is hidden only when assigned.
        if (ScrollModeBottomPanelBlocker != null) {
            ScrollModeBottomPanelBlocker.SetActive(false);
        }
        
        ResetPanels();
        EraseModeOn = false;
    }

    /// <summary>
    /// Tweens every sub-panel down to PanelHeight except the erase panel, which is placed there
    /// immediately.
    /// </summary>
    void ResetPanels() {
        AnnotatePanel.DOAnchorPos(new Vector2(AnnotatePanel.anchoredPosition.x, PanelHeight), PanelAnimationTime);
        DrawPanel.DOAnchorPos(new Vector2(DrawPanel.anchoredPosition.x, PanelHeight), PanelAnimationTime);
        HighlightPanel.DOAnchorPos(new Vector2(HighlightPanel.anchoredPosition.x, PanelHeight), PanelAnimationTime);
        TextPanel.DOAnchorPos(new Vector2(TextPanel.anchoredPosition.x, PanelHeight), PanelAnimationTime);
        CommentBoxPanel.DOAnchorPos(new Vector2(CommentBoxPanel.anchoredPosition.x, PanelHeight), PanelAnimationTime);
        ErasePanel.anchoredPosition = new Vector2(ErasePanel.anchoredPosition.x, PanelHeight);
    }

    public void OnSelectMenu(int menu) {
        // Runs only on a move from None into another menu: it drops the main bar, turns looping
        // off and hides the print button. Menu changes that start from any other state skip this.
        if (CurrentState == STUDIO_MENUS.None && menu != (int)STUDIO_MENUS.None) {
            GetComponent<RectTransform>().DOAnchorPos(new Vector2(GetComponent<RectTransform>().anchoredPosition.x, -PanelHeight), PanelAnimationTime);

            StudioPlayerBehaviour spb = FindObjectOfType<StudioPlayerBehaviour>();

            if (LoopToggle.isOn) {
                LoopToggle.isOn = false;
            }

            PrintButton.SetActive(false);
        }

        // Leaving the text menu cancels any text annotation in progress before another tool
        // starts.
        if (CurrentState == STUDIO_MENUS.Text && menu != (int)STUDIO_MENUS.Text) {
            TextAnnotationCreator.OnCancelButtonClick();
        }

        switch (menu) {
            // Menu 0 closes the toolbar: the print button returns, every sub-panel is hidden, the
            // main bar goes back to y 0, both tools end and the undo stack is discarded.
            case 0:
                PrintButton.SetActive(true);
                ResetPanels();
                GetComponent<RectTransform>().DOAnchorPos(new Vector2(GetComponent<RectTransform>().anchoredPosition.x, 0), PanelAnimationTime);
                AnnotationManager.FreezeAnnotations(true);
                AnnotationManager.SetCommentBoxEditable(false);
                VectorDrawer.EndDrawing();
                TextAnnotationCreator.EndCreating();

                APActions = new System.Collections.Generic.List<APAction>();

                var aMan = FindObjectOfType<AnnotationsManagerBehaviour>();
                // Hands the current score id and its open annotation sheet, looked up by the
                // manager's current sheet id, to the synchronizer.
                PersistentSingletonPrefab<AnnotationSynchronizerBehaviour>.Instance.ClosePanelSynch(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.AnnotationSheets[aMan.CurrentAnnotationSheetId]);
                if (ClosedVisualInstrumentWhenOpenedPanel) {
                    ClosedVisualInstrumentWhenOpenedPanel = false;
                    FindObjectOfType<StudioPlayerBehaviour>().VisualInstrumentsManager.ShowHideVisualInstrument();
                }

                break;
            // Annotate unfreezes annotations and ends both creation tools.
            case (int)STUDIO_MENUS.Annotate:
                AnnotatePanel.DOAnchorPos(new Vector2(AnnotatePanel.anchoredPosition.x, 0), PanelAnimationTime);
                AnnotationManager.FreezeAnnotations(false);
                AnnotationManager.SetCommentBoxEditable(false);
                VectorDrawer.EndDrawing();
                TextAnnotationCreator.EndCreating();

                break;
            case (int)STUDIO_MENUS.Draw:
                DrawPanel.DOAnchorPos(new Vector2(DrawPanel.anchoredPosition.x, 0), PanelAnimationTime);

                // Drawing starts only when a colour is chosen; with none on, it stays off until
                // Update sees a toggle turn on.
                if (DrawToggleGroup.AnyTogglesOn()) {
                    VectorDrawer.StartDrawing();
                }
                else {
                    VectorDrawer.EndDrawing();
                }

                TextAnnotationCreator.EndCreating();
                AnnotationManager.FreezeAnnotations(true);
                AnnotationManager.SetCommentBoxEditable(false);
                break;
            case (int)STUDIO_MENUS.Highlight:
                HighlightPanel.DOAnchorPos(new Vector2(HighlightPanel.anchoredPosition.x, 0), PanelAnimationTime);
                AnnotationManager.FreezeAnnotations(true);

                // Highlight shares the vector drawer with Draw; GetLineColor and GetLineWidth tell
                // the two apart by CurrentState.
                if (HighlightToggleGroup.AnyTogglesOn()) {
                    VectorDrawer.StartDrawing();
                }
                else {
                    VectorDrawer.EndDrawing();
                }

                TextAnnotationCreator.EndCreating();
                AnnotationManager.SetCommentBoxEditable(false);
                break;
            case (int)STUDIO_MENUS.Text:
                TextPanel.DOAnchorPos(new Vector2(TextPanel.anchoredPosition.x, 0), PanelAnimationTime);
                AnnotationManager.FreezeAnnotations(true);
                VectorDrawer.EndDrawing();

                // Text creation starts only when a colour is chosen.
                if (TextToggleGroup.AnyTogglesOn()) {
                    TextAnnotationCreator.StartCreating(true);
                }
                else {
                    TextAnnotationCreator.EndCreating();
                }

                AnnotationManager.SetCommentBoxEditable(false);
                break;
            case (int)STUDIO_MENUS.CommentBox:
                CommentBoxPanel.DOAnchorPos(new Vector2(CommentBoxPanel.anchoredPosition.x, 0), PanelAnimationTime);
                AnnotationManager.FreezeAnnotations(true);
                AnnotationManager.SetCommentBoxEditable(true);

                VectorDrawer.EndDrawing();
                TextAnnotationCreator.EndCreating();

                CommentBoxPanel.GetComponent<CommentBoxPanelBehaviour>().OnOpened();
                break;

            // This case only sets the annotation modes; the erase panel and scroll lock come from
            // OnStartErase.
            case (int)STUDIO_MENUS.Erase:
                AnnotationManager.FreezeAnnotations(false);
                AnnotationManager.SetCommentBoxEditable(false);
                VectorDrawer.EndDrawing();
                TextAnnotationCreator.EndCreating();
                break;

            // Any value without a case here hides all sub-panels but leaves the main bar where it
            // is.
            default:
                ResetPanels();
                AnnotationManager.FreezeAnnotations(true);
                VectorDrawer.EndDrawing();
                TextAnnotationCreator.EndCreating();
                CurrentState = (STUDIO_MENUS)menu;
                AnnotationManager.SetCommentBoxEditable(false);
                break;
        }

        CurrentState = (STUDIO_MENUS)menu;
    }

    void Update() {
        // Each tool state starts or stops its tool only on a change. In Draw with
        // DrawColorSelected true, clearing every colour ends drawing once and sets the flag false;
        // picking a colour again restarts drawing.
        if (CurrentState == STUDIO_MENUS.Draw) {
            if (DrawToggleGroup.AnyTogglesOn() && !DrawColorSelected) {
                Debug.Log("Draw Setting DrawColorSelected to true");
                VectorDrawer.StartDrawing();
                DrawColorSelected = true;
            }
            else if (!DrawToggleGroup.AnyTogglesOn() && DrawColorSelected) {
                Debug.Log("Draw Setting DrawColorSelected to false");
                DrawColorSelected = false;
                VectorDrawer.EndDrawing();
            }
        }
        else if (CurrentState == STUDIO_MENUS.Highlight) {
            if (HighlightToggleGroup.AnyTogglesOn() && !DrawColorSelected) {
                Debug.Log("Highlight Setting DrawColorSelected to true");
                VectorDrawer.StartDrawing();
                DrawColorSelected = true;
            }
            else if (!HighlightToggleGroup.AnyTogglesOn() && DrawColorSelected) {
                Debug.Log("Highlight Setting DrawColorSelected to false");
                DrawColorSelected = false;
                VectorDrawer.EndDrawing();
            }
        }
        else if (CurrentState == STUDIO_MENUS.Text) {
            if (TextToggleGroup.AnyTogglesOn() && !DrawColorSelected) {
                Debug.Log("Text Setting DrawColorSelected to true");
                TextAnnotationCreator.StartCreating(true);
                DrawColorSelected = true;
            }
            else if (!TextToggleGroup.AnyTogglesOn() && DrawColorSelected) {
                Debug.Log("Text Setting DrawColorSelected to false");
                DrawColorSelected = false;
                TextAnnotationCreator.EndCreating();
            }
        }
    }

    public void ReturnToMainMenu() {
        // Skips the call when already in Main.
        if (CurrentState != STUDIO_MENUS.Main) {
            OnSelectMenu((int)STUDIO_MENUS.Main);
        }
    }

    public void OnBackButtonClick() {
        // From Main, back closes the toolbar through menu 0. From a tool menu it returns to Main,
        // first closing the comment box panel when leaving CommentBox.
        if (CurrentState == STUDIO_MENUS.Main) {
            OnSelectMenu(0);
        }
        else {
            if (CurrentState == STUDIO_MENUS.CommentBox) {
                CommentBoxPanel.GetComponent<CommentBoxPanelBehaviour>().OnClosed();
            }

            OnSelectMenu((int)STUDIO_MENUS.Main);
        }
    }

    public void OnBottomPanelBlockerClick() {
        // The blocker acts as back only for the text and comment box menus; elsewhere a click does
        // nothing.
        if (CurrentState == STUDIO_MENUS.Text || CurrentState == STUDIO_MENUS.CommentBox) {
            OnBackButtonClick();
        }
    }

    #endregion

    #region Erase
    public void OnStartErase() {
        // The comment box panel is closed before erasing begins.
        CommentBoxPanel.GetComponent<CommentBoxPanelBehaviour>().OnClosed();
        EraseModeOn = true;

        // With PPagingOn only horizontal scrolling is locked; otherwise both axes are locked.
        if (StudioInitializerBehaviour.PPagingOn) {
            ScoresScroller.horizontal = false;
        }
        else {
            ScoresScroller.vertical = ScoresScroller.horizontal = false;
        }

        EraseImage.texture = EraseActive;

        ErasePanel.anchoredPosition = new Vector2(ErasePanel.anchoredPosition.x, 0);
        AnnotationManager.FreezeAnnotations(false);
        AnnotationManager.SetCommentBoxEditable(false);
        // Raycasts on large annotations stay on for the erase and are turned off again in
        // OnStopErase.
        AnnotationManager.SetBigAnnotationsRaycasts(true);
        VectorDrawer.EndDrawing();
        TextAnnotationCreator.EndCreating();
    }

    public void OnStopErase() {
        EraseModeOn = false;

        // Restores scrolling on one axis: horizontal with PPagingOn, vertical otherwise.
        if (StudioInitializerBehaviour.PPagingOn) {
            ScoresScroller.horizontal = true;
        }
        else {
            ScoresScroller.vertical = true;
        }

        EraseImage.texture = EraseInactive;

        ErasePanel.anchoredPosition = new Vector2(ErasePanel.anchoredPosition.x, PanelHeight);
        AnnotationManager.SetBigAnnotationsRaycasts(false);

        // Reapplies the current menu so the tool that OnStartErase ended is set up again. Because
        // the state does not change, the entry checks at the top of OnSelectMenu do not fire.
        OnSelectMenu((int)CurrentState);
    }
    #endregion

    #region Draw

    /// <summary>
    /// In Draw, returns the colour of the first selected draw toggle. Every other state uses the
    /// first selected highlight toggle with its alpha replaced by HighlighterOpacity.
    /// </summary>
    public Color GetLineColor() {
        if (CurrentState == STUDIO_MENUS.Draw) {
            return DrawToggleGroup.ActiveToggles().FirstOrDefault().GetComponent<ColorToggleBehaviour>().Image.color;
        }

        Color color = HighlightToggleGroup.ActiveToggles().FirstOrDefault().GetComponent<ColorToggleBehaviour>().Image.color;
        color.a = VectorDrawerBehaviour.HighlighterOpacity;
        return color;
    }

    /// <summary>
    /// Same split as GetLineColor: the draw slider in Draw, the highlighter slider in any other
    /// state.
    /// </summary>
    public float GetLineWidth() {
        if (CurrentState == STUDIO_MENUS.Draw) {
            return DrawWidthSlider.value;
        }
        return HighlighterWidthSlider.value;
    }

    public int GetTextFontSize() {
        // Rounded to the nearest whole size, so 14.6 gives 15; Mathf.RoundToInt sends a .5 to the
        // even neighbour, so 12.5 gives 12.
        return Mathf.RoundToInt(TextFontSizeSlider.value);
    }

    public Color GetTextColor() {
        return TextToggleGroup.ActiveToggles().FirstOrDefault().GetComponent<ColorToggleBehaviour>().Image.color;
    }
    #endregion

    #region Undo

    /// <summary>
    /// Pushes a record on the undo stack and shows the undo icon at full strength.
    /// </summary>
    public void AddAction(APAction apa) {
        APActions.Add(apa);
        UndoImage.color = Color.white;
    }

    public void OnUndoButtonClick() {
        // With nothing to undo, the icon is dimmed and the click is ignored.
        if (APActions.Count == 0) {
            UndoImage.color = new Color(255, 255, 255, 0.4f);
            return;
        }
        APAction apa = APActions[APActions.Count - 1];
        APActions.RemoveAt(APActions.Count - 1);

        // Dims the icon when this pop emptied the stack.
        UndoImage.color = APActions.Count == 0 ? new Color(255, 255, 255, 0.4f) : Color.white;
        // Each record's fields are checked in the order annotation, line, text annotation, comment
        // box, and only the first non-null one is acted on.
        switch (apa.Type) {
            // Undoing a create removes the item only while it is still on the sheet, so an item
            // already removed is skipped.
            case AP_ACTION_TYPE.Create:
                if (apa.annotation != null) {
                    if (AnnotationManager.currentAnnotations.Contains(apa.annotation)) {
                        AnnotationManager.RemoveAnnotationFromSheet(apa.annotation);
                    }
                }
                else if (apa.line != null) {
                    if (AnnotationManager.currentLines.Contains(apa.line)) {
                        AnnotationManager.RemoveLineFromSheet(apa.line);
                    }
                }
                else if (apa.textAnnotation != null) {
                    if (AnnotationManager.currentTextAnnotations.Contains(apa.textAnnotation)) {
                        AnnotationManager.RemoveTextAnnotationFromSheet(apa.textAnnotation);
                    }
                }
                else if (apa.commentBox != null && AnnotationManager.currentCommentBoxes.Contains(apa.commentBox)) {
                    AnnotationManager.RemoveCommentBoxFromSheet(apa.commentBox);
                }
                break;

            // Undoing a delete adds the stored item back to the sheet without checking whether it
            // is already there.
            case AP_ACTION_TYPE.Delete:
                if (apa.annotation != null) {
                    AnnotationManager.AddNewAnnotationToSheet(apa.annotation);
                }
                else if (apa.line != null) {
                    AnnotationManager.AddNewLineToSheet(apa.line);
                }
                else if (apa.textAnnotation != null) {
                    AnnotationManager.AddNewTextAnnotationToSheet(apa.textAnnotation);
                }
                else if (apa.commentBox != null) {
                    AnnotationManager.AddNewCommentBoxToSheet(apa.commentBox);
                }
                break;

            // Only annotations and comment boxes are moved back. With PPagingOn the model position
            // is set; otherwise the on-screen RectTransform is moved and the manager updates the
            // position from it.
            case AP_ACTION_TYPE.Move:
                if (apa.annotation != null) {
                    if (AnnotationManager.currentAnnotations.Contains(apa.annotation)) {
                        if (StudioInitializerBehaviour.PPagingOn) {
                            apa.annotation.Position = apa.oldPos;
                        }
                        else {
                            var annotationBehaviourBC = AnnotationManager.GetBehaviourByAnnotation(apa.annotation);
                            if (annotationBehaviourBC != null) {
                                annotationBehaviourBC.GetComponent<RectTransform>().localPosition = (Vector3)apa.oldPos;
                                AnnotationManager.UpdateAnnotationPosition(annotationBehaviourBC);
                            }
                        }
                    }
                }
                else if (apa.commentBox != null && (AnnotationManager.currentCommentBoxes.Contains(apa.commentBox))) {
                    if (StudioInitializerBehaviour.PPagingOn) {
                        apa.commentBox.Position = apa.oldPos;
                    }
                    else {
                        var commentBoxBehaviourBC = AnnotationManager.GetBehaviourByCommentBox(apa.commentBox);
                        if (commentBoxBehaviourBC != null) {
                            commentBoxBehaviourBC.GetComponent<RectTransform>().localPosition = (Vector3)apa.oldPos;
                            AnnotationManager.UpdateCommentBoxPosition(commentBoxBehaviourBC);
                        }
                    }
                }
                break;
        }

        // With PPagingOn, the scroller refreshes its annotations so the model changes made above
        // show on screen.
        if (StudioInitializerBehaviour.PPagingOn) {
            AnnotationManager.PScroller.UpdateAnnotations();
        }
    }
    #endregion
}
