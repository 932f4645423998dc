/*
 * Sets the scene's UI labels to localized strings from VOCABULARY once, in Start, and picks the
 * guide image texture that matches the current language code. Every Text and Texture reference is
 * assigned in the inspector. Only Guide and GuideImage are null-checked, so a missing reference
 * anywhere else throws and leaves the labels after it unset. Nothing here sets the labels again
 * after Start, so they keep the language that was active when the component started.
 */
using UnityEngine.UI;
using UnityEngine;
using Melvotra;

public class TranslationManagerBehaviour : MonoBehaviour
{
    public Text Score;
    public Text Accompaniment;
    public Text Tempo;
    public Text Play;
    public Text Rec;
    public Text Loop;
    /// <summary>
    /// Receives the same Loop string as the Loop label, not a separate vocabulary entry.
    /// </summary>
    public Text LoopTitle;
    public Text Metronome;
    public Text CreateScore;
    public Text EditScore;
    public Text Guide;
    public Text LoopInstructions;

    /// <summary>
    /// Left untouched when unassigned; otherwise its texture is replaced in Start by one of the
    /// eight per-language textures below.
    /// </summary>
    public RawImage GuideImage;
    public Texture GuideENt;
    public Texture GuideFRt;
    public Texture GuideDEt;
    public Texture GuideJAt;
    public Texture GuideZHt;
    public Texture GuideESt;
    public Texture GuidePTt;
    public Texture GuideITt;

    public Text SureChangeLevel;
    public Text SureDeleteScore;
    public Text NewScore;
    public Text ScoreName;
    public Text FindScore;
    public Text ThanksChoosingName;
    /// <summary>
    /// Filled from VOCABULARY.EnterText rather than from an entry with a matching name.
    /// </summary>
    public Text ScoreNamePlacehorler;
    public Text ChangeLevelBtn;
    public Text ChangeLevelYes;
    public Text ChangeLevelNo;
    public Text CreateAnnotationClose;
    public Text CreateAnnotationSave;
    public Text DeleteASCancel;
    public Text DeleteASDelete;
    public Text SoundedAccompaniments;
    public Text Scores;

    void Start()
    {
        Score.text = VOCABULARY.Score.Get();
        Accompaniment.text = VOCABULARY.Accompaniment.Get();
        Tempo.text = VOCABULARY.Tempo.Get();
        Play.text = VOCABULARY.Play.Get();
        Rec.text = VOCABULARY.Rec.Get();
        Loop.text = VOCABULARY.Loop.Get();
        LoopTitle.text = VOCABULARY.Loop.Get();
        Metronome.text = VOCABULARY.Metronome.Get();
        CreateScore.text = VOCABULARY.CreateScore.Get();
        EditScore.text = VOCABULARY.EditScore.Get();
        // Guide is optional, so the other labels are still set when this Text is not present.
        if (Guide != null)
        {
            Guide.text = VOCABULARY.Guide.Get();
        }
        LoopInstructions.text = VOCABULARY.LoopInstructions.Get();
        if (GuideImage != null)
        {
            // The language code is read once here; the texture does not follow later language
            // changes.
            switch (VOCABULARY.GetCurrentLangCode()) {
                case LANGUAGE_CODE.Ja:
                    GuideImage.texture = GuideJAt;
                    break;
                case LANGUAGE_CODE.De:
                    GuideImage.texture = GuideDEt;
                    break;
                case LANGUAGE_CODE.Fr:
                    GuideImage.texture = GuideFRt;
                    break;
                case LANGUAGE_CODE.Zh:
                    GuideImage.texture = GuideZHt;
                    break;
                case LANGUAGE_CODE.Es:
                    GuideImage.texture = GuideESt;
                    break;
                case LANGUAGE_CODE.Pt:
                    GuideImage.texture = GuidePTt;
                    break;
                case LANGUAGE_CODE.It:
                    GuideImage.texture = GuideITt;
                    break;
                // English and any language without its own texture, that is, any code other than
                // the seven cases above, get GuideENt.
                default:
                    GuideImage.texture = GuideENt;
                    break;
            }
        }
        // These assignments have no null checks, so each referenced Text must be assigned in the
        // inspector.
        SureChangeLevel.text = VOCABULARY.SureChangeLevel.Get();
        SureDeleteScore.text = VOCABULARY.SureDeleteScore.Get();
        NewScore.text = VOCABULARY.NewScore.Get();
        ScoreName.text = VOCABULARY.ScoreName.Get();
        FindScore.text = VOCABULARY.FindScore.Get();
        ThanksChoosingName.text = VOCABULARY.ThanksChoosingName.Get();
        ScoreNamePlacehorler.text = VOCABULARY.EnterText.Get();
        ChangeLevelBtn.text = VOCABULARY.ChangeLevel.Get();
        // The confirm and dismiss buttons reuse the generic Yes, No, Close, Save and Cancel words.
        ChangeLevelYes.text = VOCABULARY.Yes.Get();
        ChangeLevelNo.text = VOCABULARY.No.Get();
        CreateAnnotationClose.text = VOCABULARY.Close.Get();
        CreateAnnotationSave.text = VOCABULARY.Save.Get();
        DeleteASCancel.text = VOCABULARY.Cancel.Get();
        DeleteASDelete.text = VOCABULARY.DeleteUpperCase.Get();
        SoundedAccompaniments.text = VOCABULARY.SoundedAccompaniments.Get();
        Scores.text = VOCABULARY.Scores.Get();
    }
    /// <summary>
    /// Empty, so all localization work happens in Start.
    /// </summary>
    void Update()
    {

    }
}
