/*
 * Lets the user edit the font size and color of a comment box's title and description. Two sliders
 * and two color toggle groups hold these values for whichever box is last in the shared
 * CommentBoxBehaviour.EditableCommentBoxes list. Edit callbacks push the panel's values into that
 * box. Each frame, Update pulls the box's values back into the controls whenever the list's count
 * changes. One of two font holders is shown at its default position while the other sits 200 units
 * above it, and the static EditingDescriptionNow flag picks which one is shown. Awake replaces the
 * shared list with a new empty one, so any boxes added to it earlier are dropped.
 */
using System.Collections.Generic;
using System.Linq;
using Melvotra.Framework;
using Melvotra.Model;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Melvotra.Model.Studio;

public class CommentBoxPanelBehaviour : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by all instances. UpdateFontHoldersPlacement reads it while a box is
    /// open: true shows the description holder and false shows the title holder.
    /// </summary>
    public static bool EditingDescriptionNow = true;

    public StudioMenuBehaviour StudioMenu;
    public TextAnnotationCreatorBehaviour TextAnnotationCreator;

    bool IsOpen = false;

    public Slider TitleFS;
    public Slider DescriptionFS;
    public ToggleGroup TitleC;
    public ToggleGroup DescriptionC;
    public Toggle[] TitleColorToggles;
    public Toggle[] DescriptionColorToggles;
    /// <summary>
    /// Starting slider values; ResetFontsToDefault applies them from Start.
    /// </summary>
    int DefaultTitleFS = 35;
    int DefaultDescriptionFS = 29;

    public RectTransform TitleFontHolder;
    public RectTransform DescriptionFontHolder;

    public Canvas CommentBoxListPopUp;

    /// <summary>
    /// Box count from the last check. Update compares it with the list's count to detect a box
    /// being added or removed, and UpdateFontHoldersPlacement also writes it.
    /// </summary>
    public int NumberOfOpenCBs;
    /// <summary>
    /// The shown position for both holders, taken from the description holder in Start; adding 200
    /// units up gives the hidden position.
    /// </summary>
    Vector2 DefaultFontHoldersOffset;

    [HideInInspector]
    public int OpenCommentBoxes;
    void Awake()
    {
        CommentBoxBehaviour.EditableCommentBoxes = new List<CommentBoxBehaviour>();
    }

    void Start()
    {
        // Captured before anything moves the holders, so it records the layout's own position.
        DefaultFontHoldersOffset = DescriptionFontHolder.anchoredPosition;
        ResetFontsToDefault();
    }



    public void ResetFontsToDefault()
    {
        TitleFS.value = DefaultTitleFS;
        DescriptionFS.value = DefaultDescriptionFS;
        // Turning on toggle 0 in each group selects the first color, so both arrays need at least
        // one element.
        TitleColorToggles[0].isOn = true;
        DescriptionColorToggles[0].isOn = true;
    }

    public int GetTitleFS() {
        // The slider holds a float, so the size is rounded, e.g. 34.6 gives 35.
        return Mathf.RoundToInt(TitleFS.value);
    }

    public int GetDescriptionFS()
    {
        return Mathf.RoundToInt(DescriptionFS.value);
    }

    public Color GetTitleColor()
    {
        // Uses the Image color of the ColorToggleBehaviour on the first active toggle. At least
        // one toggle in the group must be on, because FirstOrDefault yields null otherwise.
        return TitleC.ActiveToggles().FirstOrDefault().GetComponent<ColorToggleBehaviour>().Image.color;
    }

    public Color GetDescriptionColor()
    {
        return DescriptionC.ActiveToggles().FirstOrDefault().GetComponent<ColorToggleBehaviour>().Image.color;
    }

    /// <summary>
    /// Applies only to the last entry in the list and does nothing when the list is empty.
    /// </summary>
    public void OnCBTitleFontEdit()
    {
        if (CommentBoxBehaviour.EditableCommentBoxes.Count > 0)
        {
            CommentBoxBehaviour.EditableCommentBoxes[CommentBoxBehaviour.EditableCommentBoxes.Count - 1].SetTitleFontData(GetTitleFS(), GetTitleColor());
        }
    }

    public void OnCBDescriptionFontEdit()
    {
        if (CommentBoxBehaviour.EditableCommentBoxes.Count > 0)
        {
            CommentBoxBehaviour.EditableCommentBoxes[CommentBoxBehaviour.EditableCommentBoxes.Count - 1].SetDescriptionFontData(GetDescriptionFS(), GetDescriptionColor());
            // Runs after SetDescriptionFontData, so the box's handler sees the new size and color.
            CommentBoxBehaviour.EditableCommentBoxes[CommentBoxBehaviour.EditableCommentBoxes.Count - 1].OnDescriptionIFChanged();
        }
    }

    public void OnOpened()
    {
        IsOpen = true;

        // On open, both holders start hidden; the call below then brings one down if a box is
        // open.
        DescriptionFontHolder.anchoredPosition = DefaultFontHoldersOffset + Vector2.up * 200f;
        TitleFontHolder.anchoredPosition = DefaultFontHoldersOffset + Vector2.up * 200f;

        UpdateFontHoldersPlacement();
        // When paging is off and the scores container is zoomed above 1 (only x is checked), the
        // view is scaled back to 1.
        if (!StudioInitializerBehaviour.PPagingOn && StudioMenu.AnnotationManager.StudioInitializer.StudioPlayer.ScoresContainer.localScale.x > 1f)
        {
            StudioMenu.AnnotationManager.StudioInitializer.ScaleTo(1f);
        }
    }

    public void OnClosed()
    {
        IsOpen = false;
    }

    public void OnAddNoteButtonClick() {
        TextAnnotationCreator.CreateCommentBox();
    }

    /// <summary>
    /// Loads the last box's title resizeTextMaxSize and description fontSize into the sliders.
    /// SetValueWithoutNotify keeps the sliders' change events from firing back into the box. The
    /// list must be non-empty, which Update checks before calling.
    /// </summary>
    public void ReinitFonts() {
        TitleFS.SetValueWithoutNotify(CommentBoxBehaviour.EditableCommentBoxes[CommentBoxBehaviour.EditableCommentBoxes.Count - 1].TitleText.resizeTextMaxSize);
        DescriptionFS.SetValueWithoutNotify(CommentBoxBehaviour.EditableCommentBoxes[CommentBoxBehaviour.EditableCommentBoxes.Count - 1].DescriptionText.fontSize);
        float titleTextR = CommentBoxBehaviour.EditableCommentBoxes[CommentBoxBehaviour.EditableCommentBoxes.Count - 1].TitleText.color.r;
        float descriptionTextR = CommentBoxBehaviour.EditableCommentBoxes[CommentBoxBehaviour.EditableCommentBoxes.Count - 1].DescriptionText.color.r;
        // The color is matched by its red channel only; the helpers below map that value to a
        // toggle.
        GetTitleToggleByRed(titleTextR).isOn = true;
        GetDescriptionToggleByRed(descriptionTextR).isOn = true;
    }

    /// <summary>
    /// Maps red to a toggle index: below 0.1 gives 0, above 0.9 gives 1, and 0.1 up to 0.3 gives 2.
    /// Anything else (0.3 to 0.9) gives 3. For example, r = 0.2 gives index 2 and r = 0.5 gives
    /// index 3. The 0.3 test must come after the 0.1 test so that it catches only that middle band.
    /// </summary>
    Toggle GetTitleToggleByRed(float r) {
        if (r < 0.1f) {
            return TitleColorToggles[0];
        }
        if (r > 0.9f)
        {
            return TitleColorToggles[1];
        }
        if (r < 0.3f)
        {
            return TitleColorToggles[2];
        }
        return TitleColorToggles[3];
    }

    /// <summary>
    /// Same red-channel mapping as GetTitleToggleByRed, applied to the description toggles.
    /// </summary>
    Toggle GetDescriptionToggleByRed(float r)
    {
        if (r < 0.1f)
        {
            return DescriptionColorToggles[0];
        }
        if (r > 0.9f)
        {
            return DescriptionColorToggles[1];
        }
        if (r < 0.3f)
        {
            return DescriptionColorToggles[2];
        }
        return DescriptionColorToggles[3];
    }

    public void OpenNotesListPopUp()
    {
        BasicObjects.Instance.PopupInitializer.OpenPopup(CommentBoxListPopUp);
    }

    /// <summary>
    /// Called every frame while open. With no boxes, any holder at or below default + 1 is moved up
    /// 200. With a box open, the selected holder is moved down and the other moved up, but only if
    /// the selected one is currently hidden. That way the swap happens once instead of every frame.
    /// </summary>
    public void UpdateFontHoldersPlacement() {

        NumberOfOpenCBs = CommentBoxBehaviour.EditableCommentBoxes.Count;
        if (NumberOfOpenCBs == 0)
        {
            if (DescriptionFontHolder.anchoredPosition.y < DefaultFontHoldersOffset.y + 1f)
            {
                DescriptionFontHolder.anchoredPosition = DefaultFontHoldersOffset + Vector2.up * 200f;
            }
            if (TitleFontHolder.anchoredPosition.y < DefaultFontHoldersOffset.y + 1f)
            {
                TitleFontHolder.anchoredPosition = DefaultFontHoldersOffset + Vector2.up * 200f;
            }
        }
        else
        {
            if (EditingDescriptionNow)
            {
                if (DescriptionFontHolder.anchoredPosition.y > DefaultFontHoldersOffset.y + 1f)
                {
                    TitleFontHolder.anchoredPosition = DefaultFontHoldersOffset + Vector2.up * 200f;
                    DescriptionFontHolder.anchoredPosition = DefaultFontHoldersOffset;
                }
            }
            else
            {
                if (TitleFontHolder.anchoredPosition.y > DefaultFontHoldersOffset.y + 1f)
                {
                    TitleFontHolder.anchoredPosition = DefaultFontHoldersOffset;
                    DescriptionFontHolder.anchoredPosition = DefaultFontHoldersOffset + Vector2.up * 200f;
                }
            }
        }
    }

    void Update()
    {

        OpenCommentBoxes = CommentBoxBehaviour.EditableCommentBoxes.Count;
        // Reloads the controls only when the count changed and is still non-zero. For example, 1
        // to 2 loads from the new last box, 2 to 1 loads from the remaining one, and 2 to 0 is
        // skipped.
        if (NumberOfOpenCBs != CommentBoxBehaviour.EditableCommentBoxes.Count && CommentBoxBehaviour.EditableCommentBoxes.Count > 0)
        {
            ReinitFonts();
        }

        // Stored after the comparison, so the next frame sees no change unless the list changes
        // again.
        NumberOfOpenCBs = CommentBoxBehaviour.EditableCommentBoxes.Count;

        // Holder placement runs only between OnOpened and OnClosed.
        if (IsOpen)
        {
            UpdateFontHoldersPlacement();
         
        }
    }


}
