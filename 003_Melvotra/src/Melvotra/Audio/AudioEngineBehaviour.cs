/*
 * Keeps one persistent Unity object that drives the MelvotraAudio engine and asks for microphone
 * access. It is created before the first scene loads. Its Update waits some frames, then calls
 * UiTick every frame, and the first call that succeeds sets LibraryLoaded, which every public
 * method checks before calling the engine. A missing native entry point sets a latch that stops
 * all later attempts. EnableInput runs a coroutine that polls the permission status; a shared
 * RequestingMicrophoneCapture flag lets only one request poll at a time. On quit, Teardown stops
 * the engine and clears its debug callback.
 */
using System;
using System.Collections;
using System.Threading;
using UnityEngine;

namespace Melvotra.Audio
{
	public class AudioEngineBehaviour : Framework.PersistentSingletonPrefab<AudioEngineBehaviour>
	{
		/// <summary>
		/// Set while one RequestMicrophoneCapture coroutine is polling; other requests wait until
		/// it is cleared.
		/// </summary>
		private bool RequestingMicrophoneCapture;
		private bool InputEnabled;
		/// <summary>
		/// Counts Update calls from the start and keeps counting after the wait is over; a long
		/// keeps it from overflowing.
		/// </summary>
		private long RenderedFrames;
		private bool LibraryLoaded;
		private bool EntryPointNotFound;

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		private static void OnBeforeSceneLoad()
		{
			// Instance is read only for its side effect, so whatever its getter does to set up the
			// singleton happens before any scene loads.
			var instance = Instance;
		}

		private static void Teardown()
		{
			// Unlike the public methods, Teardown does not check LibraryLoaded before calling the
			// engine.
			MelvotraAudio.AudioEngine.Stop();
			// IntPtr.Zero hands the engine a null function pointer in place of the registered
			// debug callback.
			MelvotraAudio.AudioEngine.SetDebugFunction(IntPtr.Zero);
		}

		private void OnApplicationQuit()
		{
			Teardown();
		}

		private void Update()
		{
			// If we are missing an entry point, performing all these calls again just results in the same error.
			if (EntryPointNotFound)
			{
				return;
			}

			// Wait a few frames before calling into MelvotraAudio, just
			// because we have seen weird crashes or access violations
			// when we called into MelvotraAudio before all our Unity assets are loaded.
			if (RenderedFrames++ <= 10)
			{
				// The old value is compared before the increment, so Update returns while the
				// count is 0 through 10 and UiTick first runs on the 12th call.
				return;
			}

			try
			{
				MelvotraAudio.AudioEngine.UiTick();
				// Setting this on the first successful tick is what makes StartIO, StopIO,
				// EnableInput, DisableInput and frameTime do anything.
				LibraryLoaded = true;
			}
			catch (EntryPointNotFoundException)
			{
				UnityEngine.Debug.Log("[error] MelvotraAudio could not be loaded");
				// Latches for the life of the object, so the check at the top of Update skips
				// every later frame.
				EntryPointNotFound = true;
			}

		}

		/// <summary>
		/// Reads 0 until the first UiTick has succeeded.
		/// </summary>
		public double frameTime => LibraryLoaded ? MelvotraAudio.AudioEngine.GetFrameTime() : 0;

		public void StartIO()
		{
			if (!LibraryLoaded)
			{
				return;
			}

			MelvotraAudio.AudioEngine.Start();
		}

		public void StopIO()
		{
			if (!LibraryLoaded)
			{
				return;
			}

			MelvotraAudio.AudioEngine.Stop();
		}
			  

		/// <summary>
		/// Returns a no-op action if the library is not loaded. Otherwise it returns an action that
		/// cancels the permission request. On Authorized it turns native input on and reports true;
		/// any other final status reports false and opens the microphone-permission dialog.
		/// </summary>
		public Action EnableInput(Action<bool> onFinished)
		{
			if (!LibraryLoaded)
			{
				return () => { };
			}

			CancellationTokenSource tokenSource = new CancellationTokenSource();

			StartCoroutine(RequestMicrophoneCapture(result =>
			{
				if (result == MelvotraAudio.DevicePermissions.MicrophoneCaptureResult.Authorized)
				{
					MelvotraAudio.AudioEngine.EnableInput(true);
					onFinished?.Invoke(true);
				}
				else
				{
					onFinished?.Invoke(false);
					ShowMicrophonePermissionDialog();
				}
			}, tokenSource.Token));
			return () => { tokenSource.Cancel(); };
			
		}

		public void DisableInput()
		{
			if (!LibraryLoaded)
			{
				return;
			}

			// Clearing the flag makes a running request stop polling without calling back; a
			// waiting request then goes on to make its own request.
			RequestingMicrophoneCapture = false;
			MelvotraAudio.AudioEngine.EnableInput(false);
		}

		/// <summary>
		/// Uses the ScreenManager popup when a ScreenManager exists. That popup's Settings button
		/// closes it and opens the microphone settings. With no ScreenManager, the
		/// DefaultStudioPopup is filled with the same texts and a settings target.
		/// </summary>
		private void ShowMicrophonePermissionDialog()
		{
			if (!LibraryLoaded)
			{
				return;
			}

			if (BasicObjects.Instance.ScreenManager != null)
			{
				BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
				
				BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(VOCABULARY.MicorphoneAccessRequired.Get(),
					VOCABULARY.AllowMicrophoneInSettings.Get(),
					new UniversalPopupBehaviour.ButtonData
					{
						caption = VOCABULARY.Settings.Get(),
						isHighlighted = true,
						callback = () =>
						{
							BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
							NativeWrapper.RedirectToMicrophoneAccessInSettings();
						}
					}, new UniversalPopupBehaviour.ButtonData
					{
						caption  = VOCABULARY.Cancel.Get(),
						callback = BasicObjects.Instance.ScreenManager.UniversalPopup.DefaultCallback
					});

				return;
			}

			BasicObjects.Instance.PopupInitializer.OpenPopup(BasicObjects.Instance.PopupInitializer.DefaultStudioPopup);
			
			BasicObjects.Instance.PopupInitializer.DefaultStudioPopup.GetComponent<DefaultStudioPopupBehaviour>()
				.FillDataWithUrl(VOCABULARY.MicorphoneAccessRequired.Get(), VOCABULARY.AllowMicrophoneInSettings.Get(),
					VOCABULARY.Settings.Get(), DefaultStudioPopupBehaviour.Settings_Microphone);
		}

		/// <summary>
		/// Waits while another request is active, then sets the shared flag, starts the native
		/// request, and reads its status once per frame until it is no longer Pending. The callback
		/// runs only if the request is still active, meaning it was not cancelled and DisableInput
		/// has not cleared the flag.
		/// </summary>
		private IEnumerator RequestMicrophoneCapture(Action<MelvotraAudio.DevicePermissions.MicrophoneCaptureResult> result, CancellationToken cancelToken)
		{
			if (!LibraryLoaded)
			{
				yield break;
			}

			Func<bool> IsRequestActive = () => RequestingMicrophoneCapture && !cancelToken.IsCancellationRequested;

			// Waits for another invocation of RequestMicrophoneCapture to finish
			while (IsRequestActive())
			{
				yield return null;
			}

			// A request cancelled while waiting returns here without touching the flag, because it
			// never set it.
			if (cancelToken.IsCancellationRequested)
			{
				UnityEngine.Debug.Log("[info] AudioEngineBehaviour.RequestMicrophoneCapture | Cancelled");
				yield break;
			}

			RequestingMicrophoneCapture = true;
			MelvotraAudio.DevicePermissions.RequestMicrophoneCapture();

			var requestResult = MelvotraAudio.DevicePermissions.MicrophoneCaptureResult.Pending;
			do
			{
				// The do-while yields one frame before the first status read, so the result always
				// arrives on a later frame.
				yield return null;
				requestResult = MelvotraAudio.DevicePermissions.GetMicrophoneCaptureStatus();
			} while (IsRequestActive() && requestResult == MelvotraAudio.DevicePermissions.MicrophoneCaptureResult.Pending);

			if (IsRequestActive()) {
				result(requestResult);
			} else {
				UnityEngine.Debug.Log("[info] AudioEngineBehaviour.RequestMicrophoneCapture | Cancelled");
			}

			// The flag is reset whether the callback ran or not, so the next waiting request can
			// go ahead.
			RequestingMicrophoneCapture = false;
		}
	}
}
