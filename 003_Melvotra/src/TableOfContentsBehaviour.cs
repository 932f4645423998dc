/*
 * Builds the table-of-contents list for the current score each time the panel opens and lets the
 * user jump to an entry's measure. OnOpened destroys the old lines, sizes the container, creates
 * one line per entry stacked below a top offset, and highlights the entry whose range holds the
 * player's current measure. Clicking a line moves the player, the cursor and, in paged mode, the
 * page to that measure, updates the highlight and closes all pop-ups.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Melvotra.Model.Studio;
using Melvotra.Framework;

public class TableOfContentsBehaviour : MonoBehaviour {

	public StudioPlayerBehaviour StudioPlayer;

	/// <summary>
	/// The selection search treats each entry as covering the measures from its own id up to the
	/// next entry's id.
	/// </summary>
	private List<Content> CurrentContents;

	public List<RectTransform> CreatedContentLines = new List<RectTransform>();

	public RectTransform Container;
	public RectTransform ContentLinePrefab;

	public RectTransform ScrollView;

	private float topOffset = 50f;

	public void OnOpened()
    {
		// Aligns the list's top offset with that of the scores scroller.
		ScrollView.offsetMax = new Vector2(ScrollView.offsetMax.x, StudioPlayer.ScoresScroller.GetComponent<RectTransform>().offsetMax.y);

		CurrentContents = PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.TableOfContents;

		for (int i = Container.childCount - 1; i >= 0; i--)
			Destroy(Container.GetChild(i).gameObject);
		
		// The height is the top offset plus one line height per entry; for example, six 80-unit
		// lines give 50 + 480 = 530.
		Container.sizeDelta = new Vector2(Container.sizeDelta.x, topOffset + ContentLinePrefab.sizeDelta.y * CurrentContents.Count);

		CreatedContentLines = new List<RectTransform>();

		for (int i = 0; i < CurrentContents.Count; i++)
		{
			RectTransform newLine = Instantiate(ContentLinePrefab);
			newLine.SetParent(Container);
			newLine.localScale = Vector3.one;
			newLine.sizeDelta = new Vector2(newLine.sizeDelta.x, ContentLinePrefab.sizeDelta.y);
			// Line i is placed i line-heights below the top offset.
			newLine.anchoredPosition = new Vector2(0, -topOffset - i * ContentLinePrefab.sizeDelta.y);

			newLine.GetComponent<TableOfContentsLineBehaviour>().Set(this, CurrentContents[i].Name, CurrentContents[i].MeasureId);
			CreatedContentLines.Add(newLine);
		}
		bool found = false;
		// Entry i is selected when the current measure is at or after its id and before the next
		// entry's id; for example, with ids 0, 12 and 30 and current measure 15, the second entry
		// is selected.
		for (int i = 0; i < CurrentContents.Count-1; i++)
        {
			if (CurrentContents[i].MeasureId <= StudioPlayer.CurrentMeasureId && CurrentContents[i+1].MeasureId > StudioPlayer.CurrentMeasureId)
            {
				found = true;
				CreatedContentLines[i].GetComponent<TableOfContentsLineBehaviour>().SetSelected(true);
				break;
            }
        }
		// This indexes the last entry, so it is only checked when the table of contents has entries.
		if (!found && CurrentContents.Count > 0 && CurrentContents[CurrentContents.Count-1].MeasureId <= StudioPlayer.CurrentMeasureId)
        {
			// The last entry has no successor, so it is selected whenever the current measure is
			// at or past its id.
			CreatedContentLines[CurrentContents.Count - 1].GetComponent<TableOfContentsLineBehaviour>().SetSelected(true);
		}
	}

	public void OnCrossClick()
	{
		BasicObjects.Instance.PopupInitializer.CloseAllPopups();
	}

	/// <summary>
	/// The player's measure is set first, and the cursor, the scrolling and, in paged mode, the
	/// page are then derived from it.
	/// </summary>
	public void OnLineClick(TableOfContentsLineBehaviour line)
    {
		StudioPlayer.CurrentMeasureId = line.MeasureId;
		StudioPlayer.SetCursorToMeasure(line.MeasureId);
		StudioPlayer.ScrollScoresScrollerToCursor();
        if (StudioInitializerBehaviour.PPagingOn)
        {
			StudioPlayer.PScroller.SetPage(StudioPlayer.PScroller.GetPageOfMeasure(StudioPlayer.CurrentMeasureId), 0);
			StudioPlayer.PCursor.UpdateCursorPosition();
        }
		StudioPlayer.UpdateNativeAudioState();

		line.SetSelected(true);

		// Every line that shares the clicked measure id stays highlighted, and all the others are
		// cleared.
		for (int i = 0; i < CreatedContentLines.Count; i++)
        {
			bool selected = CreatedContentLines[i].GetComponent<TableOfContentsLineBehaviour>().MeasureId == line.MeasureId;
			CreatedContentLines[i].GetComponent<TableOfContentsLineBehaviour>().SetSelected(selected);
		}


		// Closes all pop-ups, not just this panel.
		OnCrossClick();
    }


	// Update is called once per frame
	void Update () {
	
	}
}
