/*
 * Startup scene behaviour. Awake clears the full-screen image on Mac or PC, initialises debug
 * output and forces full screen once. Start then loads a shop scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Globalization;


public class InitSceneManagerBehaviour : MonoBehaviour
{
    public RawImage FullScreenImage;
    private void Awake()
    {
        if(MyPlatform.MAC || MyPlatform.PC)
        {
            FullScreenImage.texture = null;
        }

        CustomDebug.Initialize();
        

        // A missing key reads as 0, so only the first run forces full screen; later runs skip this
        // block.
        if (PlayerPrefs.GetInt("HasForcedFullScreen", 0) == 0)
        {
            ScreenManager.SetFullScreen(true);
            PlayerPrefs.SetInt("HasForcedFullScreen", 1);
            PlayerPrefs.Save();
        }
    }
    void Start()
    {
        // PhoneMode chooses between the phone and redesigned shop scenes.
        SceneManager.LoadScene((SETTINGS.PhoneMode ? SCENE_NAMES.ShopPhone : SCENE_NAMES.ShopRedesign).ToString(CultureInfo.InvariantCulture));
    }
}
