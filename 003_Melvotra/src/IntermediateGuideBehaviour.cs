/*
 * Shows a guide popup whose image, texts and extra-guide button depend on CurrentMode.
 * TransformToDrums switches it to drum content, and the button then opens the matching guide on
 * StudioPlayer.
 */
using UnityEngine;
using UnityEngine.UI;

public class IntermediateGuideBehaviour : MonoBehaviour {
    public INTER_GUIDE_MODES CurrentMode;
    public StudioPlayerBehaviour StudioPlayer;
    public RawImage MainImage;
    public Texture2D DrumsTexture;
    public Text ChangingTitle;
    public Text ChangingText;
    public Text ChangingButtonText;

    void Start() {

    }

    public void TransformToDrums() {
        MainImage.texture = DrumsTexture;
        // Sets only the image and mode; the drum texts are applied by OnOpened and Update.
        CurrentMode = INTER_GUIDE_MODES.Drums;
    }

    public void OnOpened() {
        if (CurrentMode == INTER_GUIDE_MODES.Drums) {
            StartCoroutine(UpdateDrumTextsCoroutine());
        }
    }

    System.Collections.IEnumerator UpdateDrumTextsCoroutine() {
        // The drum texts are written one frame after opening rather than at once.
        yield return null;
        ChangingTitle.text = VOCABULARY.IntermediateGuideDTitle.Get();
        ChangingText.text = VOCABULARY.IntermediateGuideDText.Get();
        ChangingButtonText.text = VOCABULARY.IntermediateGuideDButton.Get();
    }

    public void OnOpenExtraGuideClick() {
        switch (CurrentMode) {
            case INTER_GUIDE_MODES.MusicTheory:
                StudioPlayer.OpenMTGuide();
                break;
            case INTER_GUIDE_MODES.Drums:
                StudioPlayer.OpenDrumsGuide();
                break;
            // Modes other than MusicTheory and Drums make the button do nothing.
            default:
                break;
        }
    }

    private void Update() {
        // In drum mode the three texts are rewritten every frame, so anything else writing to
        // these fields is overwritten.
        if (CurrentMode == INTER_GUIDE_MODES.Drums) {
            ChangingTitle.text = VOCABULARY.IntermediateGuideDTitle.Get();
            ChangingText.text = VOCABULARY.IntermediateGuideDText.Get();
            ChangingButtonText.text = VOCABULARY.IntermediateGuideDButton.Get();
        }
    }
}
