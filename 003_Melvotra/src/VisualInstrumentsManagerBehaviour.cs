/*
 * Builds the one on-screen instrument for the current score and keeps the score view's layout in
 * step with it. Awake reads per-instrument flags from the shared StudioDataHolderBehaviour, where
 * a value above -1 means supported. It instantiates the first supported prefab under the menu
 * canvas, rearranges the top panel, and sizes the score camera. A coroutine then drops the prefab
 * references a few frames later. After that, every public method finds the live instrument by
 * null-checking the instance fields in a fixed order and forwards note display, reset, stop and
 * height queries to it, while a PlayerPrefs flag decides whether it is shown.
 */
using System.Collections;
using System.Globalization;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class VisualInstrumentsManagerBehaviour : MonoBehaviour {
    /// <summary>
    /// Used to switch off looping, reposition the bottom panel after each layout change, and start
    /// the non-paged rescale coroutine.
    /// </summary>
    public StudioPlayerBehaviour StudioPlayer;

    //Visual Instrument Prefabs
    [Space]
    public VisualPianoBehaviour VisualPianoPrefab;
    public VisualGuitarBehaviour VisualGuitarPrefab;
    /// <summary>
    /// Ukulele and bass reuse the guitar behaviour type and are configured through
    /// SetupVisualGuitar, so only their prefab and settings canvas differ from the guitar path.
    /// </summary>
    public VisualGuitarBehaviour VisualUkulelePrefab;
    public VisualGuitarBehaviour VisualBassPrefab;
    /// <summary>
    /// The one bowed-string prefab; Awake instantiates it for violin, viola and cello alike and
    /// passes a ViolinType to tell them apart.
    /// </summary>
    public VisualViolinBehaviour VisualViolinPrefab;
    public VisualDrumsBehaviour VisualDrumsPrefab;
    /// <summary>
    /// All six wind prefabs share WindVisualInstrumentBehaviour and are set up through
    /// SetupDefaultVisualInstrumentVisual.
    /// </summary>
    public WindVisualInstrumentBehaviour VisualTrumpetPrefab;
    public WindVisualInstrumentBehaviour VisualFlutePrefab;
    public WindVisualInstrumentBehaviour VisualSaxophonePrefab;
    public WindVisualInstrumentBehaviour VisualClarinetPrefab;
    public WindVisualInstrumentBehaviour VisualRecorderPrefab;
    public WindVisualInstrumentBehaviour VisualOboePrefab;

    //Visual Instruments    
    [Space]
    public VisualPianoBehaviour VisualPiano;
    /// <summary>
    /// Awake fills at most one of these instance fields. Every dispatch method below relies on
    /// that, taking the first non-null field in its own order as the active instrument.
    /// </summary>
    public VisualGuitarBehaviour VisualGuitar;
    public VisualGuitarBehaviour VisualUkulele;
    public VisualGuitarBehaviour VisualBass;
    public VisualViolinBehaviour VisualViolin;
    /// <summary>
    /// Viola and cello have no prefab of their own; they are violin-prefab clones set up with a
    /// different ViolinType.
    /// </summary>
    public VisualViolinBehaviour VisualViola;
    public VisualViolinBehaviour VisualCello;
    public VisualDrumsBehaviour VisualDrums;
    public WindVisualInstrumentBehaviour VisualTrumpet;
    public WindVisualInstrumentBehaviour VisualFlute;
    public WindVisualInstrumentBehaviour VisualSaxophone;
    public WindVisualInstrumentBehaviour VisualClarinet;
    public WindVisualInstrumentBehaviour VisualRecorder;
    public WindVisualInstrumentBehaviour VisualOboe;

    //Other    
    [Space]
    public RectTransform MenuCanvas;
    /// <summary>
    /// These top-panel rects are resized and moved by ModifyTopPanel only when an instrument is
    /// supported, to make room for the instrument button.
    /// </summary>
    public RectTransform RecordButton;
    public RectTransform RecordButtonText;
    public RectTransform RecordButtonTouchZone;
    public RectTransform VisualInstrumentButton;
    public RawImage VisualInstrumentButtonIcon;
    public RectTransform LoopToggle;
    public RectTransform TuningForkToggle;
    public RectTransform PlayToggle;
    /// <summary>
    /// Indexed directly by GetVisualInstrumentTexture with indices 0 to 11, so the array needs at
    /// least twelve entries or the lookup throws for the higher indices.
    /// </summary>
    public Texture2D[] VisualInstrumentIcons;
    /// <summary>
    /// Its viewport rect is narrowed from the bottom by ResetCameraSafeArea so the scores stay
    /// above the instrument.
    /// </summary>
    public Camera ScoresCamera;
    /// <summary>
    /// Its referenceResolution.x converts instrument heights from canvas units into a fraction of
    /// the screen in ResetCameraSafeArea.
    /// </summary>
    public CanvasScaler MenuCanvasScaler;
    public Canvas VisualGuitarSettingsCanvas;
    public Canvas VisualBassSettingsCanvas;
    public Canvas VisualUkuleleSettingsCanvas;
    public Canvas VisualViolinSettingsCanvas;
    public Canvas VisualPianoSettingsCanvas;
    public Canvas VisualDrumsSettingsCanvas;
    public Canvas VisualWindInstrumentSettingsCanvas;
    /// <summary>
    /// Passed to each instrument's setup and used by ShowHideVisualInstrument in paged mode to
    /// reselect the first measure and relayout.
    /// </summary>
    public PScrollerBehaviour PScroller;
    public RectTransform VisualInstrumentHighlighter;

    /// <summary>
    /// Static, so these values are shared by every instance and readable without a reference to
    /// this manager.
    /// </summary>
    public static float BlinkTime = 0.25f;
    public static float NoteHighlighterWidth = 35.0f;
    public static float NoteHighlighterOffset = -8.0f;

    /// <summary>
    /// Set in Awake to the id of the instrument it builds and sent with the analytics event, both
    /// raw and as an English instrument name. It stays 0 when no instrument is supported.
    /// </summary>
    public int CurrentVisualInstrumentId;

    /// <summary>
    /// Runs once when the studio scene loads. Without a current score, it leaves for the shop
    /// scene. Otherwise it builds at most one instrument and sizes the camera for it.
    /// </summary>
    private void Awake() {
        // Returning to the shop here keeps the rest of Awake from reading score-dependent data
        // that would not be there.
        if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore == null) {
            Debug.Log("StudioPlayerBehaviour: No CurrentScore selected");
            // Phone mode chooses the phone shop scene; every other device gets the redesigned
            // shop. The enum value is turned into a culture-invariant string for LoadScene.
            SceneManager.LoadScene((SETTINGS.PhoneMode ? SCENE_NAMES.ShopPhone : SCENE_NAMES.ShopRedesign).ToString(CultureInfo.InvariantCulture));
        } else {
            // Started before the early return, so the prefab references are released whether or
            // not an instrument ends up being built.
            StartCoroutine(UnloadUnusedVICoroutine());
            // When every flag is -1, the top panel is left unchanged and ResetCameraSafeArea is
            // skipped, so the camera keeps its scene-set rect.
            if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualGuitarSupported == -1 &&
                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualUkuleleSupported == -1 &&
                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualBassSupported == -1 &&
                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualViolinSupported == -1 &&
                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualViolaSupported == -1 &&
                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualCelloSupported == -1 &&
                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualPianoSupported == -1 &&
                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualDrumsSupported == -1 &&
                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualTrumpetSupported == -1 &&
                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualFluteSupported == -1 &&
                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualSaxophoneSupported == -1 &&
                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualClarinetSupported == -1 &&
                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualRecorderSupported == -1 &&
                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualOboeSupported == -1) {
                return;
            }
            // Runs before any instrument exists. It only needs the data-holder flags, through
            // GetVisualInstrumentTexture, to pick the button icon.
            ModifyTopPanel();
            //we are going to Instantiate the supported visual instrument (we cannot have more than one supported)
            if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualGuitarSupported > -1) {
                //Visual Guitar ID
                CurrentVisualInstrumentId = 185;
                // Each branch repeats one pattern. It clones the prefab, parents it to the menu
                // canvas, then resets local scale and anchored position. SetParent keeps world
                // position by default, so without the two resets the clone would keep offsets and
                // scale carried over from the canvas change.
                VisualGuitar = Instantiate(VisualGuitarPrefab);
                RectTransform vgRect = VisualGuitar.GetComponent<RectTransform>();
                vgRect.SetParent(MenuCanvas);
                vgRect.localScale = Vector3.one;
                vgRect.anchoredPosition = Vector2.zero;
                // The supported value and capo fret come from the data holder, along with the
                // shared instrument state, so the guitar opens as the score requires.
                VisualGuitar.SetupVisualGuitar(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualGuitarSupported, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualGuitarCapoFret, MenuCanvasScaler, VisualGuitarSettingsCanvas, PScroller, VisualInstrumentHighlighter, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualInstrumentStates);
            } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualUkuleleSupported > -1) {
                //Visual Ukulele Id
                CurrentVisualInstrumentId = 300;
                VisualUkulele = Instantiate(VisualUkulelePrefab);
                RectTransform vUkuleleRect = VisualUkulele.GetComponent<RectTransform>();
                vUkuleleRect.SetParent(MenuCanvas);
                vUkuleleRect.localScale = Vector3.one;
                vUkuleleRect.anchoredPosition = Vector2.zero;
                // The ukulele is set up with the guitar's capo-fret value and its own settings
                // canvas.
                VisualUkulele.SetupVisualGuitar(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualUkuleleSupported, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualGuitarCapoFret, MenuCanvasScaler, VisualUkuleleSettingsCanvas, PScroller, VisualInstrumentHighlighter, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualInstrumentStates);
            } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualBassSupported > -1) {
                //Visual Bass Id
                CurrentVisualInstrumentId = 297;
                VisualBass = Instantiate(VisualBassPrefab);
                RectTransform vbRect = VisualBass.GetComponent<RectTransform>();
                vbRect.SetParent(MenuCanvas);
                vbRect.localScale = Vector3.one;
                vbRect.anchoredPosition = Vector2.zero;
                // Bass passes a capo fret of 0 and null for the instrument state, unlike guitar
                // and ukulele.
                VisualBass.SetupVisualGuitar(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualBassSupported, 0, MenuCanvasScaler, VisualBassSettingsCanvas, PScroller, VisualInstrumentHighlighter, null);
            } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualViolinSupported > -1) {
                //Visual Violin Id
                CurrentVisualInstrumentId = 43;
                VisualViolin = Instantiate(VisualViolinPrefab);
                RectTransform wvRect = VisualViolin.GetComponent<RectTransform>();
                wvRect.SetParent(MenuCanvas);
                wvRect.localScale = Vector3.one;
                wvRect.anchoredPosition = Vector2.zero;
                // The ViolinType argument is what distinguishes violin, viola and cello, since all
                // three share the same prefab and settings canvas.
                VisualViolin.SetupVisualViolin(ViolinType.Violin, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualViolinSupported, MenuCanvasScaler, VisualViolinSettingsCanvas, PScroller, VisualInstrumentHighlighter);
            } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualViolaSupported > -1) {
                //Visual Viola Id
                CurrentVisualInstrumentId = 233;
                // Cloned from the violin prefab on purpose: there is no viola prefab field.
                VisualViola = Instantiate(VisualViolinPrefab);
                RectTransform whRect = VisualViola.GetComponent<RectTransform>();
                whRect.SetParent(MenuCanvas);
                whRect.localScale = Vector3.one;
                whRect.anchoredPosition = Vector2.zero;
                VisualViola.SetupVisualViolin(ViolinType.Viola, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualViolaSupported, MenuCanvasScaler, VisualViolinSettingsCanvas, PScroller, VisualInstrumentHighlighter);
            } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualCelloSupported > -1) {
                //Visual Cello Id
                CurrentVisualInstrumentId = 100;
                VisualCello = Instantiate(VisualViolinPrefab);
                RectTransform wcRect = VisualCello.GetComponent<RectTransform>();
                wcRect.SetParent(MenuCanvas);
                wcRect.localScale = Vector3.one;
                wcRect.anchoredPosition = Vector2.zero;
                VisualCello.SetupVisualViolin(ViolinType.Cello, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualCelloSupported, MenuCanvasScaler, VisualViolinSettingsCanvas, PScroller, VisualInstrumentHighlighter);
            } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualPianoSupported > -1) {
                //Visual Piano Id
                CurrentVisualInstrumentId = 42;
                VisualPiano = Instantiate(VisualPianoPrefab);
                RectTransform vpRect = VisualPiano.GetComponent<RectTransform>();
                vpRect.SetParent(MenuCanvas);
                vpRect.localScale = Vector3.one;
                vpRect.anchoredPosition = Vector2.zero;
                VisualPiano.SetupVisualPiano(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualPianoSupported, MenuCanvasScaler, VisualPianoSettingsCanvas, PScroller, VisualInstrumentHighlighter);
            } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualDrumsSupported > -1) {
                //Visual Drums Id
                CurrentVisualInstrumentId = 287;
                VisualDrums = Instantiate(VisualDrumsPrefab);
                RectTransform wdRect = VisualDrums.GetComponent<RectTransform>();
                wdRect.SetParent(MenuCanvas);
                wdRect.localScale = Vector3.one;
                wdRect.anchoredPosition = Vector2.zero;
                VisualDrums.SetupVisualDrums(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualDrumsSupported, MenuCanvasScaler, VisualDrumsSettingsCanvas, PScroller, VisualInstrumentHighlighter, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualInstrumentStates);
            } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualTrumpetSupported > -1) {
                //Visual Trumpet Id
                CurrentVisualInstrumentId = 198;
                VisualTrumpet = Instantiate(VisualTrumpetPrefab);
                RectTransform wtRect = VisualTrumpet.GetComponent<RectTransform>();
                wtRect.SetParent(MenuCanvas);
                wtRect.localScale = Vector3.one;
                wtRect.anchoredPosition = Vector2.zero;
                // Wind setups receive no supported value, only the shared canvas objects and
                // instrument state. The supported flag only decides which branch runs.
                VisualTrumpet.SetupDefaultVisualInstrumentVisual(MenuCanvasScaler, VisualWindInstrumentSettingsCanvas, PScroller, VisualInstrumentHighlighter, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualInstrumentStates);
            } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualFluteSupported > -1) {
                //Visual Flute Id
                CurrentVisualInstrumentId = 44;
                VisualFlute = Instantiate(VisualFlutePrefab);
                RectTransform wfRect = VisualFlute.GetComponent<RectTransform>();
                wfRect.SetParent(MenuCanvas);
                wfRect.localScale = Vector3.one;
                wfRect.anchoredPosition = Vector2.zero;
                VisualFlute.SetupDefaultVisualInstrumentVisual(MenuCanvasScaler, VisualWindInstrumentSettingsCanvas, PScroller, VisualInstrumentHighlighter, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualInstrumentStates);
            } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualSaxophoneSupported > -1) {
                //Visual Saxophone Id
                CurrentVisualInstrumentId = 97;
                VisualSaxophone = Instantiate(VisualSaxophonePrefab);
                RectTransform wsRect = VisualSaxophone.GetComponent<RectTransform>();
                wsRect.SetParent(MenuCanvas);
                wsRect.localScale = Vector3.one;
                wsRect.anchoredPosition = Vector2.zero;
                VisualSaxophone.SetupDefaultVisualInstrumentVisual(MenuCanvasScaler, VisualWindInstrumentSettingsCanvas, PScroller, VisualInstrumentHighlighter, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualInstrumentStates);
            } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualClarinetSupported > -1) {
                //Visual Clarinet ID
                CurrentVisualInstrumentId = 46;
                VisualClarinet = Instantiate(VisualClarinetPrefab);
                RectTransform wcRect = VisualClarinet.GetComponent<RectTransform>();
                wcRect.SetParent(MenuCanvas);
                wcRect.localScale = Vector3.one;
                wcRect.anchoredPosition = Vector2.zero;
                VisualClarinet.SetupDefaultVisualInstrumentVisual(MenuCanvasScaler, VisualWindInstrumentSettingsCanvas, PScroller, VisualInstrumentHighlighter, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualInstrumentStates);
            } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualRecorderSupported > -1) {
                //Visual Recorder ID
                CurrentVisualInstrumentId = 295;
                VisualRecorder = Instantiate(VisualRecorderPrefab);
                RectTransform wrRect = VisualRecorder.GetComponent<RectTransform>();
                wrRect.SetParent(MenuCanvas);
                wrRect.localScale = Vector3.one;
                wrRect.anchoredPosition = Vector2.zero;
                // Picks which recorder variant to show from the score's sub-instrument ids. Two
                // ids give 2. A single id of 12 gives 1, and any other single id gives 0. An empty
                // list, or three or more ids, keeps 0.
                int subInstrumentIndex = 0;
                // support for different sub instruments
                if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.SubInstrumentIds.Count == 2) {
                    subInstrumentIndex = 2;
                }
                if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.SubInstrumentIds.Count == 1) {
                    subInstrumentIndex = PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.SubInstrumentIds[0] == 12 ? 1 : 0;
                }
                VisualRecorder.SetupDefaultVisualInstrumentVisual(MenuCanvasScaler, VisualWindInstrumentSettingsCanvas, PScroller, VisualInstrumentHighlighter, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualInstrumentStates, subInstrumentIndex);
            } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualOboeSupported > -1) {
                //Visual Oboe Id
                CurrentVisualInstrumentId = 45;
                VisualOboe = Instantiate(VisualOboePrefab);
                RectTransform woRect = VisualOboe.GetComponent<RectTransform>();
                woRect.SetParent(MenuCanvas);
                woRect.localScale = Vector3.one;
                woRect.anchoredPosition = Vector2.zero;
                VisualOboe.SetupDefaultVisualInstrumentVisual(MenuCanvasScaler, VisualWindInstrumentSettingsCanvas, PScroller, VisualInstrumentHighlighter, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualInstrumentStates);
            }
            // Runs after instantiation so the camera rect and bottom panel can use the new
            // instrument's measured height.
            ResetCameraSafeArea();
        }
    }

    /// <summary>
    /// Releases prefab references a few frames after the scene starts so Unity can reclaim assets
    /// no longer referenced by anything.
    /// </summary>
    public IEnumerator UnloadUnusedVICoroutine() {
        // StartCoroutine runs this up to its first yield immediately. Waiting frames means the
        // clearing happens only after Awake has finished its Instantiate call.
        for (int i = 0; i < 6; i++) {
            // wait for 6 frames
            yield return null;
        }
        //Unload all the unused prefabs
        VisualGuitarPrefab = null;
        VisualBassPrefab = null;
        VisualViolinPrefab = null;
        VisualPianoPrefab = null;
        VisualDrumsPrefab = null;
        VisualTrumpetPrefab = null;
        VisualFlutePrefab = null;
        VisualSaxophonePrefab = null;
        VisualClarinetPrefab = null;
        VisualRecorderPrefab = null;
        VisualOboePrefab = null;

        // Frees only assets that have no remaining references; the instantiated instrument keeps
        // whatever it uses alive.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// The title is the same for every instrument; only the description varies.
    /// </summary>
    public string GetVisualInstrumentSettingsTitle() {
        return VOCABULARY.VITitle.Get();
    }

    /// <summary>
    /// Checks piano first, unlike Awake, which checks guitar first. The two agree only while at
    /// most one flag is above -1.
    /// </summary>
    public string GetVisualInstrumentSettingsDescription() {
        if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualPianoSupported > -1) {
            return VOCABULARY.VIPianoDescription.Get();
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualGuitarSupported > -1) {
            return VOCABULARY.VIGuitarDescription.Get(); ;
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualUkuleleSupported > -1) {
            return VOCABULARY.VIUkuleleDescription.Get(); ;
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualBassSupported > -1) {
            return VOCABULARY.VIBassDescription.Get(); ;
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualViolinSupported > -1) {
            return VOCABULARY.VIViolinDescription.Get(); ;
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualViolaSupported > -1) {
            return VOCABULARY.VIViolaDescription.Get(); ;
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualCelloSupported > -1) {
            return VOCABULARY.VICelloDescription.Get(); ;
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualDrumsSupported > -1) {
            return VOCABULARY.VIDrumsDescription.Get(); ;
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualTrumpetSupported > -1) {
            return VOCABULARY.VITrumpetDescription.Get(); ;
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualFluteSupported > -1) {
            return VOCABULARY.VIFluteDescription.Get(); ;
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualSaxophoneSupported > -1) {
            return VOCABULARY.VISaxophoneDescription.Get(); ;
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualClarinetSupported > -1) {
            return VOCABULARY.VIClarinetDescription.Get(); ;
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualRecorderSupported > -1) {
            return VOCABULARY.VIRecorderDescription.Get(); ;
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualOboeSupported > -1) {
            return VOCABULARY.VIOboeDescription.Get(); ;
        }
        // Returned when no instrument is supported.
        return "";
    }

    /// <summary>
    /// Maps the supported instrument to its button icon. Icon indices do not follow the check
    /// order; for example, ukulele uses index 10 and bass index 9.
    /// </summary>
    public Texture2D GetVisualInstrumentTexture() {
        if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualPianoSupported > -1) {
            return VisualInstrumentIcons[0];
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualGuitarSupported > -1) {
            return VisualInstrumentIcons[1];
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualUkuleleSupported > -1) {
            return VisualInstrumentIcons[10];
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualBassSupported > -1) {
            return VisualInstrumentIcons[9];
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualDrumsSupported > -1) {
            return VisualInstrumentIcons[2];
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualTrumpetSupported > -1) {
            return VisualInstrumentIcons[3];
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualFluteSupported > -1) {
            return VisualInstrumentIcons[4];
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualSaxophoneSupported > -1) {
            return VisualInstrumentIcons[5];
        } else if ((PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualViolinSupported > -1) ||
                   (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualViolaSupported > -1) ||
                   (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualCelloSupported > -1)) {
            // Violin, viola and cello share a single icon at index 6.
            return VisualInstrumentIcons[6];
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualClarinetSupported > -1) {
            return VisualInstrumentIcons[7];
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualRecorderSupported > -1) {
            return VisualInstrumentIcons[8];
        } else if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.VisualOboeSupported > -1) {
            return VisualInstrumentIcons[11];
        }
        // With no supported instrument the button icon is left without a texture. Awake only calls
        // this path after confirming support.
        return null;
    }

    /// <summary>
    /// Shows the instrument button and squeezes the record button to make room for it. Most moves
    /// are relative (-= or +=), so a second call would halve and shift those controls again.
    /// </summary>
    void ModifyTopPanel() {
        //VisualInstrumentButton
        VisualInstrumentButton.gameObject.SetActive(true);
        // Reads the data-holder flags rather than the instance fields, so it works even though no
        // instrument has been instantiated yet.
        VisualInstrumentButtonIcon.texture = GetVisualInstrumentTexture();

        // Halves both sides of the record button; for example, a size of 120 by 80 becomes 60 by
        // 40.
        RecordButton.sizeDelta = RecordButton.sizeDelta / 2;
        if (SETTINGS.PhoneMode) {
            // Subtracting (51.3, -19) moves the record button 51.3 units left and 19 units up. The
            // play toggle then moves 23.3 units left to close the gap.
            RecordButton.anchoredPosition -= new Vector2(51.3f, -19.0f);
            PlayToggle.anchoredPosition -= new Vector2(23.3f, 0.0f);
            RecordButtonText.sizeDelta = new Vector2(75.7f, 35.7f);
            RecordButtonText.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
            RecordButtonText.GetComponent<Text>().color = new Color(0.41960785f, 0.41960785f, 0.41960785f, 1);
            RecordButtonText.anchoredPosition = new Vector2(72f, -3.1f);
            RecordButtonTouchZone.sizeDelta = new Vector2(148.66f, 98.45f);
            RecordButtonTouchZone.anchoredPosition = new Vector2(30.44f, 12.04f);
        } else {
            // In the non-phone layout the record button moves 17 right and 10 up instead. The
            // label and touch zone get fixed sizes and positions tuned for this layout.
            RecordButton.anchoredPosition = RecordButton.anchoredPosition + new Vector2(17.0f, 10.0f);
            RecordButtonText.sizeDelta = new Vector2(70.93f, 35.7f);
            RecordButtonText.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
            RecordButtonText.GetComponent<Text>().color = new Color(0.28235295f, 0.28235295f, 0.28235295f, 1);
            RecordButtonText.anchoredPosition = new Vector2(73.9f, 0f);
            RecordButtonTouchZone.sizeDelta = new Vector2(134.37f, 81.86f);
            RecordButtonTouchZone.anchoredPosition = new Vector2(29.89f, 5.28f);

            // Only the non-phone layout shifts the loop and tuning-fork toggles, by 26 units right
            // each.
            LoopToggle.anchoredPosition = LoopToggle.anchoredPosition + new Vector2(26.0f, 0.0f);
            TuningForkToggle.anchoredPosition = TuningForkToggle.anchoredPosition + new Vector2(26.0f, 0.0f);
        }
    }

    /// <summary>
    /// Returns the height last stored on the active instrument. ResetCameraSafeArea sets it to the
    /// measured height minus 1 when shown and to 0 when hidden. It also returns 0 when no
    /// instrument exists.
    /// </summary>
    public float GetVisualInstrumentHeight() {
        float height = 0;
        if (VisualPiano != null) {
            height = VisualPiano.InstrumentHeight;
        } else if (VisualGuitar != null) {
            height = VisualGuitar.InstrumentHeight;
        } else if (VisualUkulele != null) {
            height = VisualUkulele.InstrumentHeight;
        } else if (VisualBass != null) {
            height = VisualBass.InstrumentHeight;
        } else if (VisualViolin != null) {
            height = VisualViolin.InstrumentHeight;
        } else if (VisualViola != null) {
            height = VisualViola.InstrumentHeight;
        } else if (VisualCello != null) {
            height = VisualCello.InstrumentHeight;
        } else if (VisualDrums != null) {
            height = VisualDrums.InstrumentHeight;
        } else if (VisualTrumpet != null) {
            height = VisualTrumpet.InstrumentHeight;
        } else if (VisualFlute != null) {
            height = VisualFlute.InstrumentHeight;
        } else if (VisualSaxophone != null) {
            height = VisualSaxophone.InstrumentHeight;
        } else if (VisualClarinet != null) {
            height = VisualClarinet.InstrumentHeight;
        } else if (VisualRecorder != null) {
            height = VisualRecorder.InstrumentHeight;
        } else if (VisualOboe != null) {
            height = VisualOboe.InstrumentHeight;
        }
        return height;
    }

    /// <summary>
    /// Stops only the first non-null instrument in this order.
    /// </summary>
    public void StopVisualInstruments() {
        if (VisualPiano != null) {
            VisualPiano.Stop();
        } else if (VisualGuitar != null) {
            VisualGuitar.Stop();
        } else if (VisualUkulele != null) {
            VisualUkulele.Stop();
        } else if (VisualBass != null) {
            VisualBass.Stop();
        } else if (VisualViolin != null) {
            VisualViolin.Stop();
        } else if (VisualViola != null) {
            VisualViola.Stop();
        } else if (VisualCello != null) {
            VisualCello.Stop();
        } else if (VisualDrums != null) {
            VisualDrums.Stop();
        } else if (VisualTrumpet != null) {
            VisualTrumpet.Stop();
        } else if (VisualFlute != null) {
            VisualFlute.Stop();
        } else if (VisualSaxophone != null) {
            VisualSaxophone.Stop();
        } else if (VisualClarinet != null) {
            VisualClarinet.Stop();
        } else if (VisualRecorder != null) {
            VisualRecorder.Stop();
        } else if (VisualOboe != null) {
            VisualOboe.Stop();
        }
    }

    /// <summary>
    /// Applies the saved show/hide flag. When shown, it activates and rescales the instrument,
    /// records its height, and raises the score camera's bottom edge above it. When hidden, it
    /// stops and deactivates the instrument and gives the camera the full screen. The bottom panel
    /// is repositioned either way.
    /// </summary>
    public void ResetCameraSafeArea() {
        // A missing key reads as 0, so the instrument starts hidden until the user first toggles
        // it on.
        if (PlayerPrefs.GetInt("DisplayVisualInstrument", 0) == 1) {
            float visualInstrumentHeight = 0;
            // Guitar is checked with its own if, and the chain below starts again at ukulele.
            // Awake builds only one instrument, so at most one of these blocks writes the height.
            if (VisualGuitar != null) {
                VisualGuitar.gameObject.SetActive(true);
                VisualGuitar.UpdateScale();
                // UpdateScale runs first so the stored height reflects the current scale.
                // InstrumentHeight is kept in canvas units, the scaled rect height minus 1.
                VisualGuitar.InstrumentHeight = VisualGuitar.MyRect.sizeDelta.y * VisualGuitar.MyRect.localScale.y - 1.0f;
                // Converts canvas units into a fraction of screen height. Height 300 at scale 1 on
                // a 2048x1536 screen with reference width 1024 gives 300 × 2048 / 1024 / 1536 ≈
                // 0.39. This conversion treats the canvas as scaling by screen width.
                visualInstrumentHeight = VisualGuitar.MyRect.sizeDelta.y * VisualGuitar.MyRect.localScale.y * (float)Screen.width / MenuCanvasScaler.referenceResolution.x / (float)Screen.height;
            }
            // From here the instruments form one else-if chain.
            if (VisualUkulele != null) {
                VisualUkulele.gameObject.SetActive(true);
                VisualUkulele.UpdateScale();
                VisualUkulele.InstrumentHeight = VisualUkulele.MyRect.sizeDelta.y * VisualUkulele.MyRect.localScale.y - 1.0f;
                visualInstrumentHeight = VisualUkulele.MyRect.sizeDelta.y * VisualUkulele.MyRect.localScale.y * (float)Screen.width / MenuCanvasScaler.referenceResolution.x / (float)Screen.height;
            } else if (VisualBass != null) {
                VisualBass.gameObject.SetActive(true);
                VisualBass.UpdateScale();
                VisualBass.InstrumentHeight = VisualBass.MyRect.sizeDelta.y * VisualBass.MyRect.localScale.y - 1.0f;
                visualInstrumentHeight = VisualBass.MyRect.sizeDelta.y * VisualBass.MyRect.localScale.y * (float)Screen.width / MenuCanvasScaler.referenceResolution.x / (float)Screen.height;
            } else if (VisualViolin != null) {
                VisualViolin.gameObject.SetActive(true);
                VisualViolin.UpdateScale();
                VisualViolin.InstrumentHeight = VisualViolin.MyRect.sizeDelta.y * VisualViolin.MyRect.localScale.y - 1.0f;
                visualInstrumentHeight = VisualViolin.MyRect.sizeDelta.y * VisualViolin.MyRect.localScale.y * (float)Screen.width / MenuCanvasScaler.referenceResolution.x / (float)Screen.height;
            } else if (VisualViola != null) {
                VisualViola.gameObject.SetActive(true);
                VisualViola.UpdateScale();
                VisualViola.InstrumentHeight = VisualViola.MyRect.sizeDelta.y * VisualViola.MyRect.localScale.y - 1.0f;
                visualInstrumentHeight = VisualViola.MyRect.sizeDelta.y * VisualViola.MyRect.localScale.y * (float)Screen.width / MenuCanvasScaler.referenceResolution.x / (float)Screen.height;
            } else if (VisualCello != null) {
                VisualCello.gameObject.SetActive(true);
                VisualCello.UpdateScale();
                VisualCello.InstrumentHeight = VisualCello.MyRect.sizeDelta.y * VisualCello.MyRect.localScale.y - 1.0f;
                visualInstrumentHeight = VisualCello.MyRect.sizeDelta.y * VisualCello.MyRect.localScale.y * (float)Screen.width / MenuCanvasScaler.referenceResolution.x / (float)Screen.height;
            } else if (VisualPiano != null) {
                VisualPiano.gameObject.SetActive(true);
                // The piano skips UpdateScale and uses its rect height without a local scale
                // factor in both the stored height and the screen fraction.
                VisualPiano.InstrumentHeight = VisualPiano.VisualPianoRect.sizeDelta.y - 1.0f;
                visualInstrumentHeight = VisualPiano.VisualPianoRect.sizeDelta.y * (float)Screen.width / MenuCanvasScaler.referenceResolution.x / (float)Screen.height;
            } else if (VisualDrums != null) {
                VisualDrums.gameObject.SetActive(true);
                VisualDrums.UpdateScale();
                VisualDrums.InstrumentHeight = VisualDrums.MyRect.sizeDelta.y * VisualDrums.MyRect.localScale.y - 1.0f;
                visualInstrumentHeight = VisualDrums.MyRect.sizeDelta.y * VisualDrums.MyRect.localScale.y * (float)Screen.width / MenuCanvasScaler.referenceResolution.x / (float)Screen.height;
            } else if (VisualTrumpet != null) {
                VisualTrumpet.gameObject.SetActive(true);
                VisualTrumpet.UpdateScale();
                VisualTrumpet.InstrumentHeight = VisualTrumpet.MyRect.sizeDelta.y * VisualTrumpet.MyRect.localScale.y - 1.0f;
                visualInstrumentHeight = VisualTrumpet.MyRect.sizeDelta.y * VisualTrumpet.MyRect.localScale.y * (float)Screen.width / MenuCanvasScaler.referenceResolution.x / (float)Screen.height;
            } else if (VisualFlute != null) {
                VisualFlute.gameObject.SetActive(true);
                VisualFlute.UpdateScale();
                VisualFlute.InstrumentHeight = VisualFlute.MyRect.sizeDelta.y * VisualFlute.MyRect.localScale.y - 1.0f;
                visualInstrumentHeight = VisualFlute.MyRect.sizeDelta.y * VisualFlute.MyRect.localScale.y * (float)Screen.width / MenuCanvasScaler.referenceResolution.x / (float)Screen.height;
            } else if (VisualSaxophone != null) {
                VisualSaxophone.gameObject.SetActive(true);
                VisualSaxophone.UpdateScale();
                VisualSaxophone.InstrumentHeight = VisualSaxophone.MyRect.sizeDelta.y * VisualSaxophone.MyRect.localScale.y - 1.0f;
                visualInstrumentHeight = VisualSaxophone.MyRect.sizeDelta.y * VisualSaxophone.MyRect.localScale.y * (float)Screen.width / MenuCanvasScaler.referenceResolution.x / (float)Screen.height;
            } else if (VisualClarinet != null) {
                VisualClarinet.gameObject.SetActive(true);
                VisualClarinet.UpdateScale();
                VisualClarinet.InstrumentHeight = VisualClarinet.MyRect.sizeDelta.y * VisualClarinet.MyRect.localScale.y - 1.0f;
                visualInstrumentHeight = VisualClarinet.MyRect.sizeDelta.y * VisualClarinet.MyRect.localScale.y * (float)Screen.width / MenuCanvasScaler.referenceResolution.x / (float)Screen.height;
            } else if (VisualRecorder != null) {
                VisualRecorder.gameObject.SetActive(true);
                VisualRecorder.UpdateScale();
                VisualRecorder.InstrumentHeight = VisualRecorder.MyRect.sizeDelta.y * VisualRecorder.MyRect.localScale.y - 1.0f;
                visualInstrumentHeight = VisualRecorder.MyRect.sizeDelta.y * VisualRecorder.MyRect.localScale.y * (float)Screen.width / MenuCanvasScaler.referenceResolution.x / (float)Screen.height;
            } else if (VisualOboe != null) {
                VisualOboe.gameObject.SetActive(true);
                VisualOboe.UpdateScale();
                VisualOboe.InstrumentHeight = VisualOboe.MyRect.sizeDelta.y * VisualOboe.MyRect.localScale.y - 1.0f;
                visualInstrumentHeight = VisualOboe.MyRect.sizeDelta.y * VisualOboe.MyRect.localScale.y * (float)Screen.width / MenuCanvasScaler.referenceResolution.x / (float)Screen.height;
            }
            // Starts the camera viewport at the instrument's screen fraction and gives it the
            // rest. With 0.39 the camera covers y from 0.39 to 1.0. If nothing matched, the value
            // stays 0 and the camera keeps the full screen.
            ScoresCamera.rect = new Rect(0.0f, visualInstrumentHeight, 1.0f, 1.0f - visualInstrumentHeight);
        } else {
            // Stops playback visuals before hiding, so no highlighting keeps running on an
            // inactive object.
            StopVisualInstruments();
            if (VisualGuitar != null) {
                VisualGuitar.InstrumentHeight = 0;
                VisualGuitar.gameObject.SetActive(false);
            } else if (VisualUkulele != null) {
                VisualUkulele.InstrumentHeight = 0;
                VisualUkulele.gameObject.SetActive(false);
            } else if (VisualBass != null) {
                VisualBass.InstrumentHeight = 0;
                VisualBass.gameObject.SetActive(false);
            } else if (VisualViolin != null) {
                VisualViolin.InstrumentHeight = 0;
                VisualViolin.gameObject.SetActive(false);
            } else if (VisualViola != null) {
                VisualViola.InstrumentHeight = 0;
                VisualViola.gameObject.SetActive(false);
            } else if (VisualCello != null) {
                VisualCello.InstrumentHeight = 0;
                VisualCello.gameObject.SetActive(false);
            } else if (VisualPiano != null) {
                VisualPiano.InstrumentHeight = 0;
                VisualPiano.gameObject.SetActive(false);
            } else if (VisualDrums != null) {
                VisualDrums.InstrumentHeight = 0;
                VisualDrums.gameObject.SetActive(false);
            } else if (VisualTrumpet != null) {
                VisualTrumpet.InstrumentHeight = 0;
                VisualTrumpet.gameObject.SetActive(false);
            } else if (VisualFlute != null) {
                VisualFlute.InstrumentHeight = 0;
                VisualFlute.gameObject.SetActive(false);
            } else if (VisualSaxophone != null) {
                VisualSaxophone.InstrumentHeight = 0;
                VisualSaxophone.gameObject.SetActive(false);
            } else if (VisualClarinet != null) {
                VisualClarinet.InstrumentHeight = 0;
                VisualClarinet.gameObject.SetActive(false);
            } else if (VisualRecorder != null) {
                VisualRecorder.InstrumentHeight = 0;
                VisualRecorder.gameObject.SetActive(false);
            } else if (VisualOboe != null) {
                VisualOboe.InstrumentHeight = 0;
                VisualOboe.gameObject.SetActive(false);
            }
            // Restores the full-screen viewport because nothing occupies the bottom strip any
            // more.
            ScoresCamera.rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
        }
        // Called in both branches since the bottom panel's placement depends on whether the
        // instrument takes space.
        StudioPlayer.UpdateBottomPanelPlacement();
    }

    /// <summary>
    /// True once Awake has instantiated any instrument. It is independent of whether the instrument
    /// is currently shown.
    /// </summary>
    public bool VisualInstrumentAvailable() {
        return VisualPiano != null || VisualGuitar != null || VisualUkulele != null || VisualBass != null || VisualViolin != null || VisualViola != null || VisualCello != null || VisualDrums != null || VisualTrumpet != null || VisualFlute != null || VisualSaxophone != null || VisualClarinet != null || VisualRecorder != null || VisualOboe != null;
    }

    /// <summary>
    /// Requires both an existing instrument and the saved flag, so a flag of 1 left over from
    /// another score does not count when this score has no instrument.
    /// </summary>
    public bool VisualInstrumentVisible() {
        return VisualInstrumentAvailable() && PlayerPrefs.GetInt("DisplayVisualInstrument", 0) == 1;
    }

    /// <summary>
    /// Static check against the converter's wind ids. It does not depend on which instrument this
    /// manager built.
    /// </summary>
    public static bool IsWindInstrument(int instrumentId) {
        return instrumentId == InstrumentDataConverter.FluteID // flute
            || instrumentId == InstrumentDataConverter.SaxophoneID // Saxophone
            || instrumentId == InstrumentDataConverter.TrumpetID // Trumpet
            || instrumentId == InstrumentDataConverter.ClarinetID // Clarinet
            || instrumentId == InstrumentDataConverter.RecorderID // Recorder
            || instrumentId == InstrumentDataConverter.OboeID; // Oboe
    }
    #region Toggles
    /// <summary>
    /// Toggles the saved visibility flag, relayouts the scores for the new space, then resizes the
    /// camera and instrument through ResetCameraSafeArea.
    /// </summary>
    public void ShowHideVisualInstrument() {
        // Looping is switched off before the layout changes.
        if (StudioPlayer.LoopIsOn) {
            StudioPlayer.LoopToggle.isOn = false;
        }
        // Anything other than a stored 1, including a missing key, counts as hidden, so the first
        // toggle stores 1.
        bool visible = !(PlayerPrefs.GetInt("DisplayVisualInstrument", 0) == 1);
        PlayerPrefs.SetInt("DisplayVisualInstrument", visible ? 1 : 0);
        // Saves immediately so the choice survives the app being closed.
        PlayerPrefs.Save();

        // In paged mode the relayout only runs when an instrument exists. Reselecting the first
        // measure on the current page keeps the view anchored there after OnResize recomputes the
        // pages.
        if (StudioInitializerBehaviour.PPagingOn) {
            if (VisualInstrumentAvailable()) {
                var firstVisibleMeasure = PScroller.GetFirstMeasureButtonOnCurPage();
                if (firstVisibleMeasure != null) {
                    PScroller.StudioPlayer.OnMeasureButtonClick(firstVisibleMeasure);
                }
                PScroller.OnResize(false);
            }
        } else {
            // Non-paged layouts rescale the scores container through a coroutine on the studio
            // initializer.
            StartCoroutine(StudioPlayer.StudioInitializer.RescaleScoresContainerInAFrameCoroutine());
        }

        // Runs after the flag is saved because it reads the flag back from PlayerPrefs.
        ResetCameraSafeArea();
    }

    /// <summary>
    /// Starts the coroutine from this MonoBehaviour, so the event is lost if this object is
    /// disabled or destroyed before the next frame.
    /// </summary>
    public void SubmitVisualInstrumentAnalytics() {
        StartCoroutine(SubmitVisualInstrumentAnalyticsCoroutine());
    }

    private IEnumerator SubmitVisualInstrumentAnalyticsCoroutine() {
        // Waits one frame before reading the visibility flag and building the event.
        yield return null;

        bool visible = PlayerPrefs.GetInt("DisplayVisualInstrument", 0) == 1;
        MixPanelManagerBehaviour mxRef = PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance;
        // The event is tagged as a score button press. The dictionary records which button, the
        // new visibility, score, song and instrument ids, the English instrument name and the
        // stored user email; a missing email key reads as an empty string.
        var trackKey = MixPanelEvents.ScoreButton;
        var trackValue = new System.Collections.Generic.Dictionary<string, string> {
            { "Button Name", "Visual Instrument" },
            { "Visible", visible.ToString() },
            { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString() },
            { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString()},
            { "Instrument ID", CurrentVisualInstrumentId.ToString()},
            { "Instrument Name", InstrumentDataConverter.GetInstrumentName(CurrentVisualInstrumentId, LANGUAGE_CODE.En) },
            { "Email", PlayerPrefs.GetString("UserEmail") }
        };
        // Sends through the persistent Mixpanel manager singleton.
        mxRef.TrackEvent(trackKey, trackValue);
    }

    #endregion

    #region DisplayNotes
    /// <summary>
    /// Forwards one note to the active instrument, giving each instrument type only the arguments
    /// its DisplayNote accepts. Neighbour key codes default to -1 when the caller omits them.
    /// </summary>
    public void DisplayNote(float startingDelay, int keyCode, float displayTime, bool tied, int part, int staff, int gFret, int gString, string noteHead, int alter, bool highlightInScore, float posX, float posY, float measureHeight, float noteTimeInScore, int prevKeyCode = -1, int nextKeyCode = -1, int nextNextKeyCode = -1) {
        if (VisualPiano != null) {
            // The piano receives no fret, string, note head or score time.
            VisualPiano.DisplayNote(startingDelay, keyCode, displayTime, tied, part, staff, alter, highlightInScore, posX, posY, measureHeight);
        } else if (VisualGuitar != null) {
            // The score time is multiplied by the tempo factor from the StudioPlayerBehaviour
            // singleton, not from the StudioPlayer field, before it reaches every instrument
            // except the piano.
            VisualGuitar.DisplayNote(startingDelay, keyCode, displayTime, tied, part, staff, gFret, gString, noteHead, alter, highlightInScore, posX, posY, measureHeight, noteTimeInScore * SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.EffectiveTempoInPercent);
        } else if (VisualUkulele != null) {
            VisualUkulele.DisplayNote(startingDelay, keyCode, displayTime, tied, part, staff, gFret, gString, noteHead, alter, highlightInScore, posX, posY, measureHeight, noteTimeInScore * SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.EffectiveTempoInPercent);
        } else if (VisualBass != null) {
            VisualBass.DisplayNote(startingDelay, keyCode, displayTime, tied, part, staff, gFret, gString, noteHead, alter, highlightInScore, posX, posY, measureHeight, noteTimeInScore * SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.EffectiveTempoInPercent);
        } else if (VisualViolin != null) {
            // The bowed instruments also receive the next note's key code.
            VisualViolin.DisplayNote(startingDelay, keyCode, displayTime, tied, part, staff, gFret, gString, noteHead, alter, highlightInScore, posX, posY, measureHeight, noteTimeInScore * SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.EffectiveTempoInPercent, nextKeyCode);
        } else if (VisualViola != null) {
            VisualViola.DisplayNote(startingDelay, keyCode, displayTime, tied, part, staff, gFret, gString, noteHead, alter, highlightInScore, posX, posY, measureHeight, noteTimeInScore * SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.EffectiveTempoInPercent, nextKeyCode);
        } else if (VisualCello != null) {
            VisualCello.DisplayNote(startingDelay, keyCode, displayTime, tied, part, staff, gFret, gString, noteHead, alter, highlightInScore, posX, posY, measureHeight, noteTimeInScore * SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.EffectiveTempoInPercent, nextKeyCode);
        } else if (VisualDrums != null) {
            VisualDrums.DisplayNote(startingDelay, keyCode, displayTime, tied, part, staff, noteHead, alter, highlightInScore, posX, posY, measureHeight, noteTimeInScore * SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.EffectiveTempoInPercent);
        } else if (VisualTrumpet != null) {
            // Trumpet, flute and saxophone always receive -1 for all three neighbour codes,
            // whatever the caller passed.
            VisualTrumpet.DisplayNote(startingDelay, keyCode, displayTime, tied, part, staff, noteHead, alter, highlightInScore, posX, posY, measureHeight, noteTimeInScore * SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.EffectiveTempoInPercent, -1, -1, -1);
        } else if (VisualFlute != null) {
            VisualFlute.DisplayNote(startingDelay, keyCode, displayTime, tied, part, staff, noteHead, alter, highlightInScore, posX, posY, measureHeight, noteTimeInScore * SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.EffectiveTempoInPercent, -1, -1, -1);
        } else if (VisualSaxophone != null) {
            VisualSaxophone.DisplayNote(startingDelay, keyCode, displayTime, tied, part, staff, noteHead, alter, highlightInScore, posX, posY, measureHeight, noteTimeInScore * SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.EffectiveTempoInPercent, -1, -1, -1);
        } else if (VisualClarinet != null) {
            // Clarinet gets the previous, next and next-but-one key codes. Recorder and oboe below
            // get previous and next, with -1 for the third.
            VisualClarinet.DisplayNote(startingDelay, keyCode, displayTime, tied, part, staff, noteHead, alter, highlightInScore, posX, posY, measureHeight, noteTimeInScore * SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.EffectiveTempoInPercent, prevKeyCode, nextKeyCode, nextNextKeyCode);
        } else if (VisualRecorder != null) {
            VisualRecorder.DisplayNote(startingDelay, keyCode, displayTime, tied, part, staff, noteHead, alter, highlightInScore, posX, posY, measureHeight, noteTimeInScore * SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.EffectiveTempoInPercent, prevKeyCode, nextKeyCode, -1);
        } else if (VisualOboe != null) {
            VisualOboe.DisplayNote(startingDelay, keyCode, displayTime, tied, part, staff, noteHead, alter, highlightInScore, posX, posY, measureHeight, noteTimeInScore * SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.EffectiveTempoInPercent, prevKeyCode, nextKeyCode, -1);
        }
    }
    #endregion

    #region ResetNotes
    /// <summary>
    /// Clears displayed notes on the active instrument. The method name differs by family:
    /// ResetNotes for piano, drums and winds, ResetGuitar for plucked strings, and ResetViolin for
    /// bowed strings.
    /// </summary>
    public void ResetVisualInstrument() {
        if (VisualPiano != null) {
            VisualPiano.ResetNotes();
        } else if (VisualGuitar != null) {
            // Guitar, ukulele and bass share VisualGuitarBehaviour and so share ResetGuitar.
            VisualGuitar.ResetGuitar();
        } else if (VisualUkulele != null) {
            VisualUkulele.ResetGuitar();
        } else if (VisualBass != null) {
            VisualBass.ResetGuitar();
        } else if (VisualViolin != null) {
            VisualViolin.ResetViolin();
        } else if (VisualViola != null) {
            VisualViola.ResetViolin();
        } else if (VisualCello != null) {
            VisualCello.ResetViolin();
        } else if (VisualDrums != null) {
            VisualDrums.ResetNotes();
        } else if (VisualTrumpet != null) {
            VisualTrumpet.ResetNotes();
        } else if (VisualFlute != null) {
            VisualFlute.ResetNotes();
        } else if (VisualSaxophone != null) {
            VisualSaxophone.ResetNotes();
        } else if (VisualClarinet != null) {
            VisualClarinet.ResetNotes();
        } else if (VisualRecorder != null) {
            VisualRecorder.ResetNotes();
        } else if (VisualOboe != null) {
            VisualOboe.ResetNotes();
        }
    }
    #endregion
}
