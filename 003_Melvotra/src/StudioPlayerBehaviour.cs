/*
 * Runs the score studio scene. CustomAwake loads the selected score from the persistent data
 * holder and restores the saved accompaniment and tempo for that score from PlayerPrefs. Start
 * then loads audio and places the cursor. Playback can be started by the play toggle, the
 * recording manager or the space key. Each start builds a DOTween sequence that moves the cursor
 * note by note, and every measure-end tween calls OnMeasureSequenceEvent, which advances
 * CurrentMeasureId, handles loop wraps and the end of the score, and builds the next sequence
 * synced to the native audio clock. PreloadLocalAudio rebuilds the time-stretched partition and
 * loads the audio files, and UpdateNativeAudioState pushes count-in, loop, latency, start time and
 * track state to the native engine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Melvotra.Framework;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Melvotra.Audio;
using Melvotra.Model.Studio;
using System.Linq;
using Debug = UnityEngine.Debug;

/// <summary>
/// Main behaviour for the score studio
/// </summary>
public class StudioPlayerBehaviour : SingletonMonoBehavior<StudioPlayerBehaviour> {


        #region Constants

        //Audio timestretching allowed ratios between min and max
        //we first use server's provided timestretched files and only latecode timeStretching if needed
        //Using a fixed timestretch for each file makes the final duration more stable
        //It allows us to keep an accurate mapping between audio positions and cursor positions
        private const float PlaybackTempoMinTimestretching = 0.3f;
        /// <summary>
        /// Slider bounds applied by CheckForAccompanimentSelection when a real accompaniment track
        /// is selected. The slider value is a fraction of the measure's display tempo, so a 100 BPM
        /// measure can be set from 30 to 130 BPM.
        /// </summary>
        private const float PlaybackTempoMaxTimestretching = 1.3f;
        private const float SliderTopToBottomPartRatio = 0.42857137f;

        /// <summary>
        /// Slider bounds applied by UpdateTempoSliderForMetronome when no accompaniment is
        /// selected. ShouldStartFromBeginningOfAudioFile also uses MetronomeTempoMinTimestretching
        /// as a threshold, in seconds, on the first note's timing.
        /// </summary>
        private const float MetronomeTempoMinTimestretching = 0.05f;
        private const float MetronomeTempoMaxTimestretching = 1.4071428f;

        /// <summary>
        /// Size of the path array handed to AudioLoadMultiTrack, which takes exactly sixteen paths.
        /// Slots at or above Accompaniments.Count stay null, so a multitrack score can have at most
        /// sixteen accompaniments.
        /// </summary>
        private const int MAXIMUM_STEREO_TRACKS = 16;

        #endregion Constants

        #region Public fields

        #region References

        //Other scripts in the scene
        public AnnotationsManagerBehaviour AnnotationsManager;
        /// <summary>
        /// Its verticalNormalizedPosition is 1 at the top of the score and 0 at the bottom. Every
        /// scroll helper below writes this value, and SetVerticalForScoresScroller locks the scroll
        /// axis during playback.
        /// </summary>
        public ScrollRect ScoresScroller;
        /// <summary>
        /// Holds the score images. Its rect height and localScale turn cursor and line positions
        /// into normalized scroll positions, and its scale is changed through
        /// StudioInitializer.ScaleTo before playback starts.
        /// </summary>
        public RectTransform ScoresContainer;
        public MetronomeBehaviour Metronome;
        /// <summary>
        /// The playback cursor. The DOTween sequence moves its localPosition, which is in
        /// ScoresContainer space. That position is compared against measure PosStartX and PosY and
        /// note PosX values from CurrentPartitionData, and its height is set to the measure height.
        /// </summary>
        public RectTransform Cursor;
        /// <summary>
        /// Each bracket's LoopBracketBehaviour holds MyMeasureId and MyVisualNoteId. MyVisualNoteId
        /// of -1 means the bracket sits on a measure boundary. Any other value is an index into
        /// that measure's SelectedVisualNotes, or into Notes when visual notes are not supported.
        /// </summary>
        public RectTransform LoopBracketOpen;
        public RectTransform LoopBracketClose;
        /// <summary>
        /// Gets record clicks forwarded by OnRecordButtonClick and the count-in end forwarded by
        /// OnCountInEnd.
        /// </summary>
        public RecordingManagerBehaviour RecordingManager;
        public VisualInstrumentsManagerBehaviour VisualInstrumentsManager;

        //Popups and overlays
        public Canvas TuningForkPopUp;
        public Canvas LoopInstructionsPopUp;
        public Canvas GuidePopUp;
        public Canvas MTGuidePopUp;
        public Canvas DrumsGuidePopUp;
        public Canvas IntermediateMTGuidePopUp;
        public Canvas WebCamGuidePopUp;
        public Canvas RecordingSettingsPopUp;
        public Canvas TempoSliderCanvas;
        public Canvas PitchPopUpCanvas;
        public Canvas PreloaderCanvas;
        public Canvas FullScreenPreloaderCanvas;
        public Canvas SettingsPopUp;
        public Canvas ChooseAnnotationPopup;
        public Canvas ChooseAccompanimentPopup;
        public Canvas LayoutPopUp;
        public Canvas TableOfContentsPopUp;

        //Holders
        public StudioDataHolderBehaviour StudioDataHolder;

        //Current Score
        public Score CurrentScore;                      //Score currently being displayed


        public CanvasGroup MenuCanvasGroup;             //Unity Canvas Group allowing us to gray-out menu
        public CanvasGroup ScoresCanvasGroup;           //Unity Canvas Group allowing us to gray-out score display area for playback
        public CanvasGroup PlayToggleCanvasGroup;       //Unity Canvas Group allowing us to gray-out PlayToggle for recording delay
        public CanvasGroup RecordButtonCanvasGroup;     //Unity Canvas Group allowing us to gray-out RecordButton for recording delay

        public Toggle PlayToggle;                       //Unity Toggle serving as UI interactive button for playback
        public Toggle MetronomeToggle;                  //Unity Toggle serving as UI  interactive button for metronome
        public Toggle LoopToggle;                       //Unity Toggle serving as UI  interactive button for playback loop
        public Toggle LoopDoNotShowToggle;              //Unity Toggle serving as UI  interactive button for disabling the loop warning popup
        public Button ChooseAccompanimentButton;        //Unity Button serving as UI interactive button for accompaniment chooser
        public Button RecordButton;                     //Unity Button serving as UI interactive button for recording
        public Toggle AudioMetronomeToggle;             //UI Unity Toggle serving as interactive button for metronome mode with sound (audio)
        public Toggle VisualMetronomeToggle;            //UI Unity Toggle serving as interactive button for metronome mode with flashing screen (visual)

        public Toggle SettingsCursorToggle;             //UI Unity Toggle serving as interactive button for cursor visibility

        public Text PlayToggleText;                     //UI Unity Text serving as optional button text to switch from Play/Pause for example
        public Text RecToggleText;                      //UI Unity Text serving as optional button text to switch from Rec/Save for example

        /// <summary>
        /// The value is a fraction of the current measure's display tempo, not a percentage of a
        /// fixed BPM. Its min and max are set either by CheckForAccompanimentSelection (0.3 to 1.3
        /// for an accompaniment) or by UpdateTempoSliderForMetronome (metronome bounds).
        /// </summary>
        public Slider TempoSlider;                      //Tempo slider between 80% and 120% of original song tempo
        public Text TempoBigText;                       //Tempo value inside the button that toggles the tempo slider popup
        public GameObject TempoOrigMark;                //GameObject displaying a bullet next to the tempo value inside the tempo popup, and in case of recording scenario - a sidebar next to the score

        public Text SecondaryTempoBigText;              //Optional tempo value displayed next to the score image - shares the same value as TempoBigText
        public GameObject SecondaryTempoOrigMark;       //Sidebar next to the score image displaying if we are at the original tempo position or not


        public GameObject OneTempoMark;                 //Mark that shows up when the playback tempo is at 100% original tempo. For the secondary tempo indication for the Scores project.

        #endregion References

        #region Data Fields
        public Partition ScoreOriginalPartitionData;            //the raw score data as sent by the server (not including timing overrides found in the accompaniments)
        public Partition AccompanimentOriginalPartitionData;    //the audio file original data from the selected accompaniment (including timing override if any)
        public Partition CurrentPartitionData;                  //the data partition currently being displayed

        /// <summary>
        /// Rebuilt in ProcessPartitionTimeStretching from the selected timing XML. DisplayTempos
        /// and CountInTempos are indexed by measure id, so they must cover every measure in
        /// CurrentPartitionData.
        /// </summary>
        public TempoMap ScoreTempoMap;                          //the tempo map for the selected accompaniment
        /// <summary>
        /// Set by UpdateTempo from the tempo map, or from MetronomeOriginalTempo in metronome loop
        /// mode. The plus and minus buttons divide a BPM by this value to get a slider fraction.
        /// </summary>
        public int CurrentDisplayTempo;                         //the current original (not edited) display tempo
        public int EffectiveDisplayTempo;                       //the current display tempo after user edition
        public float EffectiveCountInTempo;                     //optimized and more accurate count in tempo for accompaniements (to handle stretched timings)

        /// <summary>
        /// Base for tempo fractions in metronome mode. EnterMetronomeMode copies
        /// CurrentDisplayTempo here, and UpdateTempo uses this value instead of the tempo map while
        /// the metronome state is LOOP.
        /// </summary>
        private int MetronomeOriginalTempo;                     //the original tempo to open the metronome during metronome mode
        private float LastPlaybackTempoInPercent;               //the tempo to adopt back if coming back from metronome mode
        private int LastPlaybackAccompanimentId;                //the accompaniment to adopt back if coming back from metronome mode
        private Color OriginalTempoTextColor;                   //a temporary storage of the tempo text color 

        public TimeSignatureMap ScoreTimeSignatureMap;          //the time signature map for the selected accompaniment
        /// <summary>
        /// Index into CurrentPartitionData.Measures used by every cursor, audio-time and tempo
        /// lookup. It must stay within 0..Count-1. Keyboard moves clamp it, loop wraps reset it,
        /// and the end of the score sets it back to 0.
        /// </summary>
        public int CurrentMeasureId;                            //The parameter containing the current measure position, and used a far source of truth for the app logic at
        /// <summary>
        /// Values 0..Accompaniments.Count-1 select a track. The value Accompaniments.Count means no
        /// accompaniment (metronome only), which CheckForAccompanimentSelection turns into
        /// AudioAccompanimentSelected = false. SetAccompaniment clamps anything larger down to that
        /// value.
        /// </summary>
        public int CurrentAccompanimentId;                      //the currently selected accompaniment

        private bool LastMetronomeIsVisual;                     //the last state of the visual metronome (to open it back if using toggle)

        /// <summary>
        /// Set from the metronome toggle in OnMetronomeToggleClick. PreloadLocalAudio reads it to
        /// decide between restarting the metronome and reloading audio files.
        /// </summary>
        public bool MetronomeToggleActive;                      //true if toggle is active. False if it is off.


        //Cursor sequence
        private DG.Tweening.Sequence CursorSequence;                //The sequence for the cursor animation with measure start and end callbacks enclosed

        /// <summary>
        /// Incremented once per measure-end tween in AddAnimationPointToCursorSequence, and reset
        /// to 0 with CalledSequenceEventActionIDs whenever playback or recording starts or stops. A
        /// tween's OnComplete and OnKill share its id, so only the first of them triggers
        /// OnMeasureSequenceEvent.
        /// </summary>
        private int MeasureEndActionID;                             //Used to enumerate the cursor animation measure end actions (e.g. to track down and remove staled actions)

        #endregion Data Fields

        #region Control Fields
        //Loop
        public bool LoopIsOn;                                                   //Is PlaybackLoop mode active
        /// <summary>
        /// Recomputed at every FillCursorSequence. It is true when the loop-end note, moved 0.1 s
        /// earlier, falls within 0.02 s of its measure's TimeStart. OnMeasureSequenceEvent then
        /// wraps the loop at the end of the measure before the loop-end measure.
        /// </summary>
        private bool LoopSpecialCaseWithLoopEndOnNoteAtMeasureStart;            //Must we extend the end of loop to the end of the whole measure


        //General management
        public bool IsPlaying;                                                  //If the score is currently playing or not

        // Menu Panels
        public StudioMenuBehaviour StudioMenu;
        /// <summary>
        /// Its anchoredPosition.y is the panel state: 0 means shown, and a value above 0 (its own
        /// height) means hidden. HideMainPanel, UpdateBottomPanelPlacement,
        /// AdjustScoresScrollerToLine and OnShowHidePanelButtonClick all test it that way.
        /// </summary>
        public RectTransform StudioMainPanel;
        public RectTransform StudioBottomPanel;

        //Forces immediate instanciation for the studio scene so that the studioInitializer start can be called.
        public StudioInitializerBehaviour StudioInitializer;
        /// <summary>
        /// Provides GetEdgingScale, one of the scale limits used by AdjustScaingBeforePlaying on
        /// non-phone layouts.
        /// </summary>
        public SwipeDetectorBehaviour SwipeDetector;

        /// <summary>
        /// Cached in CustomAwake. PreloadLocalAudioCoroutine uses it to turn accompaniment audio
        /// addresses into local MP3 paths.
        /// </summary>
        private ProductDownloaderBehaviour ProductDownloader;

        private bool quittingAllowed;
        private bool executingQuitting;


        #endregion Fields

        #region Audio Fields

        AudioConfiguration audioConfiguration;

        #endregion Audio Fields

        #endregion Public fields

        #region UI

        public GameObject FullScreenPauseButton;                    //Small play/pause button displayed over the score image to control playback fullscreen

        public GameObject ShowPanelButton;                          //Button displayed to show the hidden actions panel
        public GameObject HiddenPlayButton;                         //Button displayed to play when the hide actions panel is maximized

        public RawImage TableOfContentsIcon;                        //The icon showing the state of the table of contents (open/closed)

        /// <summary>
        /// Set when playback begins while the hidden-panel play button is on screen.
        /// HideMainPanel(false) then clears it and hides the panel again statically, so stopping
        /// playback returns to the hidden layout with its buttons instead of opening the panel.
        /// </summary>
        private bool StartedPlayingWithHiddenPanel;                //Used to indicate that the hidden play button was in the screen when started

        #endregion UI

        #region Private Fields for POOL PAGING

        
        /// <summary>
        /// Phone mode only. OnPlay and OnStop are called on it when playback or recording starts
        /// and ends.
        /// </summary>
        public LineWithMaskBehaviour LineWithMask;

        /// <summary>
        /// When true, finishing the drums or music-theory guide opens the general guide once and
        /// clears the flag. When false, the intermediate guide opens instead.
        /// </summary>
        public bool OpeningExtraGuideForTheFirstTime;
        /// <summary>
        /// True while PreloadLocalAudioCoroutine runs. HandleAutoPlayCoroutine waits on it before
        /// auto-starting playback, and OnApplicationFocus skips its own audio refresh because the
        /// coroutine refreshes native state at its end.
        /// </summary>
        private bool PreloadLocalAudioCoroutineIsOn;
        /// <summary>
        /// Set by OnScoreClosed. Once true, PreloadLocalAudio returns after saving preferences,
        /// UpdateNativeAudioState does nothing, and SetAccompaniment skips its slider, tempo and
        /// native refresh.
        /// </summary>
        private bool ScoreIsBeingClosed;

        #region Short term fields

        public PScrollerBehaviour PScroller;                        //In pool paging, responsible for scrolling
        public PCursorBehaviour PCursor;                            //In pool paging, responsible for moving the cursor inside the page and handling page changes

        #endregion Short term fields

        #endregion Private fields for POOL PAGING

        #region PrintAndGuideBlocker
        /// <summary>
        /// In paging mode HideMainPanel enables this image exactly while the main panel is hidden.
        /// </summary>
        public RawImage PrintAndGuideBlocker;
        #endregion PrintAndGuideBlocker

        /// <summary>
        /// Set when the application regains focus. OnFullScreenPauseClick swallows the next click
        /// and clears the flag, so the tap that brings the app back does not pause playback.
        /// </summary>
        private bool ignoreNextFullScreenPauseClick;

        #region Private Fields for MIXPANEL
        /// <summary>
        /// PlayStartTime is stamped at each play start. SessionPlayTime adds up play durations
        /// until it passes TimeToCountForReview, which CustomAwake caps at the score's end time.
        /// Crossing it increments the song's opening counter once.
        /// </summary>
        private float PlayStartTime;
        private float SessionPlayTime;
        private float TimeToCountForReview = 180f;
        #endregion Private Fields for MIXPANEL

        #region Time stretching fields

        /// <summary>
        /// File names in StreamingAssets for the count-in clicks. Their resolved paths go to
        /// NativeAudioSetCountInParameters.
        /// </summary>
        private const string tickName = "tick.mp3";
        private const string tockName = "tock.mp3";

        /// <summary>
        /// Empty until PreloadMetronomeAudioFilesFromStreamingAssets runs.
        /// UpdateNativeAudioStateCoroutine waits until both paths are non-empty before sending
        /// count-in parameters.
        /// </summary>
        public string persistentTickPath;
        public string persistentTockPath;

        #endregion Time stretching fields

        #region Logging
        /// <summary>
        /// Starts at 0, so the first PreloadLocalAudio always sends a tempo analytics event. Later
        /// calls send one only when EffectiveTempoInPercent changes.
        /// </summary>
        private float LastReportedMixpanelTempo;
        #endregion Loggin


        /// <summary>
        /// Order matters here. Native audio is set up before any coroutine can call it. The
        /// accompaniment id is restored and CheckForAccompanimentSelection sets the slider range
        /// before the saved tempo is written into the slider, and Unity's Slider clamps values to
        /// its current min and max.
        /// </summary>
        protected override void CustomAwake() {
            base.CustomAwake();

            // With no score selected, the player goes back to the dashboard and the rest of setup,
            // Start included, is skipped.
            if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore == null) {
                Debug.Log("StudioPlayerBehaviour: No CurrentScore selected");
                // Phone builds return to the phone shop scene and other builds to the redesigned
                // shop. Disabling the component also stops Update.
                SceneManager.LoadScene((SETTINGS.PhoneMode ? SCENE_NAMES.ShopPhone : SCENE_NAMES.ShopRedesign).ToString(CultureInfo.InvariantCulture));
                enabled = false;
                return;
            }

            IsPlaying = false;
            // Keeps the screen from dimming for the whole studio session, including playback with
            // no touches.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            // Runs before the metronome path coroutine and Start, which both lead to NativeWrapper
            // calls.
            NativeWrapper.InitializeNativeCallbacksAndAudioIfNeeded();
            // OnApplicationWantsToQuit returns true, so this handler never blocks quitting.
            Application.wantsToQuit += OnApplicationWantsToQuit;

            // Sets the tick and tock paths. Native count-in setup in
            // UpdateNativeAudioStateCoroutine waits for these paths.
            StartCoroutine(PreloadMetronomeAudioFilesFromStreamingAssets());

            ProductDownloader = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance;
            StudioDataHolder = PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance;
            CurrentScore = StudioDataHolder.CurrentScore;

            if (PersistentSingletonPrefab<RoyaltyTrackerBehaviour>.Instance != null)
            {
                PersistentSingletonPrefab<RoyaltyTrackerBehaviour>.Instance.SetStudioPlayer(this);
            }

            //Count the review time at most up to the end of the score
            float scoreEndTime = CurrentScore.Measures[CurrentScore.Measures.Count - 1].TimeEnd;
            // Example: a 120 s score lowers the threshold from 180 s to 120 s, so a full
            // play-through counts; a 400 s score keeps 180 s.
            TimeToCountForReview = Mathf.Min(scoreEndTime, TimeToCountForReview);

            // Per-score preference key. The default 0 selects the first accompaniment. A stored
            // value equal to Accompaniments.Count restores metronome-only mode.
            CurrentAccompanimentId = PlayerPrefs.GetInt("SelectedAccompanimentIndexForScore" + CurrentScore.ScoreId.ToString(), 0);
            CheckForAccompanimentSelection();

            // CurrentTempoInPercent gets the saved value directly. The slider is set without
            // notify, so its value-changed handler does not run during Awake. Both default to 1
            // (original tempo).
            CurrentTempoInPercent = PlayerPrefs.GetFloat("SelectedTempoForScore" + CurrentScore.ScoreId.ToString(), 1f);
            TempoSlider.SetValueWithoutNotify(PlayerPrefs.GetFloat("SelectedTempoForScore" + CurrentScore.ScoreId.ToString(), 1f));

            // Started here but waits for preload flags before doing anything, so it runs alongside
            // Start and the first audio load.
            StartCoroutine(HandleAutoPlayCoroutine());
        }

        //Works OK in pool paging, case when user clicks the home button
        private void OnApplicationQuit()
        {
            // Editor only. Pauses native audio when play mode ends.
            if (MyPlatform.EDITOR)
            {
                //Sometimes we jump back to edit mode when playing the score in editor
                StopNativeAudio();
            }
        }

        /// <summary>
        /// Registered on Application.wantsToQuit in CustomAwake. Returning true lets the quit go
        /// ahead.
        /// </summary>
        private bool OnApplicationWantsToQuit()
        {
            return true;
    }

    private IEnumerator ExecuteQuit()
        {
            yield return null;
        }

        /// <summary>
        /// Sets ScoreIsBeingClosed first, so the SetAccompaniment call inside ExitMetronomeMode
        /// only stores the restored accompaniment id. PreloadLocalAudio still saves that id to
        /// preferences before it returns, so a score closed in metronome mode reopens with its
        /// playback accompaniment.
        /// </summary>
        public void OnScoreClosed()
        {
            ScoreIsBeingClosed = true;
            if(Metronome.IsInMetronomeMode())
            {
                ExitMetronomeMode();
            }
        }

        /// <summary>
        /// Stops playback state and the metronome, stops native I/O, and unloads playback and
        /// recording audio. Clearing loadedOriginalFirstAudioFilePath makes the next scene's first
        /// preload load its file instead of treating it as already loaded.
        /// </summary>
        protected override void CustomOnDestroy() {
            IsPlaying = false;
            Metronome.StopMetronome();
            //Clear audio preloading
            NativeWrapper.AudioStopIO();
            NativeWrapper.AudioUnload();
            NativeWrapper.NativeAudioRecordingUnload();
            loadedOriginalFirstAudioFilePath = "";
            
            base.CustomOnDestroy();
        }


        #region Time Stretching Audio Generation


        //First audio/metronome step -> preload pitch and timeStretching files from StreamingAssets
        private IEnumerator PreloadMetronomeAudioFilesFromStreamingAssets()
        {
            // Replaces '/' with the platform separator, so native code gets one separator style,
            // for example backslashes throughout on Windows.
            persistentTickPath = Path.Combine(Application.streamingAssetsPath, tickName).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            persistentTockPath = Path.Combine(Application.streamingAssetsPath, tockName).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            yield return null;
        }


        #endregion Time Stretching Audio Generation


        // ---------------------------------------------------------
        //  Start
        // ---------------------------------------------------------
        void Start()
        {
            //Start to receive audio config changed callbacks, that will trigger a reset
            AudioSettings.OnAudioConfigurationChanged += OnAudioConfigurationChanged;

            //Real full-on audio object initialization, needed only if StudioPlayerBehaviour is its first use
            //In 2019.2, Unity changed the audio configuration to match the one available on the phone or windows PC
            //So the first use of audio output must be inside the Start method, or later
            Debug.Log("StudioPlayerBehaviour: Creating audio I/O implicitly in 'Start()'.");
            // Pause and unload clear audio left over from a previous scene. Resetting
            // loadedOriginalFirstAudioFilePath makes PreloadLocalAudioCoroutine load the file even
            // if the path is the same as before.
            NativeWrapper.AudioPause();
            NativeWrapper.AudioUnload();
            loadedOriginalFirstAudioFilePath = "";

            // Drives the first full load: accompaniment flag and slider bounds, tempo from the
            // slider, native state, and through PreloadLocalAudio the timing XML, tempo map,
            // stretched partition and audio files.
            SetAccompaniment(CurrentAccompanimentId);

            // 1 is the top of the vertical ScrollRect, so the score opens at its first line.
            ScoresScroller.verticalNormalizedPosition = 1;

            if (PScroller != null)
            {
                PScroller.SimulatedStart();
            }

            //Show the panel and scale to fit for paging?
            HideMainPanel(false);
            // In non-paging mode HideMainPanel(false) has already moved the cursor to the first
            // visible measure. This call places it in paging mode too and refreshes the tempo for
            // that measure.
            SetCursorToMeasure(CurrentMeasureId);

            // A global preference, shared by all scores, where 1 means the user hid the cursor.
            // The toggle is only changed when that is set.
            if (PlayerPrefs.GetInt("SelectedHiddenCursorGlobal") > 0)
            {
                SettingsCursorToggle.isOn = false;
            }
        }

        /// <summary>
        /// Auto-play only applies after a folder auto-advance: OnMeasureSequenceEvent sets
        /// FinishedWithAutoPlayAtTheEnd before opening the next song. When the folder's
        /// AutoPlayStartForFolder preference is 1, it waits a few frames and then until audio
        /// loading and annotation sync are done, and only then switches the play toggle on.
        /// </summary>
        private IEnumerator HandleAutoPlayCoroutine()
        {
            if (!PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.FinishedWithAutoPlayAtTheEnd)
            {
                //Should only trigger if starting from popup or first start
                yield break;
            }

            yield return null;

            //folder auto play option check
            if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.StartingSongFromFolderName != "" &&
                PlayerPrefs.GetInt("AutoPlayStartForFolder" + PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.StartingSongFromFolderName) == 1)
            {
                yield return null;
                yield return null;

                // Waits while PreloadLocalAudioCoroutine is running or the annotation synchronizer
                // still needs the preloader.
                while (PreloadLocalAudioCoroutineIsOn || PersistentSingletonPrefab<AnnotationSynchronizerBehaviour>.Instance.NeedPreloader) {
                    yield return null;
                }

                yield return null;
                yield return null;

                PlayToggle.isOn = true;                
            }

            yield return null;
        }

        //Called by the metronome when count in has reached its end
        public void OnCountInEnd()
        {
            // Called from Update when the native engine reports the end of the count-in. The
            // recording manager is notified before the metronome.
            RecordingManager.OnMetronomeCountdownEnd();
            Metronome.OnCountInEnd();
        }

        #region Public methods

        /// <summary>
        /// Records button click also works for stopping the recording
        /// </summary>
        public void OnRecordButtonClick() {
            Debug.Log("StudioPlayer OnRecordButtonClick");

            // When idle, a new recording is prepared: the loop is turned off, a displayed visual
            // instrument is hidden, and metronome mode is left. Then the recording settings popup
            // opens where video recording is possible, or an audio-only recording starts directly.
            // While playing, the click goes straight to the recording manager.
            if (!IsPlaying)
            {
                if (LoopIsOn)
                {
                    LoopToggle.isOn = false;
                }

                // ShowHideVisualInstrument toggles the instrument, so it is only called when the
                // preference says the instrument is showing.
                if (PlayerPrefs.GetInt("DisplayVisualInstrument", 0) == 1)
                {
                    VisualInstrumentsManager.ShowHideVisualInstrument();
                }

                //Should we get back into playback mode if we were in metronome mode?
                if (MetronomeToggle.isOn)
                {
                    MetronomeToggle.isOn = false;
                }

                if (SETTINGS.CanDoVideoRecording)
                {
                    BasicObjects.Instance.PopupInitializer.OpenPopup(RecordingSettingsPopUp);
                }
                else
                {
                    // Audio-only path: the shared video flag is cleared before the recording
                    // manager handles the click.
                    RecordingSettingsBehaviour.VideoRecordingOn = false;
                    RecordingManager.OnRecordButtonClick();
                }
            }
            else
            {
                RecordingManager.OnRecordButtonClick();
            }
        }

        /// <summary>
        /// When the user clicks on the show/hide top panel button
        /// </summary>
        public void OnShowHidePanelButtonClick()
        {
            // Ignored in every menu state except Main.
            if (StudioMenu.CurrentState != STUDIO_MENUS.Main)
                return;
            // A y below 1 means the panel is shown, so the click hides it. Otherwise it is shown
            // again.
            HideMainPanel(StudioMainPanel.anchoredPosition.y < 1f);
        }

        /// <summary>
        /// Used when playback starts with the panel left as it is. If the hidden-panel play button
        /// is on screen, both overlay buttons are removed, and StartedPlayingWithHiddenPanel makes
        /// the stop path hide the panel again.
        /// </summary>
        public void HideShowAndPlayButtons()
        {
            if(HiddenPlayButton.activeSelf)
            {
                StartedPlayingWithHiddenPanel = true;
                ShowPanelButton.SetActive(false);
                HiddenPlayButton.SetActive(false);
            }
        }

        /// <summary>
        /// Lifts the bottom panel by the visual instrument's height. Without paging and with the
        /// main panel hidden, it is also pushed down by its own height, or half of it on PC and
        /// Mac. Example: panel 100, instrument 60 gives y = -40 on mobile and y = 10 on desktop.
        /// </summary>
        public void UpdateBottomPanelPlacement()
        {
            float visualInstHeight = VisualInstrumentsManager.GetVisualInstrumentHeight();
            if (!StudioInitializerBehaviour.PPagingOn)
            {
                if (StudioMainPanel.anchoredPosition.y > 0)
                {
                    float tandemHeight = MyPlatform.PC || MyPlatform.MAC ? StudioBottomPanel.rect.height / 2 : StudioBottomPanel.rect.height;
                    StudioBottomPanel.anchoredPosition = new Vector2(0, -tandemHeight + visualInstHeight);
                }
                else
                {
                    StudioBottomPanel.anchoredPosition = new Vector2(0, visualInstHeight);
                }
            }
            else
            {
                StudioBottomPanel.anchoredPosition = new Vector2(0, visualInstHeight);
            }
        }

        /// <summary>
        /// Used to hide/show the main UI - either statically or during playback
        /// </summary>
        /// <param name="hide"></param>
        /// <param name="whilePlaying"></param>
        public void HideMainPanel(bool hide, bool whilePlaying = false)
        {
            // Worked out before anything moves. It is true only when the panel actually flips
            // between shown and hidden, which is the only case where paging needs
            // ScaleToFitWithTheSameStructure.
            bool needUpdateForPaging = StudioMainPanel.anchoredPosition.y > 0 != hide;

            // Visual instrument overlays are cleared on every show or hide.
            VisualInstrumentsManager.StopVisualInstruments();

            if (hide)
            {
                StudioInitializer.ShowHideSongNamePanel(false);
                // Saved because hiding the panel resizes the scroller. When not playing, the old
                // normalized position is put back so the score view does not jump.
                float oldScorePosition = ScoresScroller.verticalNormalizedPosition;

                // Hidden state: the panel is moved up by its own height, which the rest of the
                // class reads as anchoredPosition.y > 0.
                StudioMainPanel.anchoredPosition = new Vector2(0, StudioMainPanel.rect.height);
                UpdateBottomPanelPlacement();
                // The scroller takes the freed space. Its top offset becomes -40 in paging mode
                // and 0 otherwise.
                ScoresScroller.GetComponent<RectTransform>().offsetMax = new Vector2(ScoresScroller.GetComponent<RectTransform>().offsetMax.x, StudioInitializerBehaviour.PPagingOn ? -40f : 0);

                // A static hide shows the two overlay buttons. A hide at play start removes them
                // and records, through StartedPlayingWithHiddenPanel, whether the play button was
                // visible.
                if (!whilePlaying)
                { 
                    ShowPanelButton.SetActive(true);
                    HiddenPlayButton.SetActive(true);
                    ScoresScroller.verticalNormalizedPosition = oldScorePosition;
                }
                else
                {
                    if (HiddenPlayButton.activeSelf)
                    {
                        StartedPlayingWithHiddenPanel = true;
                    }
                    ShowPanelButton.SetActive(false);
                    HiddenPlayButton.SetActive(false);
                }
                StartCoroutine(StudioInitializer.RescaleScoresContainerInAFrameCoroutine());
            }
            else
            {
                // Stopping after a play that began with the panel hidden: the flag is cleared and
                // the panel is hidden again statically, which puts the overlay buttons back,
                // instead of being shown.
                if (StartedPlayingWithHiddenPanel)
                {
                    StartedPlayingWithHiddenPanel = false;
                    HideMainPanel(true);
                    return;
                }

                // The song name panel shows only when HideTitle is 0. The default of 1 keeps it
                // hidden.
                StudioInitializer.ShowHideSongNamePanel(PlayerPrefs.GetInt("HideTitle", 1) == 0);

                // When idle in non-paging mode, the cursor moves to the first measure visible in
                // the scroller, so it follows where the user scrolled.
                if (!whilePlaying && !StudioInitializerBehaviour.PPagingOn)
                {
                    CurrentMeasureId = ScoresContainer.GetComponent<PagingImageLoaderBehaviour>().GetFirstVisibleMeasureId();
                    SetCursorToMeasure(CurrentMeasureId);
                }

                StudioMainPanel.anchoredPosition = new Vector2(0, 0);
                UpdateBottomPanelPlacement();
                // The top offset leaves room for both the main panel and the song name panel.
                ScoresScroller.GetComponent<RectTransform>().offsetMax = new Vector2(ScoresScroller.GetComponent<RectTransform>().offsetMax.x, -StudioMainPanel.rect.height - StudioInitializer.SongNamePanelHeight);
                
                ShowPanelButton.SetActive(false);
                HiddenPlayButton.SetActive(false);

                // Non-paging only. When idle the scroller jumps to the cursor; during playback it
                // animates there over 0.2 s.
                if (!StudioInitializerBehaviour.PPagingOn) {
                    if (!whilePlaying)
                    {
                        SetScoresScrollerToCursor();
                    }
                    else
                    {
                        ScrollScoresScrollerToCursor();
                    }
                    StartCoroutine(StudioInitializer.RescaleScoresContainerInAFrameCoroutine());
                }
            }

            if (StudioInitializerBehaviour.PPagingOn)
            {
                // The blocker is enabled exactly while the panel is hidden.
                PrintAndGuideBlocker.enabled = hide;

                //Unity GUI rect proportion might be altered for different fix top
                //The height has been fixed, but the width depends on the proportions in each phone
                if (needUpdateForPaging)
                {
                    PScroller.ScaleToFitWithTheSameStructure();
                }
            }
        }

        /// <summary>
        /// This is used to adjust the scale to fit exactly the screen width (MAX_OLD)
        /// and edge to avoid cutting one measure when passing first measure of a line (MAX_NEW)
        /// </summary>
        private void AdjustScaingBeforePlaying()
        {
            // Paging mode scales through PScroller, so nothing changes here.
            if (StudioInitializerBehaviour.PPagingOn)
            {
                return;
            }

            RectTransform ScrollerTransform = ScoresScroller.GetComponent<RectTransform>();
            float curScale = ScoresContainer.localScale.x;
            // MAX_OLD is the scale at which the tallest score image fills the scroller height plus
            // its bottom offset. Example: 600 units over a 1200-unit SCORE_IMAGE_MAX_HEIGHT gives
            // 0.5.
            float MAX_OLD = (ScrollerTransform.rect.height + ScrollerTransform.offsetMin.y) / SETTINGS.SCORE_IMAGE_MAX_HEIGHT;
            float EDGING_SCALE = SwipeDetector.GetEdgingScale();
            float MAX_NEW = 1;

            // Tablet and desktop only zoom out. Nothing changes if the scale is already at or
            // below min(edging scale, MAX_OLD). Without a loop the scale goes to that bound. A
            // loop whose brackets share a line (y within 1 unit) is only capped at MAX_OLD, and a
            // loop over several lines uses the tighter bound.
            if (!SETTINGS.PhoneMode) {
                MAX_NEW = Math.Min(EDGING_SCALE, MAX_OLD);
                if (curScale <= MAX_NEW) {
                    return;
                }

                if (!LoopIsOn)
                {
                    StudioInitializer.ScaleTo(MAX_NEW);
                    return;
                }

                if (Mathf.Abs(LoopBracketOpen.localPosition.y - LoopBracketClose.localPosition.y) < 1)
                {
                    if (curScale > MAX_OLD)
                    {
                        StudioInitializer.ScaleTo(MAX_OLD);
                    }
                    return;
                }

                StudioInitializer.ScaleTo(MAX_NEW);
                return;
            } else {
                // Phone uses min(1, MAX_OLD) and applies it even when that zooms in. A one-line
                // loop is only capped at MAX_OLD. The scroller is then fitted around the current
                // measure's line.
                MAX_NEW = Math.Min(1, MAX_OLD);

                if (LoopIsOn && Mathf.Abs(LoopBracketOpen.localPosition.y - LoopBracketClose.localPosition.y) < 1) {
                    if (curScale > MAX_OLD) {
                        StudioInitializer.ScaleTo(MAX_OLD);
                    }
                } else {
                    StudioInitializer.ScaleTo(MAX_NEW);
                }
                AdjustScoresScrollerToLine(CurrentScore.Measures[CurrentMeasureId].Height);
            }
        }

        /// <summary>
        /// Centers one score line by giving the scroller equal top and bottom offsets. Example with
        /// the panel hidden: height 1000, a 200-unit line at scale 1.5 is 300, so each margin is
        /// 350. With the panel shown, its height is taken from the space first and added back to
        /// the top offset.
        /// </summary>
        private void AdjustScoresScrollerToLine(float lineHeight) {
            float curScale = ScoresContainer.localScale.x;
            RectTransform ScrollerTransform = ScoresScroller.GetComponent<RectTransform>();
            float measureHeightScaled = lineHeight * curScale;
            float totalHeight = ScrollerTransform.rect.height - ScrollerTransform.offsetMax.y + ScrollerTransform.offsetMin.y;
            float margin = (totalHeight - measureHeightScaled) / 2;

            if (StudioMainPanel.anchoredPosition.y > 0) {
                //hide panel
                ScrollerTransform.offsetMin = new Vector2(ScrollerTransform.offsetMin.x, margin);
                ScrollerTransform.offsetMax = new Vector2(ScrollerTransform.offsetMax.x, -margin);
            } else {
                margin = (totalHeight - StudioMainPanel.rect.height - measureHeightScaled) / 2;
                ScrollerTransform.offsetMin = new Vector2(ScrollerTransform.offsetMin.x, margin);
                ScrollerTransform.offsetMax = new Vector2(ScrollerTransform.offsetMax.x, -margin - StudioMainPanel.rect.height);
            }
        }

        // --------------------------------------------------------------
        //  Play Toggle = entry point of all playback events
        // --------------------------------------------------------------
        public void OnPlayToggleClick(GameObject target)
        {
            //POOL request
            BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);

            ExternalAnalyticsManagerBehaviour.CrashlyticsLog("OnPlayToggleClick: " + PlayToggle.isOn.ToString(CultureInfo.InvariantCulture));

            // IsPlaying follows the toggle. Scrolling is locked during playback: the vertical
            // axis, or the horizontal axis in paging mode.
            IsPlaying = PlayToggle.isOn;
            SetVerticalForScoresScroller(!PlayToggle.isOn);

            // Both start and stop reset the measure-end bookkeeping, so action ids left from the
            // previous cursor sequence cannot block or repeat OnMeasureSequenceEvent.
            CalledSequenceEventActionIDs.Clear();
            MeasureEndActionID = 0;

            // Alpha 0 hides the table of contents icon while playing; alpha 1 shows it again when
            // stopped.
            TableOfContentsIcon.color = new Color(1f, 1f, 1f, IsPlaying ? 0 : 1);

            //Start/Stop playback
            if (PlayToggle.isOn)
            {
                // Start time for the play-time counter, read in the stop branch.
                PlayStartTime = Time.time;

                FullScreenPauseButton.SetActive(true);

                // When HidePanelByDefault2 is 1 the panel is hidden for playback. Otherwise only
                // the overlay buttons are cleared.
                if (PlayerPrefs.GetInt("HidePanelByDefault2") == 1)
                {
                    HideMainPanel(true, true);
                }
                else
                {
                    HideShowAndPlayButtons();
                }

                // Scaling happens before StartCursorAndAudio scrolls to the cursor, because the
                // scroll formulas divide by the container scale.
                AdjustScaingBeforePlaying();

                if (SETTINGS.PhoneMode) {
                    LineWithMask.OnPlay();
                }

                if (StudioInitializerBehaviour.PPagingOn)
                {
                    PScroller.SetScrollToCursor();
                }

                PlayToggleText.text = VOCABULARY.Pause.Get();

                //MixPanel Tracking
                PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreButton, new Dictionary<string, string>
                {
                    { "Button Name", "Play" },
                    { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString() },
                    { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() }
                });

                //Disable some menu elements while playback
                MenuCanvasGroup.interactable = false;
                ScoresCanvasGroup.interactable = false;
                RecordButtonCanvasGroup.interactable = false;
                // Saved so the stop branch can restore the color after greying the tempo text.
                OriginalTempoTextColor = TempoBigText.color;
                TempoBigText.color = new Color(0.73f, 0.73f, 0.73f, 1.0f);  //Unity says this is the only way to have two different text colors on the same button

                if (LoopIsOn)
                {
                    LoopBracketOpen.GetComponentInChildren<LoopBracketBehaviour>().SetVisibility(true);
                    LoopBracketClose.GetComponentInChildren<LoopBracketBehaviour>().SetVisibility(true);

                    // A cursor outside the loop range moves to the loop start before the cursor
                    // sequence and audio start.
                    if ((CurrentMeasureId < loopStartMeasureId || CurrentMeasureId > loopEndMeasureId))
                    {
                        CurrentMeasureId = loopStartMeasureId;
                        SetCursorToMeasure(CurrentMeasureId);
                    }
                }

                StartCursorAndAudio();
            }
            else
            {
                // Stop branch: this play's length is added to the session total. The first time
                // the total passes the threshold, the song's NumberOfOpeningsForSongWithId counter
                // goes up by one. Example: threshold 180 s, plays of 100 s and then 90 s reach 190
                // s and increment once; later plays are ignored because the total is no longer
                // below the threshold.
                float playDuration = Time.time - PlayStartTime;
                if (SessionPlayTime < TimeToCountForReview)
                {
                    SessionPlayTime += playDuration;
                    if (SessionPlayTime > TimeToCountForReview)
                    {
                        int sessionsNumber = PlayerPrefs.GetInt("NumberOfOpeningsForSongWithId" + PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString());
                        sessionsNumber++;
                        PlayerPrefs.SetInt("NumberOfOpeningsForSongWithId" + PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString(), sessionsNumber);
                        PlayerPrefs.Save();
                    }
                }

                FullScreenPauseButton.SetActive(false);

                // Shows the panel again, or hides it statically if the play started with it
                // hidden.
                HideMainPanel(false, true);

                if (SETTINGS.PhoneMode) {
                    LineWithMask.OnStop();
                }

                PlayToggleText.text = VOCABULARY.Play.Get();

                MenuCanvasGroup.interactable = true;
                ScoresCanvasGroup.interactable = true;
                RecordButtonCanvasGroup.interactable = true;
                TempoBigText.color = OriginalTempoTextColor;
                
                // StopAudio only pauses native audio because IsPlaying was already set to false at
                // the top of this handler.
                StopCursorAndAudio();
            }
        }

        /// <summary>
        /// Returns seconds: the BluetoothAudioLatency preference, in milliseconds, divided by 1000,
        /// plus a fixed 0.29 s on PC. Example: 150 ms on PC gives 0.15 + 0.29 = 0.44 s. The result
        /// goes to AudioSetLatency.
        /// </summary>
        public float GetOutputAudioLatency() {
            float outputLatency = ((float)PlayerPrefs.GetInt("BluetoothAudioLatency",0))/1000f;
            if(MyPlatform.PC) {
                outputLatency += 0.29f;
            }

            return outputLatency;
        }

        /// <summary>
        /// Shared by play and record starts. It starts the paging scroller, hides a dimmed cursor,
        /// scrolls to the cursor, and builds a paused cursor sequence for the current measure
        /// before starting audio. Update plays that sequence when the native engine reports the
        /// cursor start trigger, so the cursor waits for the count-in.
        /// </summary>
        private void StartCursorAndAudio()
        {
            Debug.Log("StartCursorAndAudio");
            if (StudioInitializerBehaviour.PPagingOn)
            {
                PScroller.OnPlay(true);
            }

            // A cursor switched off (CursorOn false) is dimmed while idle and fully hidden while
            // playing. StopCursorAndAudio enables the image again.
            if (!CursorOn)
            {
                Cursor.GetComponent<Image>().enabled = false;

                if (StudioInitializerBehaviour.PPagingOn)
                {
                    PCursor.GetComponent<Image>().enabled = false;
                }
            }

            // Phone jumps straight to the cursor; other layouts animate the scroll.
            if (SETTINGS.PhoneMode) {
                SetScoresScrollerToCursor();
            } else {
                ScrollScoresScrollerToCursor();
            }

            VisualInstrumentsManager.StopVisualInstruments();
            // An initial sequence with no delay, built paused (playRightAway false) so the native
            // trigger decides when it runs.
            GenerateCursorSequence(CurrentMeasureId, CurrentMeasureId + 1, true, false, 0);

            // Runs only in the metronome LOOP state: latency is pushed and the metronome gets the
            // current measure, loop flag and loop start.
            METRONOME_STATE metronomeState = Metronome.GetMetronomeState();
            if (metronomeState != METRONOME_STATE.OFF && metronomeState != METRONOME_STATE.COUNTDOWN && metronomeState == METRONOME_STATE.LOOP)
            {

                NativeWrapper.AudioSetLatency(GetOutputAudioLatency());
                Metronome.UpdateMetronomeParamaters(CurrentMeasureId, LoopIsOn, loopStartMeasureId);
            }
            StartAudio();
        }

        /// <summary>
        /// Starts audio I/O and the metronome. In the metronome LOOP state, AudioPlay is not
        /// called.
        /// </summary>
        private void StartAudio() {
            PersistentSingletonPrefab<AudioEngineBehaviour>.Instance.StartIO();
            Metronome.PlayToggleClick(true);

            if (Metronome.GetMetronomeState() != METRONOME_STATE.LOOP)
            {
                NativeWrapper.AudioPlay();
            }
        }

        /// <summary>
        /// Reverse of StartCursorAndAudio. Pausing the sequence fires OnCursorPause, and then the
        /// cursor is explicitly snapped back to CurrentMeasureId, so the next play starts from that
        /// measure or its selected note.
        /// </summary>
        private void StopCursorAndAudio()
        {
            Debug.Log("StopCursorAndAudio");
            if (StudioInitializerBehaviour.PPagingOn)
            {
                PScroller.OnPlay(false);
            }

            if (!CursorOn)
            {
                Cursor.GetComponent<Image>().enabled = true;

                if (StudioInitializerBehaviour.PPagingOn)
                {
                    PCursor.GetComponent<Image>().enabled = true;
                }

            }
            StopAudio();

            CursorSequence?.Pause();
            SetCursorToMeasure(CurrentMeasureId);
            VisualInstrumentsManager.StopVisualInstruments();

            Metronome.PlayToggleClick(false);

        }

        /// <summary>
        /// Guarded by IsPlaying, so callers must set IsPlaying to false first. After the pause,
        /// UpdateNativeAudioState seeks native audio back to the current measure and reapplies loop
        /// and count-in settings for the next play.
        /// </summary>
        private void StopAudio()
        {
            if (!IsPlaying)
            {
                StopNativeAudio();
                UpdateNativeAudioState();
            }
        }

        /// <summary>
        /// Action triggered by the corresponding button in the post-editor menu bar
        /// </summary>
        public void OnScoresPanelOpen()
        {
            BasicObjects.Instance.PopupInitializer.OpenPopup(ChooseAnnotationPopup);

            // Each menu button handler sends a ScoreButton analytics event carrying the button
            // name and the current score and song ids.
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreButton, new Dictionary<string, string>
                {
                    { "Button Name", "Score Column" },
                    { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString() },
                    { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() }
                });
        }
        /// <summary>
        /// Leaves metronome mode first. For a multitrack score showing the no-accompaniment id,
        /// track 0 is selected before the popup opens.
        /// </summary>
        public void OnAccompanimentPanelOpen()
        {
            if(MetronomeToggle.isOn)
            {
                MetronomeToggle.isOn = false;   //this will force exiting the metronome if passing by the accompaniment popup
            }

            if (CurrentScore.MultiTrack == 1 && CurrentAccompanimentId == CurrentScore.Accompaniments.Count)   //MULTITRACK
            {
                SetAccompaniment(0, true);                          //pre-select the first track when user opens the popup to select a track regardless of previous configuration
            }

            BasicObjects.Instance.PopupInitializer.OpenPopup(ChooseAccompanimentPopup);

            StudioInitializer.FetchLocalRecordingData();

            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreButton, new Dictionary<string, string>
                {
                    { "Button Name", "Audio Column" },
                    { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString() },
                    { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() }
                });
        }


        /// <summary>
        /// In metronome mode the slider is recomputed from the effective BPM over
        /// MetronomeOriginalTempo before the popup opens. Example: effective 90 with original 120
        /// gives 0.75.
        /// </summary>
        public void OnTempoToggleClick()
        {
            if (Metronome.GetMetronomeState() == METRONOME_STATE.LOOP)
            {
                float metronomeTempoInPercent = (float)EffectiveDisplayTempo / (float)MetronomeOriginalTempo; //passed tempo used to set the tempo in the metronome mode properly, and not go back and forth between values - SECOND STEP TEMPO
                TempoSlider.value = metronomeTempoInPercent;
                UpdateTempoFromSlider();
            }
            BasicObjects.Instance.PopupInitializer.OpenPopup(TempoSliderCanvas);

            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreButton, new Dictionary<string, string>
                {
                    { "Button Name", "Tempo" },
                    { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString() },
                    { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() }
                });
        }

        public void OnPitchButtonClick()
        {
            BasicObjects.Instance.PopupInitializer.OpenPopup(PitchPopUpCanvas);

            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreButton, new Dictionary<string, string>
                {
                    { "Button Name", "Transpose" },
                    { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString() },
                    { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() }
                });
        }

        /// <summary>
        /// Saves the volume per element and score. Ids at or above Accompaniments.Count are only
        /// saved. A positive volume on a real track makes it the current accompaniment and mutes
        /// other audible tracks: all of them if this track has PitchShiftBlocked = 1, otherwise
        /// only the blocked ones. The loops index Accompaniments by button position, so popup
        /// buttons must follow accompaniment order.
        /// </summary>
        public void OnMixerSliderChange(int correspondingElementId, float val)
        {
            //Store the last value of the slider
            PlayerPrefs.SetFloat("SelectedSliderWithIndexForScore" + correspondingElementId.ToString() + "_" + CurrentScore.ScoreId.ToString(), val);
            PlayerPrefs.Save();

            if (correspondingElementId < CurrentScore.Accompaniments.Count)                                     //only for real tracks
            {
                CurrentScore.Accompaniments[correspondingElementId].DefaultVolume = val;
                NativeWrapper.AudioSetVolumeOfTrack(correspondingElementId, val);

                // A volume of 0 is saved and applied but changes no selection and mutes nothing
                // else.
                if (val > 0)
                {                                                       //report the change
                    if (CurrentAccompanimentId != correspondingElementId)
                    {
                        SetAccompaniment(correspondingElementId, true);
                    }

                    //if the current track HAS NO PITCH SHIFT
                    if (CurrentScore.Accompaniments[correspondingElementId].PitchShiftBlocked == 1)
                    {
                        for (int i = 0; i < StudioInitializer.ChooseAccompanimentButtonsInPopUp.Count; i++)
                        {
                            if (StudioInitializer.ChooseAccompanimentButtonsInPopUp[i].CorrespondingElementId != correspondingElementId)
                            {                                           //mute all OTHER tracks
                                if (CurrentScore.Accompaniments[i].DefaultVolume > 0)
                                {
                                    StudioInitializer.ChooseAccompanimentButtonsInPopUp[i].OnVolumeSliderMuteButtonClick(true);
                                }
                            }
                        }
                    }
                    else       //if the current track HAS A PITCH SHIFT and OTHER TRACKS DO NOT HAVE ONE
                    {
                        for (int i = 0; i < StudioInitializer.ChooseAccompanimentButtonsInPopUp.Count; i++)
                        {
                            if (StudioInitializer.ChooseAccompanimentButtonsInPopUp[i].CorrespondingElementId != correspondingElementId)
                            {                                           //mute all OTHER tracks
                                if (CurrentScore.Accompaniments[i].PitchShiftBlocked == 1)
                                {
                                    if (CurrentScore.Accompaniments[i].DefaultVolume > 0)
                                    {
                                        StudioInitializer.ChooseAccompanimentButtonsInPopUp[i].OnVolumeSliderMuteButtonClick(true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Locks the menu, the score area and the play toggle during a recording delay.
        /// OnRecordingManagerClick(false) unlocks all three.
        /// </summary>
        public void PrepareForRecordingDelay()
        {
            MenuCanvasGroup.interactable = false;
            ScoresCanvasGroup.interactable = false;
            PlayToggleCanvasGroup.interactable = false;
        }

        /// <summary>
        /// Recording version of OnPlayToggleClick: the same measure-end reset, panel hiding,
        /// scaling and cursor and audio start. The loop is always turned off, and the play toggle
        /// is locked instead of the record button. While it is locked, space, the fullscreen pause
        /// button and the end of the score all submit the record button.
        /// </summary>
        public void OnRecordingManagerClick(bool isOn)
        {
            Debug.Log("StudioPlayer OnRecordingManagerClick isOn: "+ isOn);
            IsPlaying = isOn;
            TableOfContentsIcon.color = new Color(1f, 1f, 1f, IsPlaying ? 0 : 1);

            SetVerticalForScoresScroller(!isOn);
            
            CalledSequenceEventActionIDs.Clear();
            MeasureEndActionID = 0;

            if(LoopIsOn)
            {
                LoopToggle.isOn = false;
            }

            //Recording UI changes
            if (isOn)
            {
                FullScreenPauseButton.SetActive(true);

                if (PlayerPrefs.GetInt("HidePanelByDefault2") == 1)
                {
                    HideMainPanel(true, true);
                }
                else
                {
                    HideShowAndPlayButtons();
                }

                AdjustScaingBeforePlaying();

                if (SETTINGS.PhoneMode) {
                    LineWithMask.OnPlay();
                }

                if (StudioInitializerBehaviour.PPagingOn)
                {
                    PScroller.SetScrollToCursor();
                }

                MenuCanvasGroup.interactable = false;
                ScoresCanvasGroup.interactable = false;
                PlayToggleCanvasGroup.interactable = false;

                StartCursorAndAudio();
            }
            else
            {
                FullScreenPauseButton.SetActive(false);

                HideMainPanel(false, true);

                if (SETTINGS.PhoneMode) {
                    LineWithMask.OnStop();
                }

                RecToggleText.text = VOCABULARY.Rec.Get();

                MenuCanvasGroup.interactable = true;
                ScoresCanvasGroup.interactable = true;
                PlayToggleCanvasGroup.interactable = true;

                StopCursorAndAudio();
            }
        }

        /// <summary>
        /// Turning on remembers whether the visual metronome was chosen, forces the audio
        /// metronome, enters metronome mode and then opens the tempo popup. That popup must come
        /// after EnterMetronomeMode so its slider is based on MetronomeOriginalTempo. Turning off
        /// restores the remembered audio or visual choice, stops the metronome, and restores the
        /// playback tempo and accompaniment.
        /// </summary>
        public void OnMetronomeToggleClick(GameObject target)
        {
            MetronomeToggleActive = target.GetComponent<Toggle>().isOn;
            if (MetronomeToggleActive)              //metronome Active
            {
                LastMetronomeIsVisual = VisualMetronomeToggle.isOn;
                AudioMetronomeToggle.isOn = true;
                VisualMetronomeToggle.isOn = false;


                // The toggle's child image is visible only while the toggle is off.
                target.GetComponent<Toggle>().GetComponentInChildren<Image>().enabled = !target.GetComponent<Toggle>().isOn;
                Metronome.MetronomeToggleClick(true);

                EnterMetronomeMode();

                //Open tempo after metronome's first step tempo default was calculated (EnterMetronomeMode()) - SECOND STEP TEMPO
                OnTempoToggleClick();

                PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreButton, new Dictionary<string, string>
                {
                    { "Button Name", "Metronome" },
                    { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString() },
                    { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() }
                });
            }
            else    //metronome manually deactivated
            {
                if (LastMetronomeIsVisual)
                {
                    AudioMetronomeToggle.isOn = false;
                    VisualMetronomeToggle.isOn = true;
                }
                else
                {
                    AudioMetronomeToggle.isOn = true;
                    VisualMetronomeToggle.isOn = false;
                }

                target.GetComponent<Toggle>().GetComponentInChildren<Image>().enabled = !target.GetComponent<Toggle>().isOn;
                Metronome.MetronomeToggleClick(false);
                Metronome.StopMetronome();

                ExitMetronomeMode();
            }
        }

        /// <summary>
        /// Saves the slider value and accompaniment for ExitMetronomeMode and fixes the current
        /// display tempo as MetronomeOriginalTempo. The slider is set to the same BPM as a fraction
        /// of it; for example, 108 BPM over 120 is 0.9. Selecting the no-accompaniment id then
        /// switches the slider to the metronome bounds.
        /// </summary>
        private void EnterMetronomeMode()
        {
            LastPlaybackTempoInPercent = TempoSlider.value;
            MetronomeOriginalTempo = CurrentDisplayTempo;

            float metronomeTempoInPercent = (float)EffectiveDisplayTempo / (float)MetronomeOriginalTempo;     //FIRST STEP TEMPO
            TempoSlider.value = metronomeTempoInPercent;
            LastPlaybackAccompanimentId = CurrentAccompanimentId;
            SetAccompaniment(CurrentScore.Accompaniments.Count, false);
        }

        /// <summary>
        /// Restores the saved slider value and accompaniment. SetAccompaniment resets the slider
        /// bounds and reloads the audio.
        /// </summary>
        private void ExitMetronomeMode()
        {
            TempoSlider.value = LastPlaybackTempoInPercent;
            SetAccompaniment(LastPlaybackAccompanimentId, false);
        }

        public void OnTempoSliderValueChanged()
        {
            UpdateTempoFromSlider();
        }

        private void UpdateTempoFromSlider()
        {
            UpdateTempo(TempoSlider.value);
        }

        //Updates the tempo to be  according to the current score
        //Point of call : when changing measure during playback, before starting accompaniment
        private void UpdateTempoFromScore()
        {
            // In metronome LOOP the tempo base is reset to this measure's display tempo without
            // recomputing the shown value. Otherwise UpdateTempo applies the stored fraction to
            // the new measure's tempo, so a tempo change in the score changes the BPM shown.
            if (Metronome.GetMetronomeState() == METRONOME_STATE.LOOP)
            {
                MetronomeOriginalTempo = ScoreTempoMap.DisplayTempos[CurrentMeasureId];
            }
            else
            {
                UpdateTempo(CurrentTempoInPercent);
            }
        }

        /// <summary>
        /// Turns a slider fraction into BPM. The effective display tempo is rounded to a whole BPM
        /// and the playback fraction is recomputed from that, so audio rate and shown number match.
        /// Example: 0.9 × 117 = 105.3, giving 105 BPM and an effective fraction of 105/117 ≈
        /// 0.8974; the count-in tempo is scaled by the same fraction.
        /// </summary>
        private void UpdateTempo(float tempoInPercent)
        {
            CurrentTempoInPercent = tempoInPercent;

            bool inMetronomeMode = Metronome.GetMetronomeState() == METRONOME_STATE.LOOP;
            int originalDisplayTempo = inMetronomeMode ? MetronomeOriginalTempo : ScoreTempoMap.DisplayTempos[CurrentMeasureId];
            float originalCountInTempo = inMetronomeMode ? MetronomeOriginalTempo : ScoreTempoMap.CountInTempos[CurrentMeasureId];
            
            CurrentDisplayTempo = originalDisplayTempo;
            float effectiveExactDisplayTempo = CurrentTempoInPercent * CurrentDisplayTempo;
            EffectiveDisplayTempo = Mathf.RoundToInt(effectiveExactDisplayTempo);
            EffectiveTempoInPercent = (float)EffectiveDisplayTempo / (float)CurrentDisplayTempo;
            EffectiveCountInTempo = EffectiveTempoInPercent * originalCountInTempo;

            // Example: 1.003 × 120 = 120.36 is within 0.5 of 120, so the fraction becomes exactly
            // 1 and ProcessPartitionTimeStretching leaves timings unscaled.
            if (Mathf.Abs(effectiveExactDisplayTempo - CurrentDisplayTempo) < 0.5f) {
                //Snap to 100% tempo if user handles the slider towards 100% and if we are in the same tempo rounding range as the original display tempo
                CurrentTempoInPercent = 1;
                EffectiveDisplayTempo = CurrentDisplayTempo;
                EffectiveTempoInPercent = 1;
                EffectiveCountInTempo = originalCountInTempo;
            }

            // Both mark objects are active only while the effective BPM differs from the original.
            bool displayedTempoIsOriginal = this.CurrentDisplayTempo == EffectiveDisplayTempo;
            string displayedTempoText = EffectiveDisplayTempo.ToString(CultureInfo.InvariantCulture);
            TempoBigText.text = displayedTempoText;
            TempoOrigMark.SetActive(!displayedTempoIsOriginal);
            SecondaryTempoOrigMark.SetActive(!displayedTempoIsOriginal);
            if (SecondaryTempoBigText != null)
            {
                SecondaryTempoBigText.text = displayedTempoText;
            }

            if (inMetronomeMode) { //RESTORE THE SYNCHRONIZED TIMING DATA IF WE ARE IN METRONOME MODE
                Metronome.RestartMetronomeIfNeeded(CurrentMeasureId, LoopIsOn, loopStartMeasureId);
            }
        }

        /// <summary>
        /// Central refresh after an accompaniment, tempo or measure change. Preferences are saved
        /// even while closing, then the partition and stretched timings are rebuilt. With metronome
        /// LOOP and the toggle on, only a stopped metronome is restarted; otherwise the audio files
        /// are reloaded in a coroutine. The tempo event rounds to one decimal, for example 0.8974
        /// becomes 89.7.
        /// </summary>
        public void PreloadLocalAudio()
        {
            PlayerPrefs.SetInt("SelectedAccompanimentIndexForScore" + CurrentScore.ScoreId.ToString() , CurrentAccompanimentId);
            PlayerPrefs.SetFloat("SelectedTempoForScore" + CurrentScore.ScoreId.ToString(), CurrentTempoInPercent);
            PlayerPrefs.Save();

            if (ScoreIsBeingClosed)
            {
                return;
            }

            UpdateTempoFromScore();
            ProcessPartitionTimeStretching();

            if (Metronome.GetMetronomeState() == METRONOME_STATE.LOOP && MetronomeToggleActive)
            {
                if (!Metronome.MetronomePlaying)
                {
                    Metronome.RestartMetronomeIfNeeded(CurrentMeasureId, LoopIsOn, loopStartMeasureId);
                }
            } else
            {
                StartCoroutine(PreloadLocalAudioCoroutine());
            }

            if(LastReportedMixpanelTempo != EffectiveTempoInPercent)
            {
                LastReportedMixpanelTempo = EffectiveTempoInPercent;

                PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.TempoSet, new Dictionary<string, string>
                {
                    { "Value in percents", (Mathf.RoundToInt(EffectiveTempoInPercent * 1000f) / 10f).ToString() },
                    { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString() },
                    { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() }
                });
            }
        }

        /// <summary>
        /// Subtracts one beat per minute from the displayed tempo and updates the slider.
        /// If minimum is reached, does nothing.
        /// </summary>
        public void OnTempoMinusButtonClick()
        {

            // Steps one BPM below the effective tempo, as a fraction of the original. Example:
            // original 120, effective 105 gives 104/120 ≈ 0.8667. The guard compares the fraction
            // with the slider minimum, and the slider clamps the new value to its range.
            if (CurrentTempoInPercent > TempoSlider.minValue)
            {
                int changedValue = EffectiveDisplayTempo - 1;

                TempoSlider.value = (float)changedValue / CurrentDisplayTempo;

            }
        }
        /// <summary>
        /// Adds one beat per minute to the displayed tempo and updates the slider.
        /// If maximum is reached, does nothing.
        /// </summary>
        public void OnTempoPlusButtonClick()
        {
            // One BPM above the effective tempo, for example 106/120 ≈ 0.8833, guarded by the
            // slider maximum.
            if (CurrentTempoInPercent < TempoSlider.maxValue)
            {
                int changedValue = EffectiveDisplayTempo + 1;

                TempoSlider.value = (float)changedValue / CurrentDisplayTempo;
            }
        }

        /// <summary>
        /// In metronome mode, the tempo base is also reset to the current measure's display tempo
        /// and the metronome bounds are applied again before the tempo is recomputed from the
        /// slider's value of 1.
        /// </summary>
        public void OnTempoResetButtonClick()
        {
            TempoSlider.value = 1;
            if (Metronome.GetMetronomeState() == METRONOME_STATE.LOOP) {
                MetronomeOriginalTempo = ScoreTempoMap.DisplayTempos[CurrentMeasureId];
                UpdateTempoSliderForMetronome();
                UpdateTempoFromSlider();
            }
        }

        private void UpdateTempoSliderForMetronome()
        {
            TempoSlider.minValue = MetronomeTempoMinTimestretching;
            TempoSlider.maxValue = MetronomeTempoMaxTimestretching;
        }

        public void OnChooseAccompanimentButtonClick(int accompanimentId)
        {
            SetAccompaniment(accompanimentId, true);
        }

        /// <summary>
        /// Store the info on whether user wants to see this popup again or not
        /// </summary>
        public void OnLoopPopUpClosed()
        {
            // Only ever sets the flag to 1; unticking the box later does not clear it.
            if (LoopDoNotShowToggle.isOn)
                PlayerPrefs.SetInt("LoopDoNotShow2", 1);
        }

        public void OnSettingsButtonClick()
        {
            BasicObjects.Instance.PopupInitializer.OpenPopup(SettingsPopUp);

            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreButton, new Dictionary<string, string>
                {
                    { "Button Name", "Settings" },
                    { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString() },
                    { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() }
                });
        }

        /// <summary>
        /// Turning the loop on sets both brackets to the current measure, making a one-measure
        /// loop, and shows the instructions popup unless dismissed before. Turning it off hides the
        /// brackets. In both cases native loop state is refreshed.
        /// </summary>
        public void OnLoopToggleClick(GameObject target)
        {
            target.GetComponent<Toggle>().GetComponentInChildren<Image>().enabled = !target.GetComponent<Toggle>().isOn;
            if (target.GetComponent<Toggle>().isOn)
            {
                LoopIsOn = true;
                SetLoopBordersToMeasure(CurrentMeasureId);
                if (PlayerPrefs.GetInt("LoopDoNotShow2") != 1)
                {
                    BasicObjects.Instance.PopupInitializer.OpenPopup(LoopInstructionsPopUp);
                }

                PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreButton, new Dictionary<string, string>
                {
                    { "Button Name", "Loop" },
                    { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString() },
                    { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() }
                });
            }
            else
            {
                LoopIsOn = false;
                LoopBracketOpen.GetComponentInChildren<LoopBracketBehaviour>().SetVisibility(false);
                LoopBracketClose.GetComponentInChildren<LoopBracketBehaviour>().SetVisibility(false);
            }

            UpdateNativeAudioState();
        }

        /// <summary>
        /// Collapses the loop to a single measure: start and end ids become equal and both brackets
        /// are shown.
        /// </summary>
        private void SetLoopBordersToMeasure(int measureId)
        {
            loopStartMeasureId = measureId;
            loopEndMeasureId = measureId;

            LoopBracketOpen.GetComponent<LoopBracketBehaviour>().SetBorderToMeasure(loopStartMeasureId, -2);
            LoopBracketClose.GetComponent<LoopBracketBehaviour>().SetBorderToMeasure(loopEndMeasureId, -2);
            LoopBracketOpen.GetComponentInChildren<LoopBracketBehaviour>().SetVisibility(true);
            LoopBracketClose.GetComponentInChildren<LoopBracketBehaviour>().SetVisibility(true);
        }

        /// <summary>
        /// Each Vector2 holds a measure id in x and a note index in y, rounded to ints. For example
        /// (12, 3) puts the bracket at note 3 of measure 12. Only x changes the loop's measure
        /// range; the note index is passed on to the bracket.
        /// </summary>
        public void SetLoopBordersToMeasureIdNoteId(Vector2 openBorder, Vector2 closeBorder)
        {
            loopStartMeasureId = Mathf.RoundToInt(openBorder.x);
            loopEndMeasureId = Mathf.RoundToInt(closeBorder.x);

            LoopBracketOpen.GetComponent<LoopBracketBehaviour>().SetBorderToMeasure(Mathf.RoundToInt(openBorder.x), Mathf.RoundToInt(openBorder.y));
            LoopBracketClose.GetComponent<LoopBracketBehaviour>().SetBorderToMeasure(Mathf.RoundToInt(closeBorder.x), Mathf.RoundToInt(closeBorder.y));
            LoopBracketOpen.GetComponentInChildren<LoopBracketBehaviour>().SetVisibility(true);
            LoopBracketClose.GetComponentInChildren<LoopBracketBehaviour>().SetVisibility(true);
        }

        public void OnLayoutButtonClick()
        {
            VisualInstrumentsManager.StopVisualInstruments();
            BasicObjects.Instance.PopupInitializer.OpenPopup(LayoutPopUp);

            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreButton, new Dictionary<string, string>
                {
                    { "Button Name", "Layout" },
                    { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString() },
                    { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() }
                });
        }
        public void OnTuningForkClick()
        {
            if (MetronomeToggle.isOn)
            {
                MetronomeToggle.isOn = false;   //this will force exiting the metronome if passing by the tuning fork popup
            }

            BasicObjects.Instance.PopupInitializer.OpenPopup(TuningForkPopUp);

            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreButton, new Dictionary<string, string>
                {
                    { "Button Name", "Tuning fork" },
                    { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString() },
                    { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() }
                });
        }

        /// <summary>
        /// Flips CursorOn. Off dims the cursor and the paging cursor to alpha 0.25 rather than
        /// hiding it, and playback then hides the image completely. The state is saved globally as
        /// SelectedHiddenCursorGlobal (1 = hidden) and read back in Start.
        /// </summary>
        public void OnCursorToggleClick(GameObject target)
        {
            Color cursorColor = Cursor.GetComponent<Image>().color;
            if (CursorOn)
            {
                CursorOn = false;
                Cursor.GetComponent<Image>().color = new Color(cursorColor.r, cursorColor.g, cursorColor.b, 0.25f);
                if (StudioInitializerBehaviour.PPagingOn)
                {
                    PCursor.GetComponent<Image>().color = new Color(cursorColor.r, cursorColor.g, cursorColor.b, 0.25f);
                }
            }
            else
            {
                CursorOn = true;
                Cursor.GetComponent<Image>().color = new Color(cursorColor.r, cursorColor.g, cursorColor.b, 1);
                if (StudioInitializerBehaviour.PPagingOn)
                {
                    PCursor.GetComponent<Image>().color = new Color(cursorColor.r, cursorColor.g, cursorColor.b, 1f);
                }
            }

            //Save for next score pages
            PlayerPrefs.SetInt("SelectedHiddenCursorGlobal", CursorOn ? 0 : 1);
            PlayerPrefs.Save();
        }

        public void OnTableOfContentsClick()
        {
            // The loop is turned off before navigating. All popups close, so the table of contents
            // is the only one open.
            if(LoopToggle.isOn)
            {
                LoopToggle.isOn = false;
            }

            BasicObjects.Instance.PopupInitializer.CloseAllPopups();
            BasicObjects.Instance.PopupInitializer.OpenPopup(TableOfContentsPopUp);
        }

        public void OpenGeneralGuide()
        {
            BasicObjects.Instance.PopupInitializer.CloseAllPopups();
            BasicObjects.Instance.PopupInitializer.OpenPopup(GuidePopUp);
        }
        public void OpenIntermediateGuide()
        {
            BasicObjects.Instance.PopupInitializer.CloseAllPopups();
            BasicObjects.Instance.PopupInitializer.OpenPopup(IntermediateMTGuidePopUp);
        }
        public void OpenMTGuide()
        {
            BasicObjects.Instance.PopupInitializer.CloseAllPopups();
            BasicObjects.Instance.PopupInitializer.OpenPopup(MTGuidePopUp);
        }
        public void OpenDrumsGuide()
        {
            BasicObjects.Instance.PopupInitializer.CloseAllPopups();
            BasicObjects.Instance.PopupInitializer.OpenPopup(DrumsGuidePopUp);
        }
        public void OnDrumsGuideFinished()
        {
            BasicObjects.Instance.PopupInitializer.CloseAllPopups();

            if (OpeningExtraGuideForTheFirstTime)
            {
                OpeningExtraGuideForTheFirstTime = false;
                BasicObjects.Instance.PopupInitializer.OpenPopup(GuidePopUp);
            }
            else
            {
                BasicObjects.Instance.PopupInitializer.OpenPopup(IntermediateMTGuidePopUp);
            }
        }
        public void OnMTGuideFinished()
        {
            BasicObjects.Instance.PopupInitializer.CloseAllPopups();
            
            if (OpeningExtraGuideForTheFirstTime)
            {
                OpeningExtraGuideForTheFirstTime = false;
                BasicObjects.Instance.PopupInitializer.OpenPopup(GuidePopUp);
            }
            else
            {
                BasicObjects.Instance.PopupInitializer.OpenPopup(IntermediateMTGuidePopUp);
            }
        }
        public void OnGuideButtonClick()
        {
            // Music-theory songs and drums open the intermediate guide; everything else opens the
            // general guide.
            if (StudioDataHolder.MusicTheoryRythmsType != MT_SONG_TYPE.None || StudioDataHolderBehaviour.Instance.InstrumentId == InstrumentDataConverter.DrumsID) //progressive touch doesn't inherit the guide anymore
            {
                BasicObjects.Instance.PopupInitializer.OpenPopup(IntermediateMTGuidePopUp);
            }
            else
            {
                BasicObjects.Instance.PopupInitializer.OpenPopup(GuidePopUp);
            }

            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreButton, new Dictionary<string, string>
                {
                    { "Button Name", "Guide" },
                    { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString() },
                    { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() }
                });
        }


        /// <summary>
        /// Records a note-level start point from a press on a measure. The earlier selection is
        /// cleared first. With visual notes, the note nearest the pointer's x is found and every
        /// note at that x is previewed. The selection is kept only when the nearest note is not
        /// note 0, the measure has a tempo directive, and that note lies at or after the directive;
        /// the stored index is then the first note past the directive.
        /// </summary>
        public void OnMeasureButtonPointerDown(int measureId)
        {
            // Ignored while the paging scroller is being dragged, so swiping a page selects
            // nothing.
            if (StudioInitializerBehaviour.PPagingOn && PScroller.tIsDraggingNow) {
                return;
            }

            SelectedMeasureId = -1;
            SelectedVisualNoteIndex = -1;
            if (StudioDataHolder.SupportsVisualNotes)
            {
                //Capture which note is clicked here
                int MeasureToShowVisualNoteId = measureId;
                int MeasureToShowVisualNoteIndex = -1;

                if (CurrentPartitionData.Measures[MeasureToShowVisualNoteId].SelectedVisualNotes.Count > 0)
                {
                    VisualNote selectedVisualNote = CurrentPartitionData.Measures[MeasureToShowVisualNoteId].SelectedVisualNotes[0];

                    if (!StudioInitializerBehaviour.PPagingOn)
                    {
                        float curScale = ScoresContainer.localScale.x;
                        float cursorHorizontal = curScale > 1 ? ScoresScroller.horizontalNormalizedPosition : 0.5f;
                        // Non-paging: converts the screen x into container x. When zoomed in
                        // (scale > 1) the horizontal scroll position gives the offset; otherwise
                        // the score counts as centred (0.5). Example: scale 1, screen 1000 wide,
                        // pointer at 250 gives 0.25 × container width.
                        float clickedX = (Input.mousePosition.x / Screen.width - (1 - curScale) * cursorHorizontal) / curScale * ScoresContainer.rect.width;

                        // Starts at 1 because note 0 is the first candidate. The index stays -1
                        // when note 0 is the nearest.
                        for (int i = 1; i < CurrentPartitionData.Measures[MeasureToShowVisualNoteId].SelectedVisualNotes.Count; i++)
                        {
                            float distanceFromSelected = Mathf.Abs(clickedX - CurrentPartitionData.Measures[MeasureToShowVisualNoteId].SelectedVisualNotes[i].PosX);
                            float distanceFromPotenialCandidate = Mathf.Abs(clickedX - selectedVisualNote.PosX);
                            if (distanceFromSelected <  distanceFromPotenialCandidate)
                            {
                                selectedVisualNote = CurrentPartitionData.Measures[MeasureToShowVisualNoteId].SelectedVisualNotes[i];
                                MeasureToShowVisualNoteIndex = i;
                            }
                        }
                    }
                    else
                    {
                        //DIFFERENT IN PAGING!!! - WE NEED TO HANDLE FINDING CLOSEST ELEMENT IN PAGING DIFFERENTLY
                        RectTransform visMeasGameObjectRectTransform = null;

                        // Paging: finds this measure's button on the current page and maps the
                        // pointer into its local space, with note x values taken relative to the
                        // measure start to match. If the measure is not on the page, nothing is
                        // selected.
                        foreach (MeasureButtonBehaviour cmb in PScroller.CurPage.MeasuresInside)
                        {
                            if (cmb.CorrespondingMeasureId == MeasureToShowVisualNoteId)
                            {
                                visMeasGameObjectRectTransform = cmb.GetComponent<RectTransform>();
                                break;
                            }
                        }

                        if (visMeasGameObjectRectTransform == null)
                        {
                            return;
                        }

                        Vector2 clickedPointLocalPos = Vector2.zero;

                        RectTransformUtility.ScreenPointToLocalPointInRectangle(visMeasGameObjectRectTransform, Input.mousePosition, VisualInstrumentsManager.ScoresCamera, out clickedPointLocalPos);

                        for (int i = 1; i < CurrentPartitionData.Measures[MeasureToShowVisualNoteId].SelectedVisualNotes.Count; i++)
                        {
                            float distanceFromSelected = Mathf.Abs(clickedPointLocalPos.x - (CurrentPartitionData.Measures[MeasureToShowVisualNoteId].SelectedVisualNotes[i].PosX - CurrentPartitionData.Measures[MeasureToShowVisualNoteId].PosStartX));
                            float distanceFromPotenialCandidate = Mathf.Abs(clickedPointLocalPos.x - (selectedVisualNote.PosX - CurrentPartitionData.Measures[MeasureToShowVisualNoteId].PosStartX));
                            if (distanceFromSelected < distanceFromPotenialCandidate)
                            {
                                selectedVisualNote = CurrentPartitionData.Measures[MeasureToShowVisualNoteId].SelectedVisualNotes[i];
                                MeasureToShowVisualNoteIndex = i;
                            }
                        }
                    }

                    VisualInstrumentsManager.StopVisualInstruments();

                    // Every note within 1 unit of the chosen x is previewed, so a chord shows all
                    // its keys. A duration of float.MaxValue gives the preview no end time.
                    for (int i = 0; i < CurrentPartitionData.Measures[MeasureToShowVisualNoteId].SelectedVisualNotes.Count; i++)
                    {
                        VisualNote vn = CurrentPartitionData.Measures[MeasureToShowVisualNoteId].SelectedVisualNotes[i];
                        if (Mathf.Abs(vn.PosX - selectedVisualNote.PosX) < 1)
                        {
                            float useDuration = float.MaxValue;

                            // Neighbour key codes depend on the instrument: clarinet gets
                            // previous, next and next-next; violin gets next only; oboe gets
                            // previous only; others get -1 for all.
                            if (StudioDataHolder.InstrumentId == InstrumentDataConverter.ClarinetID)
                            {
                                VisualInstrumentsManager.DisplayNote(0, vn.KeyCode, useDuration, false, vn.Part, vn.Staff, vn.GFret, vn.GString, vn.NoteHead, vn.Alter, true, vn.PosX, CurrentPartitionData.Measures[MeasureToShowVisualNoteId].PosY, CurrentPartitionData.Measures[MeasureToShowVisualNoteId].Height, vn.Timing, GetPrevKeyCode(CurrentPartitionData.Measures[MeasureToShowVisualNoteId], i), GetNextKeyCode(CurrentPartitionData.Measures[MeasureToShowVisualNoteId], i),GetNextNextKeyCode(CurrentPartitionData.Measures[MeasureToShowVisualNoteId], i));

                            }
                            else if (StudioDataHolder.InstrumentId == InstrumentDataConverter.ViolinID)
                            {               
                                VisualInstrumentsManager.DisplayNote(0, vn.KeyCode, useDuration, false, vn.Part, vn.Staff, vn.GFret, vn.GString, vn.NoteHead, vn.Alter, true, vn.PosX, CurrentPartitionData.Measures[MeasureToShowVisualNoteId].PosY, CurrentPartitionData.Measures[MeasureToShowVisualNoteId].Height, vn.Timing, -1, GetNextKeyCode(CurrentPartitionData.Measures[MeasureToShowVisualNoteId], i),-1);   
                            }
                            else if (StudioDataHolder.InstrumentId == InstrumentDataConverter.OboeID)
                            {
                                VisualInstrumentsManager.DisplayNote(0, vn.KeyCode, useDuration, false, vn.Part, vn.Staff, vn.GFret, vn.GString, vn.NoteHead, vn.Alter, true, vn.PosX, CurrentPartitionData.Measures[MeasureToShowVisualNoteId].PosY, CurrentPartitionData.Measures[MeasureToShowVisualNoteId].Height, vn.Timing, GetPrevKeyCode(CurrentPartitionData.Measures[MeasureToShowVisualNoteId], i), -1,-1);
                            }
                            else
                            {
                                VisualInstrumentsManager.DisplayNote(0, vn.KeyCode, useDuration, false, vn.Part, vn.Staff, vn.GFret, vn.GString, vn.NoteHead, vn.Alter, true, vn.PosX, CurrentPartitionData.Measures[MeasureToShowVisualNoteId].PosY, CurrentPartitionData.Measures[MeasureToShowVisualNoteId].Height, vn.Timing, -1,-1,-1);
                            }
                        }
                    }

                    TempoDirective tempoDirectiveToCheck = null;
                    if (MeasureToShowVisualNoteIndex != -1)
                    {
                        foreach (TempoDirective tempoDir in CurrentScore.TempoDirectives)
                        {
                            if (tempoDir.MeasureId == MeasureToShowVisualNoteId)
                            {
                                tempoDirectiveToCheck = tempoDir;
                                break;
                            }
                        }
                    }

                    bool TDLookAfterConditionOK = false;
                    // Example: a directive at x = 300 and a chosen note at x = 320 pass the check,
                    // and the first note with x > 299, say index 4, becomes the start. A chosen
                    // note at x = 250 fails and clears the selection.
                    if (tempoDirectiveToCheck != null && selectedVisualNote.PosX > tempoDirectiveToCheck.PosX - 1)
                    {
                        TDLookAfterConditionOK = true;
                        int indexAfterTD = -1;
                        for (int i = 0; i < CurrentPartitionData.Measures[MeasureToShowVisualNoteId].SelectedVisualNotes.Count; i++)
                        {
                            if (CurrentPartitionData.Measures[MeasureToShowVisualNoteId].SelectedVisualNotes[i].PosX > tempoDirectiveToCheck.PosX - 1)
                            {
                                indexAfterTD = i;
                                break;
                            }

                        }

                        if (indexAfterTD != -1)
                        {
                            MeasureToShowVisualNoteIndex = indexAfterTD;
                        }
                        else
                        {
                            MeasureToShowVisualNoteId = -1;
                            MeasureToShowVisualNoteIndex = -1;
                        }
                    }


                    if (!TDLookAfterConditionOK)
                    {
                        MeasureToShowVisualNoteId = -1;
                        MeasureToShowVisualNoteIndex = -1;
                    }

                    SelectedMeasureId = MeasureToShowVisualNoteId;
                    SelectedVisualNoteIndex = MeasureToShowVisualNoteIndex;
                }
            }
        }

        /// <summary>
        /// Moves the cursor to the clicked measure and animates the scroll. With the loop on, a
        /// click outside the loop also collapses it onto that measure, while a click inside leaves
        /// it. Native audio is then seeked to the new position.
        /// </summary>
        public void OnMeasureButtonClick(Button measureButton)
        {
            int measureId = measureButton.GetComponent<MeasureButtonBehaviour>().CorrespondingMeasureId;
            if (!LoopIsOn)
            {
                CurrentMeasureId = measureId;
                SetCursorToMeasure(CurrentMeasureId);
                ScrollScoresScrollerToCursor();
            }
            else if (loopStartMeasureId <= measureId && measureId <= loopEndMeasureId)
            {
                CurrentMeasureId = measureId;
                SetCursorToMeasure(CurrentMeasureId);
                ScrollScoresScrollerToCursor();
            }
            else
            {
                CurrentMeasureId = measureId;
                SetCursorToMeasure(CurrentMeasureId);
                ScrollScoresScrollerToCursor();
                SetLoopBordersToMeasure(CurrentMeasureId);
            }

            UpdateNativeAudioState();
        }

        #endregion Public methods


        #region Optimized audio code

        //Call it each time we need to recreate audio buffers
        public void UpdateNativeAudioState()
        {
            // Skipped while closing. Only one refresh coroutine runs at a time, and a request made
            // while one is running is dropped, not queued.
            if (ScoreIsBeingClosed)
            {
                return;
            }

            if (!UpdateNativeAudioStateCoroutineIsOn)
            {
                StartCoroutine(UpdateNativeAudioStateCoroutine());
            }
        }

        private bool UpdateNativeAudioStateCoroutineIsOn;
        /// <summary>
        /// Sends the full playback setup to the native engine: playback pitch; start time, which
        /// uses a selected note or loop-start note; count-in parameters outside metronome LOOP;
        /// loop bounds and mode; latency; the seek; and whether the accompaniment and the audio
        /// metronome are on. It first waits for the tick and tock paths, because count-in
        /// parameters include them.
        /// </summary>
        private IEnumerator UpdateNativeAudioStateCoroutine()
        {
            UpdateNativeAudioStateCoroutineIsOn = true;

            ExternalAnalyticsManagerBehaviour.CrashlyticsLog("UpdateNativeAudioStateCoroutine");

            while (string.IsNullOrEmpty(persistentTickPath) || string.IsNullOrEmpty(persistentTockPath))
            {
                yield return null;
            }

            // Playback concert pitch is the base pitch plus the per-score small pitch shift
            // preference, which defaults to 0.
            NativeWrapper.SetPlaybackConcertPitch(SETTINGS.AUDIO_FILE_CONCERT_PITCH + PlayerPrefs.GetInt("SelectedSmallPitchShiftForScore" + CurrentScore.ScoreId.ToString()));
            float newAudioTime = GetAudioTimeStartInsideMeasure(CurrentMeasureId, false);

            // A missing click file is only logged; the parameters are still sent.
            if (!File.Exists(persistentTickPath)) {
                Debug.Log("ERROR: no audio file present at persistentTickPath=" + persistentTickPath);
            }

            if (!File.Exists(persistentTockPath)) {
                Debug.Log("ERROR: no audio file present at persistentTockPath=" + persistentTockPath);
            }

            // Count-in length and pre-measure beats are worked out for both the current measure
            // and the loop start and passed together. With the loop off, the loop values just copy
            // the current ones.
            if (Metronome.GetMetronomeState() != METRONOME_STATE.LOOP)
            {
                float countInDuration = Metronome.GetCountInDuration(CurrentMeasureId, false);
                float loopCountInDuration = LoopIsOn ? Metronome.GetCountInDuration(loopStartMeasureId, true) : countInDuration;

                float preMeasureTimeInBeats = Metronome.GetPreMeasureTimeInBeats(CurrentMeasureId, false);
                float loopPreMeasureTimeInBeats = LoopIsOn ? Metronome.GetPreMeasureTimeInBeats(loopStartMeasureId, true) : preMeasureTimeInBeats;
                
                NativeWrapper.NativeAudioSetCountInParameters(EffectiveCountInTempo, Metronome.GetNumberOfBeatsPerMeasure(CurrentMeasureId), Metronome.GetDurationOfBeat(CurrentMeasureId, false, false), Metronome.GetCurrentNumberOfMeasuresBeforeStart(), loopCountInDuration, loopPreMeasureTimeInBeats, countInDuration, preMeasureTimeInBeats, persistentTickPath, persistentTockPath);

            }

            // The count-in loop mode is chosen from the current measure's count-in duration, not
            // the loop start's.
            if (LoopIsOn)
            {
                float newAudioLoopStart = GetAudioTimeStartInsideMeasure(loopStartMeasureId,true);
                float newAudioLoopEnd = GetAudioTimeEndInsideMeasure(loopEndMeasureId);

                NativeWrapper.AudioSetLoop(newAudioLoopStart, newAudioLoopEnd);
                if (Metronome.GetCountInDuration(CurrentMeasureId, false) == 0) {
                    NativeWrapper.AudioChangeLoopState(1); //no countIn loop
                } else {
                    NativeWrapper.AudioChangeLoopState(2); //countIn loop
                }
            }
            else
            {
                NativeWrapper.AudioChangeLoopState(0); //no loop
            }

            NativeWrapper.AudioSetLatency(GetOutputAudioLatency());
            NativeWrapper.AudioSetTime(newAudioTime);

            // The accompaniment flag is 1 only for a real track. The audio metronome flag is 1
            // unless the visual metronome is in use.
            int newAccompaniment = AudioAccompanimentSelected ? 1 : 0;
            int newMetronome = Metronome.UseVisualMetronome() ? 0 : 1;

            NativeWrapper.AudioUpdateState(newAccompaniment,newMetronome);

            UpdateNativeAudioStateCoroutineIsOn = false;
        }

        private void StopNativeAudio()
        {
            NativeWrapper.AudioPause();
        }
        #endregion Optimized audio code

        /// <summary>
        /// Replaces the cursor sequence with one for CurrentMeasureId and plays it at once. The old
        /// sequence's pause callback is removed before pausing, so OnCursorPause does not snap the
        /// cursor back to the measure start mid-playback.
        /// </summary>
        public void GenerateNextCursorSequence(bool synchronizeWithNativeAudio, bool isInitialSequence)
        {
            float syncOffset = 0;
            if (synchronizeWithNativeAudio)
            {
                float currentMeasureAudioStartTime = GetAudioTimeStartOfMeasure(CurrentMeasureId);
                float currentTimeOffset = 0;
                if (Metronome.GetMetronomeState() == METRONOME_STATE.LOOP)
                {
                    // Metronome LOOP syncs against the metronome clock and an accompaniment
                    // against the file clock. With neither, the offset stays 0.
                    currentTimeOffset = NativeWrapper.NativeAudioMetronomeSyncTime(currentMeasureAudioStartTime);
                } else if (AudioAccompanimentSelected)
                {
                    currentTimeOffset = NativeWrapper.NativeAudioSyncTime(currentMeasureAudioStartTime);
                }
                // The native sync time is in milliseconds and is negated into seconds. If the
                // audio is 40 ms behind, the offset is -0.04. FillCursorSequence then appends a
                // 0.04 s interval before the first tween. A positive offset is instead absorbed
                // from the first tweens.
                syncOffset = -currentTimeOffset / 1000f;
            }

            CursorSequence.OnPause(null);
            CursorSequence.Pause();
            GenerateCursorSequence(CurrentMeasureId, CurrentMeasureId + 1, isInitialSequence, true, syncOffset);
        }

        /// <summary>
        /// Pause callback of each new sequence: puts the cursor back at the measure, selected note
        /// or loop note.
        /// </summary>
        public void OnCursorPause()
        {
            SetCursorToMeasure(CurrentMeasureId);
        }
        public void OnCursorPlay()
        {
        }

        /// <summary>
        /// Schedules each visual note relative to the measure's audio start: delay = note timing −
        /// start, never below 0. Duration is the measure's audio length times the note's Duration
        /// fraction. A tied note lasts until the next note with the same key, staff and part in
        /// this or the next measure. Example: measure 10–12 s, note at 10.5 s with Duration 0.25
        /// gives delay 0.5 s and duration 0.5 s.
        /// </summary>
        public void StartVisualInstrumentForMeasure(Measure currentMeasure, Measure nextMeasure)
        {
            //Do not start it if the measure is after loop end
            if (LoopIsOn && loopEndMeasureId < currentMeasure.Id)
            {
                return;
            }

            if (!VisualInstrumentsManager.VisualInstrumentAvailable())
            {
                return;
            }

            float audioStart = GetAudioTimeStartOfMeasure(currentMeasure.Id);
            for (int k=0;k< currentMeasure.SelectedVisualNotes.Count; k++)
            {
                VisualNote visNote = currentMeasure.SelectedVisualNotes[k];
                float useDelay = visNote.Timing - audioStart;
                useDelay = useDelay < 0 ? 0 : useDelay;

                int key = visNote.KeyCode;
                float duration = (currentMeasure.TimeEnd - GetAudioTimeStartOfMeasure(currentMeasure.Id)) * visNote.Duration;
                bool tied = visNote.Tied;

                int part = visNote.Part;
                int staff = visNote.Staff;
                int gfret = visNote.GFret;
                int gstring = visNote.GString;
                string notehead = visNote.NoteHead;
                int alter = visNote.Alter;

                if (tied)
                {
                    float tiedNoteTiming = 0;
                    bool tiedNoteInCurrentMeasure = false;

                    for (int i = k+1; i < currentMeasure.SelectedVisualNotes.Count; i++)
                    {
                        if (currentMeasure.SelectedVisualNotes[i].KeyCode == key && currentMeasure.SelectedVisualNotes[i].Staff == staff && currentMeasure.SelectedVisualNotes[i].Part == part)
                        {
                            tiedNoteInCurrentMeasure = true;
                            tiedNoteTiming = currentMeasure.SelectedVisualNotes[i].Timing;
                            break;
                        }
                    }

                    bool tiedNoteInNextMeasure = false;
                    if (!tiedNoteInCurrentMeasure)
                    {
                        for (int i = 0; i < nextMeasure.SelectedVisualNotes.Count; i++)
                        {
                            if (nextMeasure.SelectedVisualNotes[i].KeyCode == key && nextMeasure.SelectedVisualNotes[i].Staff == staff && nextMeasure.SelectedVisualNotes[i].Part == part)
                            {
                                tiedNoteInNextMeasure = true;
                                tiedNoteTiming = nextMeasure.SelectedVisualNotes[i].Timing;
                                break;
                            }
                        }
                    }

                    if(tiedNoteInCurrentMeasure || tiedNoteInNextMeasure)
                    {
                        duration = tiedNoteTiming - visNote.Timing;
                    }
                }

                //CHOOSE the TRIGGER METHOD - AS IT IS INSTRUMENT DEPENDANT
                if (StudioDataHolder.InstrumentId == InstrumentDataConverter.ClarinetID)
                {
                    VisualInstrumentsManager.DisplayNote(useDelay, key, duration, tied, part, staff, gfret, gstring, notehead, alter, false, 0, 0, 0, visNote.Timing, GetPrevKeyCode(currentMeasure, k), GetNextKeyCode(currentMeasure, k),-1);
                } else if (StudioDataHolder.InstrumentId == InstrumentDataConverter.ViolinID)
                { 
                    VisualInstrumentsManager.DisplayNote(useDelay, key, duration, tied, part, staff, gfret, gstring, notehead, alter, false, 0, 0, 0, visNote.Timing, -1, GetNextKeyCode(currentMeasure, k), -1);
                }
                else if (StudioDataHolder.InstrumentId == InstrumentDataConverter.OboeID)
                {
                    VisualInstrumentsManager.DisplayNote(useDelay, key, duration, tied, part, staff, gfret, gstring, notehead, alter, false, 0, 0, 0, visNote.Timing, GetPrevKeyCode(currentMeasure, k), -1, -1);
                }
                else
                {
                    VisualInstrumentsManager.DisplayNote(useDelay, key, duration, tied, part, staff, gfret, gstring, notehead, alter, false, 0, 0, 0, visNote.Timing, -1,-1,-1);
                }
            }
        }

        /// <summary>
        /// Next note's key code for neighbour hints: the following note in this measure, else the
        /// first note of the next measure, else -1.
        /// </summary>
        private int GetNextKeyCode(Measure currentMeasure, int noteIndexInMeasure)
        {
            int nextKeyCodeVal = -1;
            if (noteIndexInMeasure < currentMeasure.SelectedVisualNotes.Count - 1)
            {
                nextKeyCodeVal = currentMeasure.SelectedVisualNotes[noteIndexInMeasure + 1].KeyCode;
            }
            else if (currentMeasure.Id < CurrentPartitionData.Measures.Count - 1 && CurrentPartitionData.Measures[currentMeasure.Id + 1].SelectedVisualNotes.Count != 0)
            {
                nextKeyCodeVal = CurrentPartitionData.Measures[currentMeasure.Id + 1].SelectedVisualNotes[0].KeyCode;
            }

            return nextKeyCodeVal;
        }

        /// <summary>
        /// Key code two notes ahead, crossing into the next measure. Example with 4 notes: index 1
        /// gives note 3, index 2 gives the next measure's note 0, and index 3 gives the next
        /// measure's note 1 if it has two notes. Otherwise -1.
        /// </summary>
        private int GetNextNextKeyCode(Measure currentMeasure, int noteIndexInMeasure)
        {
            int nextNextKeyCodeVal = -1;
            if (noteIndexInMeasure < currentMeasure.SelectedVisualNotes.Count - 2)
            {
                nextNextKeyCodeVal = currentMeasure.SelectedVisualNotes[noteIndexInMeasure + 2].KeyCode;
            }
            else if (noteIndexInMeasure == currentMeasure.SelectedVisualNotes.Count - 2)
            {
                //Last note in measure, first in next measure
                if (currentMeasure.Id < CurrentPartitionData.Measures.Count - 1 && 
                    CurrentPartitionData.Measures[currentMeasure.Id + 1].SelectedVisualNotes.Count != 0)
                {
                    nextNextKeyCodeVal = CurrentPartitionData.Measures[currentMeasure.Id + 1].SelectedVisualNotes[0].KeyCode;
                }
            }
            else if (currentMeasure.Id < CurrentPartitionData.Measures.Count - 1 &&
                CurrentPartitionData.Measures[currentMeasure.Id + 1].SelectedVisualNotes.Count >= 2)
            {
                //Next measure
                nextNextKeyCodeVal = CurrentPartitionData.Measures[currentMeasure.Id + 1].SelectedVisualNotes[1].KeyCode;
            }

            return nextNextKeyCodeVal;
        }

        /// <summary>
        /// Previous note's key code, or at index 0 the last note of the previous measure. Returns
        /// -1 at the start of the score or after an empty measure.
        /// </summary>
        private int GetPrevKeyCode(Measure currentMeasure, int noteIndexInMeasure)
        {
            int prevKeyCodeVal = -1;
            if (noteIndexInMeasure > 0)
            {
                prevKeyCodeVal = currentMeasure.SelectedVisualNotes[noteIndexInMeasure - 1].KeyCode;
            }
            else if (currentMeasure.Id > 0 && CurrentPartitionData.Measures[currentMeasure.Id - 1].SelectedVisualNotes.Count != 0)
            {
                prevKeyCodeVal = CurrentPartitionData.Measures[currentMeasure.Id - 1].SelectedVisualNotes[CurrentPartitionData.Measures[currentMeasure.Id - 1].SelectedVisualNotes.Count-1].KeyCode;
            }

            return prevKeyCodeVal;
        }

        /// <summary>
        /// Waits `time` seconds, then animates the scroller to the given container y.
        /// </summary>
        private IEnumerator ScrollToMeasureInCoroutine(float measureLocalPos, float time)
        {
            yield return new WaitForSeconds(time);
            ScrollScoresScrollerToPosition(measureLocalPos);
        }

        //Called only if the last note is at greater or equal x than the highest measure note
        public void OnMeasureSequenceEvent()
        {
            //If we arrive at the Loop End Measure and the Loop is On
            if (LoopIsOn && (CurrentMeasureId == loopEndMeasureId || (CurrentMeasureId == loopEndMeasureId - 1  && LoopSpecialCaseWithLoopEndOnNoteAtMeasureStart)))
            {
                // Loop wrap happens at the loop-end measure, or one measure earlier when the
                // loop-end note sits at that measure's start. Position returns to the loop start,
                // and any pointer-selected note is dropped so the loop bracket's note decides
                // where playback starts.
                CurrentMeasureId = loopStartMeasureId;

                //Loop begins at an arbitrarily chosen note:
                //Set SelectedMeasureId and SelectedVisualNoteIndex to -1
                SelectedMeasureId = -1;
                SelectedVisualNoteIndex = -1;

                // Without a count-in the cursor jumps to the first note, or loop note, of the loop
                // start. With a count-in it goes to the measure position and waits.
                if (Metronome.GetCountInDuration(CurrentMeasureId, false) == 0)
                {
                    SetCursorToFirstHiddenNotePositionInMeasureIfPossible(CurrentMeasureId);
                    SetScoresScrollerToCursor();
                }
                else
                {
                    SetCursorToMeasure(CurrentMeasureId);
                    SetScoresScrollerToCursor();
                }

                if (Metronome.GetMetronomeState() != METRONOME_STATE.LOOP)
                {
                    ScrollScoresScrollerToCursor();
                }

                VisualInstrumentsManager.StopVisualInstruments();

                // Metronome loop: if the loop start has no pre-measure and the loop end sits on a
                // measure boundary, the next sequence starts at once without syncing. Otherwise a
                // paused sequence is built and native metronome playback restarts, and Update
                // starts the cursor when the native trigger arrives.
                if (Metronome.GetMetronomeState() == METRONOME_STATE.LOOP)
                {
                    CursorSequence?.Pause();

                    //ACTUAL LOOP - RESET SYNCHRONIZED DATA
                    //measure-level-precise decision
                    bool preMeasureExists = Metronome.GetPreMeasureTimeInBeats(loopStartMeasureId, true) != 0;
                    bool specialLoopEndCase = LoopBracketClose.GetComponent<LoopBracketBehaviour>().MyVisualNoteId != -1;
                    if (!preMeasureExists && !specialLoopEndCase)
                    {
                        GenerateNextCursorSequence(false, false);
                    }
                    else
                    {
                        GenerateCursorSequence(CurrentMeasureId, CurrentMeasureId + 1, true, false, 0);
                        NativeWrapper.NativeAudioStartMetronomePlayback(true, false);
                    }

                    if (StudioInitializerBehaviour.PPagingOn)
                    {
                        PScroller.SetScrollToCursor();
                        PScroller.OnPlay(true);
                    }
                }
                else
                {
                    // Accompaniment loop: without a count-in the next sequence plays straight
                    // away. With a count-in a paused sequence waits for the native cursor trigger
                    // in Update.
                    if (Metronome.GetCountInDuration(CurrentMeasureId, false) == 0)
                    {
                        GenerateNextCursorSequence(false, false);

                        if (StudioInitializerBehaviour.PPagingOn)
                        {
                            PScroller.SetScrollToCursor();
                            PScroller.OnPlay(true);
                        }
                    }
                    else
                    {
                        CursorSequence?.Pause();
                        GenerateCursorSequence(CurrentMeasureId, CurrentMeasureId + 1, true, false, 0);

                        if (StudioInitializerBehaviour.PPagingOn)
                        {
                            PScroller.SetScrollToCursor();
                            PScroller.OnPlay(true);
                        }
                    }
                }
            }
            else if (CurrentMeasureId < CurrentPartitionData.Measures.Count - 1)
            {
                // Normal advance. The next measure counts as a new row when it starts at or left
                // of the middle of the current one. Example: current measure 400–600, next
                // starting at 50 is ≤ 500, so it is a new row.
                bool reachedNextRow = false;
                float curMeasureDuration = CurrentPartitionData.Measures[CurrentMeasureId].PosEndX - CurrentPartitionData.Measures[CurrentMeasureId].PosStartX;
                if (CurrentPartitionData.Measures[CurrentMeasureId + 1].PosStartX <= CurrentPartitionData.Measures[CurrentMeasureId].PosStartX + (curMeasureDuration / 2))
                {
                    reachedNextRow = true;
                }

                // On a row change the cursor moves ahead to the next measure's first note and the
                // view follows: phone re-centres the line, scroll mode animates, and paging also
                // switches line. The line id passed is the finished measure's, since
                // CurrentMeasureId is only incremented after this.
                if (SETTINGS.PhoneMode) {
                    float newMeasureDuration = CurrentPartitionData.Measures[CurrentMeasureId].PosEndX - CurrentPartitionData.Measures[CurrentMeasureId ].PosStartX;
                    if (CurrentPartitionData.Measures[CurrentMeasureId + 1].PosStartX < CurrentPartitionData.Measures[CurrentMeasureId].PosStartX + (newMeasureDuration / 2)) {
                        SetCursorToFirstHiddenNotePositionInMeasureIfPossible(CurrentMeasureId+1);
                        AdjustScoresScrollerToLine(CurrentScore.Measures[CurrentMeasureId + 1].Height);
                    }
                } else if (!StudioInitializerBehaviour.PPagingOn) {
                    float newMeasureDuration = CurrentPartitionData.Measures[CurrentMeasureId].PosEndX - CurrentPartitionData.Measures[CurrentMeasureId].PosStartX;
                    if (CurrentPartitionData.Measures[CurrentMeasureId + 1].PosStartX < CurrentPartitionData.Measures[CurrentMeasureId].PosStartX + (newMeasureDuration / 2)) {
                        SetCursorToFirstHiddenNotePositionInMeasureIfPossible(CurrentMeasureId + 1);
                        ScrollScoresScrollerToCursor();
                    }
                } else {
                                        
                    float newMeasureDuration = CurrentPartitionData.Measures[CurrentMeasureId].PosEndX - CurrentPartitionData.Measures[CurrentMeasureId].PosStartX;
                    if (CurrentPartitionData.Measures[CurrentMeasureId + 1].PosStartX < CurrentPartitionData.Measures[CurrentMeasureId].PosStartX + (newMeasureDuration / 2)) {
                        SetCursorToFirstHiddenNotePositionInMeasureIfPossible(CurrentMeasureId + 1);
                        ScrollScoresScrollerToCursor();
                        PScroller.OnLineSwitch(CurrentPartitionData.Measures[CurrentMeasureId].LineId);
                    }
                }

                // Advance, apply the new measure's tempo, then build the next sequence synced to
                // audio. reachedNextRow makes it an initial sequence that snaps the cursor to the
                // first note.
                CurrentMeasureId++;
                UpdateTempoFromScore();
                GenerateNextCursorSequence(true, reachedNextRow);
            }
            else
            {
                // End of score: the cursor goes back to measure 0. A usable play toggle means
                // normal playback, which is stopped and, with folder auto-play on, followed by the
                // next playable song in the folder. A locked toggle means recording, which is
                // ended by submitting the record button.
                CurrentMeasureId = 0;
                SetCursorToMeasure(CurrentMeasureId);

                if (((RectTransform)(PlayToggle.transform)).GetComponent<CanvasGroup>().interactable)
                {
                    PlayToggle.isOn = false;

                    //folder auto play option check
                    if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.StartingSongFromFolderName != "" &&
                        PlayerPrefs.GetInt("AutoPlayForFolder" + PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.StartingSongFromFolderName) == 1)
                    {
                        // Finds this song's position in the folder, then searches all items for
                        // position + 1. A match that cannot be played (not downloaded,
                        // subscription inactive, or CanPlaySong false) moves the position on and
                        // starts the search again. When no item holds the next position, the
                        // search ends without opening anything.
                        int currentFSPosition = -1;
                        ShoppingItem currentShopingItem = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentShoppingItem;
                        if (currentShopingItem != null)
                        {
                            foreach (ItemFolderData ifd in currentShopingItem.Folders)
                            {
                                if (ifd.FolderName == PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.StartingSongFromFolderName)
                                {
                                    currentFSPosition = ifd.PositionInFolder;
                                    break;
                                }
                            }
                        }
                        
                        if (currentFSPosition != -1)
                        {
                            //FIRST try to find an element after current folder position
                            bool didNotFoundTheValue = true;
                            while (didNotFoundTheValue)
                            {
                                didNotFoundTheValue = false;

                                foreach (ShoppingItem folderShopingItem in PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentShoppingItems.Values)
                                {
                                    bool valueFound = false;
                                    foreach (ItemFolderData ifd in folderShopingItem.Folders)
                                    {
                                        if (ifd.FolderName == PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.StartingSongFromFolderName && ifd.PositionInFolder == currentFSPosition + 1)
                                        {
                                            if(folderShopingItem.IsProductDownloaded && (!folderShopingItem.BySubscription || AccessManager.Instance.Subscription.IsSubscriptionActive) && PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CanPlaySong(folderShopingItem.SongId)) {
                                                //Log score ++
                                                bool sessionIsSubscriptionBased = folderShopingItem.BySubscription;
                                                string scoreOpenEvent = sessionIsSubscriptionBased ? "iLogSubscriptionScoreOpen" : "iLogScoreOpen";
                                                MelvotraWWWForm scoreOpenData = new MelvotraWWWForm(scoreOpenEvent);
                                                scoreOpenData.AddField("email", PlayerPrefs.GetString("UserEmail"));
                                                scoreOpenData.AddField("songId", folderShopingItem.SongId);
                                                scoreOpenData.AddField("platform", MyPlatform.GetCurrentPlatformString());
                                                scoreOpenData.AddField("openFromFolder", true, false);
                                                PersistentSingletonPrefab<RoyaltyTrackerBehaviour>.Instance.EndSession();
                                                PersistentSingletonPrefab<RoyaltyTrackerBehaviour>.Instance.SubmitScoreOpen(scoreOpenData,scoreOpenEvent);

                                                //Clean up scores and restore main UI
                                                StudioInitializer.CleanUpScoresBeforeQuit();

                                                //Update flags - auto play at some point will trigger next score, and also true AT THE END (shows completed song on its way back
                                                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.FinishedWithAutoPlay = true;
                                                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.FinishedWithAutoPlayAtTheEnd = true;
                                                // Returns straight after asking for the next song,
                                                // so the final scroller update is skipped.
                                                PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.PlaySong(folderShopingItem.SongId, folderShopingItem.BySubscription, InstrumentDataConverter.GetInstrumentId(folderShopingItem.Instrument.English));
                                                return;
                                            } else {
                                                currentFSPosition++;
                                                didNotFoundTheValue = true;

                                                valueFound = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (valueFound)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                } else {
                    //autorecord without save popup
                    ExecuteEvents.Execute(RecordButton.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                }
                
                // Scrolls to the cursor, now at measure 0.
                SetScoresScrollerToCursor();   
            }
        }

        /// <summary>
        /// Makes one measure-end action call OnMeasureSequenceEvent once, whichever of OnComplete
        /// or OnKill fires first. ignoreAlreadyCalledCheck forces the call even when the id was
        /// already used.
        /// </summary>
        private void CallMeasureSequenceEventIfNeeded(int actionID, bool ignoreAlreadyCalledCheck = false)
        {
            if (!CalledSequenceEventActionIDs.Contains(actionID) || ignoreAlreadyCalledCheck)
            {
                CalledSequenceEventActionIDs.Add(actionID);
                OnMeasureSequenceEvent();
            }
        }

        /// <summary>
        /// For the score's last measure no OnComplete is registered, so this kill callback gets
        /// true and always fires the event that handles the end of the score.
        /// </summary>
        private void OnMeasureEndTweenerOnKill(int actionID, int measureId, bool generatedMeasureIsLastMeasureOfTheScore)
        {
            //If we reach the last measure, Kill() will be called prior to OnComplete(), so adapt our strategy
            CallMeasureSequenceEventIfNeeded(actionID, generatedMeasureIsLastMeasureOfTheScore);
        }

        private void OnMeasureEndTweenerOnComplete(int actionID, int measureId)
        {
            CallMeasureSequenceEventIfNeeded(actionID);
        }

        /// <summary>
        /// The id equal to Accompaniments.Count means metronome only: the flag is cleared, the
        /// non-phone button says no accompaniment, and the slider takes metronome bounds. A real id
        /// sets the flag, shows the track name (or a generic choose label for multitrack) and uses
        /// playback bounds 0.3–1.3.
        /// </summary>
        private void CheckForAccompanimentSelection()
        {
            if (CurrentAccompanimentId == CurrentScore.Accompaniments.Count)
            {
                AudioAccompanimentSelected = false;

                if (!SETTINGS.PhoneMode)
                {
                    ChooseAccompanimentButton.GetComponentInChildren<Text>().text = VOCABULARY.NoAccompaniment.Get();
                }


                UpdateTempoSliderForMetronome();
            }
            else
            {
                AudioAccompanimentSelected = true;

                if (!SETTINGS.PhoneMode)
                {
                    ChooseAccompanimentButton.GetComponentInChildren<Text>().text = CurrentScore.Accompaniments[CurrentAccompanimentId].Name.Get().Trim();
                    if (CurrentScore.MultiTrack == 1)
                    {
                        ChooseAccompanimentButton.GetComponentInChildren<Text>().text = VOCABULARY.ChooseAudio.Get();
                    }
                }

                TempoSlider.minValue = PlaybackTempoMinTimestretching;
                TempoSlider.maxValue = PlaybackTempoMaxTimestretching;
            }
        }

        /// <summary>
        /// Ids above Accompaniments.Count are clamped to it, which is the metronome-only choice;
        /// with 3 tracks, id 7 becomes 3. While closing, the slider, tempo and native refresh are
        /// skipped, but the id is stored and saved by PreloadLocalAudio. Picking a real track from
        /// the popup turns metronome mode off.
        /// </summary>
        private void SetAccompaniment(int accompanimentId, bool setByPopUpMenuButton = false)
        {
            if (accompanimentId > CurrentScore.Accompaniments.Count)
            {
                accompanimentId = CurrentScore.Accompaniments.Count;
            }

            ExternalAnalyticsManagerBehaviour.CrashlyticsLog("SetAccompaniment: " + accompanimentId.ToString(CultureInfo.InvariantCulture));
            CurrentAccompanimentId = accompanimentId;
            
            if (!ScoreIsBeingClosed)
            {
                CheckForAccompanimentSelection();
                UpdateTempoFromSlider();
                UpdateNativeAudioState();
            }

            if (setByPopUpMenuButton && AudioAccompanimentSelected && MetronomeToggle.isOn)
            {
                MetronomeToggle.isOn = false;   //this will force exiting the metronome if passing by the accompaniment popup
            }

            StudioInitializer.MarkSelectedAccompaniment(accompanimentId);

            VisualInstrumentsManager.StopVisualInstruments();

            PreloadLocalAudio();
        }

        /// <summary>
        /// Creates a new paused DOTween sequence on the fixed update loop and fills it for the
        /// measure range. lastMeasureId is inclusive, so CurrentMeasureId + 1 tweens two measures,
        /// but the first measure-end tween usually builds a replacement through
        /// OnMeasureSequenceEvent. playRightAway decides whether it starts now or waits for Update.
        /// </summary>
        public void GenerateCursorSequence(int startingMeasureId, int lastMeasureId, bool isInitialSequence, bool playRightAway, float delay)
        {
            int forLoopMeasures = startingMeasureId;
            int forLoopLimitMeasures = CurrentPartitionData.Measures.Count;

            CursorSequence = DOTween.Sequence();
            CursorSequence.SetUpdate(UpdateType.Fixed);
            CursorSequence.Pause();
            CursorSequence.OnPause(OnCursorPause);
            CursorSequence.OnPlay(OnCursorPlay);

            FillCursorSequence(startingMeasureId, lastMeasureId, isInitialSequence, delay);

            if (playRightAway)
            {
                CursorSequence.Play();
            }
        }

        /// <summary>
        /// Turns measures into cursor tweens. It finds the custom loop start and end notes from the
        /// brackets or a pointer-selected note, and turns a negative delay into a leading wait. It
        /// can snap the cursor to the first note with a 0.03 s move, then adds one tween per note
        /// up to the next note. A positive delay is used up by AddAnimationPointToCursorSequence
        /// shortening or dropping early tweens.
        /// </summary>
        private void FillCursorSequence(int startingMeasureId, int lastMeasureId, bool isInitialSequence, float additionalCursorDelayInSeconds)
        {
            bool hasVisualNotes = StudioDataHolderBehaviour.Instance.SupportsVisualNotes;

            int loopStartEditedVisualNoteIndex = LoopBracketOpen.GetComponent<LoopBracketBehaviour>().MyVisualNoteId;
            bool customLoopStart = LoopIsOn && startingMeasureId == loopStartMeasureId && loopStartEditedVisualNoteIndex != -1;

            // A pointer-selected note in this measure overrides the bracket's start note, and
            // makes the start custom even with the loop off.
            if (SelectedMeasureId == startingMeasureId && SelectedVisualNoteIndex != -1)
            {
                //Only if some start region marker has not priority of its own, and only if this is the right measure to play and only if the index is valid for this measure
                loopStartEditedVisualNoteIndex = SelectedVisualNoteIndex;
                customLoopStart = true;
            }

            VisualNote cutoutVisualNoteAtLoopStart = null;
            Note cutoutNoteAtLoopStart = null;
            if (customLoopStart)
            {
                if (hasVisualNotes)
                {
                    cutoutVisualNoteAtLoopStart = CurrentPartitionData.Measures[startingMeasureId].SelectedVisualNotes[loopStartEditedVisualNoteIndex];
                }
                else
                {
                    cutoutNoteAtLoopStart = CurrentPartitionData.Measures[startingMeasureId].Notes[loopStartEditedVisualNoteIndex];
                }
            }

            bool cutoutNoteAtLoopStartAlreadyAdded = false;

            int loopEndEditedVisualNoteIndex = LoopBracketClose.GetComponent<LoopBracketBehaviour>().MyVisualNoteId;
            bool customLoopEnd = LoopIsOn && startingMeasureId == loopEndMeasureId && loopEndEditedVisualNoteIndex != -1;

            VisualNote cutoutVisualNoteAtLoopEnd = null;
            Note cutoutNoteAtLoopEnd = null;
            if (customLoopEnd)
            {
                if (hasVisualNotes)
                {
                    cutoutVisualNoteAtLoopEnd = CurrentPartitionData.Measures[startingMeasureId].SelectedVisualNotes[loopEndEditedVisualNoteIndex];
                }
                else
                {
                    cutoutNoteAtLoopEnd = CurrentPartitionData.Measures[startingMeasureId].Notes[loopEndEditedVisualNoteIndex];
                }
            }

            bool cutoutNoteAtLoopEndAlreadyAdded = false;

            // Reset on every fill and set again below only when the loop-end note lies at its
            // measure's start.
            LoopSpecialCaseWithLoopEndOnNoteAtMeasureStart = false;

            if (LoopIsOn && loopEndEditedVisualNoteIndex!=-1)
            {
                float loopEndNoteTiming = 0;
                if(CurrentPartitionData.Measures[loopEndMeasureId].SelectedVisualNotes.Count>0)
                {
                    loopEndNoteTiming = CurrentPartitionData.Measures[loopEndMeasureId].SelectedVisualNotes[loopEndEditedVisualNoteIndex].Timing;
                }
                else if (CurrentPartitionData.Measures[loopEndMeasureId].Notes.Count > 0)
                {
                    loopEndNoteTiming = CurrentPartitionData.Measures[loopEndMeasureId].Notes[loopEndEditedVisualNoteIndex].Timing;
                }

                // The note time is moved 0.1 s earlier before the comparison. Example: loop-end
                // measure starting at 8.0 s with its end note at 8.1 s gives 8.0, which is within
                // 0.02 s, so the special case applies.
                loopEndNoteTiming -= 0.1f;

                if (Math.Abs(CurrentPartitionData.Measures[loopEndMeasureId].TimeStart - loopEndNoteTiming) < 0.02f)
                {
                    LoopSpecialCaseWithLoopEndOnNoteAtMeasureStart = true;
                }
            }


            // A negative delay means the cursor would run ahead of the audio, so a leading wait of
            // that length is inserted. Example: -0.04 becomes a 0.04 s interval, and the delay is
            // then treated as 0.
            if (additionalCursorDelayInSeconds < 0)
            {
                CursorSequence.AppendInterval(-additionalCursorDelayInSeconds);
                additionalCursorDelayInSeconds = 0;
            }


            // Initial sequence: the target is the loop or selected start note, else the first
            // note, else the measure start. Measure 0 with a late first note uses the lead-in
            // point. The cursor only moves forward, and its 0.03 s move is added to the delay so
            // the following tweens take it back.
            if (isInitialSequence && startingMeasureId < CurrentPartitionData.Measures.Count) //cursor to first note in measure instantly, then animated if the first note is within measure
            {
                Measure firstMeasure = CurrentPartitionData.Measures[startingMeasureId];

                float toPosX = firstMeasure.PosStartX;
                if (customLoopStart)
                {
                    toPosX = hasVisualNotes ? cutoutVisualNoteAtLoopStart.PosX : cutoutNoteAtLoopStart.PosX;
                }
                else if (firstMeasure.Notes.Count > 0)
                {
                    toPosX = firstMeasure.Notes[0].PosX;
                }

                if (startingMeasureId == 0 && ShouldStartFromBeginningOfAudioFile())
                {
                    toPosX = GetHorizontalHiddenNotePositionForFirstMeasureForTimingWithNonZeroFirstValue();
                }

                if (toPosX != Cursor.localPosition.x && toPosX >= Cursor.localPosition.x)
                {
                    // Tween the cursor between positions during the corresponding durations
                    Vector3 targetPos = new Vector3(toPosX, firstMeasure.PosY);
                    float cursorMovingAnimationDuration = 0.03f;
                    additionalCursorDelayInSeconds += cursorMovingAnimationDuration;
                    AddAnimationPointToCursorSequence(targetPos, cursorMovingAnimationDuration, firstMeasure, null, false, false, 0);
                }
            }

            int forLoopLimit = Math.Min(lastMeasureId + 1, CurrentPartitionData.Measures.Count);

            bool isFirstMeasure = startingMeasureId == 0;
            bool preMeasureExists = CurrentScore.PreMeasureTimeInBeats != 0;
            bool metronomeLoopActive = Metronome.GetMetronomeState() == METRONOME_STATE.LOOP;
            

            for (int i = startingMeasureId; i < forLoopLimit; i++)
            {
                Measure m = new Measure(CurrentPartitionData.Measures[i]);

                Measure nm = null;
                if (i + 1 < CurrentPartitionData.Measures.Count)
                {
                    nm = new Measure(CurrentPartitionData.Measures[i + 1]); //next measure
                }

                // Measure length in metronome time is beats × beat duration, with the beat count
                // read for CurrentMeasureId rather than i. In the score's first measure with a
                // pickup it is shortened to the remaining beats. Example: 4 beats, 1 pickup beat,
                // 0.5 s per beat gives 3/4 × 2 s = 1.5 s.
                int numberOfBeats = Metronome.GetNumberOfBeatsPerMeasure(CurrentMeasureId);
                float preciseMeasureDuration = numberOfBeats * Metronome.Metronome_durationOfBeat;
                if (i == startingMeasureId && preMeasureExists && isFirstMeasure)
                {
                    float measureDurationModifier = numberOfBeats - CurrentScore.PreMeasureTimeInBeats;
                    if (measureDurationModifier > 0 && numberOfBeats > 0)
                    {
                        preciseMeasureDuration = (measureDurationModifier / numberOfBeats) * preciseMeasureDuration;
                    }
                }

                if (m.Notes.Count == 0) //no notes (hidden or visible - this should never be real!!!) in measure means the last note is still included in that measure
                {
                    // An empty measure gets one tween from a dummy note at its start, carrying
                    // both the measure start and end actions, so the measure event still fires.
                    Note dummy = new Note(-1, m.PosStartX, GetAudioTimeStartOfMeasure(m.Id));
                    Note nextNote = null;
                    if (nm != null && nm.Notes.Count > 0)
                    {
                        nextNote = nm.Notes[0];
                    }

                    bool triggerMeasureStartAction = true;
                    bool triggerMeasureEndAction = true;

                    additionalCursorDelayInSeconds = AddAnimationToCursorSequence(dummy, nextNote, m, nm, preciseMeasureDuration, metronomeLoopActive, triggerMeasureStartAction, triggerMeasureEndAction, additionalCursorDelayInSeconds);
                }

                for (int k = 0; k < m.Notes.Count; k++)
                {
                    // currentNote is a copy, so the loop-start edits below change only this tween.
                    Note currentNote = new Note(m.Notes[k]);

                    Note nextNote = null;
                    bool nextNoteExists = false;
                    if (k + 1 < m.Notes.Count)
                    {
                       nextNote = m.Notes[k + 1];
                       nextNoteExists = true;
                    } else if (nm != null && nm.Notes.Count > 0)  //1. The Last note in the Active Measure; 2. Next Measure exists
                    {
                       nextNote = nm.Notes[0];
                    }

                    bool triggerMeasureStartAction = false;

                    // Custom loop start: notes before the chosen note are skipped. The first note
                    // at or past it takes the chosen note's position and timing, gets id -1, and
                    // fires the measure start action.
                    if (i == startingMeasureId  && customLoopStart && !cutoutNoteAtLoopStartAlreadyAdded)
                    {
                        if ((hasVisualNotes ? cutoutVisualNoteAtLoopStart.PosX : cutoutNoteAtLoopStart.PosX) > currentNote.PosX) //User has chosen a note beyond the current note
                        {
                            continue;
                        }

                        currentNote.PosX = hasVisualNotes ? cutoutVisualNoteAtLoopStart.PosX : cutoutNoteAtLoopStart.PosX;
                        currentNote.Timing = hasVisualNotes ? cutoutVisualNoteAtLoopStart.Timing : cutoutNoteAtLoopStart.Timing;
                        currentNote.Id = -1;

                        cutoutNoteAtLoopStartAlreadyAdded = true;
                        triggerMeasureStartAction = true;
                    }

                    bool cutoutNoteAtLoopEndCreated = false;

                    // Custom loop end: once the end point has been used, the rest of the measure
                    // is skipped. If the current note is the last in its measure, a dummy note at
                    // the end note becomes the target. If the end note is at or left of the next
                    // note, the next note's target moves onto it. `loopEndNoteTiming` holds a PosX
                    // value here.
                    if (customLoopEnd)
                    {
                        if (cutoutNoteAtLoopEndAlreadyAdded)
                        {
                            continue;
                        }

                        float loopEndNoteTiming = hasVisualNotes ? cutoutVisualNoteAtLoopEnd.PosX : cutoutNoteAtLoopEnd.PosX;

                        //If the loop End Note has no next note in the same measure
                        if (nextNote == null || (!nextNoteExists))
                        {
                            nextNote = new Note(-1, hasVisualNotes ? cutoutVisualNoteAtLoopEnd.PosX : cutoutNoteAtLoopEnd.PosX, hasVisualNotes ? cutoutVisualNoteAtLoopEnd.Timing : cutoutNoteAtLoopEnd.Timing);
                            cutoutNoteAtLoopEndAlreadyAdded = true;
                            cutoutNoteAtLoopEndCreated = true;
                        }
                        else if (loopEndNoteTiming <= nextNote.PosX)  //User has chosen a note beyond the current note
                        {
                            nextNote.PosX = hasVisualNotes ? cutoutVisualNoteAtLoopEnd.PosX : cutoutNoteAtLoopEnd.PosX;
                            nextNote.Timing = hasVisualNotes ? cutoutVisualNoteAtLoopEnd.Timing : cutoutNoteAtLoopEnd.Timing;
                            cutoutNoteAtLoopEndAlreadyAdded = true;

                            cutoutNoteAtLoopEndCreated = true;
                        }
                    }

                    // The first note counts only in the starting measure. The last note is the
                    // measure's last, or the one cut at the loop end, and it carries the
                    // measure-end action.
                    bool isFirstNote = (k == 0 || triggerMeasureStartAction) && i == startingMeasureId;
                    bool isLastNote = k == m.Notes.Count - 1 || cutoutNoteAtLoopEndCreated;
                    // Measure 0 with a late first note gets two tweens: from the lead-in point to
                    // the first note, then from the first note on. Only the second can carry the
                    // end action.
                    if (m.Id == 0 && currentNote.Id == 0 && ShouldStartFromBeginningOfAudioFile())
                    {
                        //Animate from the note to beginning of measure
                        Note dummy = new Note(-1, GetHorizontalHiddenNotePositionForFirstMeasureForTimingWithNonZeroFirstValue(), m.TimeStart);
                        additionalCursorDelayInSeconds = AddAnimationToCursorSequence(dummy, currentNote, m, nm, preciseMeasureDuration, metronomeLoopActive, isFirstNote, false, additionalCursorDelayInSeconds);

                        //Animate from first note to measure end
                        additionalCursorDelayInSeconds = AddAnimationToCursorSequence(currentNote, nextNote, m, nm, preciseMeasureDuration, metronomeLoopActive, false, isLastNote, additionalCursorDelayInSeconds);
                    }
                    else
                    {
                        additionalCursorDelayInSeconds = AddAnimationToCursorSequence(currentNote, nextNote, m, nm, preciseMeasureDuration, metronomeLoopActive, isFirstNote, isLastNote, additionalCursorDelayInSeconds);
                    }
                }
            }
        }

        //Takes current measure notes, edits, looks at the next measure notes, and returns the final width adjusted for last note issues
        private float GetMeasureHiddenNoteWidth(Measure currentMeasure, Measure nextMeasure)
        {
            // Horizontal span used to turn distance into time in metronome mode. Usually from the
            // first note to the next measure's first note, when that is to the right, else to the
            // measure end. Measure 0 with a late first note measures from the measure start.
            // Example: first note at 120, next measure's first at 420 gives 300.
            bool useMeasureContentsOnly = true;
            if (currentMeasure.Id == 0 && ShouldStartFromBeginningOfAudioFile())
            {
                useMeasureContentsOnly = false;
            }

            float distance = currentMeasure.PosEndX - currentMeasure.PosStartX;

            if (useMeasureContentsOnly && currentMeasure.Notes.Count > 0)
            {
                if (nextMeasure != null && nextMeasure.Notes.Count > 0 && nextMeasure.Notes[0].PosX > currentMeasure.Notes[0].PosX)
                {
                    distance = nextMeasure.Notes[0].PosX - currentMeasure.Notes[0].PosX;
                }
                else
                {
                    distance = currentMeasure.PosEndX - currentMeasure.Notes[0].PosX;
                }
            }
            else
            {
                if (nextMeasure != null && nextMeasure.Notes.Count > 0 && nextMeasure.Notes[0].PosX > currentMeasure.PosEndX)
                {
                    distance = nextMeasure.Notes[0].PosX - currentMeasure.PosStartX;
                }
                else
                {
                    distance = currentMeasure.PosEndX - currentMeasure.PosStartX;
                }
            }

            return distance;
        }

        private float GetHorizontalHiddenNotePositionForFirstMeasureForTimingWithNonZeroFirstValue()
        {
            // Point 85% of the way from measure 0's start to its first note, used as the cursor
            // start when audio begins before the first note. Example: start 100, first note 300
            // gives 270. Returns the start position alone if measure 0 has no notes.
            float firstMeasureWidth = 0;
            float firstMeasureStartPos = 0;
            if (CurrentPartitionData.Measures.Count > 0)
            {
                firstMeasureStartPos = CurrentPartitionData.Measures[0].PosStartX;
                if (CurrentPartitionData.Measures[0].Notes.Count > 0)
                {
                    firstMeasureWidth = CurrentPartitionData.Measures[0].Notes[0].PosX - firstMeasureStartPos;
                }
            }

            float hiddenNotePosInFirstMeasure = firstMeasureWidth * 0.85f;

            return firstMeasureStartPos + hiddenNotePosInFirstMeasure;
        }

        /// <summary>
        /// Builds one tween from currentNote to nextNote, when that is not to its left, else to the
        /// measure end. Outside metronome mode the duration is the audio time gap, for example 3.65
        /// − 3.20 = 0.45 s. In metronome LOOP the note's share of the measure's audio time is
        /// rescaled to the metronome measure: 0.5 of 2 s, with a 1.5 s measure, gives 0.375 s.
        /// </summary>
        private float AddAnimationToCursorSequence(Note currentNote, Note nextNote, Measure currentMeasure, Measure nextMeasure, float preciseMeasureDuration, bool metronomeLoopActive, bool triggerMeasureStartAction, bool triggerMeasureEndAction, float additionalCursorDelayInSeconds)
        {
            float measureHiddenNoteWidth = GetMeasureHiddenNoteWidth(currentMeasure, nextMeasure);

            // A next note to the left of the current one is on the next row, so the tween stops at
            // this measure's end.
            bool isNextNoteSameMeasure = nextNote != null && nextNote.PosX >= currentNote.PosX;

            float measureTargetPosX = currentMeasure.PosEndX;
            if (isNextNoteSameMeasure)
            {
                measureTargetPosX = nextNote.PosX;
            }

            Vector3 targetPos = new Vector3(measureTargetPosX, currentMeasure.PosY);

            // Tween the cursor between positions during the corresponding durations

            float duration = 0;
            if (metronomeLoopActive)
            {
                float duringMeasureDuration = 0;
                if (isNextNoteSameMeasure)
                {
                    duringMeasureDuration = nextNote.PosX - currentNote.PosX;
                }
                else
                {
                    duringMeasureDuration = currentMeasure.PosEndX - currentNote.PosX;
                }

                duration = duringMeasureDuration / measureHiddenNoteWidth * preciseMeasureDuration;

                //TIMING FIX BASED ON MEASURE TIME DURATION RATIOS
                float timeOfNote = 0;
                if (nextNote != null)
                {
                    timeOfNote = nextNote.Timing - currentNote.Timing;
                }
                else
                {
                    timeOfNote = currentMeasure.TimeEnd - currentNote.Timing;
                }

                float currentMeasureAudioTime = GetAudioTimeStartOfMeasure(currentMeasure.Id);
                float nextMeasureAudioTime = currentMeasure.TimeEnd;
                if (nextMeasure != null)
                {
                    nextMeasureAudioTime = GetAudioTimeStartOfMeasure(nextMeasure.Id);
                }

                float timeInMeasure = nextMeasureAudioTime - currentMeasureAudioTime;

                duration = timeOfNote / timeInMeasure * preciseMeasureDuration;
            }
            else
            {
                if (nextNote != null)
                {
                    duration = nextNote.Timing - currentNote.Timing;
                }
                else
                {
                    duration = currentMeasure.TimeEnd - currentNote.Timing;
                }
            }

            // Zero-length tweens get 0.01 s so their measure start action still runs.
            if (duration == 0)
            {
                duration = 0.01f; //to start VIs for a note that has the same starting point as the following, for whatever reason...
            }

            additionalCursorDelayInSeconds = AddAnimationPointToCursorSequence(targetPos, duration, currentMeasure, nextMeasure, triggerMeasureStartAction, triggerMeasureEndAction, additionalCursorDelayInSeconds);

            return additionalCursorDelayInSeconds;
        }

        /// <summary>
        /// Measure's audio start. For measure 0, unless audio starts from the file beginning,
        /// playback starts 0.1 s before the first note but not below 0. Example: first note at 1.5
        /// s in metronome mode gives 1.4 s, and at 0.04 s gives 0.
        /// </summary>
        private float GetAudioTimeStartOfMeasure(int measureId)
        {
            Measure m = CurrentPartitionData.Measures[measureId];
            float result = m.TimeStart;

            if (measureId == 0 && !ShouldStartFromBeginningOfAudioFile() && m.Notes.Count > 0)
            {
                result = Mathf.Max(m.Notes[0].Timing - 0.1f, 0);
            }

            return result;
        }

        /// <summary>
        /// Audio start inside a measure. The loop-open bracket's note, when it is in this measure,
        /// beats a pointer-selected note, which is ignored when alwaysFromLoopStart is true.
        /// Otherwise it is the measure start. It reads SelectedVisualNotes or Notes depending on
        /// visual-note support.
        /// </summary>
        private float GetAudioTimeStartInsideMeasure(int measureId, bool alwaysFromLoopStart)
        {
            float audioTimeStartInsideMeasure = GetAudioTimeStartOfMeasure(measureId);

            int searchInMeasureIndex = -1;

            if (!alwaysFromLoopStart && SelectedMeasureId == measureId && SelectedVisualNoteIndex != -1)
            {
                searchInMeasureIndex = SelectedVisualNoteIndex;
            }

            if (LoopIsOn && LoopBracketOpen.GetComponent<LoopBracketBehaviour>().MyVisualNoteId != -1 && LoopBracketOpen.GetComponent<LoopBracketBehaviour>().MyMeasureId == measureId)
            {
                searchInMeasureIndex = LoopBracketOpen.GetComponent<LoopBracketBehaviour>().MyVisualNoteId;
            }

            if (searchInMeasureIndex != -1)
            {
                audioTimeStartInsideMeasure = StudioDataHolderBehaviour.Instance.SupportsVisualNotes ? CurrentPartitionData.Measures[measureId].SelectedVisualNotes[searchInMeasureIndex].Timing : CurrentPartitionData.Measures[measureId].Notes[searchInMeasureIndex].Timing;
            }

            return audioTimeStartInsideMeasure;
        }

        /// <summary>
        /// Loop end time: the close bracket's note timing when it is set in this measure, else the
        /// measure's TimeEnd.
        /// </summary>
        private float GetAudioTimeEndInsideMeasure(int measureId)
        {
            float audioTimeEndInsideMeasure = CurrentPartitionData.Measures[measureId].TimeEnd;

            int searchInMeasureIndex = -1;

            if (LoopIsOn && LoopBracketClose.GetComponent<LoopBracketBehaviour>().MyVisualNoteId != -1 && LoopBracketClose.GetComponent<LoopBracketBehaviour>().MyMeasureId == measureId)
            {
                searchInMeasureIndex = LoopBracketClose.GetComponent<LoopBracketBehaviour>().MyVisualNoteId;
            }

            if (searchInMeasureIndex != -1)
            {
                audioTimeEndInsideMeasure = StudioDataHolderBehaviour.Instance.SupportsVisualNotes ? CurrentPartitionData.Measures[measureId].SelectedVisualNotes[searchInMeasureIndex].Timing : CurrentPartitionData.Measures[measureId].Notes[searchInMeasureIndex].Timing;
            }

            return audioTimeEndInsideMeasure;
        }

        /// <summary>
        /// True outside metronome mode when the first note starts later than 0.05 s. Playback then
        /// starts at measure 0's TimeStart, and the cursor gets a lead-in segment before the first
        /// note.
        /// </summary>
        private bool ShouldStartFromBeginningOfAudioFile()
        {
            bool notInMetronomeMode = Metronome.GetMetronomeState() != METRONOME_STATE.LOOP;

            bool firstNoteTimeIsGreaterThanMinimum = false;
            if (CurrentPartitionData.Measures.Count > 0 && CurrentPartitionData.Measures[0].Notes.Count > 0 && CurrentPartitionData.Measures[0].Notes[0].Timing > MetronomeTempoMinTimestretching)
            {
                firstNoteTimeIsGreaterThanMinimum = true;
            }

            return notInMetronomeMode && firstNoteTimeIsGreaterThanMinimum;
        }

        /// <summary>
        /// Uses up the pending delay. If the delay is shorter than this tween, the tween runs for
        /// the difference and the delay resets to 0. Otherwise the whole tween, with its measure
        /// actions, is dropped and its duration subtracted. Example: delay 0.05 with durations 0.03
        /// then 0.4: the first is dropped (0.02 left) and the second runs 0.38 s.
        /// </summary>
        private float AddAnimationPointToCursorSequence(Vector3 targetPos, float duration, Measure currentMeasure, Measure nextMeasure, bool triggerMeasureStartAction, bool triggerMeasureEndAction, float additionalCursorDelayInSeconds)
        {
            if (additionalCursorDelayInSeconds >= 0 && additionalCursorDelayInSeconds < duration)
            {
                var differenceBetweenDurations = duration - additionalCursorDelayInSeconds;
                Tweener tweener = Cursor.DOLocalMove(targetPos, differenceBetweenDurations).SetEase(Ease.Linear);

                if (triggerMeasureStartAction)
                {
                    tweener.OnStart(() =>
                    {
                        StartVisualInstrumentForMeasure(currentMeasure, nextMeasure);
                    });
                }

                if (triggerMeasureEndAction)
                {
                    // Counts as the last measure only when both the tween's measure and
                    // CurrentMeasureId are the final measure.
                    bool currentGeneratedMeasureIsLastMeasureOfTheScore = currentMeasure.Id == CurrentPartitionData.Measures.Count - 1 && CurrentMeasureId == CurrentPartitionData.Measures.Count - 1;

                    // Each end action gets a new id, which the callbacks below capture by value.
                    MeasureEndActionID++;
                    int actionID = MeasureEndActionID;

                    if (!currentGeneratedMeasureIsLastMeasureOfTheScore)                //Must not call the MeasureChange event directly because of issues with oncomplete / kill call order from tween
                    {
                        tweener.OnComplete(() =>
                        {
                            OnMeasureEndTweenerOnComplete(actionID, currentMeasure.Id);
                        });
                    }

                    tweener.OnKill(() =>
                    {
                        //There will be a MEASURE event call only for the LAST MEASURE, since MEASURE EVENT might never occur otherwise (last note with no other note inside the measure, or the last note in the piece)
                        OnMeasureEndTweenerOnKill(actionID, currentMeasure.Id, currentGeneratedMeasureIsLastMeasureOfTheScore);
                    });
                }

                CursorSequence.Append(tweener);
                additionalCursorDelayInSeconds = 0;
            }
            else
            {
                additionalCursorDelayInSeconds -= duration;
            }

            return additionalCursorDelayInSeconds;
        }

        /// <summary>
        /// Places the cursor at the measure start, or at a pointer-selected note. On the loop start
        /// measure the loop-open bracket's note takes priority. It also recomputes tempo for the
        /// measure, sets the cursor height to the measure height and updates the paging cursor.
        /// </summary>
        public void SetCursorToMeasure(int measureId)
        {
            int searchInMeasureIndex = -1;

            if (SelectedMeasureId == measureId && SelectedVisualNoteIndex != -1)
            {
                searchInMeasureIndex = SelectedVisualNoteIndex;
            }

            if (LoopIsOn && LoopBracketOpen.GetComponent<LoopBracketBehaviour>().MyVisualNoteId != -1 && measureId == loopStartMeasureId)
            {
                searchInMeasureIndex = LoopBracketOpen.GetComponent<LoopBracketBehaviour>().MyVisualNoteId;
            }

            // Every cursor placement recomputes the tempo for that measure, so the shown BPM
            // follows the cursor.
            UpdateTempoFromScore();

            Cursor.sizeDelta = new Vector2(Cursor.sizeDelta.x, CurrentPartitionData.Measures[measureId].Height);
            bool hasVisualNotes = StudioDataHolderBehaviour.Instance.SupportsVisualNotes;
            float xPos = searchInMeasureIndex == -1 ? CurrentPartitionData.Measures[measureId].PosStartX : (hasVisualNotes ? CurrentPartitionData.Measures[measureId].SelectedVisualNotes[searchInMeasureIndex].PosX : CurrentPartitionData.Measures[measureId].Notes[searchInMeasureIndex].PosX);
            Cursor.localPosition = new Vector3(xPos, CurrentPartitionData.Measures[measureId].PosY,0);

            if (StudioInitializerBehaviour.PPagingOn)
            {
                PCursor.UpdateCursorPosition();
            }
        }

        /// <summary>
        /// Used at row changes and loop wraps. The position is the first note (or measure start),
        /// the lead-in point for measure 0 when audio starts early, or the loop bracket's note on
        /// the loop start measure. Pointer selections are not used here.
        /// </summary>
        public void SetCursorToFirstHiddenNotePositionInMeasureIfPossible(int measureId)
        {
            float xPos = CurrentPartitionData.Measures[measureId].PosStartX;
            if (CurrentPartitionData.Measures[measureId].Notes.Count > 0)
            {
                xPos = CurrentPartitionData.Measures[measureId].Notes[0].PosX;
            }

            if (measureId == 0 && ShouldStartFromBeginningOfAudioFile())
            {
                xPos = GetHorizontalHiddenNotePositionForFirstMeasureForTimingWithNonZeroFirstValue();
            }

            int searchInMeasureIndex = -1;

            if (LoopIsOn && measureId == loopStartMeasureId && searchInMeasureIndex == -1)
            {
                searchInMeasureIndex = LoopBracketOpen.GetComponent<LoopBracketBehaviour>().MyVisualNoteId;
            }

            bool hasVisualNotes = StudioDataHolderBehaviour.Instance.SupportsVisualNotes;
            if (searchInMeasureIndex != -1)
            {
                xPos = hasVisualNotes ? CurrentPartitionData.Measures[measureId].SelectedVisualNotes[searchInMeasureIndex].PosX : CurrentPartitionData.Measures[measureId].Notes[searchInMeasureIndex].PosX;
            }

            Cursor.sizeDelta = new Vector2(Cursor.sizeDelta.x, CurrentPartitionData.Measures[measureId].Height);
            Cursor.localPosition = new Vector3(xPos, CurrentPartitionData.Measures[measureId].PosY,0);

            if (StudioInitializerBehaviour.PPagingOn)
            {
                PCursor.UpdateCursorPosition();
            }
        }

        #region Public methods for PAGING

        /// <summary>
        /// Paging scrolls horizontally, so the flag controls the horizontal axis there and the
        /// vertical axis otherwise.
        /// </summary>
        public void SetVerticalForScoresScroller(bool vertical)
        {
            if (StudioInitializerBehaviour.PPagingOn)
            {
                ScoresScroller.horizontal = vertical;
            }
            else
            {
                ScoresScroller.vertical = vertical;
            }
        }

        //Used in non-paging mode only
        public void ScrollBackOnePage()
        {
            if (StudioInitializerBehaviour.PPagingOn)
            {
                return;
            }
            
            float scrollerHeight = ScoresScroller.GetComponent<RectTransform>().rect.yMax - ScoresScroller.GetComponent<RectTransform>().rect.yMin;
            float containerHeight = ScoresContainer.rect.height;
            float speed = 0.2f;

            //Look for the first line matching the view limit
            int fullyVisibleLine = -1;
            for (int i = 0; i < CurrentScore.ScoreLines.Count; i++)
            {
                if ((PagingImageLoaderBehaviour.GetPosOfScoreLine(i) + SETTINGS.SCORE_IMAGE_HEIGHTS[i]) * ScoresContainer.localScale.x < -ScoresContainer.anchoredPosition.y + scrollerHeight + (SETTINGS.SCORE_IMAGE_HEIGHTS[i] * ScoresContainer.localScale.x / 100))
                {
                    fullyVisibleLine = i;
                    break;
                }
            }

            if (fullyVisibleLine < 1)
            {
                StartCoroutine(MakeScrollTween(ScoresScroller.verticalNormalizedPosition, 1, speed));
            }
            else
            {
                int target_line = -1;
                bool found = false;
                float all_way_up = 0;
                int seek_line = fullyVisibleLine - 1;
                
                while (!found) {
                    all_way_up += SETTINGS.SCORE_IMAGE_HEIGHTS[seek_line] * ScoresContainer.localScale.x;
                    if (all_way_up > scrollerHeight) {
                        target_line = seek_line + 1;
                        found = true;
                    }
                    
                    seek_line -= 1;
                    if (seek_line < 0 && !found) {
                        target_line = 0;
                        found = true;
                    }
                }

                // If the walk lands on the same line it started from, it moves one more line up so
                // the view always changes.
                if (target_line == fullyVisibleLine) {
                    target_line -= 1;
                }

                // Normalized target = (line bottom − viewport height) / (container height −
                // viewport height), clamped to 0..1, with the viewport in container units.
                // Example: container 3000, viewport 1000, line spanning 1500–1800 gives 800/2000 =
                // 0.4.
                float lastLineVisiblePosition_2 = (ScoresScroller.GetComponent<RectTransform>().rect.yMax - ScoresScroller.GetComponent<RectTransform>().rect.yMin)/ScoresContainer.localScale.y;

                //desired line pos at bottom
                float currentTotalMeasureAreaTopEdge_2 = PagingImageLoaderBehaviour.GetPosOfScoreLine(target_line);

                //desired line pos at top
                float currentTopEdgeShouldBeAt_2 = lastLineVisiblePosition_2 - SETTINGS.SCORE_IMAGE_HEIGHTS[target_line];

                float currentBottomEdgeShouldBeAt_2 = containerHeight - SETTINGS.SCORE_IMAGE_HEIGHTS[target_line];

                float visibleRange_2 = currentBottomEdgeShouldBeAt_2 - currentTopEdgeShouldBeAt_2;
                float requiredPosition_2 = Mathf.Clamp01((currentTotalMeasureAreaTopEdge_2 - currentTopEdgeShouldBeAt_2) / visibleRange_2);

                float from = ScoresScroller.verticalNormalizedPosition;
                StartCoroutine(MakeScrollTween(from, requiredPosition_2, speed));
            }
        }

        //Scrolls between scroll edges using the scores edging marks as base lines
        public void OnHorizontalSwipe(bool swipeRight)
        {
            // Non-paging only. Swiping right scrolls to the top (1). Swiping left scrolls to the
            // bottom (0) while -anchoredPosition.y is below the last line's scaled height.
            // Otherwise it targets the first line whose scaled top is above that offset, using the
            // following line if the first target would not move the position lower.
            if (StudioInitializerBehaviour.PPagingOn)
            {
                return;
            }

            float speed = 0.2f;
            int target_line = -1;

            if (swipeRight)
            {
                StartCoroutine(MakeScrollTween(ScoresScroller.verticalNormalizedPosition, 1, speed));
            }
            else
            {
                if (-ScoresContainer.anchoredPosition.y < SETTINGS.SCORE_IMAGE_HEIGHTS[SETTINGS.SCORE_IMAGE_HEIGHTS.Count - 1] * ScoresContainer.localScale.x)
                {
                    StartCoroutine(MakeScrollTween(ScoresScroller.verticalNormalizedPosition, 0, speed));
                }
                else
                {
                    AnnotationsManager.UpdateAnnotationsForSwipe();

                    float lineToAppearPosition = 0;
                    for (int i = 0; i < CurrentScore.ScoreLines.Count; i++)
                    {
                        if (PagingImageLoaderBehaviour.GetPosOfScoreLine(i) * ScoresContainer.localScale.x < -ScoresContainer.anchoredPosition.y)
                        {
                            target_line = i;
                            lineToAppearPosition = PagingImageLoaderBehaviour.GetPosOfScoreLine(target_line);
                            break;
                        }
                    }

                    if (target_line == -1)
                    {
                        StartCoroutine(MakeScrollTween(ScoresScroller.verticalNormalizedPosition, 0, speed));
                    }
                    else
                    {
                        float totalHeight = ScoresContainer.rect.height;
                        float lastLineVisiblePosition = (ScoresScroller.GetComponent<RectTransform>().rect.yMax - ScoresScroller.GetComponent<RectTransform>().rect.yMin) / ScoresContainer.localScale.y;
                        float currentTopEdgeShouldBeAt = lastLineVisiblePosition - SETTINGS.SCORE_IMAGE_HEIGHTS[target_line];
                        float currentBottomEdgeShouldBeAt = totalHeight - SETTINGS.SCORE_IMAGE_HEIGHTS[target_line];
                        float visibleRange = currentBottomEdgeShouldBeAt - currentTopEdgeShouldBeAt;
                        float requiredPosition = Mathf.Clamp01((lineToAppearPosition - currentTopEdgeShouldBeAt) / visibleRange);

                        float from = ScoresScroller.verticalNormalizedPosition;
                        if (requiredPosition + 0.000001f >= from)
                        {
                            lineToAppearPosition = PagingImageLoaderBehaviour.GetPosOfScoreLine(target_line + 1);
                            currentTopEdgeShouldBeAt = lastLineVisiblePosition - SETTINGS.SCORE_IMAGE_HEIGHTS[target_line + 1];
                            currentBottomEdgeShouldBeAt = totalHeight - SETTINGS.SCORE_IMAGE_HEIGHTS[target_line + 1];
                            visibleRange = currentBottomEdgeShouldBeAt - currentTopEdgeShouldBeAt;
                            requiredPosition = Mathf.Clamp01((lineToAppearPosition - currentTopEdgeShouldBeAt) / visibleRange);
                        }

                        StartCoroutine(MakeScrollTween(from, requiredPosition, speed));
                    }
                }
            }
        }

        /// <summary>
        /// Waits one frame, then snaps the scroller to the cursor.
        /// </summary>
        public IEnumerator FocusOnCursorInAFrameCoroutine()
        {
            yield return null;
            SetScoresScrollerToCursor();
        }

        /// <summary>
        /// Non-paging: maps the cursor's y to a normalized position as (cursor y − (viewport −
        /// cursor height)) / (container − viewport), clamped, with the viewport in container units.
        /// Example: container 3000, viewport 1000, 200-high cursor at y 1800 gives 1000/2000 = 0.5.
        /// </summary>
        public void SetScoresScrollerToCursor()
        {
            if (StudioInitializerBehaviour.PPagingOn)
            {
                PScroller.SetScrollToCursor();
            }
            else
            {
                //POOL request
                BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);

                float totalHeight = ScoresContainer.rect.height;
                float cursorHeight = Cursor.rect.height;
                float scrollerHeight = (ScoresScroller.GetComponent<RectTransform>().rect.yMax - ScoresScroller.GetComponent<RectTransform>().rect.yMin) / ScoresContainer.localScale.y;
                float scrollerHeightWithoutCursorHeight = scrollerHeight - cursorHeight;
                float totalHeightWithoutCursorHeight = totalHeight - cursorHeight;
                float cursorRequiredPosition = Mathf.Clamp01((Cursor.localPosition.y - scrollerHeightWithoutCursorHeight) / (totalHeightWithoutCursorHeight - scrollerHeightWithoutCursorHeight));
                ScoresScroller.verticalNormalizedPosition = cursorRequiredPosition;
            }
        }

        /// <summary>
        /// Same target as SetScoresScrollerToCursor, animated over 0.2 s. Paging mode leaves
        /// scrolling to PScroller.
        /// </summary>
        public void ScrollScoresScrollerToCursor()
        {
            if (StudioInitializerBehaviour.PPagingOn)
            {
                return;
            }

            float totalHeight = ScoresContainer.rect.height;
            float cursorHeight = Cursor.rect.height;
            float scrollerHeight = (ScoresScroller.GetComponent<RectTransform>().rect.yMax - ScoresScroller.GetComponent<RectTransform>().rect.yMin) / ScoresContainer.localScale.y;
            float scrollerHeightWithoutCursorHeight = scrollerHeight - cursorHeight;
            float totalHeightWithoutCursorHeight = totalHeight - cursorHeight;
            float cursorRequiredPosition = Mathf.Clamp01((Cursor.localPosition.y - scrollerHeightWithoutCursorHeight) / (totalHeightWithoutCursorHeight - scrollerHeightWithoutCursorHeight));
            float from = ScoresScroller.verticalNormalizedPosition;
            StartCoroutine(MakeScrollTween(from, cursorRequiredPosition, 0.2f));
        }

        /// <summary>
        /// Same mapping for any container y, animated over 0.2 s.
        /// </summary>
        private void ScrollScoresScrollerToPosition(float measureLocalPos)
        {
            float totalHeight = ScoresContainer.rect.height;
            float cursorHeight = Cursor.rect.height;
            float scrollerHeight = (ScoresScroller.GetComponent<RectTransform>().rect.yMax - ScoresScroller.GetComponent<RectTransform>().rect.yMin) / ScoresContainer.localScale.y;
            float scrollerHeightWithoutCursorHeight = scrollerHeight - cursorHeight;
            float totalHeightWithoutCursorHeight = totalHeight - cursorHeight;
            float cursorRequiredPosition = Mathf.Clamp01((measureLocalPos - scrollerHeightWithoutCursorHeight) / (totalHeightWithoutCursorHeight - scrollerHeightWithoutCursorHeight));
            float from = ScoresScroller.verticalNormalizedPosition;
            StartCoroutine(MakeScrollTween(from, cursorRequiredPosition, 0.2f));
        }

        /// <summary>
        /// Linear animation of verticalNormalizedPosition over finishTime seconds, one step per end
        /// of frame, clamped so it never goes past the target. The target is set exactly at the
        /// end. Example: 1 to 0.4 over 0.2 s is at 0.7 after 0.1 s.
        /// </summary>
        private IEnumerator MakeScrollTween(float from, float to, float finishTime)
        {
            //POOL request
            BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);

            float startTime = Time.time;
            float currentProgressionTime = 0;
            int counter = 0;
            yield return new WaitForEndOfFrame();
            while (currentProgressionTime < finishTime)
            {
                currentProgressionTime = Time.time - startTime;
                float currentPosition = (from + ((to - from) * (currentProgressionTime / (finishTime))));
                if (from < to)
                {
                    currentPosition = Mathf.Min(to, currentPosition);
                }
                else
                {
                    currentPosition = Mathf.Max(to, currentPosition);
                }

                ScoresScroller.verticalNormalizedPosition = currentPosition;
                counter++;
                yield return new WaitForEndOfFrame();

                //POOL request
                BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
            }

            ScoresScroller.verticalNormalizedPosition = to;
            yield return new WaitForEndOfFrame();
        }

        #endregion Public methods for PAGING

        #region Time stretching

        /// <summary>
        /// Rebuilds timing for the selected audio. It parses the accompaniment's timing XML, or the
        /// score's in metronome-only mode, builds the time signature and tempo maps, recomputes
        /// tempo, copies the partition, and divides measure and note times by the effective
        /// fraction. Example: at 90% a note at 9.0 s moves to 10.0 s.
        /// </summary>
        private void ProcessPartitionTimeStretching()
        {
            //Set data to current partition
            string currentFileXmlData = "";
            if (AudioAccompanimentSelected)
            {
                currentFileXmlData = CurrentScore.Accompaniments[CurrentAccompanimentId].TimingXML;
            }
            else
            {
                currentFileXmlData = CurrentScore.TimingXML;
            }

            AccompanimentOriginalPartitionData = XMLParser.GetPartitionWithXMLData(currentFileXmlData, CurrentScore.ScoreParts, CurrentScore.NumberOfBeatsPerMeasure, StudioDataHolder.InstrumentId);

            ScoreTimeSignatureMap = new TimeSignatureMap(AccompanimentOriginalPartitionData.Measures, CurrentScore.NumberOfBeatsPerMeasure);
            ScoreTempoMap = new TempoMap(AccompanimentOriginalPartitionData.Measures, AccompanimentOriginalPartitionData.TimingXmlTempo, CurrentScore.NumberOfBeatsPerMeasure, CurrentScore.PreMeasureTimeInBeats, StudioDataHolder.InstrumentId);

            // Tempo has to be recomputed after the new tempo map exists and before the scaling
            // below reads EffectiveTempoInPercent.
            UpdateTempoFromScore();

            CurrentPartitionData = new Partition(AccompanimentOriginalPartitionData);

            // At exactly 100%, which includes values snapped by UpdateTempo, the copy keeps its
            // original timings.
            if(EffectiveTempoInPercent == 1)
            {
                return;
            }

            //Divide all INT and ALL START/END VALUES!!!! by tempo
            float divider = 1 / EffectiveTempoInPercent;

            for (int i = 0; i < CurrentPartitionData.Measures.Count; i++)
            {
                CurrentPartitionData.Measures[i].TimeStart *= divider;
                CurrentPartitionData.Measures[i].TimeEnd *= divider;

                for (int j = 0; j < CurrentPartitionData.Measures[i].Notes.Count; j++)
                {
                    CurrentPartitionData.Measures[i].Notes[j].Timing *= divider;
                }

                for (int j = 0; j < CurrentPartitionData.Measures[i].SelectedVisualNotes.Count; j++)
                {
                    CurrentPartitionData.Measures[i].SelectedVisualNotes[j].Timing *= divider;
                }
            }
        }

        #endregion Timestretching
        
        #region Audio

        /// <summary>
        /// Loads audio into the native engine, then resyncs it. Metronome-only still loads track 0.
        /// Multitrack loads every track in one call, skipped when track 0's path matches the last
        /// load, then applies saved volumes. Single track reloads only when the path changed.
        /// Pitch, rate and UpdateNativeAudioState follow.
        /// </summary>
        private IEnumerator PreloadLocalAudioCoroutine()
        {
            PreloadLocalAudioCoroutineIsOn = true;
            
            yield return null;

            int accompanimentId = CurrentAccompanimentId;
            if (!AudioAccompanimentSelected && CurrentAccompanimentId == CurrentScore.Accompaniments.Count)
            {
                accompanimentId = 0;
            }

            ExternalAnalyticsManagerBehaviour.CrashlyticsLog("PreloadLocalAudioCoroutine with AudioAccompanimentSelected=" + AudioAccompanimentSelected + " and loading accompaniment: " + CurrentScore.Accompaniments[accompanimentId].Name.Get());

            string accompanimentAudioAddress = CurrentScore.Accompaniments[accompanimentId].AudioAddress;
            string currentFilePath = ProductDownloader.GetMP3SongAddress(accompanimentAudioAddress);

            // When ShouldPreloadAudioFileToTempFolder is true, files are played from copies in the
            // Windows temp directory, whose root folder is created here first.
            bool preloadAudioFileOnWindowsTempFolder = ProductDownloaderBehaviour.ShouldPreloadAudioFileToTempFolder();

            if (preloadAudioFileOnWindowsTempFolder)
            {
                string windowsTempDirectory = ProductDownloaderBehaviour.GetWindowsTempDirectory();

                Debug.Log("windowsTempDirectory: " + windowsTempDirectory);

                if (!Directory.Exists(windowsTempDirectory))
                {
                    Debug.Log("Temporary directory does not exist. Creating: " + windowsTempDirectory);
                    Directory.CreateDirectory(windowsTempDirectory);
                }
            }

            if (CurrentScore.MultiTrack == 1)
            {
                string[] currentFilePaths = new string[MAXIMUM_STEREO_TRACKS];

                for (int i = CurrentScore.Accompaniments.Count; i < MAXIMUM_STEREO_TRACKS; i++)
                {
                    currentFilePaths[i] = null;
                }

                bool needsLoaded = true;

                for (int i = 0; i < CurrentScore.Accompaniments.Count; i++)
                {
                    string currentAccompanimentAudioAddress = CurrentScore.Accompaniments[i].AudioAddress;
                    string currentAccompanimentFilePath = ProductDownloader.GetMP3SongAddress(currentAccompanimentAudioAddress);

                    if (i == 0)
                    {
                        // Only track 0 is compared. On a match the loop stops and nothing reloads,
                        // while the saved volumes are still applied below.
                        if (loadedOriginalFirstAudioFilePath == currentAccompanimentFilePath)
                        {
                            needsLoaded = false;
                            break;
                        }

                        loadedOriginalFirstAudioFilePath = currentAccompanimentFilePath;
                    }

                    if (preloadAudioFileOnWindowsTempFolder)
                    {
                        currentFilePaths[i] = PreloadWindowsAudioFileIfNeeded(currentAccompanimentFilePath, currentAccompanimentAudioAddress, ProductDownloaderBehaviour.GetWindowsTempDirectory());
                    } else
                    {
                        currentFilePaths[i] = currentAccompanimentFilePath;
                    }
                }

                if (needsLoaded)
                {
                    NativeWrapper.AudioLoadMultiTrack(currentFilePaths[0],
    currentFilePaths[1],
    currentFilePaths[2],
    currentFilePaths[3],
    currentFilePaths[4],
    currentFilePaths[5],
    currentFilePaths[6],
    currentFilePaths[7],
    currentFilePaths[8],
    currentFilePaths[9],
    currentFilePaths[10],
    currentFilePaths[11],
    currentFilePaths[12],
    currentFilePaths[13],
    currentFilePaths[14],
    currentFilePaths[15]);

                }
                //set default volume of tracks
                for (int i = 0; i < CurrentScore.Accompaniments.Count; i++)
                {
                    // Per-track volume preference, falling back to the track's DefaultVolume.
                    float vol = PlayerPrefs.GetFloat("SelectedSliderWithIndexForScore" + i.ToString() + "_" + CurrentScore.ScoreId.ToString(), CurrentScore.Accompaniments[i].DefaultVolume);
                    NativeWrapper.AudioSetVolumeOfTrack(i, vol);
                }
            } else {
                string preloadedCurrentFilePath = currentFilePath;

                if (preloadAudioFileOnWindowsTempFolder)
                {
                    preloadedCurrentFilePath = PreloadWindowsAudioFileIfNeeded(currentFilePath, accompanimentAudioAddress, ProductDownloaderBehaviour.GetWindowsTempDirectory());
                }

                // The cache compares the original path, not the temp copy, so one copy serves
                // repeated loads.
                if (loadedOriginalFirstAudioFilePath != currentFilePath)
                {
                    loadedOriginalFirstAudioFilePath = currentFilePath;
                    NativeWrapper.AudioLoadSingleTrack(preloadedCurrentFilePath);
                }
            }
            
            // The engine gets the file's concert pitch, then the playback pitch including the
            // per-score small shift.
            NativeWrapper.SetAudioFileConcertPitch(SETTINGS.AUDIO_FILE_CONCERT_PITCH);
            NativeWrapper.SetPlaybackConcertPitch(SETTINGS.AUDIO_FILE_CONCERT_PITCH + PlayerPrefs.GetInt("SelectedSmallPitchShiftForScore" + CurrentScore.ScoreId.ToString()));
            if (!string.IsNullOrEmpty(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.DefaultPitch))
            {
                //The prefs store: audio offset in range[-Base, +Base]
                //The native code expects: audio offset in range[-Base, +Base]), if its target instrument concert pitch is equal with server File Concert Pitch
                //Our audio player sends native audio file with CONCERT PITCH from SETTINGS.AUDIO_FILE_CONCERT_PITCH, but the actual file audio content is at server's File Concert Pitch
                //So we restore the offset added by server to make the audio actual pitch equal with our concert pitch
                int preferencesPitch = PlayerPrefs.GetInt("SelectedBigPitchShiftForSong_Group" + PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() + "_" + PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.SelectedPitchGroup.ToString());

                // The song-group pitch preference is reduced by the selected accompaniment's
                // BasePitchShift. Example: preference 2, base shift 5 gives -3. Results outside
                // -23..23 become 0, and metronome-only skips the offset.
                if (CurrentAccompanimentId < CurrentScore.Accompaniments.Count) {
                    Debug.Log("Score Pitch = "+ preferencesPitch+"\nAudio Base Shift = "+ CurrentScore.Accompaniments[CurrentAccompanimentId].BasePitchShift + "\nResulting Pitch Shift = "+(preferencesPitch - CurrentScore.Accompaniments[CurrentAccompanimentId].BasePitchShift));
                    preferencesPitch -= CurrentScore.Accompaniments[CurrentAccompanimentId].BasePitchShift;
                }

                preferencesPitch = (preferencesPitch > -24 && preferencesPitch < 24) ? preferencesPitch : 0;
                NativeWrapper.AudioSetPitchShift(preferencesPitch);
            }
            else
            {
                NativeWrapper.AudioSetPitchShift(0);
            }
            
            // Rate is set after one frame. Metronome LOOP plays at rate 1; otherwise the file runs
            // at the effective fraction to match the stretched partition timings.
            yield return null;

            if (Metronome.GetMetronomeState() == METRONOME_STATE.LOOP)
            {
                NativeWrapper.AudioSetRate(1);
            }
            else
            {
                NativeWrapper.AudioSetRate(EffectiveTempoInPercent);
            }

            UpdateNativeAudioState();

            // The busy flag clears a frame after the native refresh, so focus handling and
            // auto-play see loading as finished only then.
            yield return new WaitForEndOfFrame();

            PreloadLocalAudioCoroutineIsOn = false;
        }

        /// <summary>
        /// Returns the true file that was moved to windows temporary directory 
        /// </summary>
        /// <param name="currentFilePath"></param>
        /// <param name="windowsTempDirectory"></param>
        /// <returns></returns>
        private string PreloadWindowsAudioFileIfNeeded(string currentFilePath, string currentFileRelativeLocalAddress, string windowsTempDirectory)
        {
            // Copies the file once to windowsTempDirectory plus the relative address and returns
            // that path. An existing copy is used as it is. A directory or copy failure is only
            // logged, and the temp path is still returned.
            string temporaryFilePath = Path.Combine(windowsTempDirectory, currentFileRelativeLocalAddress);
            Debug.Log("temporaryFilePath: " + temporaryFilePath);
            temporaryFilePath = temporaryFilePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            Debug.Log("temporaryFilePath: " + temporaryFilePath);
            if (!File.Exists(temporaryFilePath))
            {
                string temporaryFileFolder = Path.GetDirectoryName(temporaryFilePath);
                Debug.Log("temporaryFileFolder=" + temporaryFileFolder);

                try
                {
                    Directory.CreateDirectory(temporaryFileFolder);
                } catch (Exception e)
                {
                    Debug.Log("Windows temporary directory exception: Can not create temporaryFileFolder=" + temporaryFileFolder + ", exception=" + e);
                }

                Debug.Log("currentFilePath File.Exists=" + File.Exists(currentFilePath));
                Debug.Log("temporaryFileFolder Directory.Exists=" + Directory.Exists(temporaryFileFolder));
                Debug.Log("Copying temporary file from " + currentFilePath + " to " + temporaryFilePath);

                try
                {
                    File.Copy(currentFilePath, temporaryFilePath);
                } catch (Exception e)
                {
                    Debug.Log("Windows temporary directory exception: Can not copy file to temporaryFilePath=" + temporaryFilePath + ", exception=" + e);
                }
            }

            return temporaryFilePath;
        }

        #endregion Audio

        //Manages the fullscreen pause button / simulates spacebar

        public void OnFullScreenPauseClick()
        {
            // The first click after regaining focus is ignored. While playing, a locked play
            // toggle means recording, so the record button is submitted; otherwise the play toggle
            // is switched off.
            if (ignoreNextFullScreenPauseClick)
            {
                ignoreNextFullScreenPauseClick = false;
                return;
            }

            if (IsPlaying)
            {
                if(!PlayToggleCanvasGroup.interactable)
                {
                    ExecuteEvents.Execute(RecordButton.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                }
                else
                {
                    PlayToggle.isOn = false;
                }
            }
        }

        // ---------------------------------------------------------
        //  Audio
        // ---------------------------------------------------------

        void OnApplicationFocus(bool focus)
        {
            // Focus changes in the editor are ignored. On regaining focus, native state is
            // refreshed only when idle and not loading, because a running preload refreshes it at
            // its end.
            if (MyPlatform.EDITOR)
            {
                return;
            }

            if (focus)
            {
                appInFocus = true;

                ignoreNextFullScreenPauseClick = true;

                if (!PreloadLocalAudioCoroutineIsOn)
                {
                    if (!IsPlaying)
                    {
                        UpdateNativeAudioState();
                    }
                }
                else
                {
                    Debug.Log("Caught edge case: Cannot update native audio state while we are loading the audio.\nAt the end of PreloadLocalAudioCoroutine, UpdateNativeAudioState() will be called.");
                }
            }
            else
            {
                appInFocus = false;
            }

            
        }

        /// <summary>
        /// Logs the stored audio configuration, resets native audio I/O, and closes the fullscreen
        /// preloader unless a printing pack purchase is in progress.
        /// </summary>
        IEnumerator ResetAudioAfterFocusCoroutine()
        {
            Debug.Log("AUDIO_CONFIGURATION - Resetting audio configuration to:\n" +
        $"{audioConfiguration.dspBufferSize},{audioConfiguration.numRealVoices},{audioConfiguration.numVirtualVoices},{audioConfiguration.sampleRate},{audioConfiguration.speakerMode}");
            NativeWrapper.AudioResetIO();

            if (!PersistentSingletonPrefab<IAPManager>.Instance.PrintingPackPurchaseInProgress)
            {
                BasicObjects.Instance.PopupInitializer.ClosePopup(FullScreenPreloaderCanvas);
            }
            
            yield return null;
        }

        /// <summary>
        /// Subscribed in Start. Only a device change resets native I/O; other resets are just
        /// logged.
        /// </summary>
        void OnAudioConfigurationChanged(bool deviceWasChanged)
        {
            Debug.Log(deviceWasChanged
                ? $"AUDIO_CONFIGURATION - Device was changed"
                : $"AUDIO_CONFIGURATION - Reset was called");

            if (deviceWasChanged)
            {
                NativeWrapper.AudioResetIO();
            }
        }

        #region Update

        /// <summary>
        /// Is called by an OS command (space or main toggle Play button in the parent class).
        /// </summary>
        public void OnSpacePressed() {
            //on spacebar
            if (!PlayToggleCanvasGroup.interactable) {
                // A locked play toggle means recording, so space submits the record button instead
                // of toggling play.
                ExecuteEvents.Execute(RecordButton.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            } else {
                PlayToggle.isOn = !PlayToggle.isOn;
            }
        }

        /// <summary>
        /// Acts on key release only, with every popup closed and outside draw, highlight, text and
        /// comment modes. In the main menu, space toggles play and Ctrl or Cmd+P prints. While idle
        /// on PC or Mac, arrows, Home and Ctrl or Cmd+Up move the cursor by measure or row, clamped
        /// to the loop, then scroll and refresh audio.
        /// </summary>
        private void TrackKeyboard() {
            if (!Input.GetKeyUp(KeyCode.Space) && !Input.GetKeyUp(KeyCode.RightArrow) && !Input.GetKeyUp(KeyCode.LeftArrow) && !Input.GetKeyUp(KeyCode.DownArrow) && !Input.GetKeyUp(KeyCode.UpArrow) && !Input.GetKeyUp(KeyCode.Home) && !Input.GetKeyUp(KeyCode.End) && !Input.GetKeyUp(KeyCode.P)) {
                return;
            }
                
            if (BasicObjects.Instance.PopupInitializer.AllPopUpsClosed()
                && StudioMenu.CurrentState != STUDIO_MENUS.Draw
                && StudioMenu.CurrentState != STUDIO_MENUS.Highlight
                && StudioMenu.CurrentState != STUDIO_MENUS.Text
                && StudioMenu.CurrentState != STUDIO_MENUS.CommentBox) {

                if (StudioMenu.CurrentState == STUDIO_MENUS.Main) {
                    if (Input.GetKeyUp(KeyCode.Space)) {
                        OnSpacePressed();
                    }

                    if (Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightCommand) || Input.GetKey(KeyCode.LeftCommand)) {
                        if (Input.GetKeyUp(KeyCode.P)) {
                            PrintingManagerBehaviour printingBehaviour = UnityEngine.Object.FindObjectOfType<PrintingManagerBehaviour>();
                            printingBehaviour.OnPrintButtonClick();
                            return;
                        }
                    }
                }

                //score cursor move
                if (!IsPlaying) {
                    if (MyPlatform.PC || MyPlatform.MAC) {
                        if (StudioInitializerBehaviour.PPagingOn) {
                            // Paging: navigation waits until the page animation has stopped and
                            // page switching is allowed.
                            if (PScroller.AutoMovement != 0 || !PScroller.PPins.CanSwitchPages) {

                                //TEMPORAL HOTFIX FOR CRASH
                                Debug.Log("Waiting for animation");

                                return;
                            }
                        }

                        int toMeasureId = CurrentMeasureId;
                        bool jumpToStartModifier = Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand) || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
                        if (Input.GetKeyUp(KeyCode.Home) || (jumpToStartModifier && Input.GetKeyUp(KeyCode.UpArrow))) {
                            toMeasureId = 0;
                        } else if (Input.GetKeyUp(KeyCode.RightArrow)) {
                            if (CurrentMeasureId + 1 < CurrentPartitionData.Measures.Count) {
                                toMeasureId = CurrentMeasureId + 1;
                            }
                        } else if (Input.GetKeyUp(KeyCode.LeftArrow)) {
                            if (CurrentMeasureId - 1 >= 0) {
                                toMeasureId = CurrentMeasureId - 1;
                            }
                        } else if (Input.GetKeyUp(KeyCode.DownArrow)) {
                            // Down: the first following measure with a smaller PosY. If there is
                            // none, the cursor stays.
                            float pos = CurrentPartitionData.Measures[CurrentMeasureId].PosY;
                            for (int i = 0; CurrentMeasureId + i < CurrentPartitionData.Measures.Count; i++) {
                                if (CurrentPartitionData.Measures[CurrentMeasureId + i].PosY < pos) {
                                    toMeasureId = CurrentMeasureId + i;
                                    break;
                                }
                            }
                        } else if (Input.GetKeyUp(KeyCode.UpArrow)) {
                            // Up: walks backward, noting the first larger PosY met. When a still
                            // larger PosY appears, the measure after it becomes the target.
                            // Reaching measure 0 selects 0.
                            float pos = CurrentPartitionData.Measures[CurrentMeasureId].PosY;
                            float lastMeasurePosMaxY = -1;


                            for (int i = 0; CurrentMeasureId - i >= 0; i++) {
                                if (CurrentMeasureId - i == 0) {
                                    toMeasureId = 0;
                                    break;
                                }

                                float measPos = CurrentPartitionData.Measures[CurrentMeasureId - i].PosY;
                                if (measPos > pos) {
                                    if (lastMeasurePosMaxY < 0) {
                                        lastMeasurePosMaxY = measPos;
                                    }

                                    if (measPos > lastMeasurePosMaxY) {
                                        toMeasureId = CurrentMeasureId - i + 1;
                                        break;
                                    }
                                }
                            }
                        }

                        // The move is clamped to the loop. PreloadLocalAudio then recomputes tempo
                        // and timings and refreshes audio for the new measure.
                        if (toMeasureId != CurrentMeasureId) {
                            if (LoopIsOn) {
                                if (toMeasureId < loopStartMeasureId) {
                                    toMeasureId = loopStartMeasureId;
                                } else if (toMeasureId > loopEndMeasureId) {
                                    toMeasureId = loopEndMeasureId;
                                }
                            }
                            CurrentMeasureId = toMeasureId;
                            SetCursorToMeasure(CurrentMeasureId);

                            if (StudioInitializerBehaviour.PPagingOn) {
                                PScroller.ScrollScrollToCursor();
                            } else {
                                ScrollScoresScrollerToCursor();
                            }

                            PreloadLocalAudio();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each frame shows the preloader while the initializer, printing or annotation sync needs
        /// it; otherwise it hides it and reads keys on desktop. It then polls native audio: trigger
        /// 1 starts the paused cursor sequence, the count-in end is forwarded, and the metronome
        /// loop end is polled.
        /// </summary>
        private void Update() {
            if (!StudioInitializerBehaviour.NeedPreloader && !PrintContainerBehaviour.NeedPreloader && !PersistentSingletonPrefab<AnnotationSynchronizerBehaviour>.Instance.NeedPreloader) {
                if (PreloaderCanvas.gameObject.activeSelf) {
                    BasicObjects.Instance.PopupInitializer.ClosePopup(PreloaderCanvas);
                }

                if (MyPlatform.PC || MyPlatform.MAC || MyPlatform.EDITOR) {
                    TrackKeyboard();
                }
            } else {
                if (!PreloaderCanvas.gameObject.activeSelf) {
                    BasicObjects.Instance.PopupInitializer.OpenPopup(PreloaderCanvas);
                }
            }

            if (NativeWrapper.NativeAudioPollTriggerEvent() == 1)   //cursor from countin start
            {
                Debug.Log("EVENT TRIGGER: Received cursor start. IsPlaying=" + IsPlaying);

                // When the cursor is at the measure start (within 0.02), a new sequence synced to
                // audio replaces the paused one. The exception is the first measure with a pickup
                // in metronome LOOP, which keeps the prepared sequence. The current sequence is
                // then played.
                if (IsPlaying && CursorSequence != null) {
                    float startX = CurrentPartitionData.Measures[CurrentMeasureId].PosStartX;
                    float curX = Cursor.localPosition.x;
                    float diffX = startX - curX;
                    bool firstMeasure = CurrentMeasureId == 0;
                    bool preMeasureExists = CurrentScore.PreMeasureTimeInBeats != 0;
                    bool metronomeLoopActive = Metronome.GetMetronomeState() == METRONOME_STATE.LOOP;
                    bool specialCaseFirstMeasureCountIn = firstMeasure && preMeasureExists && metronomeLoopActive;
                    if (Mathf.Abs(diffX) < 0.02f && !specialCaseFirstMeasureCountIn) {
                        GenerateNextCursorSequence(true, true);
                    }

                    CursorSequence.Play();
                }
            }

            if (NativeWrapper.NativeAudioPollCountInEnd())
            {
                OnCountInEnd();
            }

            NativeWrapper.NativeAudioPollMetronomeLoopEnd();
        }

        #endregion Update

        #region Private methods

        /// <summary>
        /// Clears file attributes before deleting each file, recurses into subfolders, then deletes
        /// the folder. Directory.GetFiles throws if target_dir does not exist.
        /// </summary>
        public static void DeleteDirectoryRecursively(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectoryRecursively(dir);
            }

            Directory.Delete(target_dir, true);
        }

        #endregion Private methods

        #region Private fields

       
        //Control fields
        public float CurrentTempoInPercent = 1;                                 //Current ui and playback tempo in percent
        public float EffectiveTempoInPercent = 1;                               //Current playback tempo for audio preprocessed or not - different only in metronome mode
        /// <summary>
        /// -1 means no selection. Loop wraps and every new pointer press clear both fields before
        /// any new value is stored.
        /// </summary>
        public int SelectedMeasureId = -1;                                      //User selected loop starting point measure id - can overwrite the LoopBracketOpen measureId
        public int SelectedVisualNoteIndex = -1;                                //User selected loop starting point visual note inside its measure - can overwrite the LoopBracketOpen measureId
        public bool AudioAccompanimentSelected = true;                          //Is True if a real accompaniment track is selected, or False if no accompaniment is selected (metronome only)
        private bool CursorOn = true;                                           //Should we display the cursor or use it only to mark other indications

        private List<int> CalledSequenceEventActionIDs = new List<int>();       //List of completed actions to call the cursor measure change

        //Loop
        public int loopStartMeasureId = 2;
        /// <summary>
        /// Inclusive measure ids for the loop range, reset to the current measure whenever the loop
        /// is turned on or a click lands outside it.
        /// </summary>
        public int loopEndMeasureId = 2;

        #endregion Private fields

        #region Private fields for time stretching

        /// <summary>
        /// Path of the last file handed to the native loader (track 0 for multitrack).
        /// PreloadLocalAudioCoroutine compares against it to skip reloads, and it is cleared
        /// whenever audio is unloaded.
        /// </summary>
        private string loadedOriginalFirstAudioFilePath = "";

        #endregion Private fields for time stretching

        #region Private fields for app focus RESET audio if configuration CHANGED (i.e. on device with android 10 or above
        /// <summary>
        /// Set by OnApplicationFocus on each focus change.
        /// </summary>
        private bool appInFocus = true;

        #endregion Private fields for app focus RESET audio if configuration CHANGED (i.e. on device with android 10 or above
    }
