/*
 * Debug overlay that survives scene loads and draws a button near the bottom-left of the screen;
 * pressing it loads the NewSheetRendering scene and then destroys this object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Melvotra.ScorePlayer.Debug
{
    public class DebugGoBackToNewPlayer : MonoBehaviour
    {
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        private void OnGUI()
        {
            float y = Screen.height - 120;
            if (GUI.Button(new Rect(100, y, 150, 100), "Go back to New Player"))
            {
                SceneManager.LoadScene("NewSheetRendering");
                Destroy(gameObject);
            }
        }
    }
}
