/*
 * Debug component that loads a stored piece chosen in its inspector fields and bakes that piece's
 * score. Whenever a field is edited during play, it redoes the whole load and bake. Start sets the
 * initialized flag before the first setup, so OnValidate ignores edits made outside play mode or
 * before Start. SetupPiece loads the song through the product downloader. BakeSong then preloads
 * the chosen sub-piece and hands the current score to the baking manager.
 */
using Cysharp.Threading.Tasks;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using Melvotra.UI;
using Melvotra.ScorePlayer.Baking;
using Melvotra.ScorePlayer.Rendering;
using UnityEngine;

namespace Melvotra.ScorePlayer.Debug
{
    public class DebugScoreBaker : MonoBehaviour
    {
        [SerializeField]
        private int _pieceId;
        
        [SerializeField]
        private int _subPieceId;

        [SerializeField]
        private int _annotationIndex;

        [SerializeField]
        private int _annotationParentIndex;

        [SerializeField]
        private string _instrument;

        private bool _initialized;

        private void Start()
        {
            _initialized = true;
            Application.wantsToQuit += OnApplicationWantToQuit;
            SetupPiece();
        }

        /// <summary>
        /// Returns true in every case, so quitting is never held up; the null check skips the
        /// destroy when this component is already gone.
        /// </summary>
        private bool OnApplicationWantToQuit()
        {
            if (this != null)
                DestroyImmediate(gameObject);
            return true;
        }

        private void OnValidate()
        {
            if (!Application.isPlaying || !_initialized)
                return;
            // The preload in BakeSong runs as a coroutine on this component, so this stops an
            // earlier bake's preload before a new one starts.
            StopAllCoroutines();
            SetupPiece();
        }

        private void SetupPiece()
        {
            PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GenerateCabinetItemsFromXML(false);
            
            var instrumentId = InstrumentDataConverter.GetInstrumentId(_instrument);
            PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.LoadSong(_pieceId, true, instrumentId);
            var songData = ProductDownloaderBehaviour.LoadLocalStudioDataById(PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId);
            if (songData == null)
                return; // no stored piece named: nothing to bake
            // Not awaited, so SetupPiece returns while the bake is still running.
            BakeSong(songData).Forget();
        }

        private async UniTask BakeSong(XMLStudioData xmlStudioData)
        {
            await PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.PreloadLocalScoreCoroutine(xmlStudioData, _subPieceId)
                .ToUniTask(this);
            var scoreBakingManager = PersistentSingletonPrefab<ScoreBakingManager>.Instance;
            // destroyCancellationToken cancels the bake if this object is destroyed mid-way.
            await scoreBakingManager.BakeScore(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore, _annotationIndex, AnnotationTypeFlags.Bakeable, DisplayMode.NormalMode, destroyCancellationToken);
        }
    }
}
