/*
 * Downloads a texture as a MelvotraRequest with no form, by default 15 seconds per attempt and 45
 * seconds overall.
 */
using UnityEngine;
using UnityEngine.Networking;

public class TextureRequest : MelvotraRequest
{
	public TextureRequest(MonoBehaviour _owner, string url, float timeout = 15, float _maxCoroutineTime = 45, string _extraDebug = "DownloadTexture")
		: base(_owner, null, url, timeout, _maxCoroutineTime, _extraDebug) {

		}

	public TextureRequest(MonoBehaviour _owner, string url, string _extraDebug)
		: this(_owner, url, 15, 45, _extraDebug) { }

	protected override UnityWebRequest GetUnityWebRequest()
	{
		// A blank url returns null; the base coroutine then logs an error and ends.
		if (string.IsNullOrWhiteSpace(url)) return null;
		
		return UnityWebRequestTexture.GetTexture(resURL);
	}
}
