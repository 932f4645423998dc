/*
 * Handles the notification permission flow and reports the result to analytics. Here permission is
 * reported as absent with the status "Unsupported", so IsRequestNeeded is true on Android, iOS and
 * the editor. A request completes at once in the editor and through a coroutine elsewhere.
 * Completion invokes the callback, then sends the status event and updates the analytics profile.
 */
using System;
using System.Collections;
using Melvotra;
using Melvotra.Framework;
using UnityEngine;

public class NotificationManagerBehaviour : MonoBehaviour
{
    private bool isWaitingFromSettings;

    private Action callback;

    public static bool HasPermission => false;

    public static string GetPermissionStatus()
    {
        return "Unsupported";
    }

    /// <summary>
    /// True exactly on Android, iOS and the editor, because HasPermission is always false.
    /// </summary>
    public static bool IsRequestNeeded => (MyPlatform.ANDROID || MyPlatform.IOS || MyPlatform.EDITOR) && !HasPermission;

    private void Awake()
    {
    }

    public void RequestPermissionOrOpenSettings(Action callback)
    {
        // The editor completes here. Other platforms complete through the request coroutine.
        if (MyPlatform.EDITOR)
        {
            OnComplete(callback);
            return;
        }

        StartCoroutine(RequestPermissionCoroutine(callback));
    }

    private IEnumerator RequestPermissionCoroutine(Action callback)
    {
        OnComplete(callback);

        yield break;
    }

    public void OpenSettings()
    {
    }

    private void OpenSettingsWithCallback(Action callback)
    {
        // Only mobile platforms record a pending return from settings; other platforms complete at
        // once.
        if (MyPlatform.ANDROID || MyPlatform.IOS)
        {
            isWaitingFromSettings = true;
            this.callback = callback;

            OpenSettings();
        }
        else
        {
            OnComplete(callback);
        }
    }

    private void OnApplicationFocus(bool focus)
    {
        if (focus && isWaitingFromSettings)
        {
            isWaitingFromSettings = false;
        }
    }

    private IEnumerator DelayedReturnFromSettings(Action callback)
    {
        // Three frames pass before completion runs.
        yield return null;
        yield return null;
        yield return null;

        OnComplete(callback);
    }

    private void OnComplete(Action callback)
    {
        callback?.Invoke();
        callback = null;

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.NotificationsPermissionChanged, "Status", GetPermissionStatus());
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfileNotificationasPermissionStatus();
    }
}
