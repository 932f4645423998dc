using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the devices connected to the account and removes one on request. Opened when the device
/// limit blocks a login or an app start, where removing a device lets the user continue and
/// closing gives up, and from the profile to manage devices.
/// </summary>
public class ActiveDevicesPanelBehaviour : PanelBase
{
    public Text TitleText;
    public Text SubtitleText;
    public RectTransform Content;
    /// <summary>
    /// Line with the device name; its button removes the device.
    /// </summary>
    public TextWrapperBehaviour DeviceLinePrefab;
    public PreloaderWithDelayBehaviour Preloader;

    private List<UserActiveDeviceData> devices = new List<UserActiveDeviceData>();
    private string email = "";
    private bool isProfileMode;
    private Action onDeviceRemoved;
    private Action onDeclined;
    private bool isRemoving;

    /// <summary>
    /// The user is logged out at this point, so the email comes from the login reply; removing a
    /// device logs in again.
    /// </summary>
    public void SetActiveDevicesForLogin(string email, List<UserActiveDeviceData> devices, Action relogin)
    {
        Set(email, devices, false, VOCABULARY.ActiveDevicesLoginSubtitle.Get(), relogin, null);
    }

    public void SetActiveDevicesForStart(List<UserActiveDeviceData> devices, Action onDeviceRemoved, Action onDeclined)
    {
        Set("", devices, false, VOCABULARY.ActiveDevicesStartSubtitle.Get(), onDeviceRemoved, onDeclined);
    }

    public void SetActiveDevicesForProfile(List<UserActiveDeviceData> devices)
    {
        Set("", devices, true, string.Format(VOCABULARY.ActiveDevicesNumber.Get(), devices.Count), null, null);
    }

    private void Set(string email, List<UserActiveDeviceData> devices, bool isProfileMode, string subtitle, Action onDeviceRemoved, Action onDeclined)
    {
        this.email = email;
        this.devices = new List<UserActiveDeviceData>(devices);
        this.isProfileMode = isProfileMode;
        this.onDeviceRemoved = onDeviceRemoved;
        this.onDeclined = onDeclined;

        TitleText.text = VOCABULARY.ManageMyDevices.Get();
        SubtitleText.text = subtitle;
        Preloader.Disable();
        FillLines();
    }

    private void FillLines()
    {
        TransformUtils.DestroyChildren(Content, true);
        float top = 0;
        foreach (var device in devices)
        {
            var line = Instantiate(DeviceLinePrefab, Content);
            line.SetText(device.DeviceName);
            line.GetComponent<Button>().onClick.AddListener(() => OnRemoveDeviceClick(device));

            var rect = line.GetRectTransform();
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -top);
            top += rect.rect.height;
        }
        Content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, top);
    }

    public void OnRemoveDeviceClick(UserActiveDeviceData device)
    {
        if (!isRemoving)
            StartCoroutine(RemoveDeviceCoroutine(device));
    }

    /// <summary>
    /// In the profile the list stays open and shrinks; a blocked login or start continues at once.
    /// </summary>
    private IEnumerator RemoveDeviceCoroutine(UserActiveDeviceData device)
    {
        isRemoving = true;
        Preloader.StartWithDelay(PreloaderDelayType.NoDelay);

        yield return BasicObjects.Instance.SettingsManager.RemoveUserDevice(device, email);
        devices.Remove(device);

        Preloader.FadeOutAndDisable();
        isRemoving = false;

        if (isProfileMode)
        {
            SubtitleText.text = string.Format(VOCABULARY.ActiveDevicesNumber.Get(), devices.Count);
            FillLines();
            BasicObjects.Instance.ScreenManager.Profile.UpdateActiveDevices();
        }
        else
        {
            onDeclined = null;
            BasicObjects.Instance.ScreenManager.ClosePanel(this);
            onDeviceRemoved?.Invoke();
        }
    }

    /// <summary>
    /// Closing without removing a device gives up the blocked login or start.
    /// </summary>
    public void OnCloseClick()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
        onDeclined?.Invoke();
    }
}
