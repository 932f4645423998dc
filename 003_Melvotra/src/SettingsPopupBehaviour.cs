/*
 * Drives the playback settings popup: metronome style, count-in measures, audio latency, a
 * per-score small pitch shift, panel auto-hide, song title display, the Android AAudio switch and,
 * on iOS, a native output route button. Most values live in PlayerPrefs and are written back at
 * once on each change. Count-in measures are instead written into the current score held by the
 * studio data holder, which keeps separate normal and fast values. OnOpened records whether the
 * count-in was zero, SaveAndUpdateCurrentMeasures may arm a flag from that, and OnClosed uses the
 * flag to set a value that matches the automatic one back to -1. Most user actions are also
 * reported as PlaySettingUsed analytics events.
 */
using System.Collections.Generic;
using UnityEngine;
using Melvotra;
using Melvotra.Framework;
using UnityEngine.UI;
using TMPro;
using System.Xml.Serialization;
using System.Globalization;
using UnityEngine.Serialization;

public class SettingsPopupBehaviour : MonoBehaviour
{
    public Toggle VisualToggle;
    public Toggle AudioToggle;
    public Toggle AutoHidePanelToggle;
    [FormerlySerializedAs("HideSongNameToggle")]
    public Toggle ShowSongTitleToggle;
    public Text VisualText;
    public Text AudioText;
    public InputField MeasuresText;
    public InputField LatencyText;
    public InputField SmallPitchText;
    public MetronomeBehaviour Metronome;
    public StudioPlayerBehaviour StudioPlayer;
    /// <summary>
    /// Small pitch shift for the current score, kept within plus or minus MaxSmallPitchValue. It is
    /// saved under a key that includes the score id, so each score keeps its own value.
    /// </summary>
    int CurrentSmallPitchValue = 0;

    /// <summary>
    /// Latency stored in the BluetoothAudioLatency pref; the buttons step it by 10 and the input
    /// field clamps it to -2000..MaxLatencyValue.
    /// </summary>
    int CurrentLatencyValue = 0;
    const int MaxLatencyValue = 5000;
    /// <summary>
    /// Unlike the other limits, this one is public and static; the small pitch range is symmetric,
    /// -99..99.
    /// </summary>
    public static int MaxSmallPitchValue = 99;

    public ScrollRect Scroll;
    public Toggle MetronomeToggleInMenu;

    /// <summary>
    /// Result of DeviceIsPortrait at the last check; on iOS, Update compares against it each frame
    /// to notice a rotation.
    /// </summary>
    bool LastResolutionPortrait;
    /// <summary>
    /// The buttons and the input field keep count-in measures within 0..8.
    /// </summary>
    const int MinCountInMeasures = 0;
    const int MaxCountInMeasures = 8;

    /// <summary>
    /// Set in OnOpened; consumed by the first non-zero save in SaveAndUpdateCurrentMeasures.
    /// </summary>
    bool NumberOfMeasuresBeforeStartWasZeroWhenSettingsOpened;
    /// <summary>
    /// Armed by that first non-zero save, and cleared in OnClosed when the automatic value check
    /// runs.
    /// </summary>
    bool CanResetNumberOfMeasuresBeforeStartToAutomaticValueWhenSettingsClosed;

    public RectTransform MainScrollContent;
    public GameObject AndroidAaudioContainer;
    public Image AaudioToggleOn;
    public Image AaudioToggleOff;
    public Text AaudioToggleOnText;
    public Text AaudioToggleOffText;
    public LayoutBuilderBehaviour MainLayoutBuilder;
    public NoteNamesSettingGroupBehaviour NoteNamesSettingGroup;
    public ScrollRect MainScroll;

    float PhoneContentSize = 1266;
    float PhoneContentSizeAaudio = 1530;

    /// <summary>
    /// Fill colours for the selected and unselected halves of the AAudio switch; HandleAaudio swaps
    /// them together with white and black text.
    /// </summary>
    Color SettingsGreen = new Color(0, 0.6901961f, 0.6392157f);
    Color SettingsGrey = new Color(0.9647059f, 0.9647059f, 0.9647059f);
    private void Awake()
    {
        // Only the visual state is forced here; when the pref is 0 or missing, the toggles keep
        // the state set up in the scene.
        if (PlayerPrefs.GetInt("UseVisualMetronome", 0) == 1)
        {
            VisualToggle.isOn = true;
            AudioToggle.isOn = false;
        }

        UpdatePanelAutoHideText();
        UpdateShowSongNameText();
        MainScroll.verticalNormalizedPosition = 1;
    }

    private void Start()
    {
        MainScroll.verticalNormalizedPosition = 1;
        // In phone mode, the three numeric fields switch to a number pad keyboard.
        if (SETTINGS.PhoneMode)
        {
            MeasuresText.keyboardType = TouchScreenKeyboardType.NumberPad;
            LatencyText.keyboardType = TouchScreenKeyboardType.NumberPad;
            SmallPitchText.keyboardType = TouchScreenKeyboardType.NumberPad;
        }

        CurrentLatencyValue = PlayerPrefs.GetInt("BluetoothAudioLatency", 0);
        // UpdateLatencyText also saves the pref, so loading writes the stored value back
        // unchanged.
        UpdateLatencyText();

        // The pref key is the prefix plus the score id, so StudioPlayer.CurrentScore must already
        // be set when Start runs.
        CurrentSmallPitchValue = PlayerPrefs.GetInt("SelectedSmallPitchShiftForScore" + StudioPlayer.CurrentScore.ScoreId.ToString(), 0);
        UpdateSmallPitchText();

        LastResolutionPortrait = DeviceIsPortrait();

        HandleAaudio();
        HandleNoteNames();

        // The layout is rebuilt after groups are shown or hidden, and the scroll is set to the top
        // again afterwards because the content size may have changed.
        MainLayoutBuilder.UpdateAllChildren();
        MainScroll.verticalNormalizedPosition = 1;
    }

    void HandleNoteNames()
    {
        // Without note name support, the whole group is hidden and its OnOpened is not called.
        if (!PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.SupportsNoteNames)
        {
            NoteNamesSettingGroup.gameObject.SetActive(false);
        }
        else
        {
            NoteNamesSettingGroup.gameObject.SetActive(true);
            NoteNamesSettingGroup.OnOpened();
        }
    }

    void HandleAaudio()
    {
        // AAudio controls appear only on Android; elsewhere the container is hidden and no colours
        // are set.
        bool supportsAaudio = MyPlatform.ANDROID;

        AndroidAaudioContainer.SetActive(supportsAaudio);

        if (supportsAaudio)
        {
            bool useAaudio = NativeWrapper.GetSelectedAndroidAaudioSupport();

            // The selected side gets SettingsGreen with white text and the other side SettingsGrey
            // with black text; for example, useAaudio true makes the On half green and the Off
            // half grey.
            AaudioToggleOn.color = useAaudio ? SettingsGreen : SettingsGrey;
            AaudioToggleOnText.color = useAaudio ? Color.white : Color.black;
            AaudioToggleOff.color = useAaudio ? SettingsGrey : SettingsGreen;
            AaudioToggleOffText.color = useAaudio ? Color.black : Color.white;
        }
    }

    public void OnAaudioToggleClick(bool useAaudio)
    {
        // Choosing the option that is already selected returns early, so no popup opens.
        if (NativeWrapper.GetSelectedAndroidAaudioSupport() == useAaudio)
            return;

        BasicObjects.Instance.PopupInitializer.OpenPopup(BasicObjects.Instance.PopupInitializer.DefaultStudioPopup);
        BasicObjects.Instance.PopupInitializer.DefaultStudioPopup.GetComponent<DefaultStudioPopupBehaviour>().FillDataWithCallback(VOCABULARY.AndroidAdvancedAudioTitle.Get(),
            VOCABULARY.AndroidAdvancedAudioText.Get(), VOCABULARY.AndroidAdvancedAudioButton.Get(), () =>
            {
                // The callback stores the choice under AndroidAAudio, saves, then quits the
                // application; Debug.Break only pauses play mode in the editor.
                PlayerPrefs.SetInt("AndroidAAudio", useAaudio ? 1 : 0);
                PlayerPrefs.Save();

                Application.Quit();
                Debug.Break();

            }, true);
    }

    public void OnCountOffInfoClick()
    {
        BasicObjects.Instance.PopupInitializer.OpenPopup(BasicObjects.Instance.PopupInitializer.DefaultStudioPopup);
        BasicObjects.Instance.PopupInitializer.DefaultStudioPopup.GetComponent<DefaultStudioPopupBehaviour>().FillData(VOCABULARY.CountOffTitle.Get(), VOCABULARY.CountOffText.Get());
    }

    public void OnOpened()
    {
        // The count-in shown comes from the metronome, and whether it was zero is remembered for
        // the first save of this opening.
        int CurrentNumberOfMeasuresBeforeStart = Metronome.GetCurrentNumberOfMeasuresBeforeStart();
        UpdateMeasuresTextWithValue(CurrentNumberOfMeasuresBeforeStart);
        NumberOfMeasuresBeforeStartWasZeroWhenSettingsOpened = (CurrentNumberOfMeasuresBeforeStart == 0);
        ShowOutputRouteSetting();
        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);

        // The in-menu metronome toggle is switched off each time settings open, which raises its
        // value changed event if it was on.
        if (MetronomeToggleInMenu.isOn)
        {
            MetronomeToggleInMenu.isOn = false;
        }
        MainScroll.verticalNormalizedPosition = 1;
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PlaySettingUsed, new Dictionary<string, string>()
        {
            {"Action", "Opened" }
        });
    }

    public void OnClosed()
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PlaySettingUsed, new Dictionary<string, string>()
        {
            {"Action", "Closed" }
        });

        // The native output route button shown in OnOpened is removed on close.
        HideOutputRouteSetting();

        // StudioPlayer.UpdateNativeAudioState is called on every close, whether or not a setting
        // changed.
        StudioPlayer.UpdateNativeAudioState();

        if (CanResetNumberOfMeasuresBeforeStartToAutomaticValueWhenSettingsClosed)
        {
            CanResetNumberOfMeasuresBeforeStartToAutomaticValueWhenSettingsClosed = false;

            // Example: the user raised a normal measure's count-in from 0 to 2. If the automatic
            // value for the current measure is also 2, NumberOfMeasuresBeforeStartNormal goes back
            // to -1; otherwise the 2 stays.
            int AutomaticValue = Metronome.CalculateAutomaticNumberOfMeasuresBeforeStart(StudioPlayer.CurrentMeasureId);

            // Only the field for the current measure's speed is compared;
            // SaveAndUpdateCurrentMeasures already set the other one to -1 when it armed the flag.
            if (Metronome.IsCurrentMeasureFast())
            {
                if (AutomaticValue == PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.NumberOfMeasuresBeforeStartFast)
                {
                    PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.NumberOfMeasuresBeforeStartFast = -1;
                }
            }
            else
            {
                if (AutomaticValue == PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.NumberOfMeasuresBeforeStartNormal)
                {
                    PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.NumberOfMeasuresBeforeStartNormal = -1;
                }
            }
        }
    }

    public void OnDestroy()
    {
        // Also hidden on destroy, so the native button does not stay up after the popup is gone.
        HideOutputRouteSetting();
    }

    void ShowOutputRouteSetting()
    {
        // Only iOS shows the native button; on other platforms this method does nothing.
        if (MyPlatform.IOS)
        {
            // The screen height is converted to the canvas reference scale. For example, a
            // reference width of 750 on a 1500x3000 screen gives a ratio of 0.5 and a reference
            // height of 1500.
            CanvasScaler scaler = this.GetComponent<CanvasScaler>();
            float referenceWidth = scaler.referenceResolution.x;
            float ratio = referenceWidth / Screen.width;
            float referenceHeight = ratio * Screen.height;

            if (SETTINGS.PhoneMode)
            {
                // A positive safe area padding selects a different vertical offset than a screen
                // with none.
                if(NativeWrapper.GetSafeAreaVerticalPadding() > 0)
                {
                    // Offsets in reference units are turned into fractions of the reference size;
                    // with the numbers above, -300/750 = -0.4 and 262/1500 ≈ 0.175.
                    float fx = -300 / referenceWidth;
                    float fy = 262 / referenceHeight;
                    NativeWrapper.ShowOutputRouteButton(fx, fy);
                    return;
                }
                else
                {
                    float fx = -300 / referenceWidth;
                    float fy = 330 / referenceHeight;
                    NativeWrapper.ShowOutputRouteButton(fx, fy);
                    return;
                }
            }
            {
                // Each phone case returns, so this block runs only outside phone mode, where the
                // offsets depend on orientation.
                if (Screen.height > Screen.width) // portrait
                {
                    float fx = -330.3f / referenceWidth;
                    float fy = 678 / referenceHeight;
                    NativeWrapper.ShowOutputRouteButton(fx, fy);
                    return;
                }
                else // landscape
                {
                    float fx = -271 / referenceWidth;
                    float fy = 508 / referenceHeight;
                    NativeWrapper.ShowOutputRouteButton(fx, fy);
                    return;
                }
            }
        }
    }

    void HideOutputRouteSetting()
    {
        if (MyPlatform.IOS)
        {
            NativeWrapper.HideOutputRouteButton();
        }
    }

    void UpdatePanelAutoHideText()
    {
        // -1 marks a missing key, so the default of 1 is stored once and later reads see a real
        // value.
        if (PlayerPrefs.GetInt("HidePanelByDefault2", -1) == -1)
        {
            PlayerPrefs.SetInt("HidePanelByDefault2", 1);
            PlayerPrefs.Save();
        }

        AutoHidePanelToggle.isOn = PlayerPrefs.GetInt("HidePanelByDefault2") == 1;
    }

    void UpdateShowSongNameText()
    {
        if (PlayerPrefs.GetInt("HideTitle", -1) == -1)
        {
            PlayerPrefs.SetInt("HideTitle", 1);
            PlayerPrefs.Save();
        }

        // The pref stores the inverse: HideTitle 0 means the title is shown, so the toggle is on
        // only when the pref reads 0. SetIsOnWithoutNotify keeps OnDisplaySongNameToggleClick from
        // firing.
        ShowSongTitleToggle.SetIsOnWithoutNotify(PlayerPrefs.GetInt("HideTitle", 1) == 0);
    }

    void UpdateMeasuresTextWithValue(int measuresValue)
    {
        MeasuresText.text = measuresValue.ToString(CultureInfo.InvariantCulture);

        //In order for the new updated value to be taken into account when game goes offline, we have to update the cash
        bool allPitch = !string.IsNullOrEmpty(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.DefaultPitch);

        PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.UpdateXmlStudioDataForCurrentSong(allPitch);
    }

    void UpdateLatencyText()
    {
        LatencyText.text = CurrentLatencyValue.ToString(CultureInfo.InvariantCulture);

        PlayerPrefs.SetInt("BluetoothAudioLatency", CurrentLatencyValue);
        PlayerPrefs.Save();
    }

    void UpdateSmallPitchText()
    {
        SmallPitchText.text = CurrentSmallPitchValue.ToString(CultureInfo.InvariantCulture);

        // Saving on every change lets the small pitch handlers read the value back from
        // PlayerPrefs right after.
        PlayerPrefs.SetInt("SelectedSmallPitchShiftForScore" + StudioPlayer.CurrentScore.ScoreId.ToString(), CurrentSmallPitchValue);
        PlayerPrefs.Save();
    }

    public void OnAutoHideToggleClick()
    {
        // If the analytics singleton is missing, this returns before saving, so the toggle change
        // is not stored.
        if(PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance == null)
        {
            return;
        }
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PlaySettingUsed, new Dictionary<string, string>()
        {
            {"Action", "Auto Hide " + (AutoHidePanelToggle.isOn ? "On" : "Off") }
        });

        // Toggle on stores 1, off stores 0, which UpdatePanelAutoHideText then reads back.
        PlayerPrefs.SetInt("HidePanelByDefault2", AutoHidePanelToggle.isOn ? 1 : 0);
        PlayerPrefs.Save();

        UpdatePanelAutoHideText();
    }

    public void OnDisplaySongNameToggleClick()
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PlaySettingUsed, new Dictionary<string, string>()
        {
            {"Action", "Show Song Title " + (ShowSongTitleToggle.isOn ? "On" : "Off") }
        });

        // Inverted to match HideTitle: toggle on stores 0, off stores 1.
        PlayerPrefs.SetInt("HideTitle", ShowSongTitleToggle.isOn ? 0 : 1);
        PlayerPrefs.Save();

        // The song name panel follows the toggle at once, then HideMainPanel is called with both
        // flags false.
        StudioPlayer.StudioInitializer.ShowHideSongNamePanel(ShowSongTitleToggle.isOn);
        StudioPlayer.HideMainPanel(false, false);

        UpdateShowSongNameText();
    }

    public void OnMetronomeToggleClick()
    {
        if(PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance == null)
        {
            return;
        }
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PlaySettingUsed, new Dictionary<string, string>()
        {
            {"Action", "Metronome switch to " + (VisualToggle.isOn ? "Visual" : "Audio") }
        });

        // The toggle pair works as a switch: the selected label turns white and the other black.
        if (VisualToggle.isOn)
        {
            PlayerPrefs.SetInt("UseVisualMetronome", 1);
            VisualText.color = Color.white;
            AudioText.color = Color.black;
        }
        else
        {
            PlayerPrefs.SetInt("UseVisualMetronome", 0);
            VisualText.color = Color.black;
            AudioText.color = Color.white;
        }

        PlayerPrefs.Save();
    }

    public void OnMeasuresMinusClick()
    {
        // The buttons start from the metronome's current count, not from the text field, so
        // unsaved text is ignored.
        int CurrentMeasuresBeforeStart = Metronome.GetCurrentNumberOfMeasuresBeforeStart();
        // At 0, nothing is saved, but the event is still sent with value 0.
        if (CurrentMeasuresBeforeStart > 0)
        {
            CurrentMeasuresBeforeStart--;
            SaveAndUpdateCurrentMeasures(CurrentMeasuresBeforeStart);
        }
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PlaySettingUsed, new Dictionary<string, string>()
        {
            {"Action", "Count Off Measures Minus"},
            {"Value", CurrentMeasuresBeforeStart.ToString()}
        });
    }

    public void OnMeasuresPlusClick()
    {
        int CurrentMeasuresBeforeStart = Metronome.GetCurrentNumberOfMeasuresBeforeStart();
        if (CurrentMeasuresBeforeStart < MaxCountInMeasures)
        {
            CurrentMeasuresBeforeStart++;
            SaveAndUpdateCurrentMeasures(CurrentMeasuresBeforeStart);
        }
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PlaySettingUsed, new Dictionary<string, string>()
        {
            {"Action", "Count Off Measures Plus"},
            {"Value", CurrentMeasuresBeforeStart.ToString()}
        });
    }

    public void OnMeasuresInputFieldEndEdit()
    {
        int CurrentMeasuresBeforeStart = Metronome.GetCurrentNumberOfMeasuresBeforeStart();

        // Empty or non-numeric text falls back to 0, and numbers are clamped to 0..8; for example,
        // 12 becomes 8 and -3 becomes 0.
        if (MeasuresText.text == "")
        {
            CurrentMeasuresBeforeStart = MinCountInMeasures;
        }
        else
        {
            int valueFromInputField;
            if (int.TryParse(MeasuresText.text, out valueFromInputField))
            {
                CurrentMeasuresBeforeStart = Mathf.Min(MaxCountInMeasures, Mathf.Max(MinCountInMeasures, valueFromInputField));
            }
            else
            {
                CurrentMeasuresBeforeStart = MinCountInMeasures;
            }
        }

        SaveAndUpdateCurrentMeasures(CurrentMeasuresBeforeStart);

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PlaySettingUsed, new Dictionary<string, string>()
        {
            {"Action", "Count Off Measures Input Field Edit"},
            {"Value", CurrentMeasuresBeforeStart.ToString()}
        });
    }

    void SaveAndUpdateCurrentMeasures(int currentMeasuresBeforeStart)
    {
        // A count of 0 goes to NumberOfMeasuresBeforeStart rather than to the normal or fast
        // value, and the opened-at-zero logic is skipped.
        if (currentMeasuresBeforeStart == 0)
        {
            PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.NumberOfMeasuresBeforeStart = MinCountInMeasures;
        }
        else
        {
            bool currentMeasureIsFast = Metronome.IsCurrentMeasureFast();

            // Runs once per opening, on the first non-zero save after opening at zero. It copies
            // the normal value into NumberOfMeasuresBeforeStart, arms the reset check in OnClosed,
            // and sets the other speed's value to -1.
            if (NumberOfMeasuresBeforeStartWasZeroWhenSettingsOpened)
            {
                NumberOfMeasuresBeforeStartWasZeroWhenSettingsOpened = false;

                //we need to reset the value to -1 (automatic) when closing settings if another measure would have been less than 8 measures
                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.NumberOfMeasuresBeforeStart
                    = PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.NumberOfMeasuresBeforeStartNormal;

                CanResetNumberOfMeasuresBeforeStartToAutomaticValueWhenSettingsClosed = true;

                if (currentMeasureIsFast)
                {
                    PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.NumberOfMeasuresBeforeStartNormal = -1;
                }
                else
                {
                    PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.NumberOfMeasuresBeforeStartFast = -1;
                }
            }

            // Example: on a fast measure, pressing plus from 3 stores 4 in
            // NumberOfMeasuresBeforeStartFast and leaves the normal value alone.
            if (currentMeasureIsFast)
            {
                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.NumberOfMeasuresBeforeStartFast = currentMeasuresBeforeStart;
            }
            else
            {
                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.NumberOfMeasuresBeforeStartNormal = currentMeasuresBeforeStart;
            }
        }

        UpdateMeasuresTextWithValue(currentMeasuresBeforeStart);

        // The tempo and count at this user change are kept in static metronome fields.
        MetronomeBehaviour.TempoInPercentAtLastMeasuresBeforeStartUserChange = SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.CurrentTempoInPercent;
        MetronomeBehaviour.NumberOfMeasuresBeforeStartAtLastMeasuresBeforeStartUserChange = currentMeasuresBeforeStart;
    }

    public void OnLatencyPlusClick()
    {
        // Only the upper limit is checked here; for example, 4995 + 10 = 5005 is cut to 5000.
        CurrentLatencyValue += 10;
        CurrentLatencyValue = CurrentLatencyValue > MaxLatencyValue ? MaxLatencyValue : CurrentLatencyValue;
        UpdateLatencyText();

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PlaySettingUsed, new Dictionary<string, string>()
        {
            {"Action", "Latency Plus"},
            {"Value", CurrentLatencyValue.ToString()}
        });
    }

    public void OnLatencyMinusClick()
    {
        CurrentLatencyValue -= 10;
        // Only the lower limit of -2000 is checked here; for example, -1995 - 10 = -2005 becomes
        // -2000.
        CurrentLatencyValue = CurrentLatencyValue < -2000 ? -2000 : CurrentLatencyValue;
        UpdateLatencyText();

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PlaySettingUsed, new Dictionary<string, string>()
        {
            {"Action", "Latency Minus"},
            {"Value", CurrentLatencyValue.ToString()}
        });
    }

    public void OnLatencyInputFieldEndEdit()
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PlaySettingUsed, new Dictionary<string, string>()
        {
            {"Action", "Latency Input Field Edit"},
            {"Value", CurrentLatencyValue.ToString()}
        });

        // Empty or unparsable text resets latency to 0, and numbers are clamped to -2000..5000.
        if (LatencyText.text == "")
        {
            CurrentLatencyValue = 0;
        }
        else
        {
            int valueFromInputField;
            if (int.TryParse(LatencyText.text, out valueFromInputField))
            {
                CurrentLatencyValue = Mathf.Min(MaxLatencyValue, Mathf.Max(-2000, valueFromInputField));
            }
            else
            {
                CurrentLatencyValue = 0;
            }
        }

        UpdateLatencyText();
    }

    public void OnSmallPitchPlusClick()
    {
        CurrentSmallPitchValue++;
        // Capped at MaxSmallPitchValue, so pressing plus at 99 keeps 99.
        CurrentSmallPitchValue = Mathf.Min(CurrentSmallPitchValue, MaxSmallPitchValue);
        UpdateSmallPitchText();

        // Native playback gets the audio file concert pitch plus the shift just saved, read back
        // from the pref; for example, a shift of 3 adds 3.
        NativeWrapper.SetPlaybackConcertPitch(SETTINGS.AUDIO_FILE_CONCERT_PITCH + PlayerPrefs.GetInt("SelectedSmallPitchShiftForScore" + StudioPlayer.CurrentScore.ScoreId.ToString(), 0));

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PlaySettingUsed, new Dictionary<string, string>()
        {
            {"Action", "Small Pitch Plus"},
            {"Value", CurrentSmallPitchValue.ToString()}
        });
    }

    public void OnSmallPitchMinusClick()
    {
        CurrentSmallPitchValue--;
        CurrentSmallPitchValue = Mathf.Max(CurrentSmallPitchValue, -MaxSmallPitchValue);
        UpdateSmallPitchText();

        NativeWrapper.SetPlaybackConcertPitch(SETTINGS.AUDIO_FILE_CONCERT_PITCH + PlayerPrefs.GetInt("SelectedSmallPitchShiftForScore" + StudioPlayer.CurrentScore.ScoreId.ToString(), 0));

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PlaySettingUsed, new Dictionary<string, string>()
        {
            {"Action", "Small Pitch Minus"},
            {"Value", CurrentSmallPitchValue.ToString()}
        });
    }

    public void OnSmallPitchInputFieldEndEdit()
    {
        if (SmallPitchText.text == "")
        {
            CurrentSmallPitchValue = 0;
        }
        else
        {
            int valueFromInputField;
            if (int.TryParse(SmallPitchText.text, out valueFromInputField))
            {
                // Clamped to plus or minus MaxSmallPitchValue; for example, 150 becomes 99, and
                // empty or non-numeric text gives 0.
                CurrentSmallPitchValue = Mathf.Min(MaxSmallPitchValue, Mathf.Max(-MaxSmallPitchValue, valueFromInputField));
            }
            else
            {
                CurrentSmallPitchValue = 0;
            }
        }

        UpdateSmallPitchText();

        NativeWrapper.SetPlaybackConcertPitch(SETTINGS.AUDIO_FILE_CONCERT_PITCH + PlayerPrefs.GetInt("SelectedSmallPitchShiftForScore" + StudioPlayer.CurrentScore.ScoreId.ToString(), 0));

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PlaySettingUsed, new Dictionary<string, string>()
        {
            {"Action", "Small Pitch Input Field Edit"},
            {"Value", CurrentSmallPitchValue.ToString()}
        });
    }

    private void OnEnable()
    {
        // Each enable starts the Scroll view at the top; a null Scroll is skipped.
        if(Scroll != null)
        {
            Scroll.verticalNormalizedPosition = 1;
        }
    }

    bool DeviceIsPortrait()
    {
        // True when the screen is wider than it is tall; Update only reacts to changes in this
        // value.
        return Screen.width > Screen.height;
    }

    void Update()
    {
        // Key up on Escape, keypad Enter, Space or Return closes this popup through the popup
        // initializer, using this object's Canvas.
        if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.KeypadEnter) || Input.GetKeyUp(KeyCode.Space) || Input.GetKeyUp(KeyCode.Return))
        {
            BasicObjects.Instance.PopupInitializer.ClosePopup(this.GetComponent<Canvas>());
        }

        // On iOS, a change in the width/height comparison places the native button again, because
        // its offsets differ by orientation.
        if (MyPlatform.IOS && LastResolutionPortrait != DeviceIsPortrait())
        {
            LastResolutionPortrait = DeviceIsPortrait();
            HideOutputRouteSetting();
            ShowOutputRouteSetting();
        }
    }
}
