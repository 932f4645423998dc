/*
 * Drives a tuner panel. On opening, it builds an audio tuner for an instrument and starts it; each
 * frame after that it polls the latest analysis and passes detected notes to the tuner display.
 * The instrument comes from the studio data holder when there is no screen manager, and from user
 * settings otherwise; the same check decides how the panel closes itself. The reference frequency
 * and caption mode live in PlayerPrefs and are read back whenever needed, with the reference
 * clamped around the concert pitch. Closing the panel stops the audio tuner and the polling.
 */
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using Melvotra.Audio;
using Melvotra.Framework;
using Melvotra.ScorePlayer.Storage;
using Melvotra.ScorePlayer.Tuner;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melvotra.ScorePlayer.Tuner
{
    public class TunerControllerBehaviour : PanelBase
    {
        public StudioDataHolderBehaviour StudioDataHolder;

        public TMP_Text ReferenceTuningText;
        public TunerBehaviour Tuner;
        /// <summary>
        /// Set from the start callback's success and cleared on stop; Update polls results only
        /// while it is true.
        /// </summary>
        public bool ShouldProcessAnalysis;
        
        private int CurrentSmallPitch;
        /// <summary>
        /// Concert pitch rounded to whole hertz, set in Awake; it is the centre of the allowed
        /// reference range.
        /// </summary>
        private int BaseTuning;
        public Melvotra.Audio.Tuner AudioTuner;
        
        //settings
        public GameObject SettingsGO;
        public Texture2D CheckedTexture;
        public Texture2D UncheckedTexture;
        public List<RawImage> CaptionToggleImages;
        /// <summary>
        /// Used only when CaptionToggleImages is empty; CabinetCaptionTexts needs at least as many
        /// entries as this list.
        /// </summary>
        public List<GameObject> CabinetCaptionHighlighters;
        public List<TMP_Text> CabinetCaptionTexts;
        
        private void Awake()
        {
            BaseTuning = Mathf.RoundToInt(SETTINGS.AUDIO_FILE_CONCERT_PITCH);
        }

        public override void OnOpened()
        {
            base.OnOpened();

            // Fetched here because SetupAudioTuner reads it next.
            StudioDataHolder = PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance;
            Tuner.Reset();
            SettingsGO.SetActive(false);

            // The tuner must exist before StartTuning calls Start on it.
            SetupAudioTuner();
            UpdateTuningFrequencyVisual();
            StartTuning();
        }

        private void SetupAudioTuner()
        {
            if (BasicObjects.Instance.ScreenManager == null)
            {
                //this is tuner of studio, get the selected instrument and id of currently selected score
                int melvotraInstrumentId = StudioDataHolder.SubInstrumentIds is { Count: > 0 } ? StudioDataHolder.SubInstrumentIds[0] : 0;// 0 will be the "no sub" option
                AudioTuner = new Melvotra.Audio.Tuner(InstrumentInfo.GetAudioRecognitionInstumentIDfromMelvotraInstrumentId(StudioDataHolder.InstrumentId, melvotraInstrumentId));
            }
            else
            {
                int melvotraInstrumentId = BasicObjects.Instance.SettingsManager.GetUserInstrumentId();
                int melvotraSubInstrumentId = BasicObjects.Instance.SettingsManager.GetUserSubInstrumentId();
                AudioTuner = new Melvotra.Audio.Tuner(InstrumentInfo.GetAudioRecognitionInstumentIDfromMelvotraInstrumentId(melvotraInstrumentId, melvotraSubInstrumentId));
            }
        }

        public void StartTuning()
        {
            // The callback reports whether starting worked; on success the stored reference is
            // applied, on failure the panel closes.
            AudioTuner.Start((success) =>
            {
                ShouldProcessAnalysis = success;
                if (success)
                {
                    AudioTuner.SetReferenceTuningFrequency(GetReferenceTuning());
                    UpdateTuningFrequencyVisual();
                }
                else
                {
                    CloseMyself();
                }
            });
        }

        public void StopTuning()
        {
            ShouldProcessAnalysis = false;
            AudioTuner.Stop();
        }

        public void ProcessAnalysisResult(Audio.Tuner.AnalysisResult analysisResult, bool receivedInput = false, uint overflowCount = 0)
        {
            // Results without input or without a detected note are ignored, so the display keeps
            // its last value.
            if (receivedInput && analysisResult.noteDetected)
            {
                Tuner.SetData(new TunerData(analysisResult.nearestNoteString, analysisResult.KeyCode, (float)analysisResult.deviationFromNearestNote), GetCaptionMode());
            }
        }

        public void OnTuningReferenceAdjustmentClick(bool plus)
        {
            // Steps by 1 Hz and clamps to BaseTuning plus or minus MaxSmallPitchValue; e.g. with a
            // base of 440 and a limit of 10, 450 plus one stays 450.
            var newValue = GetReferenceTuning() + (plus ? 1 : -1);
            newValue = Mathf.Max(BaseTuning-SettingsPopupBehaviour.MaxSmallPitchValue, newValue);
            newValue = Mathf.Min(newValue, BaseTuning+ SettingsPopupBehaviour.MaxSmallPitchValue);
            
            // The value goes to the live tuner and then to PlayerPrefs, and the label reads it
            // back from PlayerPrefs.
            AudioTuner.SetReferenceTuningFrequency(newValue);
            SetReferenceTuning(newValue);
            UpdateTuningFrequencyVisual();
        }

        private void CloseMyself()
        {
            // With a screen manager the panel closes through it; otherwise it is closed as a popup
            // through its Canvas.
            if (BasicObjects.Instance.ScreenManager != null)
            {
                OnCabinetCloseClick();
            }
            else
            {
                BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponent<Canvas>());
            }
        }
        
        
        public override void OnClosed()
        {
            base.OnClosed();

            StopTuning();
        }

        public void OnCabinetCloseClick()
        {
            // While settings are open, the close button closes only the settings.
            if (SettingsGO.activeSelf)
            {
                OnSettingsClick(false);
            }
            else
            {
                BasicObjects.Instance.ScreenManager.ClosePanel(this);
            }
        }

        #region Tuning Reference
        private void UpdateTuningFrequencyVisual()
        {
            int refTuning = GetReferenceTuning();
            ReferenceTuningText.text = $"{refTuning} HZ";
        }
        
        private int GetReferenceTuning()
        {
            // Falls back to the rounded concert pitch when nothing has been stored.
            return PlayerPrefs.GetInt("TunerReferenceTuning", Mathf.RoundToInt(SETTINGS.AUDIO_FILE_CONCERT_PITCH));
        }

        private void SetReferenceTuning(int referenceTuning)
        {
            PlayerPrefs.SetInt("TunerReferenceTuning", referenceTuning);
            PlayerPrefs.Save();
        }
        #endregion
       
        #region Settings
        public void OnSettingsClick(bool open)
        {
            SettingsGO.SetActive(open);
            if (open)
            {
                UpdateSettingsVisual();
            }
            else
            {
                // Closing settings also resets the tuner display.
                Tuner.Reset();
            }
        }

        public void OnSetCaptionClick(int captionMode)
        {
            PlayerPrefs.SetInt("TunerCaptionMode", captionMode);
            PlayerPrefs.Save();
            UpdateSettingsVisual();
        }
        
        private int GetCaptionMode()
        {
            // Caption modes count from 1; the default of 1 matches the first toggle.
            return PlayerPrefs.GetInt("TunerCaptionMode", 1);
        }
        #endregion

        private void UpdateSettingsVisual()
        {
            if (CaptionToggleImages.Count > 0)
            {
                for (int i = 0; i < CaptionToggleImages.Count; i++)
                {
                    // Toggle i is checked when i+1 equals the mode; e.g. mode 2 checks index 1.
                    CaptionToggleImages[i].texture = i + 1 == GetCaptionMode() ? CheckedTexture : UncheckedTexture;
                }
            }
            else
            {
                for (int i = 0; i < CabinetCaptionHighlighters.Count; i++)
                {
                    var showHighlight = i + 1 == GetCaptionMode();
                    CabinetCaptionHighlighters[i].SetActive(showHighlight);
                    CabinetCaptionTexts[i].color = showHighlight ? SETTINGS.MelvotraPink : SETTINGS.RedesignDarkGrey;
                }
            }
        }

        public override void UpdateLayout(bool hasResolutionChanged, bool hasOrientationChanged = false)
        {
            base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);
            
            Tuner.UpdateScaleVisual();
        }
        
        private void Update()
        {
            if (ShouldProcessAnalysis)
            {
                // Polled once per frame while analysis is on.
                var analysisResult = AudioTuner.GetLastResult(out var receivedInput, out var overflowCount);
                ProcessAnalysisResult(analysisResult, receivedInput, overflowCount);
            }
        }
    }
}
