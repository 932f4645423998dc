/*
 * Loads and displays one score at a time, keeping the selected piece, annotation sheet, page and
 * display modes in `CurrentPlayScoreData` and the mode properties. Callers first run
 * `PreloadScoreToPlay` so the downloader and studio data hold the requested score, then call
 * `RenderScore` to draw it. Page, page mode, edit mode and sheet changes each start a fresh render
 * through `CreateNewRenderingCancellationToken`, which cancels the previous one. Leaving edit mode
 * or switching sheets while editing stores edited annotations locally and uploads them.
 */
using System;
using System.Threading;
using Cloud;
using Cysharp.Threading.Tasks;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using Melvotra.ScorePlayer.Drawing.Annotations;
using Melvotra.ScorePlayer.Editing;
using Melvotra.ScorePlayer.Rendering;
using UnityEngine;
using UnityEngine.Events;

namespace Melvotra.ScorePlayer
{
    /// <summary>
    /// Identifies what to play: the piece, instrument name, sub-piece, annotation sheet index and
    /// the loaded score.
    /// </summary>
    public class PlayScoreData
    {
        public int PieceId { get; set; }
        public string Instrument { get; set; }
        public int SubPieceId { get; set; }
        public int AnnotationIndex { get; set; }
        public Score Score { get; set; }
    }

    public class ScorePlayerManager : SingletonMonoBehavior<ScorePlayerManager>
    {
        CancellationTokenSource _scoreRenderingCts;

        [field: SerializeField] public ScoreRenderer ScoreRenderer { get; private set; }

        public bool IsInPageMode { get; private set; }

        public int CurrentPage { get; private set; }

        /// <summary>
        /// One page per score line; 0 while no data or score is set.
        /// </summary>
        public int MaxPage => CurrentPlayScoreData?.Score?.ScoreLines.Count ?? 0;

        public PlayScoreData CurrentPlayScoreData { get; private set; }

        public bool IsInEditMode =>
            SingletonMonoBehavior<ScoreAnnotationsEditor>.Instance.EditingMode != EditingMode.Disabled;

        /// <summary>
        /// Resolves the sheet at the current annotation index on the current score; null while
        /// either is missing.
        /// </summary>
        public AnnotationSheet CurrentAnnotationSheet =>
            CurrentPlayScoreData?.Score?.GetAnnotationSheet(CurrentPlayScoreData?.AnnotationIndex);

        public Score Score => CurrentPlayScoreData?.Score;

        [HideInInspector]
        public UnityEvent<PlayScoreData> NewScoreLoaded = new UnityEvent<PlayScoreData>();

        public async UniTask PreloadScoreToPlay(PlayScoreData playScoreData, CancellationToken cancellationToken)
        {
            //This method makes sure that ProductDownloader holds Score data
            PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GenerateCabinetItemsFromXML(false);

            // Converted before the branch because `LoadSong` takes the id and not the instrument
            // name.
            var instrumentId = InstrumentDataConverter.GetInstrumentId(playScoreData.Instrument);

            // The song is reloaded only when the requested piece differs from the downloader's
            // current one.
            if (playScoreData.PieceId != PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId)
            {
                PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.LoadSong(playScoreData.PieceId, true,
                    instrumentId);
            }

            // The second part of this condition is to make sure every time we call ScorePlayerManager.ShowScore,
            // we are playing the correct score. Note that this is important, because ScorePlayerManager holds only one XMLStudioData at a time.
            if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore == null ||
                PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentScoreNumberInScoresList !=
                playScoreData.SubPieceId)
            {
                var xmlStudioData = ProductDownloaderBehaviour.LoadLocalStudioDataById(playScoreData.PieceId);
                // Awaits the preload coroutine on the Update loop; the token ends the wait early
                // if the caller cancels.
                await PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance
                    .PreloadLocalScoreCoroutine(xmlStudioData, playScoreData.SubPieceId).ToUniTask(
                        PlayerLoopTiming.Update,
                        cancellationToken);
            }

            // Raised after the checks above whether or not anything was reloaded, so listeners run
            // on every successful preload.
            NewScoreLoaded.Invoke(playScoreData);
        }

        public async UniTask RenderScore(PlayScoreData playScoreData, CancellationToken cancellationToken)
        {
            // Stored before rendering so page, mode and sheet changes later re-render this same
            // data.
            CurrentPlayScoreData = playScoreData;

            // Edit mode draws every annotation type in edit display; otherwise only the types
            // shown with the baked view are drawn.
            var renderAnnotationTypes = IsInEditMode
                ? AnnotationTypeFlags.All
                : AnnotationTypeFlags.ShowWithBaked;

            var renderMode = IsInEditMode ? DisplayMode.EditMode : DisplayMode.BakedMode;
            var pageLayoutType = IsInPageMode ? PageLayoutType.PageByPage : PageLayoutType.VerticalScroll;

            await ScoreRenderer.ShowScore(CurrentPlayScoreData.Score, CurrentPlayScoreData.AnnotationIndex,
                CurrentPage, renderAnnotationTypes,
                renderMode,
                pageLayoutType, cancellationToken);
        }

        public void ChangeAnnotationSheet(int annotationIndex)
        {
            // The undo history belongs to one sheet: its edits are stored and sent, as leaving edit mode does, and the
            // history is cleared before switching to another, whose edits are then rebuilt from its own backup.
            var isEditing = IsInEditMode;
            if (isEditing)
            {
                SingletonMonoBehavior<ScoreAnnotationsEditor>.Instance.UpdateCurrentAnnotationSheet();
                if (AnnotationUndoManager.Instance.AmountOfUndoDiffs > 0)
                {
                    SaveAndUploadCurrentSheet();
                }
                AnnotationUndoManager.Instance.ResetHistory();
            }

            // Changed only after the old sheet is saved, because `SaveAndUploadCurrentSheet` reads
            // the sheet at `AnnotationIndex`; the backup below then applies to the new sheet.
            CurrentPlayScoreData.AnnotationIndex = annotationIndex;
            if (isEditing)
            {
                SingletonMonoBehavior<ScoreAnnotationsEditor>.Instance.BackupCurrentAnnotationSheet();
            }
            RenderScore(CurrentPlayScoreData, CreateNewRenderingCancellationToken()).Forget();
        }

        CancellationToken CreateNewRenderingCancellationToken()
        {
            // Only the newest render request keeps running; the token is linked to the object's
            // destroy token, so destroying the manager also cancels it.
            CancelRunningTasks();
            _scoreRenderingCts = CancellationTokenSource.CreateLinkedTokenSource(destroyCancellationToken);
            return _scoreRenderingCts.Token;
        }

        void CancelRunningTasks()
        {
            // Nothing to cancel before the first render request or after a previous cancel.
            if (_scoreRenderingCts == null)
            {
                return;
            }

            _scoreRenderingCts.Cancel();
            _scoreRenderingCts.Dispose();
            // Cleared so a repeated call does not cancel or dispose the disposed source.
            _scoreRenderingCts = null;
        }

        public void SetPageNumber(int newPage)
        {
            // The upper bound is the last index of ScoreLines, and it is 0 when no score is loaded.
            CurrentPage = Mathf.Clamp(newPage, 0, Mathf.Max(0, MaxPage - 1));
            ScoreRenderer.SetPageNumber(CurrentPage, CreateNewRenderingCancellationToken()).Forget();
        }

        public void TogglePageMode(bool enable)
        {
            IsInPageMode = enable;
            // The layout is chosen inside `RenderScore`, so a full re-render is needed;
            // `CurrentPage` is kept.
            RenderScore(CurrentPlayScoreData, CreateNewRenderingCancellationToken()).Forget();
        }

        public void ToggleEditing(bool enable)
        {
            // Read before the editor is toggled, so whatever that call does to the undo history
            // does not change this decision.
            var sheetChanged = AnnotationUndoManager.Instance.AmountOfUndoDiffs > 0;
            SingletonMonoBehavior<ScoreAnnotationsEditor>.Instance.ToggleEditing(enable);
            // Edits are saved only when edit mode is being turned off and the history held at
            // least one change.
            if (sheetChanged && !enable)
            {
                SaveAndUploadCurrentSheet();
            }

            RenderScore(CurrentPlayScoreData, CreateNewRenderingCancellationToken()).Forget();
        }

        private void SaveAndUploadCurrentSheet()
        {
            // Stored locally first, then the same sheet is uploaded without waiting for the upload
            // to finish.
            PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.SaveAnnotationsSheetsToLocalStorage(
                CurrentPlayScoreData.Score.ScoreId);
            PersistentSingletonPrefab<CloudManager>.Instance.AnnotationService
                .UploadAndSaveSheetChangesAsync(CurrentPlayScoreData.Score.ScoreId,
                    CurrentPlayScoreData.Score.GetAnnotationSheet(CurrentPlayScoreData
                        .AnnotationIndex))
                .Forget();
        }
    }
}
