/*
 * A non-generic, serializable UnityEvent carrying one int, so Unity can store it in component
 * fields.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class IntUnityEvent : UnityEvent<int>
{
}
