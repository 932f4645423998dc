/*
 * Test harness for local storage on the device. Start can wipe all PlayerPrefs (on by default) and
 * clear the local root directory. W or Button2 saves imageTexture as a PNG under the root, E or
 * Button3 loads it back into Image2, and Button4 clears the shown image and audio and deletes both
 * files. OnPrintButtonClick writes a small HTML page to the root and opens it as a file URL.
 * CheckForControllersCoroutine reports joystick names once a second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

using System;
using System.IO;
using System.Text;

using UnityEngine.SceneManagement;
using Melvotra.Utils;


public class DataSavingTest : MonoBehaviour
{
    /// <summary>
    /// When set, Start empties the whole local root directory through
    /// ProductDownloaderBehaviour.ClearInsideDirectory.
    /// </summary>
    public bool DeleteLocalStorageOnStart;


    /// <summary>
    /// True by default, so every Start wipes all PlayerPrefs, including the pitch and score
    /// selection keys the level selection screen reads.
    /// </summary>
    public bool DeletePlayerPrefsOnStart = true;


    public Texture2D imageTexture;
    public Texture2D imageTexture2;

    public Image Image1;
    public Image Image2;


    /// <summary>
    /// One file name shared by StoreCurrentImage, RetreiveImage and DeleteImage, so all three act
    /// on the same file under the root.
    /// </summary>
    string testImageName = "365.png";
    string testAudioName = "audio.mp3";
    /// <summary>
    /// Chooses whether DeleteSong removes the .wav or the .mp3 file.
    /// </summary>
    public bool StoreAsRecording = true;

    bool SongIsPlaying;






    bool tokenSent;

    int xxx;

    void Awake()
    {
    }

    /// <summary>
    /// Remembers the last joystick state so the connect and disconnect logs fire only on a change.
    /// </summary>
    bool connected;


    public Text JoystickText;
    /// <summary>
    /// Every second, builds a line with a running counter and all joystick names, logs transitions
    /// between none and some joysticks, and appends Input.anyKeyDown while one is connected.
    /// </summary>
    private IEnumerator CheckForControllersCoroutine()
    {

        int z=0;
        while (true)
        {
            string[] names = Input.GetJoystickNames();
            string a;
            a = (++z).ToString() + ": ";

            for (var i = 0; i < names.Length; i++)
            {
                a += names[i] + ", ";
            }

            if (!connected && names.Length != 0)
            {
                connected = true;
                Debug.Log("Connected");
            }
            else if (connected && names.Length == 0)
            {
                connected = false;
                Debug.Log("Disconnected");
            }

            if (connected)
            {
                a += " RES: " + Input.anyKeyDown.ToString();
            }
            JoystickText.text = a;

            yield return new WaitForSeconds(1);

        }
    }



    void Start()
    {


        if (DeletePlayerPrefsOnStart)
        {
            // Runs before the storage wipe, so both resets happen in the same Start when both
            // flags are set.
            PlayerPrefs.DeleteAll();
        }



        if (DeleteLocalStorageOnStart)
        {
            ProductDownloaderBehaviour.ClearInsideDirectory(FileUtils.GetRootAddress());
        }



    }


    public void NativeTest()
    {

    }


    public void WebHookTest()
    {
    }

    public void OnRatePopUpClick(int res)
    {
        Debug.Log("OnRatePopUpClick: " + res.ToString());
    }

    // The public methods that I use for testing instead of a slider for now:
    public void OnReturnHomeClick()
    {
        SceneManager.LoadScene((SETTINGS.PhoneMode ? SCENE_NAMES.ShopPhone : SCENE_NAMES.ShopRedesign).ToString());

    }

    public void OnPrintButtonClick()
    {

        string maHTML = "<!DOCTYPE html><html><head><title>My Score</title><body><h1>Hello</h1><p>World !</p></body></html>";
        // Any old copy is deleted first, then the page is written to the same root path and handed
        // to Application.OpenURL with the file scheme.
        string html_file_address = Path.Combine(FileUtils.GetRootAddress(), "PrintTest.html");
        if (File.Exists(html_file_address))
        {
            File.Delete(html_file_address);
        }
        File.WriteAllText(Path.Combine(FileUtils.GetRootAddress(), "PrintTest.html"), maHTML);
        Debug.Log("file://" + html_file_address);
        Application.OpenURL("file://" + html_file_address);
        Debug.Log("Done");

    }



    public void DownloadSong()
    {

    }

    public void PlaySong()
    {
    }


    public void Button1()
    {
    }
    public void Button2()
    {
        StoreCurrentImage();

    }

    public void Button3()
    {
        // Expects the PNG to exist already, because a null texture has no width for Sprite.Create
        // to read.
        imageTexture2 = RetreiveImage();
        Image2.sprite = Sprite.Create(imageTexture2, new Rect(0, 0, imageTexture2.width, imageTexture2.height), new Vector2(0, 0));
    }

    public void Button4()
    {
        Image2.sprite = null;

        // The sprite and audio clip are released before the files are deleted, so
        // UnloadUnusedAssets at the end finds nothing still using them.
        GameObject.Find("Main Camera").GetComponent<AudioSource>().Pause();
        GameObject.Find("Main Camera").GetComponent<AudioSource>().clip = null;


        DeleteImage();
        DeleteSong();

        Resources.UnloadUnusedAssets();
    }

    private void DeleteSong()
    {

        string resultAddress;



        // The file name is fixed; only the extension depends on StoreAsRecording.
        if (StoreAsRecording)
        {
            resultAddress = Path.Combine(FileUtils.GetRootAddress(), "asdasd.wav");
        }
        else
        {
            resultAddress = Path.Combine(FileUtils.GetRootAddress(), "asdasd.mp3");
        }

        if (File.Exists(resultAddress))
        {
            File.Delete(resultAddress);
            Debug.Log("Deleted Song");
        }
        else
        {
            Debug.Log("No Song to delete");
        }
    }

    private void DeleteImage()
    {
        string resultAddress = Path.Combine(FileUtils.GetRootAddress(), testImageName);
        if (File.Exists(resultAddress))
        {
            File.Delete(resultAddress);
            Debug.Log("Deleted Image");
        }
        else
        {
            Debug.Log("No Image to delete");
        }
    }


    // Update is called once per frame
    void Update()
    {
        // Only W and E do anything: W stores the image and E loads it into Image2. Q has no
        // action.
        if (Input.GetKeyDown(KeyCode.Q))
        {
        }

        else if (Input.GetKeyDown(KeyCode.W))
        {

            Debug.Log("Storing image");
            StoreCurrentImage();



        }

        else if (Input.GetKeyDown(KeyCode.E))
        {

            Debug.Log("Retrieving image");

            imageTexture2 = RetreiveImage();
            Image2.sprite = Sprite.Create(imageTexture2, new Rect(0, 0, imageTexture2.width, imageTexture2.height), new Vector2(0, 0));

        }


    }




    #region Stuff


    /// <summary>
    /// Encodes the UTF-8 bytes as Base64; for example, "Hi" becomes "SGk=".
    /// </summary>
    private string ToBase64(string input)
    {

        return Convert.ToBase64String(Encoding.UTF8.GetBytes(input));
    }


    private void StoreCurrentImage()
    {
        Debug.Log("Storing Texture");

        // A second store finds imageTexture already cleared by the first one and returns without
        // writing.
        if (imageTexture == null)
        {

            return;
        }

        string resultAveddress = Path.Combine(FileUtils.GetRootAddress(), testImageName);

        var byteArray = imageTexture.EncodeToPNG();


        File.WriteAllBytes(resultAveddress, byteArray);


        // Drops the references after writing, so the texture can be freed by UnloadUnusedAssets.
        imageTexture = null;
        Image1.sprite = null;
        Resources.UnloadUnusedAssets();


        Debug.Log("Texture is stored at " + resultAveddress);
    }

    private Texture2D RetreiveImage()
    {
        string resultAveddress = Path.Combine(FileUtils.GetRootAddress(), testImageName);

        Debug.Log("Retreiving Texture from " + resultAveddress);
        if (!File.Exists(resultAveddress))
        {
            Debug.Log("File doesn't exist here: " + resultAveddress);

            return null;

        }

        var fileData = File.ReadAllBytes(resultAveddress);
        // The 2 by 2 size is only a starting size, since LoadImage replaces it with the image's
        // own size.
        var tex = new Texture2D(2, 2);

        Debug.Log("Retreiving middle");

        tex.LoadImage(fileData); //..this will auto-resize the texture
        Debug.Log("Retreiving end");

        return tex;

    }




    #endregion


    public void OnMixButtonClick()
    {
        Debug.Log("OnMixButtonClick");

    }

    string mixJson = "{\r\n    \"event\": \"Video play\",\r\n    \"properties\": {\r\n        \"token\": \"YOUR_MIXPANEL_PROJECT_TOKEN\"\r\n    }\r\n}";
    string mixJson2 = "{\r\n    \"event\": \"Video play 2\",\r\n    \"properties\": {\r\n        \"token\": \"YOUR_MIXPANEL_PROJECT_TOKEN\"\r\n    }\r\n}";
    string projectToken = "YOUR_MIXPANEL_PROJECT_TOKEN";

}
