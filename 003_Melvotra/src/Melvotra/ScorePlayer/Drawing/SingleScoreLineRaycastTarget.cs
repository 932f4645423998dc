using Melvotra.UI.Components;
using UnityEngine;

namespace Melvotra.ScorePlayer.Drawing
{
    /// <summary>
    /// Hit area of a score line: a raycast that lands on it tells the annotation editor which line
    /// is under the pointer.
    /// </summary>
    [RequireComponent(typeof(UiRaycastCollider))]
    public class SingleScoreLineRaycastTarget : MonoBehaviour
    {
        public SingleScoreLineBehaviour ScoreLine { get; private set; }

        private void Awake()
        {
            ScoreLine = GetComponentInParent<SingleScoreLineBehaviour>();
        }
    }
}
