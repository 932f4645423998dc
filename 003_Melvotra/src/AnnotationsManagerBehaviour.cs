/*
 * Keeps the editable working copy of one annotation sheet of the current score and manages the
 * Unity objects that draw it. Each kind of mark has a data list paired with a behaviour list of
 * the same length: stamp annotations, drawn lines, text, comment boxes and generated note names. A
 * null slot in a behaviour list means that item has no game object yet, and every add, remove and
 * lookup relies on the two lists staying index-aligned. SetAnnotationSheet fills the lists from
 * the chosen sheet, edits change only the lists, and SaveAnnotationChanges or the create-sheet
 * coroutine copy them back into the score and write it to local storage. In scrolling mode
 * UpdateAnnotationAndLineGameObjects creates objects for items near the visible window and
 * destroys the rest, spreading the work over frames. When StudioInitializerBehaviour.PPagingOn is
 * set, that coroutine exits at once and PScroller is asked to refresh instead.
 */
using DG.Tweening;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using Melvotra;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using UnityEngine;
using UnityEngine.UI;

public class AnnotationsManagerBehaviour : SingletonMonoBehavior<AnnotationsManagerBehaviour>
{
    /// <summary>
    /// Base depth for line objects. The update coroutine passes this plus LineZPosOffset times the
    /// line's list index, so each line sits at its own z.
    /// </summary>
    public const float DefaultLineZPos = -2f;
    /// <summary>
    /// Step between line depths. For example, the line at index 3 gets -2 + 3 × 0.001 = -1.997.
    /// </summary>
    public const float LineZPosOffset = 0.001f;

    // ----------------------------------------------------- Variables - BEGIN ------------------------------------------------------
    #region Variables

    #region Public
    #region Prefabs
    [Header("----[Prefabs]----")]
    public NoteNameBehaviour NoteNamePrefab;
    public AnnotationBehaviour AnnotationPrefab;
    public LineBehaviour LinePrefab;
    public TextAnnotationBehaviour TextAnnotationPrefab;
    public CommentBoxBehaviour CommentBoxPrefab;
    #endregion

    #region Prefab containers
    [Header("----[Prefab containers]----")]
    public RectTransform ScoresContainer;
    /// <summary>
    /// The height of its rect is the visible window height used by the visibility test.
    /// </summary>
    public RectTransform ScoresScroller;
    #endregion

    #region Other
    [Header("----[Other Variables]----")]
    public Text SelectedAnnotationsText;
    public GameObject SelectedAnnotationSheetIsShared;
    public Canvas MainCanvas;
    public PagingImageLoaderBehaviour PagingImageLoader;
    public PScrollerBehaviour PScroller;
    public VectorDrawerBehaviour VectorDrawer;
    public Camera ScoresCamera;
    /// <summary>
    /// Score whose AnnotationSheets are indexed by CurrentAnnotationSheetId and written back on
    /// save.
    /// </summary>
    public Score CurrentScore;
    /// <summary>
    /// Panel entries searched by GetSpriteForAnnotation to map an ImageId to a sprite.
    /// </summary>
    public AnnotationCreationBehaviour[] AnnotationCreationsOnPanel;
    /// <summary>
    /// Index into CurrentScore.AnnotationSheets. A value at or past the count means no sheet, which
    /// SetAnnotationSheet treats as an empty working set. It is -1 until a sheet is chosen.
    /// </summary>
    public int CurrentAnnotationSheetId = -1;
    [HideInInspector]
    public List<Annotation> currentAnnotations = new List<Annotation>();
    [HideInInspector]
    public List<AnnotationBehaviour> currentAnnotationBehaviours = new List<AnnotationBehaviour>();
    [HideInInspector]
    public List<Line> currentLines = new List<Line>();
    [HideInInspector]
    public List<LineBehaviour> currentLineBehaviours = new List<LineBehaviour>();
    [HideInInspector]
    public List<TextAnnotation> currentTextAnnotations = new List<TextAnnotation>();
    [HideInInspector]
    public List<TextAnnotationBehaviour> currentTextAnnotationBehaviours = new List<TextAnnotationBehaviour>();
    [HideInInspector]
    public List<CommentBox> currentCommentBoxes = new List<CommentBox>();
    [HideInInspector]
    public List<CommentBoxBehaviour> currentCommentBoxBehaviours = new List<CommentBoxBehaviour>();
    [HideInInspector]
    public List<NoteName> currentNoteNames = new List<NoteName>();
    [HideInInspector]
    public List<NoteNameBehaviour> currentNoteNameBehaviours = new List<NoteNameBehaviour>();
    [HideInInspector]
    public float AnnotationTouchZoneMultiplier = 1.5f;
    /// <summary>
    /// Static, so it is shared by every instance. It is set by UpdateNoteNamesIndication and
    /// decides whether the update coroutine builds note-name objects.
    /// </summary>
    public static bool NoteNamesOn = true;
    public StudioMenuBehaviour StudioMenu;
    public Toggle MetronomeToggle;
    #endregion

    #region Create annotation
    [Header("----[Create annotation]----")]
    public Canvas CreateAnnotationPopUpCanvas;
    public InputField AnnotationSheetName;
    private string newAnnotationName;
    public Image WarningImage;
    public Text WarningText;
    public CanvasGroup CreateAnnotationSheetCanvasGroup;
    public Text LoadingText;
    #endregion

    #region Buttons
    [Header("----[Buttons]----")]
    public Button CreateAnnotationSheetButton;
    public Button EditAnnotationSheetButton;
    #endregion
    #endregion

    #region Public but hidden
    [HideInInspector]
    public bool CurrentFreezeState = true;
    [HideInInspector]
    public StudioInitializerBehaviour StudioInitializer;
    [HideInInspector]
    public int CommentBoxIndexToOpen = -1;
    #endregion

    #region Private
    /// <summary>
    /// Height margin added for stamp annotations and note names in the visibility test.
    /// </summary>
    private float DefaultAnnotationHeight = 70f;
    private ProductDownloaderBehaviour ProductDownloader;
    /// <summary>
    /// Blocks a second save through OnCreateAnnotationSheetSaveButtonClick while the creation
    /// coroutine is still running.
    /// </summary>
    private bool IsAddingNewAnnotationSheet = false;
    #endregion

    #region Private but hidden
    [HideInInspector]
    public bool CurrentCommentBoxEditableState = false;
    /// <summary>
    /// True while UpdateAnnotationAndLineGameObjects runs. A call made during that time only sets
    /// AnotherUpdatePending.
    /// </summary>
    private bool IsUpdating = false;
    /// <summary>
    /// Collapses any number of calls made during a running update into one rerun at its end.
    /// </summary>
    private bool AnotherUpdatePending = false;
    #endregion
    #endregion
    // ----------------------------------------------------- Variables - END --------------------------------------------------------

    // ----------------------------------------------------- Functions - BEGIN ------------------------------------------------------
    #region Functions

    protected override void CustomAwake()
    {
        base.CustomAwake();
        // Cached here because SetAnnotationSheet reads its CurrentInstrumentId when it builds note
        // names.
        ProductDownloader = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance;
        UpdateNoteNamesIndication();
    }
    #region Other functions

    public void UpdateNoteNamesIndication()
    {
        // Note names show only when the stored preference is exactly 1 (the default is 0, so off)
        // and the studio data says the score supports them.
        NoteNamesOn = PlayerPrefs.GetInt("ShowNoteNames", 0) == 1 && PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.SupportsNoteNames;
    }

    /// <summary>
    /// Switches the working set to sheet sheetId, or to an empty set when sheetId is at or past the
    /// sheet count. It also updates the label, the create/edit buttons and the shared flag. Old
    /// objects are destroyed here only in scrolling mode; in paged mode the lists are simply
    /// replaced. The new lists start with null behaviour slots, so no objects exist until the
    /// visibility update or PScroller builds them.
    /// </summary>
    public void SetAnnotationSheet(int sheetId, string name)
    {
        if (sheetId < CurrentScore.AnnotationSheets.Count)
        {
            // Opening a sheet clears its stored notification flag. The key is built from the
            // sheet's ToString, and nothing is written when the flag was not set.
            if (PlayerPrefs.GetInt("AnnotationSheetNotificationWithId" + CurrentScore.AnnotationSheets[sheetId].ToString(), 0) == 1)
            {
                PlayerPrefs.SetInt("AnnotationSheetNotificationWithId" + CurrentScore.AnnotationSheets[sheetId].ToString(), 0);
                PlayerPrefs.Save();
            }
        }

        // A null name keeps the label's current text, read here before the loading word replaces
        // it below.
        name = name == null ? SelectedAnnotationsText.text : name;
        CurrentAnnotationSheetId = sheetId;
        SelectedAnnotationsText.text = VOCABULARY.Loading.Get();
        if (!StudioInitializerBehaviour.PPagingOn)
        {
            foreach (AnnotationBehaviour ab in currentAnnotationBehaviours)
            {
                if (ab != null)
                {
                    Destroy(ab.gameObject);
                }
            }

            foreach (LineBehaviour lb in currentLineBehaviours)
            {
                if (lb != null)
                {
                    Destroy(lb.gameObject);
                }
            }

            foreach (TextAnnotationBehaviour tab in currentTextAnnotationBehaviours)
            {
                if (tab != null)
                {
                    Destroy(tab.gameObject);
                }
            }

            foreach (CommentBoxBehaviour cb in currentCommentBoxBehaviours)
            {
                if (cb != null)
                {
                    // An open comment box has its details closed before its object is destroyed.
                    if (cb.IsOpen)
                    {
                        cb.CloseDetails();
                    }
                    Destroy(cb.gameObject);
                }
            }

            foreach (NoteNameBehaviour nnb in currentNoteNameBehaviours)
            {
                if (nnb != null)
                {
                    Destroy(nnb.gameObject);
                }
            }
        }

        // Every data list and behaviour list is replaced by a new empty list at the same point, so
        // all pairs restart aligned.
        currentAnnotations = new List<Annotation>();
        currentAnnotationBehaviours = new List<AnnotationBehaviour>();
        currentLines = new List<Line>();
        currentLineBehaviours = new List<LineBehaviour>();
        currentTextAnnotations = new List<TextAnnotation>();
        currentTextAnnotationBehaviours = new List<TextAnnotationBehaviour>();
        currentCommentBoxes = new List<CommentBox>();
        currentCommentBoxBehaviours = new List<CommentBoxBehaviour>();
        currentNoteNames = new List<NoteName>();
        currentNoteNameBehaviours = new List<NoteNameBehaviour>();
        // Note names come from the studio data holder's CurrentScore, not from this class's
        // CurrentScore field. There is one entry per visual note of every measure, in measure
        // order and then note order, placed at the note's x and the measure's y.
        if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.SupportsNoteNames) {
            for (int i = 0; i < PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.Measures.Count; i++) {
                for (int j = 0; j < PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.Measures[i].VisualNotes.Count; j++) {
                    currentNoteNames.Add(new NoteName(new Vector2(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.Measures[i].VisualNotes[j].PosX, 
                                                        PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.Measures[i].PosY), 
                                                        PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.Measures[i].LineId, 
                                                        PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.Measures[i].VisualNotes[j].KeyCode, 
                                                        PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.Measures[i].VisualNotes[j].Alter,
                                                        PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.Measures[i].VisualNotes[j].PosX,
                                                        PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.Measures[i].PosY,
                                                        PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.Measures[i].Height,
                                                        ProductDownloader.CurrentInstrumentId));
                    currentNoteNameBehaviours.Add(null);
                }                
            }
            // Each note's smallest distance to its neighbours is computed over the whole list
            // before grouping starts.
            for (int i = 0; i < currentNoteNames.Count; i++)
            {
                currentNoteNames[i].SetMinNeighbourDistance(NoteNameBehaviour.GetMinNeighbourDistance(currentNoteNames, i));
            }
            // Groups runs of crowded notes that share one PosX. The first note of a run keeps its
            // distance, and each later note gets a negative stack position. Example: three
            // consecutive notes at PosX 50, each closer than 0.1 to a neighbour, leave the first
            // unchanged and give the second -1 and the third -2. A following crowded note at PosX
            // 60 starts a new run with position 1. Any note at 0.1 or more ends the run. A
            // lastPosX of 0 means no run is open.
            float lastPosX = 0;
            float position = 0;
            for (int i = 0; i < currentNoteNames.Count; i++)
            {
                if (currentNoteNames[i].MinNeighbourDistance >= 0.1f) 
                {
                    lastPosX = 0;
                    position = 0;
                }
                else
                {
                    if (lastPosX == 0)
                    {
                        lastPosX = currentNoteNames[i].PosX;
                        position++;
                    }
                    else if (lastPosX == currentNoteNames[i].PosX)
                    {
                        currentNoteNames[i].SetMinNeighbourDistance(-position);
                        position++;
                    }
                    else
                    {
                        lastPosX = currentNoteNames[i].PosX;
                        position = 1;
                    }
                }
                
            }
        }
        // Ids that are out of range fall to the else branch, which leaves the working set empty
        // and shows the create button.
        if (CurrentAnnotationSheetId < CurrentScore.AnnotationSheets.Count)
        {
            foreach (Annotation a in CurrentScore.AnnotationSheets[CurrentAnnotationSheetId].Annotations)
            {
                currentAnnotations.Add(a);
                currentAnnotationBehaviours.Add(null);
            }
            foreach (Line l in CurrentScore.AnnotationSheets[CurrentAnnotationSheetId].Lines)
            {
                currentLines.Add(l);
                currentLineBehaviours.Add(null);
            }
            foreach (TextAnnotation ta in CurrentScore.AnnotationSheets[CurrentAnnotationSheetId].TextAnnotations)
            {
                currentTextAnnotations.Add(ta);
                currentTextAnnotationBehaviours.Add(null);
            }
            foreach (CommentBox cb in CurrentScore.AnnotationSheets[CurrentAnnotationSheetId].CommentBoxes)
            {
                currentCommentBoxes.Add(cb);
                currentCommentBoxBehaviours.Add(null);
            }
            // Official sheets show the create button and hide edit; other sheets do the reverse,
            // since ShowCreateAnnotationSheetButton always toggles both buttons.
            if (CurrentScore.AnnotationSheets[CurrentAnnotationSheetId].IsOfficial)
            {
                ShowCreateAnnotationSheetButton(true);
            }
            else
            {
                ShowCreateAnnotationSheetButton(false);
            }
            // The shared indicator shows whenever SharingStatus is above 0.
            SelectedAnnotationSheetIsShared.SetActive(CurrentScore.AnnotationSheets[CurrentAnnotationSheetId].SharingStatus > 0);
        }
        else
        {
            ShowCreateAnnotationSheetButton(true);
            SelectedAnnotationSheetIsShared.SetActive(false);
        }
        // The name goes back on the label only after the rebuild. The initializer is told the
        // requested id even when that id was out of range.
        SelectedAnnotationsText.text = name;
        StudioInitializer.MarkSelectedAnnotationSheet(sheetId);
    }

    #region Heavy object manipulations
    #region Annotations
    /// <summary>
    /// Appends the item with an empty behaviour slot. In scrolling mode it also refreshes the image
    /// loader's view; in paged mode nothing more happens here.
    /// </summary>
    public void AddNewAnnotationToSheet(Annotation a)
    {
        currentAnnotations.Add(a);
        currentAnnotationBehaviours.Add(null);

        if (!StudioInitializerBehaviour.PPagingOn)
        {
            PagingImageLoader.UpdateView();
        }
    }

    /// <summary>
    /// Removes the entries at the behaviour's index from both lists, which keeps them aligned, and
    /// then destroys the object. The behaviour must be in the list, because IndexOf returns -1
    /// otherwise and RemoveAt(-1) throws.
    /// </summary>
    public void RemoveAnnotationFromSheet(AnnotationBehaviour ab)
    {
        int index = currentAnnotationBehaviours.IndexOf(ab);
        currentAnnotations.RemoveAt(index);
        currentAnnotationBehaviours.RemoveAt(index);
        Destroy(ab.gameObject);
    }

    /// <summary>
    /// Finds the index by data item and destroys the object in that slot before removing both
    /// entries, so the item must currently have an object.
    /// </summary>
    public void RemoveAnnotationFromSheet(Annotation a)
    {
        int index = currentAnnotations.IndexOf(a);
        Destroy(currentAnnotationBehaviours[index].gameObject);
        currentAnnotations.RemoveAt(index);
        currentAnnotationBehaviours.RemoveAt(index);
    }

    /// <summary>
    /// In paged mode the stored y is the anchored y plus the unscaled heights of the current page
    /// and every page after it. Example: page heights 1000, 1200 and 900 with current page id 1
    /// give 900 + 1200 = 2100, so an anchored y of -300 is stored as 1800. In scrolling mode the
    /// local position is stored unchanged.
    /// </summary>
    public void UpdateAnnotationPosition(AnnotationBehaviour ab)
    {
        int index = currentAnnotationBehaviours.IndexOf(ab);
        if (StudioInitializerBehaviour.PPagingOn)
        {
            float height = 0;
            for (int i = PScroller.PageContainerUnscaledHeight.Count - 1; i >= PScroller.CurPage.PageId; i--)
            {
                height += PScroller.PageContainerUnscaledHeight[i];
            }
            currentAnnotations[index].Position = new Vector2(ab.GetComponent<RectTransform>().anchoredPosition.x, ab.GetComponent<RectTransform>().anchoredPosition.y + height);
        }
        else
        {
            currentAnnotations[index].Position = new Vector2(ab.GetComponent<RectTransform>().localPosition.x, ab.GetComponent<RectTransform>().localPosition.y);
        }
    }

    /// <summary>
    /// Pairs the two lists through their shared index, so the behaviour must be present in the
    /// list.
    /// </summary>
    public Annotation GetAnnotationByBehaviour(AnnotationBehaviour ab)
    {
        int index = currentAnnotationBehaviours.IndexOf(ab);
        return currentAnnotations[index];
    }

    /// <summary>
    /// Returns the item's slot, which is null while the item has no object.
    /// </summary>
    public AnnotationBehaviour GetBehaviourByAnnotation(Annotation a)
    {
        int index = currentAnnotations.IndexOf(a);
        return currentAnnotationBehaviours[index];
    }

    #endregion

    #region Lines
    /// <summary>
    /// Follows the same pattern as AddNewAnnotationToSheet, for drawn lines.
    /// </summary>
    public void AddNewLineToSheet(Line l)
    {
        currentLines.Add(l);
        currentLineBehaviours.Add(null);

        if (!StudioInitializerBehaviour.PPagingOn)
        {
            PagingImageLoader.UpdateView();
        }
    }

    public void RemoveLineFromSheet(LineBehaviour lb)
    {
        int index = currentLineBehaviours.IndexOf(lb);
        currentLines.RemoveAt(index);
        currentLineBehaviours.RemoveAt(index);
        Destroy(lb.gameObject);
    }

    /// <summary>
    /// The line must currently have an object, because its slot is destroyed before both entries
    /// are removed.
    /// </summary>
    public void RemoveLineFromSheet(Line l)
    {
        int index = currentLines.IndexOf(l);
        Destroy(currentLineBehaviours[index].gameObject);
        currentLines.RemoveAt(index);
        currentLineBehaviours.RemoveAt(index);
    }

    /// <summary>
    /// Lines store their local position in both modes, with no paged height offset.
    /// </summary>
    public void UpdateLinePosition(LineBehaviour lb)
    {
        int index = currentLineBehaviours.IndexOf(lb);
        currentLines[index].Position = new Vector2(lb.GetComponent<RectTransform>().localPosition.x, lb.GetComponent<RectTransform>().localPosition.y);
    }

    public Line GetLineByBehaviour(LineBehaviour lb)
    {
        int index = currentLineBehaviours.IndexOf(lb);
        return currentLines[index];
    }
    #endregion

    #region Text annotations
    /// <summary>
    /// Follows the same pattern as AddNewAnnotationToSheet, for text annotations.
    /// </summary>
    public void AddNewTextAnnotationToSheet(TextAnnotation ta)
    {
        currentTextAnnotations.Add(ta);
        currentTextAnnotationBehaviours.Add(null);

        if (!StudioInitializerBehaviour.PPagingOn)
        {
            PagingImageLoader.UpdateView();
        }
    }

    public void RemoveTextAnnotationFromSheet(TextAnnotationBehaviour tab)
    {
        int index = currentTextAnnotationBehaviours.IndexOf(tab);
        currentTextAnnotations.RemoveAt(index);
        currentTextAnnotationBehaviours.RemoveAt(index);
        Destroy(tab.gameObject);
    }

    public void RemoveTextAnnotationFromSheet(TextAnnotation ta)
    {
        int index = currentTextAnnotations.IndexOf(ta);
        Destroy(currentTextAnnotationBehaviours[index].gameObject);
        currentTextAnnotations.RemoveAt(index);
        currentTextAnnotationBehaviours.RemoveAt(index);
    }

    public TextAnnotation GetTextAnnotationByBehaviour(TextAnnotationBehaviour tab)
    {
        int index = currentTextAnnotationBehaviours.IndexOf(tab);
        return currentTextAnnotations[index];
    }
    #endregion

    #region Comment boxes
    /// <summary>
    /// The next comment box number is one more than the highest in use. For example, titles 1, 4
    /// and 2 give 5, and an empty sheet gives 1; gaps are never refilled.
    /// </summary>
    public int GetNewCommentBoxNumericTitle()
    {
        int maxNumericTitle = 0;
        for (int i = 0; i < currentCommentBoxes.Count; i++)
        {
            if (currentCommentBoxes[i].NumericTitle > maxNumericTitle)
            {
                maxNumericTitle = currentCommentBoxes[i].NumericTitle;
            }
        }
        return maxNumericTitle + 1;
    }
    public void AddNewCommentBoxToSheet(CommentBox cb)
    {
        Debug.Log("AddNewCommentBoxToSheet");
        currentCommentBoxes.Add(cb);
        currentCommentBoxBehaviours.Add(null);

        if (!StudioInitializerBehaviour.PPagingOn)
        {
            PagingImageLoader.UpdateView();
        }
    }

    /// <summary>
    /// Accepts a null behaviour or one that is not in the list. If the removed box is open and is
    /// also the one queued to reopen, the queue is cleared so the box is not opened again.
    /// </summary>
    public void RemoveCommentBoxFromSheet(CommentBoxBehaviour cbb)
    {
        int index = currentCommentBoxBehaviours.IndexOf(cbb);
        if(cbb != null && cbb.IsOpen)
        {
            if(CommentBoxIndexToOpen == index)
            {
                CommentBoxIndexToOpen = -1;
            }
            cbb.CloseDetails();
        }
        if(index > -1)
        {
            currentCommentBoxes.RemoveAt(index);
            currentCommentBoxBehaviours.RemoveAt(index);
        }
        if(cbb != null)
        {
            Destroy(cbb.gameObject);
        }
    }

    /// <summary>
    /// The data item must be in the list, but its behaviour slot may be null.
    /// </summary>
    public void RemoveCommentBoxFromSheet(CommentBox cb)
    {
        int index = currentCommentBoxes.IndexOf(cb);
        if(currentCommentBoxBehaviours[index] != null && currentCommentBoxBehaviours[index].IsOpen)
        {
            if (CommentBoxIndexToOpen == index)
            {
                CommentBoxIndexToOpen = -1;
            }
            currentCommentBoxBehaviours[index].CloseDetails();
        }
        if (currentCommentBoxBehaviours[index] != null)
        {
            Destroy(currentCommentBoxBehaviours[index].gameObject);
        }
        currentCommentBoxes.RemoveAt(index);
        currentCommentBoxBehaviours.RemoveAt(index);
    }

    public CommentBox GetCommentBoxByBehaviour(CommentBoxBehaviour cbb)
    {
        int index = currentCommentBoxBehaviours.IndexOf(cbb);
        return currentCommentBoxes[index];
    }

    public CommentBoxBehaviour GetBehaviourByCommentBox(CommentBox cb)
    {
        int index = currentCommentBoxes.IndexOf(cb);
        return currentCommentBoxBehaviours[index];
    }

    public void UpdateCommentBoxPosition(CommentBoxBehaviour cb)
    {
        int index = currentCommentBoxBehaviours.IndexOf(cb);
        if (StudioInitializerBehaviour.PPagingOn)
        {
            float height = 0;
            for (int i = PScroller.PageContainerUnscaledHeight.Count - 1; i >= PScroller.CurPage.PageId; i--)
            {
                height += PScroller.PageContainerUnscaledHeight[i];
            }
            currentCommentBoxes[index].Position = new Vector2(cb.GetComponent<RectTransform>().anchoredPosition.x, cb.GetComponent<RectTransform>().anchoredPosition.y + height);
        }
        else
        {
            currentCommentBoxes[index].Position = new Vector2(cb.GetComponent<RectTransform>().localPosition.x, cb.GetComponent<RectTransform>().localPosition.y);
        }
        // The line id is recomputed from the stored y after every move, so it follows the box to
        // its new position.
        currentCommentBoxes[index].LineId = SETTINGS.GetLineId( currentCommentBoxes[index].Position.y );
    }

    /// <summary>
    /// Copies the behaviour's edited fields into its data item. A behaviour that is not in the list
    /// is ignored.
    /// </summary>
    public void UpdateCommentBoxData(CommentBoxBehaviour cb)
    {
        
        int index = currentCommentBoxBehaviours.IndexOf(cb);
        if (index >= 0)
        {
            currentCommentBoxes[index].Title = cb.Title.text;
            // Platform newlines are stored as the marker "|||"; any other line endings are left as
            // they are.
            currentCommentBoxes[index].Description = cb.Description.text.Replace(Environment.NewLine, "|||");
            // Each call stamps the current local time as the edit date, using
            // SETTINGS.CB_DATE_FORMAT.
            currentCommentBoxes[index].EditDate = DateTime.Now.ToString(SETTINGS.CB_DATE_FORMAT);
            currentCommentBoxes[index].FontSize = cb.DescriptionText.fontSize;
            currentCommentBoxes[index].TextColor = cb.DescriptionText.color;
            // The title size is taken from the title text's best-fit maximum, not from its
            // fontSize.
            currentCommentBoxes[index].TitleFontSize = cb.TitleText.resizeTextMaxSize;
            currentCommentBoxes[index].TitleTextColor = cb.TitleText.color;
            currentCommentBoxes[index].Width = cb.DetailsRect.sizeDelta.x;
            currentCommentBoxes[index].NeedHighlight = cb.NeedHighlight;
        }
    }
    #endregion

    #region Creating game objects
    /// <summary>
    /// Takes its sprite from the panel entry with the matching ImageId, or null when none matches.
    /// The object is parented to ScoresContainer at unit scale and the stored local position, and
    /// gets the current freeze state. Frozen annotations do not block raycasts.
    /// </summary>
    public AnnotationBehaviour CreateAnnotationGameObject(Annotation annotation)
    {
        AnnotationBehaviour ab = Instantiate(AnnotationPrefab);
        ab.AnnotationManager = this;
        ab.SetImage(GetSpriteForAnnotation(annotation.ImageId), annotation.ImageId);
        ab.transform.SetParent(ScoresContainer);
        ab.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
        ab.GetComponent<RectTransform>().localPosition = new Vector3(annotation.Position.x, annotation.Position.y, 0);
        ab.MainCanvasScaler = MainCanvas.GetComponent<CanvasScaler>();
        ab.SetFrozen(CurrentFreezeState);
        ab.GetComponent<CanvasGroup>().blocksRaycasts = !CurrentFreezeState;
        return ab;
    }

    public NoteNameBehaviour CreateNoteNameGameObject(NoteName noteName)
    {
        // Created directly under ScoresContainer. A negative MinNeighbourDistance set by the
        // grouping in SetAnnotationSheet is passed on unchanged.
        NoteNameBehaviour nb = Instantiate(NoteNamePrefab, ScoresContainer);
        nb.SetData(noteName.KeyCode, noteName.Alter, noteName.PosX, noteName.MeasurePosY, noteName.MeasureHeight, noteName.InstrumentId);
        nb.SetMinNeighbourDistance(noteName.MinNeighbourDistance);
        return nb;
    }

    /// <summary>
    /// Lines take raycasts only while erase mode is on. Setting localPosition fixes the depth
    /// first; anchoredPosition then sets x and y and leaves z as it is.
    /// </summary>
    public LineBehaviour CreateLineGameObject(Line line, float zPosition = DefaultLineZPos)
    {
        LineBehaviour lb = Instantiate(LinePrefab);
        lb.AnnotationManager = this;
        lb.SetData(line.Points, line.LineWidth, line.LineColor, false);
        lb.SetRaycast(StudioMenuBehaviour.EraseModeOn);
        lb.transform.SetParent(ScoresContainer);
        lb.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
        lb.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, zPosition);
        lb.GetComponent<RectTransform>().anchoredPosition = new Vector2(line.Position.x, line.Position.y);
        return lb;
    }

    /// <summary>
    /// Text takes raycasts only while erase mode is on, and sits at depth 0 at its stored anchored
    /// position.
    /// </summary>
    public TextAnnotationBehaviour CreateTextAnnotationGameObject(TextAnnotation ta)
    {
        TextAnnotationBehaviour tab = Instantiate(TextAnnotationPrefab);
        tab.AnnotationManager = this;
        tab.SetData(ta.Text, ta.FontSize, ta.TextColor);
        tab.Text.raycastTarget = StudioMenuBehaviour.EraseModeOn;
        tab.transform.SetParent(ScoresContainer);
        tab.GetComponent<RectTransform>().localScale = Vector3.one;
        tab.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
        tab.GetComponent<RectTransform>().anchoredPosition = new Vector2(ta.Position.x, ta.Position.y);
        return tab;
    }

    /// <summary>
    /// Besides its stored data, the box gets the canvas scaler and the scores camera, and is placed
    /// at its stored anchored position under ScoresContainer.
    /// </summary>
    public CommentBoxBehaviour CreateCommentBoxGameObject(CommentBox cb)
    {
        CommentBoxBehaviour cbb = Instantiate(CommentBoxPrefab);
        cbb.AnnotationManager = this;
        cbb.MainCanvasScaler = MainCanvas.GetComponent<CanvasScaler>();
        cbb.SetData(cb.NumericTitle, cb.Title, cb.Description, cb.FontSize, cb.TextColor, cb.TitleFontSize, cb.TitleTextColor, cb.Width, cb.NeedHighlight, cb.EditDate);
        cbb.ScoresCamera = ScoresCamera;
        cbb.transform.SetParent(ScoresContainer);
        cbb.GetComponent<RectTransform>().localScale = Vector3.one;
        cbb.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
        cbb.GetComponent<RectTransform>().anchoredPosition = new Vector2(cb.Position.x, cb.Position.y);
        return cbb;
    }
    #endregion

    #region Creating new annotation sheet
    /// <summary>
    /// The name is passed through DownloadManager.ProcessRecordingName and the input is cleared
    /// before the coroutine starts. The guard flag stays set until the coroutine ends.
    /// </summary>
    public void OnCreateAnnotationSheetSaveButtonClick(GameObject target)
    {
        if (IsAddingNewAnnotationSheet)
        {
            Debug.Log("cannot save two times");
            return;
        }
        Debug.Log("Starting save");
        IsAddingNewAnnotationSheet = true;
        newAnnotationName = DownloadManager.ProcessRecordingName(AnnotationSheetName.text, false, "Name");
        AnnotationSheetName.text = "";
        StartCoroutine(AddNewAnnotationSheetCoroutine(target));
    }

    IEnumerator AddNewAnnotationSheetCoroutine(GameObject target)
    {
        // The new sheet is built from new objects made from the working lists' fields, so it
        // carries any unsaved edits of the current sheet. Comment boxes get a line id of -1 here.
        string currentTimestamp = DateTime.Now.ToString(SETTINGS.DATE_FORMAT);
        AnnotationSheet annotationSheet = new AnnotationSheet(0, new VocabularyTerm(newAnnotationName), false, "", "", 0, currentTimestamp, -1);

        for (int i = 0; i < currentAnnotations.Count; i++)
        {
            annotationSheet.AddAnnotation(new Annotation(currentAnnotations[i].ImageId, currentAnnotations[i].Position, currentAnnotations[i].LineId));
        }
        for (int i = 0; i < currentLines.Count; i++)
        {
            annotationSheet.AddLine(new Line(currentLines[i].Position, currentLines[i].LineWidth, currentLines[i].LineColor, currentLines[i].Points, currentLines[i].LineId));
        }
        for (int i = 0; i < currentTextAnnotations.Count; i++)
        {
            annotationSheet.AddTextAnnotation(new TextAnnotation(currentTextAnnotations[i].Text, currentTextAnnotations[i].Position, currentTextAnnotations[i].FontSize, currentTextAnnotations[i].TextColor, currentTextAnnotations[i].LineId));
        }
        for (int i = 0; i < currentCommentBoxes.Count; i++)
        {
            annotationSheet.AddCommentBox(new CommentBox(currentCommentBoxes[i].Position, currentCommentBoxes[i].NumericTitle, currentCommentBoxes[i].Title, currentCommentBoxes[i].Description,
                                                            currentCommentBoxes[i].FontSize, currentCommentBoxes[i].TextColor, currentCommentBoxes[i].TitleFontSize, currentCommentBoxes[i].TitleTextColor,
                                                            currentCommentBoxes[i].Width, currentCommentBoxes[i].NeedHighlight, currentCommentBoxes[i].EditDate, -1));
        }
        // The order matters. The sheet is appended and stored, then selected as the last index,
        // which rebuilds the working lists from it before editing is enabled.
        CurrentScore.AnnotationSheets.Add(annotationSheet);
        StudioInitializer.CreateAnnotationSheetPopUp();
        ProductDownloader.SaveAnnotationsSheetsToLocalStorage(CurrentScore.ScoreId);
        SetAnnotationSheet(CurrentScore.AnnotationSheets.Count - 1, annotationSheet.Name.Get());
        if (StudioInitializerBehaviour.PPagingOn)
        {
            PScroller.UpdateAnnotations();
        }
        // A new sheet opens ready for editing, with annotations unfrozen and comment boxes
        // editable.
        FreezeAnnotations(false);
        SetCommentBoxEditable(true);
        target.GetComponent<PopUpCanvasBackgroundButton>().OnClick();
        // Three frames pass after the popup closes before menu 1 is selected. The double-save
        // guard is lifted only after that.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        StudioMenu.OnSelectMenu(1);
        IsAddingNewAnnotationSheet = false;
        // Records the creation as an analytics event, with the score id and song id.
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreButton, new Dictionary<string, string>() { { "Button Name", "Create Annotation Sheet" },
                                                                                   { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString() },
                                                                                   { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() }});
        yield break;
    }
    #endregion

    #region Editing existing annotation sheet
    /// <summary>
    /// Rebuilds the working set from the stored sheet, dropping every unsaved edit, and keeps the
    /// label's text as the name.
    /// </summary>
    public void DiscardAnnotationChanges()
    {
        SetAnnotationSheet(CurrentAnnotationSheetId, SelectedAnnotationsText.text);
    }
    /// <summary>
    /// Writes the working lists back into the current sheet. Open comment boxes are closed first,
    /// the sheet is emptied, and a new object built from each list item is added in list order.
    /// CurrentAnnotationSheetId must index an existing sheet.
    /// </summary>
    public void SaveAnnotationChanges()
    {
        Debug.Log("SaveAnnotationChanges");
        if (StudioInitializerBehaviour.PPagingOn)
        {
            PScroller.CurPage.CloseCommentBoxes(true);
        }
        else
        {
            // In scrolling mode, a box whose CloseDetails returns true is opened again straight
            // away, so it stays open on screen after saving.
            for (int i = 0; i < currentCommentBoxBehaviours.Count; i++)
            {
                if (currentCommentBoxBehaviours[i] != null && currentCommentBoxBehaviours[i].IsOpen)
                {
                    if (currentCommentBoxBehaviours[i].CloseDetails())
                    {
                        currentCommentBoxBehaviours[i].OpenDetails();
                    }
                }
            }
        }
        CurrentScore.AnnotationSheets[CurrentAnnotationSheetId].RemoveEverything();
        for (int i = 0; i < currentAnnotations.Count; i++)
        {
            CurrentScore.AnnotationSheets[CurrentAnnotationSheetId].AddAnnotation(new Annotation(currentAnnotations[i].ImageId, currentAnnotations[i].Position, currentAnnotations[i].LineId));
        }
        for (int i = 0; i < currentLines.Count; i++)
        {
            CurrentScore.AnnotationSheets[CurrentAnnotationSheetId].AddLine(new Line(currentLines[i].Position, currentLines[i].LineWidth, currentLines[i].LineColor, currentLines[i].Points, currentLines[i].LineId));
        }
        for (int i = 0; i < currentTextAnnotations.Count; i++)
        {
            CurrentScore.AnnotationSheets[CurrentAnnotationSheetId].AddTextAnnotation(new TextAnnotation(currentTextAnnotations[i].Text, currentTextAnnotations[i].Position, currentTextAnnotations[i].FontSize, currentTextAnnotations[i].TextColor, currentTextAnnotations[i].LineId));
        }
        for (int i = 0; i < currentCommentBoxes.Count; i++)
        {
            CurrentScore.AnnotationSheets[CurrentAnnotationSheetId].AddCommentBox(new CommentBox(currentCommentBoxes[i].Position, currentCommentBoxes[i].NumericTitle, 
                                                                                                 currentCommentBoxes[i].Title, currentCommentBoxes[i].Description, currentCommentBoxes[i].FontSize,
                                                                                                 currentCommentBoxes[i].TextColor, currentCommentBoxes[i].TitleFontSize,
                                                                                                 currentCommentBoxes[i].TitleTextColor, currentCommentBoxes[i].Width, currentCommentBoxes[i].NeedHighlight, currentCommentBoxes[i].EditDate,
                                                                                                 currentCommentBoxes[i].LineId));
        }
        // PScroller.UpdateAnnotations can change CommentBoxIndexToOpen, so the value is saved
        // before the call and restored after it.
        if (StudioInitializerBehaviour.PPagingOn)
        {
            int prevIndex = CommentBoxIndexToOpen;
            StudioInitializer.PScroller.UpdateAnnotations();
            CommentBoxIndexToOpen = prevIndex;
        }
        ProductDownloader.SaveAnnotationsSheetsToLocalStorage(CurrentScore.ScoreId);
    }

    /// <summary>
    /// Turns the metronome off before the popup opens, then focuses the name field so typing can
    /// start at once.
    /// </summary>
    public void OnCreateAnnotationPopUpOpen()
    {
        if (MetronomeToggle.isOn)
        {
            MetronomeToggle.isOn = false;
        }
        BasicObjects.Instance.PopupInitializer.OpenPopup(CreateAnnotationPopUpCanvas);
        AnnotationSheetName.Select();
        AnnotationSheetName.ActivateInputField();
    }

    /// <summary>
    /// Server id of the sheet that was current when editing began; set by
    /// OnEditAnnotationButtonClick.
    /// </summary>
    public int EditedAnnotationSheetServerId;
    public void OnEditAnnotationButtonClick()
    {
        if (MetronomeToggle.isOn)
        {
            MetronomeToggle.isOn = false;
        }
        // Reads the server id from the current sheet, so CurrentAnnotationSheetId must be in range
        // before menu 1 is selected.
        EditedAnnotationSheetServerId = CurrentScore.AnnotationSheets[CurrentAnnotationSheetId].ServerId;
        StudioMenu.OnSelectMenu(1);
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreButton, new Dictionary<string, string>() { { "Button Name", "Edit Annotation Sheet" },
                                                                                   { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString() },
                                                                                   { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() }});
    }

    /// <summary>
    /// Stores the state and applies it to every comment box that has an object; empty slots are
    /// skipped.
    /// </summary>
    public void SetCommentBoxEditable(bool isEditable)
    {
        CurrentCommentBoxEditableState = isEditable;
        for (int i = 0; i < currentCommentBoxBehaviours.Count; i++)
        {
            if (currentCommentBoxBehaviours[i] != null)
            {
                currentCommentBoxBehaviours[i].SetEditable(isEditable);
            }
        }
    }

    /// <summary>
    /// Annotations and measure buttons get opposite states. Frozen annotations ignore raycasts
    /// while measure buttons become interactive; unfrozen annotations take input while measure
    /// buttons stop. FindObjectsOfType returns only active measure buttons.
    /// </summary>
    public void FreezeAnnotations(bool freezeAnnotations)
    {
        CurrentFreezeState = freezeAnnotations;
        for (int i = 0; i < currentAnnotationBehaviours.Count; i++)
        {
            if (currentAnnotationBehaviours[i] != null)
            {
                currentAnnotationBehaviours[i].SetFrozen(freezeAnnotations);
                currentAnnotationBehaviours[i].GetComponent<CanvasGroup>().blocksRaycasts = !freezeAnnotations;
            }
        }
        MeasureButtonBehaviour[] buttons = FindObjectsOfType<MeasureButtonBehaviour>();
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].GetComponent<CanvasGroup>().interactable = freezeAnnotations;
            buttons[i].GetComponent<CanvasGroup>().blocksRaycasts = freezeAnnotations;
        }
    }
    #endregion

    private void ShowCreateAnnotationSheetButton(bool show)
    {
        CreateAnnotationSheetButton.gameObject.SetActive(show);
        EditAnnotationSheetButton.gameObject.SetActive(!show);
    }

    /// <summary>
    /// Linear search of the panel, where the first matching ImageId wins; returns null when no
    /// entry matches.
    /// </summary>
    public Sprite GetSpriteForAnnotation(int id)
    {
        for(int i = 0; i < AnnotationCreationsOnPanel.Length; i++)
        {
            if (id == AnnotationCreationsOnPanel[i].ImageId)
            {
                return AnnotationCreationsOnPanel[i].GetComponent<Image>().sprite;
            }
        }
        return null;
    }
    #endregion
    #endregion

    #region Coroutines

    /// <summary>
    /// Stops a running update if it is tracked in MyCoroutine and clears the busy flag. It then
    /// starts a fresh swipe update, which never pauses after creating an object.
    /// </summary>
    public void UpdateAnnotationsForSwipe()
    {
        if (IsUpdating)
        {
            if (MyCoroutine != null)
            {
                StopCoroutine(MyCoroutine);
            }
            IsUpdating = false;
        }
        StartCoroutine(UpdateAnnotationAndLineGameObjects(true, true));
    }

    /// <summary>
    /// Only lines and text annotations change here; stamps and comment boxes are left alone.
    /// </summary>
    public void SetBigAnnotationsRaycasts(bool newRaycast)
    {
        foreach (LineBehaviour lb in currentLineBehaviours)
        {
            if (lb != null)
            {
                lb.SetRaycast(newRaycast);
            }
        }
        foreach (TextAnnotationBehaviour tab in currentTextAnnotationBehaviours)
        {
            if (tab != null)
            {
                tab.Text.raycastTarget = newRaycast;
            }
        }
    }

    /// <summary>
    /// Holds the rerun started at the end of an update so that it can be stopped; it is cleared
    /// when an update finishes.
    /// </summary>
    public IEnumerator MyCoroutine;
    /// <summary>
    /// Creates objects for items inside the visible window plus a margin and destroys those outside
    /// it, in this order: lines, text, stamps, note names, comment boxes. With updateNow false it
    /// pauses one frame after each create or destroy. With updateNow true and no swipe, lines, text
    /// and comment boxes pause after a creation with about 90% chance, while stamps and note names
    /// pause on every numberOfAnnotationsCreatedToSkipFrame-th creation.
    /// </summary>
    public IEnumerator UpdateAnnotationAndLineGameObjects(bool updateNow, bool updateForSwipe = false)
    {
        if (StudioInitializerBehaviour.PPagingOn)
        {
            yield break;
        }
        if (IsUpdating)
        {
            AnotherUpdatePending = true;
            yield break;
        }
        IsUpdating = true;
        // These values are read once, so scrolling or zooming during this run's frame pauses is
        // not seen until the next run.
        float ScoresContainerPositionY = ScoresContainer.localPosition.y;
        float ScoresScrollerHeight = ScoresScroller.rect.size.y;
        float ScoresContainerScale = ScoresContainer.localScale.x;
        // With 1, the test counter % 1 == 0 holds on every creation, so each one pauses. With 2,
        // it pauses after the 1st, 3rd and 5th creations.
        int numberOfAnnotationsCreatedToSkipFrame = SETTINGS.IOS_DEVICE_NEW ? 2 : 1; //iPad performance is so good that skipping every frame with annotation creation is totally unneccessary
        for (int i = 0; i < currentLines.Count; i++)
        {
            float lineBottomY = currentLines[i].Position.y * ScoresContainerScale; //centered around Position.y, so top + height = bottom
            float lineTopHeight = currentLines[i].TopHeight * ScoresContainerScale;
            float lineBottomHeight = currentLines[i].BottomHeight * ScoresContainerScale;
            // The margin is the window height for swipe updates and SCORE_IMAGE_MAX_HEIGHT
            // otherwise, both scaled.
            float imageHeight = (updateForSwipe ? ScoresScrollerHeight : SETTINGS.SCORE_IMAGE_MAX_HEIGHT) * ScoresContainerScale;
            // Example with scale 1, container y -500 and window height 800: the first term must be
            // below 800 - (-500) = 1300 and the second above 500. A line at y 1000 with bottom
            // height 50, top height 40 and margin 800 gives 950 < 1300 and 1840 > 500, so it is
            // kept.
            if (lineBottomY - lineBottomHeight < ScoresScrollerHeight - ScoresContainerPositionY &&
                lineBottomY + lineTopHeight + imageHeight > -ScoresContainerPositionY)
            {
                if (currentLineBehaviours[i] == null)
                {
                    // Each line's depth comes from its list index, so overlapping lines keep a
                    // fixed stacking order.
                    currentLineBehaviours[i] = CreateLineGameObject(currentLines[i], DefaultLineZPos + i * LineZPosOffset);
                    // Every create or destroy asks the frame-rate manager to render, with the same
                    // argument used throughout.
                    BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
                    if (!updateNow)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    else if(!updateForSwipe && UnityEngine.Random.Range(0f, 1f) > 0.1f)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
            else if (currentLineBehaviours[i] != null)
            {
                Destroy(currentLineBehaviours[i].gameObject);
                BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
                if (!updateNow)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
        }
        for (int i = 0; i < currentTextAnnotations.Count; i++)
        {
            float taPositionY = currentTextAnnotations[i].Position.y * ScoresContainerScale;
            float imageHeight = (updateForSwipe ? ScoresScrollerHeight : SETTINGS.SCORE_IMAGE_MAX_HEIGHT) * ScoresContainerScale;
            if (taPositionY < ScoresScrollerHeight - ScoresContainerPositionY &&
                taPositionY + imageHeight > -ScoresContainerPositionY)
            {
                if (currentTextAnnotationBehaviours[i] == null)
                {
                    currentTextAnnotationBehaviours[i] = CreateTextAnnotationGameObject(currentTextAnnotations[i]);
                    BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
                    if (!updateNow)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    else if (!updateForSwipe && UnityEngine.Random.Range(0f, 1f) > 0.1f)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
            else if (currentTextAnnotationBehaviours[i] != null)
            {
                Destroy(currentTextAnnotationBehaviours[i].gameObject);
                BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
                if (!updateNow)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        // Counts only the creations made during this run, and drives the every-nth pause rule.
        int newAnnotationsCounter = 0;
        for (int i = 0; i < currentAnnotations.Count; i++)
        {
            float annotationPositionY = currentAnnotations[i].Position.y * ScoresContainerScale;
            float imageHeight = (updateForSwipe ? ScoresScrollerHeight : SETTINGS.SCORE_IMAGE_MAX_HEIGHT) * ScoresContainerScale;
            if (annotationPositionY < ScoresScrollerHeight - ScoresContainerPositionY &&
                annotationPositionY + (DefaultAnnotationHeight * ScoresContainerScale) + imageHeight > -ScoresContainerPositionY)
            {
                if (currentAnnotationBehaviours[i] == null)
                {
                    currentAnnotationBehaviours[i] = CreateAnnotationGameObject(currentAnnotations[i]);
                    newAnnotationsCounter++;
                    BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
                    if (!updateNow)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    else if(!updateForSwipe && newAnnotationsCounter % numberOfAnnotationsCreatedToSkipFrame == numberOfAnnotationsCreatedToSkipFrame - 1)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
            else if (currentAnnotationBehaviours[i] != null)
            {
                Destroy(currentAnnotationBehaviours[i].gameObject);
                BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
                if (!updateNow)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
        }
        // When NoteNamesOn is false the whole block is skipped, and existing note-name objects are
        // not destroyed here.
        if (NoteNamesOn)
        {
            int newNNSCounter = 0;
            for (int i = 0; i < currentNoteNames.Count; i++)
            {
                float noteNamePositionY = currentNoteNames[i].Position.y * ScoresContainerScale;
                float imageHeight = (updateForSwipe ? ScoresScrollerHeight : SETTINGS.SCORE_IMAGE_MAX_HEIGHT) * ScoresContainerScale;
                // The first bound subtracts the margin unscaled, while the second bound scales it.
                if (noteNamePositionY - DefaultAnnotationHeight < ScoresScrollerHeight - ScoresContainerPositionY &&
                noteNamePositionY + (DefaultAnnotationHeight * ScoresContainerScale) + imageHeight > -ScoresContainerPositionY)
                {
                    if (currentNoteNameBehaviours[i] == null)
                    {
                        currentNoteNameBehaviours[i] = CreateNoteNameGameObject(currentNoteNames[i]);
                        newNNSCounter++;
                        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
                        if (!updateNow)
                        {
                            yield return new WaitForEndOfFrame();
                        }
                        else if (!updateForSwipe && newNNSCounter % numberOfAnnotationsCreatedToSkipFrame == numberOfAnnotationsCreatedToSkipFrame - 1)
                        {
                            yield return new WaitForEndOfFrame();
                        }
                    }
                }
                else if (currentNoteNameBehaviours[i] != null)
                {
                    Destroy(currentNoteNameBehaviours[i].gameObject);
                    BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
                    if (!updateNow)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
        }

        for (int i = 0; i < currentCommentBoxes.Count; i++)
        {
            float cbPositionY = currentCommentBoxes[i].Position.y * ScoresContainerScale;
            float imageHeight = (updateForSwipe ? ScoresScrollerHeight : SETTINGS.SCORE_IMAGE_MAX_HEIGHT) * ScoresContainerScale;
            if (cbPositionY < ScoresScrollerHeight - ScoresContainerPositionY &&
                cbPositionY + imageHeight > -ScoresContainerPositionY)
            {
                if (currentCommentBoxBehaviours[i] == null)
                {
                    currentCommentBoxBehaviours[i] = CreateCommentBoxGameObject(currentCommentBoxes[i]);
                    BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
                    // A newly created box opens its details when its index matches
                    // CommentBoxIndexToOpen.
                    if (i == CommentBoxIndexToOpen)
                    {
                        currentCommentBoxBehaviours[i].OpenDetails();
                    }
                    if (!updateNow)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    else if(!updateForSwipe && UnityEngine.Random.Range(0f, 1f) > 0.1f)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
            else if (currentCommentBoxBehaviours[i] != null)
            {
                // An open box leaving the window is destroyed only if CloseDetails returns true;
                // otherwise its object stays in the slot.
                bool destroy = true;
                if (currentCommentBoxBehaviours[i].IsOpen)
                {
                    destroy = currentCommentBoxBehaviours[i].CloseDetails();
                }
                if (destroy)
                {
                    Destroy(currentCommentBoxBehaviours[i].gameObject);
                    BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
                }
                if (!updateNow)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
        }
        if (updateForSwipe)
        {
            // Swipe updates wait 0.3 s and then request one more render.
            yield return new WaitForSeconds(0.3f); //image loader has a delay too before loading
            BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
        }
        // The busy flag is cleared before the pending check, so the rerun is not counted as
        // overlapping. The rerun keeps updateNow but always runs as a non-swipe update.
        IsUpdating = false;
        MyCoroutine = null;
        if(AnotherUpdatePending == true)
        {
            AnotherUpdatePending = false;
            MyCoroutine = UpdateAnnotationAndLineGameObjects(updateNow, false);
            StartCoroutine(MyCoroutine);
        }
    }

    #endregion
    #endregion
    // ----------------------------------------------------- Functions - END --------------------------------------------------------
}
