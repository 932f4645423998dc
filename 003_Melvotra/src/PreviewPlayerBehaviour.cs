using Melvotra.Framework;
using UnityEngine;

/// <summary>
/// Plays one preview at a time (a shop preview, a shared or a local recording) through the native
/// audio stream, and tells the client that asked for it when the stream loads, plays and stops.
/// The native side answers Load, Start and Stop later through AudioStateCallback.
/// </summary>
public class PreviewPlayerBehaviour : PersistentSingletonPrefab<PreviewPlayerBehaviour>
{
    // Status codes of the native audio stream callback.
    private const int STREAM_LOADED = 1;
    private const int STREAM_LOAD_FAILED = 2;
    private const int STREAM_STARTED = 3;
    private const int STREAM_STOPPED = 4;
    private const int STREAM_FINISHED = 5;

    private enum StreamState { Idle, Loading, Playing }

    /// <summary>
    /// The view that shows the state of the current stream. A list rebuilt while a recording plays
    /// hands its new row in here.
    /// </summary>
    public IPreviewPlayerClient client { get; set; }

    private StreamState state = StreamState.Idle;
    private string streamPath = "";

    /// <summary>
    /// url names the track; streamUrl, when given, is what is actually fetched (a signed link for
    /// a stored recording). Any other client is told first that its stream stopped.
    /// </summary>
    public void Play(string url, IPreviewPlayerClient newClient, string streamUrl = null)
    {
        if (HasClient && client != newClient)
        {
            client.StoppedPlaying();
        }
        client = newClient;
        streamPath = string.IsNullOrEmpty(streamUrl) ? url : streamUrl;

        if (IsRemote(streamPath) && !PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
        {
            state = StreamState.Idle;
            client.StoppedPlaying();
            NativeWrapper.ShowAlert(VOCABULARY.NoInternetConnection.Get(), VOCABULARY.InternetConnectionRequired.Get());
            return;
        }

        state = StreamState.Loading;
        client.StartedLoading();
        NativeWrapper.NativeAudioStreamLoad(streamPath);
    }

    /// <summary>
    /// Moves the running stream to another view (a panel that replaces the one that started it),
    /// showing it in the state the old view had.
    /// </summary>
    public void ChangeClient(IPreviewPlayerClient newClient, AudioButtonState buttonState)
    {
        client = newClient;
        switch (buttonState)
        {
            case AudioButtonState.Loading:
                client.StartedLoading();
                break;
            case AudioButtonState.Play:
                client.StartedPlaying();
                break;
            default:
                client.StoppedPlaying();
                break;
        }
    }

    public static void Stop()
    {
        PreviewPlayerBehaviour player = Instance;
        if (player.state != StreamState.Idle)
        {
            NativeWrapper.NativeAudioStreamStop();
            player.state = StreamState.Idle;
        }
        if (player.HasClient)
        {
            player.client.StoppedPlaying();
        }
    }

    /// <summary>
    /// Stops and forgets the client, for screens that rebuild their preview buttons.
    /// </summary>
    public static void Reset()
    {
        Stop();
        Instance.client = null;
    }

    /// <summary>
    /// Also releases the stream, so a recording file it held can be deleted.
    /// </summary>
    public static void Unload()
    {
        Reset();
        NativeWrapper.NativeAudioStreamUnload();
        Instance.streamPath = "";
    }

    /// <summary>
    /// Called by the native audio stream. Events that do not fit the current state (those of a
    /// stream already stopped or replaced) are ignored.
    /// </summary>
    public static void AudioStateCallback(int status, string data)
    {
        Instance.OnAudioState(status, data);
    }

    private void OnAudioState(int status, string data)
    {
        switch (status)
        {
            case STREAM_LOADED:
                if (state != StreamState.Loading) return;
                if (HasClient) client.LoadingSuccessful();
                NativeWrapper.NativeAudioStreamStart();
                break;
            case STREAM_LOAD_FAILED:
                if (state != StreamState.Loading) return;
                Debug.LogError("PreviewPlayerBehaviour: cannot load " + data);
                state = StreamState.Idle;
                if (HasClient) client.StoppedPlaying();
                break;
            case STREAM_STARTED:
                if (state != StreamState.Loading) return;
                state = StreamState.Playing;
                if (HasClient) client.StartedPlaying();
                break;
            case STREAM_STOPPED:
            case STREAM_FINISHED:
                if (state != StreamState.Playing) return;
                state = StreamState.Idle;
                if (HasClient) client.StoppedPlaying();
                break;
        }
    }

    /// <summary>
    /// Sent by NetworkManagerBehaviour: a stream from the web cannot go on.
    /// </summary>
    public void OnInternetNotAvailable()
    {
        if (state != StreamState.Idle && IsRemote(streamPath))
        {
            Stop();
        }
    }

    /// <summary>
    /// A view destroyed with its scene is no longer told anything.
    /// </summary>
    private bool HasClient => client is Object view ? view != null : client != null;

    private static bool IsRemote(string path) => !string.IsNullOrEmpty(path) && path.Contains("://") && !path.StartsWith("file://");
}
