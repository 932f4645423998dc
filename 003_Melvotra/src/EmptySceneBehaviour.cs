/*
 * Waits for the end of the first frame, then loads the scene named by the SCENE_NAMES entry with
 * value 2 in phone mode or 1 otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Globalization;
using Melvotra.Framework;

public class EmptySceneBehaviour : MonoBehaviour
{
    void Start()
    {
        StartCoroutine(LoadScene0Coroutine());
    }

    IEnumerator LoadScene0Coroutine() {
        yield return new WaitForEndOfFrame();
        SceneManager.LoadScene(((SCENE_NAMES)(SETTINGS.PhoneMode ? 2 : 1)).ToString(CultureInfo.InvariantCulture));
    }

    void Update()
    {
        
    }
}
