/*
 * Pools score line behaviours in one Unity ObjectPool that instantiates the prefab under the
 * default container. Lines are activated on Get and deactivated on release. The pool starts with
 * capacity 20, keeps at most 10000 inactive lines, and does not check for double release.
 */
using System;
using Melvotra.ScorePlayer.Drawing;
using UnityEngine;
using UnityEngine.Pool;

namespace Melvotra.ScorePlayer.Pooling
{
    public class LinePoolerBehaviour : IDisposable
    {
        private readonly ObjectPool<SingleScoreLineBehaviour> _singleScoreLinePool;
        private readonly Transform _defaultContainer;

        public LinePoolerBehaviour(Transform defaultContainer, SingleScoreLineBehaviour singleScoreLinePrefab)
        {
            _defaultContainer = defaultContainer;

            _singleScoreLinePool = new ObjectPool<SingleScoreLineBehaviour>(
                () => UnityEngine.Object.Instantiate(singleScoreLinePrefab, _defaultContainer),
                item => item.gameObject.SetActive(true), item => item.gameObject.SetActive(false),
                item =>
                {
                    // Skips items Unity already reports as destroyed, so reading gameObject does
                    // not throw.
                    if (item != null)
                    {
                        UnityEngine.Object.Destroy(item.gameObject);
                    }
                },
                false, 20, 10000
            );
        }


        public void Dispose()
        {
            _singleScoreLinePool.Dispose();
        }

        public SingleScoreLineBehaviour GetSingleScoreLine()
        {
            return _singleScoreLinePool.Get();
        }

        /// <summary>
        /// The line goes back under the default container and releases its annotations before the
        /// pool deactivates it, so it is under the shared container when next handed out.
        /// </summary>
        public void ReleaseSingleScoreLine(SingleScoreLineBehaviour singleScoreLine)
        {
            singleScoreLine.RectTransform.SetParent(_defaultContainer);
            singleScoreLine.ReleaseAnnotations();
            _singleScoreLinePool.Release(singleScoreLine);
        }
    }
}
