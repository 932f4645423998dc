/*
 * Forwards each call of the handler to the listeners in the serialized UnityEvent.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimatorEventBehaviour : MonoBehaviour
{
    [SerializeField] public UnityEvent OnAnimationEvent;
    public void AnimationEventHandler()
    {
        OnAnimationEvent?.Invoke();
    }
}
