/*
 * A non-generic, serializable UnityEvent carrying one bool, so Unity can store it in component
 * fields.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class BoolUnityEvent : UnityEvent<bool>
{
}
