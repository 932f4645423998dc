/*
 * Runs a star-rating popup for the current song: a pink bar inside a star mask widens or narrows
 * to show a rating from 1 to 5 in half-star steps, following the pointer while it hovers and
 * fixing the rating on pointer up. OnOpened resets the popup to 5 stars, the rating-to-width
 * helpers only set a target width, and Update eases the bar toward that target each frame.
 * OnSubmitClick starts a coroutine that posts the rating, plays particles, waits for the reply,
 * records the outcome in PlayerPrefs and an analytics event, then closes the popup.
 * IsSubmittingResult keeps ClosePopUp from closing it meanwhile.
 */
using System.Collections;
using System.Collections.Generic;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SongReviewPopUpBehaviour : MonoBehaviour {

    #region Public Var

    public RectTransform StarMask;
    public RectTransform Pink;
    public GameObject Preloader;
    public GameObject VisiblePreloader;
    public Camera PopUpCamera;
        
    #endregion

    #region Private Var

    /// <summary>
    /// Committed rating, 1 to 5 in steps of 0.5; OnOpened, ClosePopUp and pointer up set it, while
    /// hovering only moves the bar.
    /// </summary>
    private float NumberOfStarsSelected = 5;

    private bool IsTrackingStars = false;
    public Text StarsText;

    /// <summary>
    /// Current width of the pink bar; 425 is the full five-star width and 90 the one-star width.
    /// </summary>
    private float PinkX;
    /// <summary>
    /// Target width that Update moves PinkX toward.
    /// </summary>
    private float PinkXTo;

    /// <summary>
    /// Base step per frame of the bar animation in Update; it is not scaled by frame time.
    /// </summary>
    private float Speed = 3;

    private bool IsSubmittingResult = false;
    public ParticleSystem[] Particles;

    public GameObject PopUpContainer;
    public GameObject DarkBackground;
    
    #endregion

    #region Methods

    public void OnOpened() {
        Preloader.SetActive(false);
        VisiblePreloader.SetActive(false);
        IsSubmittingResult = false;
        
        PinkX = 425;
        PinkXTo = 425;
        Pink.sizeDelta = new Vector2(PinkX, 84);
        
        NumberOfStarsSelected = 5;
        UpdateText();

        for (int i = 0; i < Particles.Length; i++) {
            // On landscape screens outside phone mode, each particle system is shrunk to 0.4
            // scale.
            if (!SETTINGS.PhoneMode && Screen.width > Screen.height) {
                Particles[i].GetComponent<RectTransform>().localScale = new Vector3(0.4f, 0.4f, 1);
            }
            
            // When IOS_DEVICE_NEW is false, the particle cap is halved from its current value, so
            // each open halves it again: 100 becomes 50, then 25 on the next open.
            if (!SETTINGS.IOS_DEVICE_NEW) {
                var mainModule = Particles[i].main;
                mainModule.maxParticles = Mathf.RoundToInt(mainModule.maxParticles / 2f);
            }
        }
    }

    public void ClosePopUp() {
        // Closing is ignored while a submission runs, so the coroutine finishes and closes the
        // popup itself.
        if (!IsSubmittingResult) {
            NumberOfStarsSelected = 5;    
            BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponent<Canvas>());
        }
    }
    
    /// <summary>
    /// Snaps a rating to a bar width on the half-star ladder and returns that step. Each threshold
    /// sits 0.1 above a step, so 3.5 and 3.55 both give width 295 and return 3.5.
    /// </summary>
    private float SetPinkToStars(float starsToShow) {
        if (starsToShow < 1.1f) {
            MovePinkTo(90);
            return 1;
        }
        else if (starsToShow < 1.6f) {
            MovePinkTo(134);
            return 1.5f;
        }
        else if (starsToShow < 2.1f) {
            MovePinkTo(176);
            return 2;
        }
        else if (starsToShow < 2.6f) {
            MovePinkTo(214);
            return 2.5f;
        }
        else if (starsToShow < 3.1f) {
            MovePinkTo(255);
            return 3;
        }
        else if (starsToShow < 3.6f) {
            MovePinkTo(295);
            return 3.5f;
        }
        else if (starsToShow < 4.1f) {
            MovePinkTo(337);
            return 4;
        }
        else if (starsToShow < 4.6f) {
            MovePinkTo(377);
            return 4.5f;
        }
        else {
            MovePinkTo(425);
            return 5;
        }
    }

    /// <summary>
    /// Maps a local x inside StarMask to a width and rating using the same ladder, so the bar edge
    /// snaps to the half step the cursor is in.
    /// </summary>
    private float SetPinkToCursorPos(float x) {
        BasicObjects.Instance.FrameRateManager.RequestRender(0.1f);
        
        // Shifts by half the full width, so a local x of -212.5 becomes 0. A cursor at local 0
        // becomes 212.5, falls under 214, and gives width 214 and 2.5 stars.
        x += 425f / 2f;
        if (x < 90) {
            MovePinkTo(90);
            return 1;
        }else if (x < 134) {
            MovePinkTo(134);
            return 1.5f;
        }else if (x < 176) {
            MovePinkTo(176);
            return 2;
        }else if (x < 214) {
            MovePinkTo(214);
            return 2.5f;
        }else if (x < 255) {
            MovePinkTo(255);
            return 3;
        }else if (x < 295) {
            MovePinkTo(295);
            return 3.5f;
        }else if (x < 337) {
            MovePinkTo(337);
            return 4;
        }else if (x < 377) {
            MovePinkTo(377);
            return 4.5f;
        }else {
            MovePinkTo(425);
            return 5;
        }
    }
    
    /// <summary>
    /// Sets only the target; Update moves the visible width toward it.
    /// </summary>
    private void MovePinkTo(float x) {
        PinkXTo = x;
    }

    private void UpdateText() {
        // Float concatenation prints 4.5 as 4.5/5 and 5 as 5/5.
        StarsText.text = NumberOfStarsSelected + "/5";
    }
    
    #endregion

    #region Pointer Events
    
    public void OnPointerEnter() {
        IsTrackingStars = true;
        // Running Update at once moves the target to the cursor on this event rather than on the
        // next frame.
        Update();
    }

    public void OnPointerExit() { 
        IsTrackingStars = false;
        // Hovering was only a preview, so the bar returns to the committed rating.
        SetPinkToStars(NumberOfStarsSelected);
    }

    public void OnPointerUp() {
        Vector2 pos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(StarMask, Input.mousePosition, PopUpCamera, out pos);
        Debug.Log("OnPointerUp: "+pos.x);
        // The rating comes from where the pointer is released, and the returned step becomes the
        // committed value.
        NumberOfStarsSelected = SetPinkToCursorPos(pos.x);
        UpdateText();
    }
    
    #endregion

    #region SubmitResult
    
    public IEnumerator SubmitResultCoroutine() {
        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
        IsSubmittingResult = true;
        Preloader.SetActive(true);
        VisiblePreloader.SetActive(true);
        // Hides the popup and its dark background while the preloader shows; they come back only
        // if the reply is still pending after the particle delay.
        PopUpContainer.SetActive(false);
        DarkBackground.SetActive(false);
        float startSubmissionTime = Time.time;
        
        WWWForm form = new WWWForm();
        form.AddField("action", "iSetScoreRating");
        form.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
        form.AddField("songId", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId);
        form.AddField("selectedRating", NumberOfStarsSelected.ToString());
        form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        
        var tr = new MelvotraRequest(this, form, "", 5f, "iSetScoreRating", true);
        
        // Waits past the end of this frame and one more frame before the particles start.
        yield return new WaitForEndOfFrame();
        yield return null;
        
        for (var i = 0; i < Particles.Length; i++) {
            Particles[i].Play();
        }
        BasicObjects.Instance.FrameRateManager.RequestRender(1.1f);
        yield return new WaitForSeconds(1f);

        // Polls the request once per frame, keeping the popup visible and rendering until the
        // result leaves InProgress.
        while (tr.Result == UnityWebRequest.Result.InProgress) {
            PopUpContainer.SetActive(true);
            DarkBackground.SetActive(true);
            BasicObjects.Instance.FrameRateManager.RequestRender(0.1f);
            yield return null;
        }
        
        // Elapsed seconds rounded to hundredths: 1.2345 becomes 123.45, rounds to 123, then 1.23.
        // The figure includes the fixed one-second particle wait.
        float secondsToCompleteRequest = (Mathf.RoundToInt((Time.time - startSubmissionTime) * 100f)) / 100f;
        
        if (ProductDownloaderBehaviour.WWWRHasError(tr, true, false)) {
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.SongRatingError, new Dictionary<string, string>() {
                {"Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString()},
                {"User Email", PlayerPrefs.GetString("UserEmail", "")},
                {"Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString()},
                {"Request Duration", secondsToCompleteRequest.ToString()},
                {"Selected Rating", NumberOfStarsSelected.ToString()}
            });
        }
        else {
            // Stores a per-song flag under a key ending in the song id and saves at once so it is
            // written to disk now.
            PlayerPrefs.SetInt("RatedSongWithId" + PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString(), 1);
            PlayerPrefs.Save();
            
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.SongRatingSubmitted, new Dictionary<string, string>() {
                {"Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString()},
                {"User Email", PlayerPrefs.GetString("UserEmail", "")},
                {"Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString()},
                {"Request Duration", secondsToCompleteRequest.ToString()},
                {"Selected Rating", NumberOfStarsSelected.ToString()}
            });
        }

        IsSubmittingResult = false;
        
        BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponent<Canvas>());
    }

    public void OnSubmitClick() {
        StartCoroutine(SubmitResultCoroutine());
    }

    #endregion

    #region Update

    private void Update() {
        if (IsTrackingStars) {
            Vector2 pos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(StarMask, Input.mousePosition, PopUpCamera, out pos);
            SetPinkToCursorPos(pos.x);
        }
        
        if (PinkX != PinkXTo) {
            BasicObjects.Instance.FrameRateManager.RequestRender(0.1f);
            float diff = PinkXTo - PinkX;
            // Within one step the bar snaps to the target instead of stepping past it.
            if (Mathf.Abs(diff) < Speed) {
                PinkX = PinkXTo;
            }
            else {
                // Beyond 50 units the step grows with distance: a diff of 200 gives factor 4 and a
                // step of 12, while small gaps move at 3 per frame. The sign comes from diff
                // divided by its absolute value.
                float greatnessFactor = 1;
                if (Mathf.Abs(diff) > 50) {
                    greatnessFactor = Mathf.Abs(diff) / 50;
                }
                PinkX += Speed * greatnessFactor * (diff / Mathf.Abs(diff));
            }
            Pink.sizeDelta = new Vector2(PinkX, 84);
        }
    }
    #endregion
}
