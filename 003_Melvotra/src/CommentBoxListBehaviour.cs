/*
 * Shows every note of the current sheet as a list in a popup and jumps to a note when its line is
 * clicked. Opening the list first closes any open note panels, so empty notes are deleted before
 * lines are built from the manager's currentCommentBoxes. A click moves the player to the first
 * measure on the note's line, opens that note or leaves its index for the manager to open, and
 * closes the popup.
 */
using Melvotra.Framework;
using Melvotra.Model.Studio;
using UnityEngine;
using UnityEngine.UI;

public class CommentBoxListBehaviour : MonoBehaviour
{
    public CommentBoxListLineBehaviour CBListLinePrefab;
    public AnnotationsManagerBehaviour AnnotationsManager;
    
    public ScrollRect Scroll;
    public RectTransform Container;

    public void OnOpened()
    {
        for (int i = 0; i < AnnotationsManager.currentCommentBoxBehaviours.Count; i++)
        {
            if (AnnotationsManager.currentCommentBoxBehaviours[i] != null && AnnotationsManager.currentCommentBoxBehaviours[i].IsOpen)
            {
                // CloseDetails may delete an empty note, so closing happens before the list is
                // generated.
                AnnotationsManager.currentCommentBoxBehaviours[i].CloseDetails();
            }
        }
        GenerateNoteLines();
    }

    public void OnClosed()
    {
        
    }

    private void GenerateNoteLines() {
        // Clear container content
        while(Container.childCount > 0)
            DestroyImmediate(Container.GetChild(0).gameObject);

        // Lines are stacked top-down at multiples of the prefab height, so the container is
        // exactly count × line height tall.
        Container.sizeDelta = new Vector2(Container.sizeDelta.x, AnnotationsManager.currentCommentBoxes.Count * CBListLinePrefab.GetComponent<RectTransform>().sizeDelta.y);

        for (int i = 0; i < AnnotationsManager.currentCommentBoxes.Count; i++) {
            CommentBoxListLineBehaviour tempScoreFile = Instantiate(CBListLinePrefab);
            RectTransform tempT = tempScoreFile.GetComponent<RectTransform>();
            tempT.SetParent(Container);
            tempT.localScale = Vector3.one;
            tempT.localPosition = Vector3.zero;
            tempT.anchoredPosition = new Vector2(0, (-i) * tempT.sizeDelta.y);

            tempScoreFile.SetData(AnnotationsManager.currentCommentBoxes[i], this);
        }

        float topMargin = Mathf.Abs(Scroll.GetComponent<RectTransform>().anchoredPosition.y);
        Debug.Log("topMargin = " + topMargin);

        float bottomMargin = SETTINGS.PhoneMode ? 50 : 25;

        // Canvas height in reference units. Example: reference width 2048 on a 1024×768 screen
        // gives 2 × 768 = 1536.
        float canvasHeight = AnnotationsManager.StudioInitializer.MainCanvasScaler.referenceResolution.x / Screen.width * Screen.height;
        Debug.Log("canvasHeight = " + canvasHeight);

        float maxHeight = Container.sizeDelta.y + topMargin + bottomMargin;
        Debug.Log("maxHeight = " + maxHeight);

        // If the list and its margins fit, scrolling is turned off and the view is sized to the
        // content; otherwise the view fills the canvas minus both margins and scrolls.
        if (maxHeight < canvasHeight)
        {
            Scroll.vertical = false;
            Scroll.GetComponent<RectTransform>().sizeDelta = new Vector2(Scroll.GetComponent<RectTransform>().sizeDelta.x, (Container.sizeDelta.y));
            Debug.Log("maxHeight < canvasHeight. Y = " + Container.sizeDelta.y);
        }
        else
        {
            Scroll.vertical = true;
            Scroll.GetComponent<RectTransform>().sizeDelta = new Vector2(Scroll.GetComponent<RectTransform>().sizeDelta.x, canvasHeight - topMargin - bottomMargin);
            Debug.Log("maxHeight < canvasHeight. Y = " + (canvasHeight - topMargin - bottomMargin));
        }

        // 1 scrolls the view to the top of the list.
        Scroll.verticalNormalizedPosition = 1f;
    }

    public void OnLineClick(CommentBox correspondingCB)
    {
        // Takes the first measure whose LineId matches the note's line, and falls back to measure
        // 0 when none matches.
        int measureId = 0;
        for (int mm = 0; mm < AnnotationsManager.StudioInitializer.StudioPlayer.CurrentScore.Measures.Count; mm++)
        {
            if (correspondingCB.LineId == AnnotationsManager.StudioInitializer.StudioPlayer.CurrentScore.Measures[mm].LineId)
            {
                measureId = mm;
                break;
            }
        }
        AnnotationsManager.StudioInitializer.StudioPlayer.CurrentMeasureId = measureId;
        AnnotationsManager.StudioInitializer.StudioPlayer.SetCursorToMeasure(measureId);
        AnnotationsManager.StudioInitializer.StudioPlayer.SetScoresScrollerToCursor();
        AnnotationsManager.StudioInitializer.StudioPlayer.UpdateNativeAudioState();

        int CBIndex = AnnotationsManager.currentCommentBoxes.IndexOf(correspondingCB);
        // A note without a live behaviour cannot open now, so its index is left in
        // CommentBoxIndexToOpen for the manager.
        if (AnnotationsManager.currentCommentBoxBehaviours[CBIndex] != null)
        {
            AnnotationsManager.currentCommentBoxBehaviours[CBIndex].OpenDetails();
        }
        else AnnotationsManager.CommentBoxIndexToOpen = CBIndex;

        BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponent<Canvas>());
    }
}
