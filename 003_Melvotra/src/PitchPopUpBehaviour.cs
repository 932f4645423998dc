/*
 * Shows a pitch-shift picker for the current song and pitch group. Awake reads the stored shift, a
 * semitone offset from the default pitch, from PlayerPrefs under a key built from the song id and
 * the selected group. It then labels the panel, sets up one button per available shift and sizes
 * the panel. A button click saves the new shift, picks the matching score and loads the level
 * chooser scene.
 */
using System.Collections.Generic;
using System.Globalization;
using Melvotra.Framework;
using Melvotra.Studio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PitchPopUpBehaviour : MonoBehaviour
{
    public static List<string> PITCHES = new List<string>()
    {
        "C",
        "Db",
        "D",
        "Eb",
        "E",
        "F",
        "Gb",
        "G",
        "Ab",
        "A",
        "Bb",
        "B",
    };
    public static List<string> PITCH_NAMES = new List<string>()
    {
        "C",
        "C#/Db",
        "D",
        "D#/Eb",
        "E",
        "F",
        "F#/Gb",
        "G",
        "G#/Ab",
        "A",
        "A#/Bb",
        "B",
    };

    public RectTransform PanelBackground;
    public PitchSelectorBehaviour[] PitchButtons;
    public Text LabelOnPanel;
    /// <summary>
    /// Turns a base pitch name plus a signed offset into a display name, wrapping the index into
    /// 0–11. Base "A" (index 9) with +5 gives 14, which wraps to 2, "D". Base "C" with -3 gives -3,
    /// which wraps to 9, "A".
    /// </summary>
    public static string GET_NAME(string baseName, int pitch)
    {
        int idx = PITCHES.IndexOf(baseName) + pitch;
        if (idx >= 0 && idx < 12)
            return PITCH_NAMES[idx];
        if (idx >= 0)
            while (idx > 11)
                idx -= 12;
        else
            while (idx < 0)
                idx += 12;
        return PITCH_NAMES[idx];
    }
    private float OneRowHeight = 104f;
    private float TiteleHeight = 111f;
    private void Awake()
    {
        // With no available pitches, the label and buttons are left as they are in the scene.
        if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.AvailablePitches.Count > 0)
        {
            int g = PlayerPrefs.GetInt("SelectedBigPitchShiftForSong_Group" + PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() + "_" + PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.SelectedPitchGroup.ToString(), 0);
            LabelOnPanel.text = GET_NAME(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.DefaultPitch, g);
            for (int i = 0; i < PitchButtons.Length; ++i)
            {
                // Buttons past the available count are destroyed, so the order of AvailablePitches
                // decides which button shows which shift.
                if (i < PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.AvailablePitches.Count)
                {
                    bool buttonIsDefault = PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.AvailablePitches[i] == 0;
                    bool buttonIsSelected = PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.AvailablePitches[i] == g;
                    string buttonLabel = GET_NAME(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.DefaultPitch, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.AvailablePitches[i]);
                    PitchButtons[i].SetAll(buttonIsDefault, buttonIsSelected, buttonLabel, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.AvailablePitches[i]);
                }
                else
                    Destroy(PitchButtons[i].gameObject);
            }
        }
        // Buttons sit in rows of three below a title. Seven pitches give (6/3+1)=3 rows, so the
        // height is 111+3×104=423. With zero pitches, integer division still yields one row.
        PanelBackground.sizeDelta = new Vector2(PanelBackground.sizeDelta.x, TiteleHeight + ((PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.AvailablePitches.Count - 1) / 3 + 1) * OneRowHeight);
    }
    public void OnPitchSelectorClick(PitchSelectorBehaviour ps)
    {
        // Uses the same key that Awake reads, so the new choice is shown the next time the popup
        // opens.
        PlayerPrefs.SetInt("SelectedBigPitchShiftForSong_Group" + PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() + "_" + PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.SelectedPitchGroup.ToString(), ps.Pitch);
        PlayerPrefs.Save();
        XMLStudioData studioData = ProductDownloaderBehaviour.LoadLocalStudioDataById(PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId);
        for (int i = 0; i < studioData.Scores.Count; ++i)
        {
            // A score's English name holds the pitch and the group separated by '|'. The loop does
            // not stop at a match, so the last match wins; with no match, AutoOpenScoreId is not
            // assigned here.
            if (studioData.Scores[i].Name.English.Split('|')[0] == ps.Pitch.ToString() && studioData.Scores[i].Name.English.Split('|')[1] == PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.SelectedPitchGroup.ToString())
                ChooseLevelControllerBehaviour.AutoOpenScoreId = studioData.Scores[i].ScoreId;
        }
        SceneManager.LoadScene(SCENE_NAMES.ChooseLevel.ToString(CultureInfo.InvariantCulture));
    }
}
