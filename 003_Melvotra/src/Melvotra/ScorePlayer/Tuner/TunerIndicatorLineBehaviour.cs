/*
 * Declares an empty component with no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Melvotra.ScorePlayer.Tuner
{
    public class TunerIndicatorLineBehaviour : MonoBehaviour
    {
    }
}
