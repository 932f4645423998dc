using System;
using System.Diagnostics;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Melvotra.ScorePlayer.Rendering
{
    /// <summary>
    /// Spreads heavy work over frames: callers await EnsureSmoothFps, which yields once about 16 ms
    /// of the frame is used.
    /// </summary>
    public static class SmoothFrameRateEnsurer
    {
        private static readonly Stopwatch RenderingStopwatch = new();
        private static int lastFrameReset = -1;
        
        private static TimeSpan FrameProcessingLimit { get; } = TimeSpan.FromMilliseconds(16);
        private static CancellationTokenSource editorResetCancellationTokenSource = new();

        static SmoothFrameRateEnsurer()
        {
            RenderingStopwatch.Restart();
            // Keeps the stopwatch restarting every frame so elapsed time measures the current
            // frame, not idle time.
            UpdateStopwatch(editorResetCancellationTokenSource.Token).Forget();
        }

        public static async UniTask EnsureSmoothFps(CancellationToken cancellationToken)
        {
            if (RenderingStopwatch.ElapsedMilliseconds > FrameProcessingLimit.TotalMilliseconds)
            {
                await UniTask.NextFrame();
                //this is needed because it may need several frames per loop to go through all processings. We do not need to wait for each of them
                if (Time.frameCount != lastFrameReset)
                {
                    lastFrameReset = Time.frameCount;
                    RenderingStopwatch.Restart();
                }
            }

            // Checked after yielding so cancellation is seen even when no wait was needed.
            if (cancellationToken.IsCancellationRequested)
            {
                // Calling an IsCancellationRequested and throwing it inside an async method will make the UniTask to throw exception
                throw new OperationCanceledException();
            }
        }

        private static async UniTask UpdateStopwatch(CancellationToken cancellationToken)
        {
            while (Application.isPlaying)
            {
                await UniTask.NextFrame();
                await EnsureSmoothFps(cancellationToken);
            }
        }
    }
}
