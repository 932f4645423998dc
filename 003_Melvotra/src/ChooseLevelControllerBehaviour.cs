/*
 * Builds the level selection screen for the current song, or skips it and starts a score at once.
 * Start sets up orientation and the preloader, and leaves for the shop scene when no
 * ProductDownloaderBehaviour exists. Otherwise it runs InitSceneInAFrame, which loads the song's
 * studio data and picks one of these: a pending auto-open score, pitch group buttons, a plain
 * grid, a two-row music theory layout, or the only score. Every path that starts a level goes
 * through OnChooseLevelClick, which blocks a second start. Shared state is the static
 * AutoOpenScoreId, per-song PlayerPrefs keys, and the persistent downloader and studio data holder
 * singletons.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine.SceneManagement;
using System.Globalization;

using Melvotra.Framework;

public class ChooseLevelControllerBehaviour : MonoBehaviour
{
    /// <summary>
    /// Static, so it survives scene loads. A nonzero value makes InitSceneInAFrame open the score
    /// with that ScoreId once, and it is reset to 0 whether or not a match is found.
    /// </summary>
    public static int AutoOpenScoreId = 0;
    public GameObject GraphicsContainer;
    public RectTransform HomeButton;
    public RectTransform ScrollViewContent;
    public ScrollRect ScrollView;
    public ChooseLevelButtonBehaviour ScoreButtonPrefab;
    /// <summary>
    /// Taken from the persistent singleton in Start; when it is null the scene is left for the shop
    /// before anything else runs.
    /// </summary>
    private ProductDownloaderBehaviour ProductDownloader;
    /// <summary>
    /// Filled by InitSceneInAFrame. OnReturnToShopButtonClick and LoadLocalScoreCoroutine read it,
    /// so they depend on that load having happened.
    /// </summary>
    private XMLStudioData xmlStudioData;

    /// <summary>
    /// Root of the music theory layout, shown instead of GraphicsContainer when
    /// MusicTheoryRythmsNumber is zero or more.
    /// </summary>
    public GameObject MTSceneContainer;
    /// <summary>
    /// ScoreContainer1 takes the first MusicTheoryRythmsNumber music theory buttons and
    /// ScoreContainer2 takes the rest.
    /// </summary>
    public RectTransform ScoreContainer1;
    public RectTransform ScoreContainer2;
    public Text MTTitle;
    public Text PinkText1;
    public Text PinkText2;
    public Text GreyText1;
    public Text GreyText2;
    public RawImage MusicTheoryCover;

    public GameObject FullScreenPreloader;
    /// <summary>
    /// Button prefab for the music theory rows; ScoreButtonPrefab is used for the scroll grid.
    /// </summary>
    public ChooseLevelButtonBehaviour MTScoreButtonPrefab;

    /// <summary>
    /// Both containers are hidden and the preloader is shown at the end, so no part of the menu
    /// appears until InitSceneInAFrame decides which layout, if any, to reveal.
    /// </summary>
    private void HandleScreenOrientation() {

        if (MyPlatform.ANDROID) {
            // We always go to fullscreen for Android
            Screen.fullScreen = true;

        }

        if (SETTINGS.PhoneMode) {


            // We don't know about Android here but it should be OK with this backwards call
            if (MyPlatform.ANDROID) {
                // On Android the orientation is first pinned to LandscapeLeft. The autorotate
                // flags then allow only the two landscape directions, and AutoRotation is set last
                // so rotation stays within those limits.
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }

            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;
            Screen.autorotateToPortraitUpsideDown = false;
            Screen.autorotateToPortrait = false;


            // Just for android, it's weird
            if (MyPlatform.ANDROID) {
                Screen.orientation = ScreenOrientation.AutoRotation;
            }

        }
        else {

            // Go back to big home button if needed
            HomeButton.sizeDelta = new Vector2(160, 160);


        }


        GraphicsContainer.SetActive(false);
        MTSceneContainer.SetActive(false);
        FullScreenPreloader.SetActive(true);

    }
    void Start()
    {
        HandleScreenOrientation();
        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);


        ProductDownloader = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance;

        // Without the persistent downloader there is no current song to show. The shop scene for
        // phone or tablet mode is loaded and Start returns before the coroutine is started.
        if (ProductDownloader == null)
        {
            // Start the scene from this state
            SceneManager.LoadScene((SETTINGS.PhoneMode ? SCENE_NAMES.ShopPhone : SCENE_NAMES.ShopRedesign).ToString());
            return;
        }

        if (SETTINGS.PhoneMode) {
            // In phone mode, any SafeAreaAdjusterBehaviour in the scene reapplies its safe area
            // after the orientation settings above; if none is found, nothing is done.
            SafeAreaAdjusterBehaviour acutualSafeAreaBehaviour = FindObjectOfType<SafeAreaAdjusterBehaviour>();
            if (acutualSafeAreaBehaviour != null) {
                acutualSafeAreaBehaviour.ModifySafeArea();
            }
        }




        StartCoroutine(InitSceneInAFrame());

    }

    /// <summary>
    /// Reads the song's studio data and either opens a score through OnChooseLevelClick or builds
    /// the menu buttons. Each branch that opens a score ends the coroutine with yield break.
    /// </summary>
    private IEnumerator InitSceneInAFrame()
    {
        // Downloader holds game data and keeps it persistent

        yield return null;
        // The two empty frames let the preloader from HandleScreenOrientation render before the
        // synchronous load below.
        yield return null;





        // numberOfScores is captured here, before any name rewrite, and is later used for grid
        // sizing.
        xmlStudioData = ProductDownloaderBehaviour.LoadLocalStudioDataById(ProductDownloader.CurrentSongId);

        int numberOfScores = xmlStudioData.Scores.Count;

        if (!string.IsNullOrEmpty(xmlStudioData.PitchScore)) {

            // Add the defult detail first

            if ((!(xmlStudioData.Scores[0].Name.English.Contains("|")) || xmlStudioData.Scores[0].Name.English.Split('|').Length < 4)) {

                // Pitch songs encode each English name as four pipe-separated fields: pitch shift,
                // pitch group, group string and display name. Only Scores[0] is checked, so at
                // least one score is needed. Example: with PitchScore "X", the name "2" becomes
                // "2|0|X|" followed by the song name. The first field must be an integer, because
                // later code reads it with int.Parse, which throws otherwise.
                for (int i = 0; i < xmlStudioData.Scores.Count; i++) {
                    string oldInfo = xmlStudioData.Scores[i].Name.English;
                    string thirdPart = oldInfo + "|0|" + xmlStudioData.PitchScore + "|";

                    xmlStudioData.Scores[i].Name = thirdPart + ProductDownloader.GetSongNameBySongId(ProductDownloader.CurrentSongId);
                    Debug.Log("CHANGING " + oldInfo + " to " + xmlStudioData.Scores[i].Name.English);
                }


                // The rewritten names are saved back for this song, so the next visit finds four
                // fields and skips this step.
                ProductDownloaderBehaviour.SaveXmlStudioDataFromSongWithId(xmlStudioData, ProductDownloader.CurrentSongId);
                Debug.Log("Updated: " + ProductDownloader.GetSongNameBySongId(ProductDownloader.CurrentSongId).English);

                yield return null;


            }



        }




        // The match is by ScoreId, but OnChooseLevelClick receives the list index i.
        if (AutoOpenScoreId != 0) {
            // find the scoreId
            for (int i = 0; i < xmlStudioData.Scores.Count; i++) {
                if (xmlStudioData.Scores[i].ScoreId == AutoOpenScoreId) {

                    Debug.Log("Found score.");

                    // Cleared before opening, so a later visit to this scene does not open the
                    // same score again.
                    AutoOpenScoreId = 0;

                    // open it
                    if (!string.IsNullOrEmpty(xmlStudioData.PitchScore)) {


                        string fullInfo = xmlStudioData.Scores[i].Name.English;
                        // Field 0 is saved as the selected pitch shift under a key made of the
                        // song id and field 1. Keys of the same shape, with the group number, are
                        // read further down.
                        string pitchGroupString = fullInfo.Split('|')[1];
                        int pitchShiftNumber = int.Parse(fullInfo.Split('|')[0]);

                        PlayerPrefs.SetInt("SelectedBigPitchShiftForSong_Group" + PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() + "_" + pitchGroupString, pitchShiftNumber);
                        PlayerPrefs.Save();


                    }


                    OnChooseLevelClick(i);
                    // Then stop whole thing
                    yield break;
                }
            }
            // Reached only when no score had a matching ScoreId; the request is dropped and the
            // normal menu logic continues.
            AutoOpenScoreId = 0;
        }




        // Pitch path: one button per pitch group rather than per score, each pointing to the score
        // whose pitch shift matches the one saved for that group.
        if (!string.IsNullOrEmpty(xmlStudioData.PitchScore)) {

            // Here, there can only be one pitch group per level
            int maxPitchGroup = 0;
            // Finds the highest group number in field 1. For example, groups 0, 0, 1, 1 give
            // maxPitchGroup 1 and two buttons. Each name needs at least three fields here.
            for (int i = 0; i < xmlStudioData.Scores.Count; i++) {

                string fullInfo = xmlStudioData.Scores[i].Name.English;

                int pitchShiftNumber = int.Parse(fullInfo.Split('|')[0]);
                int pitchGroup = int.Parse(fullInfo.Split('|')[1]);
                string pitchGroupString = fullInfo.Split('|')[2];

                maxPitchGroup = Mathf.Max(maxPitchGroup, pitchGroup);
            }




            // With a single group there is nothing to choose, so the saved pitch shift for group 0
            // (default 0) selects the score to open.
            if (maxPitchGroup == 0) {
                Debug.Log("only one pitch group");



                // There's nothing to choose here! go to the previous pitched/unpitched thing

                int selectedBigPitchShiftForSong_Group = PlayerPrefs.GetInt("SelectedBigPitchShiftForSong_Group" + PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() + "_" + "0", 0);

                int indexOfTheCorrespondingScore = 0;
                // There is no break, so the last score whose field 0 equals the saved shift wins;
                // if none matches, index 0 is opened.
                for (int i = 0; i < xmlStudioData.Scores.Count; i++) {

                    if (selectedBigPitchShiftForSong_Group == int.Parse(xmlStudioData.Scores[i].Name.English.Split('|')[0])) {
                        indexOfTheCorrespondingScore = i;

                    }

                }

                OnChooseLevelClick(indexOfTheCorrespondingScore);

                yield break;

            }

            Debug.Log("multiple pitch groups, maxPitchGroup = " + maxPitchGroup.ToString());


            // When returning from autoplay with autoplay on for the starting folder, the last
            // played level is reopened. The saved value is a ScoreId, with -1 meaning none, and it
            // is mapped to a list index. If no score matches, the menu is built as usual.
            if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.FinishedWithAutoPlay && PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.StartingSongFromFolderName != "" && PlayerPrefs.GetInt("AutoPlayForFolder" + PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.StartingSongFromFolderName, 0) == 1) {
                // We've returned from autoplay, and auto playing was ON. Then return directly to level selection screen

                // Jump into the level we've just played
                Debug.Log("ChooseLevelControllerBehaviour Auto Play ON");

                int lastScoreSelected = PlayerPrefs.GetInt("SelectedScoreForSong" + PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString(), -1);

                if (lastScoreSelected != -1) {
                    for (int i2 = 0; i2 < xmlStudioData.Scores.Count; i2++) {
                        if (xmlStudioData.Scores[i2].ScoreId == lastScoreSelected) {
                            OnChooseLevelClick(i2);
                            // Quit this coroutine
                            yield break;
                        }
                    }
                }
            }

            // From here the menu is revealed, and the buttons are created only after the end of
            // this frame.
            FullScreenPreloader.SetActive(false);





            MTSceneContainer.SetActive(false);
            GraphicsContainer.SetActive(true);

            yield return new WaitForEndOfFrame();




            // The bound is inclusive, so each group from 0 through maxPitchGroup gets a button.
            for (int i = 0; i <= maxPitchGroup; i++) {

                int selectedBigPitchShiftForSong_Group = PlayerPrefs.GetInt("SelectedBigPitchShiftForSong_Group" + PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() + "_" + i.ToString(), 0);
                // Stays 0 when no score in group i has the saved shift, so that button opens the
                // first score in the list.
                int indexOfTheCorrespondingScore = 0;
                // find the index of the scorewithid 
                for (int j = 0; j < xmlStudioData.Scores.Count; j++) {
                    // The first score with group i and that group's saved shift wins. For example,
                    // a saved shift 2 for group 1 matches a name starting "2|1|".
                    if (int.Parse(xmlStudioData.Scores[j].Name.English.Split('|')[1]) == i && int.Parse(xmlStudioData.Scores[j].Name.English.Split('|')[0]) == selectedBigPitchShiftForSong_Group) {
                        indexOfTheCorrespondingScore = j;
                        Debug.Log("scoreIndexForThisGroup = " + indexOfTheCorrespondingScore.ToString());
                        break;
                    }
                }



                // Create the choose level object
                var chooseLevelButtonBehaviour = Instantiate(ScoreButtonPrefab);
                // SetParent keeps the world position by default, so the scale is reset to 1 and
                // the local z to 0 afterwards.
                chooseLevelButtonBehaviour.transform.SetParent(ScrollViewContent);
                chooseLevelButtonBehaviour.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                // Naming
                chooseLevelButtonBehaviour.CorrenpondingScoreId = indexOfTheCorrespondingScore;
                chooseLevelButtonBehaviour.ChooseLevelController = this;
                // The label is field 3 of the chosen score's name, and the number is the group
                // position counted from 1.
                chooseLevelButtonBehaviour.NameTextField.text = xmlStudioData.Scores[indexOfTheCorrespondingScore].Name.English.Split('|')[3];
                chooseLevelButtonBehaviour.NumberTextField.text = (i + 1).ToString(CultureInfo.InvariantCulture);

                // Reset position as well (so Unity doesn't think we messed up Z)
                chooseLevelButtonBehaviour.GetComponent<Transform>().localPosition = new Vector3(chooseLevelButtonBehaviour.GetComponent<Transform>().position.x, chooseLevelButtonBehaviour.GetComponent<Transform>().position.y, 0);



            }


            // Content height is one cell per pair of scores, rounded up, which assumes two cells
            // per row. For example, 5 scores with a cell height of 100 give 300.
            float cellHeight = ScrollViewContent.GetComponent<GridLayoutGroup>().cellSize.y;
            float newSize = numberOfScores % 2 == 0 ? cellHeight * numberOfScores / 2 : cellHeight * (numberOfScores + 1) / 2;
            ScrollViewContent.sizeDelta = new Vector2(ScrollViewContent.sizeDelta.x, newSize);


            yield break;

        }






        // !!! END OF PITCH STUFF !!!





        if (numberOfScores > 1) {
            // More than one score

            if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.FinishedWithAutoPlay && PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.StartingSongFromFolderName != "" && PlayerPrefs.GetInt("AutoPlayForFolder" + PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.StartingSongFromFolderName, 0) == 1) {
                // We've returned from autoplay, and auto playing was ON. Then return directly to level selection screen

                // Jump into the level we've just played
                Debug.Log("ChooseLevelControllerBehaviour Auto Play ON");

                // Same autoplay return as in the pitch path: the saved ScoreId is mapped to a list
                // index, and without a match the menu is built.
                int lastScoreSelected = PlayerPrefs.GetInt("SelectedScoreForSong" + PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString(), -1);

                if (lastScoreSelected != -1) {
                    for (int i = 0; i < xmlStudioData.Scores.Count; i++) {
                        if (xmlStudioData.Scores[i].ScoreId == lastScoreSelected) {
                            OnChooseLevelClick(i);
                            // Quit this coroutine
                            yield break;
                        }
                    }
                }
            }




            // The preloader is turned off before either layout below is shown.
            FullScreenPreloader.SetActive(false);




            // A negative MusicTheoryRythmsNumber means the plain scroll grid with one button per
            // score; zero or more selects the music theory layout.
            if (xmlStudioData.MusicTheoryRythmsNumber < 0) {
                MTSceneContainer.SetActive(false);
                GraphicsContainer.SetActive(true);
                yield return new WaitForEndOfFrame();

                for (int i = 0; i < numberOfScores; i++) {

                    // Create the choose level object
                    var chooseLevelButtonBehaviour = Instantiate(ScoreButtonPrefab);
                    chooseLevelButtonBehaviour.transform.SetParent(ScrollViewContent);
                    chooseLevelButtonBehaviour.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                    // Naming
                    chooseLevelButtonBehaviour.CorrenpondingScoreId = i;
                    chooseLevelButtonBehaviour.ChooseLevelController = this;

                    // An empty localized name falls back to the Level vocabulary text with the
                    // 1-based number appended and no separator.
                    string scoreName = (xmlStudioData.Scores[i].Name.Get().Length == 0 ? VOCABULARY.Level.Get() + (i + 1).ToString(CultureInfo.InvariantCulture) : xmlStudioData.Scores[i].Name.Get());

                    chooseLevelButtonBehaviour.NameTextField.text = scoreName;
                    chooseLevelButtonBehaviour.NumberTextField.text = (i + 1).ToString(CultureInfo.InvariantCulture);
                    // Reset position as well (so Unity doesn't think we messed up Z)
                    chooseLevelButtonBehaviour.GetComponent<Transform>().localPosition = new Vector3(chooseLevelButtonBehaviour.GetComponent<Transform>().position.x, chooseLevelButtonBehaviour.GetComponent<Transform>().position.y, 0);

                }

                // Same two-per-row height rule as the pitch grid.
                float len = ScrollViewContent.GetComponent<GridLayoutGroup>().cellSize.y;
                float newLen = numberOfScores % 2 == 0 ? len * numberOfScores / 2 : len * (numberOfScores + 1) / 2;
                ScrollViewContent.sizeDelta = new Vector2(ScrollViewContent.sizeDelta.x, newLen);
            }
            else {

                // The music theory layout replaces the grid, and its heading texts come from the
                // vocabulary according to the song type: reading, poly, or the rhythm default.
                MTSceneContainer.SetActive(true);
                GraphicsContainer.SetActive(false);

                // Music theory version
                if (MusicTheoryPanelBehaviour.SongIsMTReading(ProductDownloader.CurrentSongId)) {
                    PinkText1.text = VOCABULARY.MTChooseLevelPink1Read.Get();
                    GreyText1.text = VOCABULARY.MTChooseLevelGrey1Read.Get();
                    PinkText2.text = VOCABULARY.MTChooseLevelPink2Read.Get();
                    GreyText2.text = VOCABULARY.MTChooseLevelGrey2Read.Get();

                }
                else if (MusicTheoryPanelBehaviour.SongIsMTPoly(ProductDownloader.CurrentSongId)) {
                    PinkText1.text = VOCABULARY.MTChooseLevelPinkPoly.Get();
                    GreyText1.text = VOCABULARY.MTChooseLevelGreyPoly.Get();
                }
                else {
                    PinkText1.text = VOCABULARY.MTChooseLevelPink1Rythm.Get();
                    GreyText1.text = VOCABULARY.MTChooseLevelGrey1Rythm.Get();
                    // For rhythm songs with MusicTheoryRythmsNumber 0, the second heading uses the
                    // sing-only text.
                    PinkText2.text = xmlStudioData.MusicTheoryRythmsNumber == 0 ? VOCABULARY.MTChooseLevelPink2RythmSingOnly.Get() :
                        VOCABULARY.MTChooseLevelPink2Rythm.Get();
                    GreyText2.text = VOCABULARY.MTChooseLevelGrey2Rythm.Get();

                }
                MTTitle.text = ProductDownloader.GetSongNameBySongId(ProductDownloader.CurrentSongId).Get();

                // Row visibility follows MusicTheoryRythmsNumber: zero shows only the bottom row,
                // a count at least as large as the number of scores shows only the top row, and
                // anything else shows both.
                if (xmlStudioData.MusicTheoryRythmsNumber == 0) {
                    // Don't display any levels on top, and bottom has all levels 

                    PinkText1.gameObject.SetActive(false);
                    GreyText1.gameObject.SetActive(false);
                    ScoreContainer1.gameObject.SetActive(false);


                    PinkText2.gameObject.SetActive(true);
                    GreyText2.gameObject.SetActive(true);
                    ScoreContainer2.gameObject.SetActive(true);

                }
                else if (numberOfScores <= xmlStudioData.MusicTheoryRythmsNumber) {
                    // Only one row, and only at the top 

                    PinkText1.gameObject.SetActive(true);
                    GreyText1.gameObject.SetActive(true);
                    ScoreContainer1.gameObject.SetActive(true);


                    PinkText2.gameObject.SetActive(false);
                    GreyText2.gameObject.SetActive(false);
                    ScoreContainer2.gameObject.SetActive(false);
                }
                else {
                    // Two rows

                    PinkText1.gameObject.SetActive(true);
                    GreyText1.gameObject.SetActive(true);
                    ScoreContainer1.gameObject.SetActive(true);


                    PinkText2.gameObject.SetActive(true);
                    GreyText2.gameObject.SetActive(true);
                    ScoreContainer2.gameObject.SetActive(true);
                }







                // Add cover image
                MusicTheoryCover.texture = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetCoverBySongId(ProductDownloader.CurrentSongId);




                yield return null;

                for (int i = 0; i < numberOfScores; i++) {

                    // Create the choose level object
                    var chooseLevelButtonBehaviour = Instantiate(MTScoreButtonPrefab);
                    // The first MusicTheoryRythmsNumber scores go to the top row and the rest to
                    // the bottom. For example, 5 scores with a count of 3 put indices 0 to 2 on
                    // top and 3 to 4 below.
                    chooseLevelButtonBehaviour.transform.SetParent(i < xmlStudioData.MusicTheoryRythmsNumber ? ScoreContainer1 : ScoreContainer2);
                    chooseLevelButtonBehaviour.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                    // Naming
                    chooseLevelButtonBehaviour.CorrenpondingScoreId = i;
                    chooseLevelButtonBehaviour.ChooseLevelController = this;

                    string scoreName = (xmlStudioData.Scores[i].Name.Get().Length == 0 ? VOCABULARY.Level.Get() + (i + 1).ToString(CultureInfo.InvariantCulture) : xmlStudioData.Scores[i].Name.Get());

                    chooseLevelButtonBehaviour.NameTextField.text = scoreName;
                    chooseLevelButtonBehaviour.NumberTextField.text = (i + 1).ToString(CultureInfo.InvariantCulture);
                    // Reset position as well (so Unity doesn't think we messed up Z)
                    chooseLevelButtonBehaviour.GetComponent<Transform>().localPosition = new Vector3(chooseLevelButtonBehaviour.GetComponent<Transform>().position.x, chooseLevelButtonBehaviour.GetComponent<Transform>().position.y, 0);
                }

                // !!! END OF MT




                yield return null;
            }
        }
        else {
            // Only one score

            // Go directly do the studio scene with this score
            OnChooseLevelClick(0);

        }

    }

    /// <summary>
    /// Copies the song name and id before clearing the shared StudioDataHolderBehaviour selection,
    /// then hands them to ReturnFromStudioToCabinet. It reads xmlStudioData, so it needs
    /// InitSceneInAFrame to have loaded it first.
    /// </summary>
    public void OnReturnToShopButtonClick()
    {
        // Send this information so it can save some things, like PopUp Ratings, ReviewRequests, ExamineFrame
        // This was just an idea. We can also just get the necessary info from CurrentSongName, CurrentSongId but this approach seems cleaner
        string name = xmlStudioData.SongName.English;
        string id = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString();

        // Resetting these fields means the next song starts with no score, pitch choices or music
        // theory type carried over.
        PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore = null;
        PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.MultiScore = false;
        PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.DefaultPitch = "";
        PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.SelectedPitchGroup = 0;
        PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.MusicTheoryRythmsType = MT_SONG_TYPE.None;
        PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.AvailablePitches = new List<int>();


        PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.ReturnFromStudioToCabinet(name, id);
    }

    /// <summary>
    /// levelId is an index into xmlStudioData.Scores, not a ScoreId. LoadingLocalScore is set on
    /// the first call and nothing in this class clears it, so later clicks or automatic opens on
    /// this controller are ignored.
    /// </summary>
    public void OnChooseLevelClick(int levelId)
    {

        if (!LoadingLocalScore)
        {
            LoadingLocalScore = true;
            StartCoroutine(LoadLocalScoreCoroutine(levelId));
        }
    }

    private bool LoadingLocalScore;
    /// <summary>
    /// Shows the preloader and hides the grid and scroll view, waits one frame so that state is
    /// drawn, then asks the downloader to preload and start the chosen score.
    /// </summary>
    private IEnumerator LoadLocalScoreCoroutine(int levelId)
    {


        FullScreenPreloader.SetActive(true);
        GraphicsContainer.SetActive(false);
        // The scrollview hovers over the preloader
        ScrollView.gameObject.SetActive(false);

        yield return null;


        ProductDownloader.PreloadAndStartLocalScore(xmlStudioData, levelId);

    }

    // Update is called once per frame
    void Update()
    {

    }
}
