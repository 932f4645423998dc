/*
 * Turns a horizontal ScrollRect into a paged slider with one pin indicator per page. The drag
 * callbacks choose a target page and store its x position in newPosX. Snap, run from FixedUpdate,
 * eases the content toward that target whenever no drag is in progress and scales the pins so only
 * the selected one shows. Buttons and ScrollToSlide set the same two fields directly. Moving on
 * from page index 3, or releasing at or past the last page, calls OnTutorialFinished, which
 * returns to the first page.
 */
using DG.Tweening;
using System.Globalization;
using Melvotra;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HorizontalPagesSliderBehaviour : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    ScrollRect scrollRect;
    /// <summary>
    /// A sentinel larger than any expected distance, reset before each search for the nearest page.
    /// </summary>
    float minDistance = 9999999;
    public bool IsInStudio = false;
    private bool isDragging = false;
    public int PageSelected;
    public GameObject[] Pins;
    private float MaxPinScale = 1;

    /// <summary>
    /// Local x of the target page. Snap moves the content to its negative so that page lines up
    /// with the view.
    /// </summary>
    private float newPosX;
    private float newDistance;

    public PopUpOpenButtonBehaviour SkipExitButton;

    void Start()
    {
        scrollRect = GetComponent<ScrollRect>();
        // Pins needs at least one element. Its starting scale becomes the size the selected pin
        // returns to.
        MaxPinScale = Pins[0].GetComponent<RectTransform>().localScale.x;
        PageSelected = 0;
        scrollRect.content.GetComponent<RectTransform>().localPosition = Vector3.zero;
        scrollRect.content.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
    }

    void FixedUpdate()
    {
        Snap();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        isDragging = true;
        // Inertia is on during the drag and switched off when it ends, after which only Snap moves
        // the content.
        scrollRect.inertia = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        isDragging = false;
        var currentVelocity = scrollRect.velocity.x;
        var prePage = PageSelected;
        minDistance = 9999999f;
        // Defaults to the current page, so a search that finds no candidate leaves the target
        // unchanged.
        newPosX = scrollRect.content.GetChild(PageSelected).GetComponent<RectTransform>().localPosition.x;
        newDistance = 0;
        scrollRect.inertia = false;
        // A rightward flick (positive velocity) considers only pages whose x is below the viewed
        // position and takes the nearest. Example: with the content at -900 the view is at x 900.
        // With pages at 0, 800 and 1600, a rightward flick picks page 1 (x 800), and a leftward
        // flick picks page 2.
        if (currentVelocity > 170f)
        {
            for (int i = 0; i < scrollRect.content.childCount; i++)
            {
                newDistance = Mathf.Abs(-scrollRect.content.GetComponent<RectTransform>().localPosition.x - scrollRect.content.GetChild(i).GetComponent<RectTransform>().localPosition.x);
                if (newDistance < minDistance && (-scrollRect.content.GetComponent<RectTransform>().localPosition.x) > scrollRect.content.GetChild(i).GetComponent<RectTransform>().localPosition.x)
                {
                    minDistance = newDistance;
                    newPosX = scrollRect.content.GetChild(i).GetComponent<RectTransform>().localPosition.x;
                    PageSelected = i;
                }
            }
        }
        else if (currentVelocity < -170f)
        {
            for (int i = 0; i < scrollRect.content.childCount; i++)
            {
                newDistance = Mathf.Abs(-scrollRect.content.GetComponent<RectTransform>().localPosition.x - scrollRect.content.GetChild(i).GetComponent<RectTransform>().localPosition.x);
                if (newDistance < minDistance && (-scrollRect.content.GetComponent<RectTransform>().localPosition.x) < scrollRect.content.GetChild(i).GetComponent<RectTransform>().localPosition.x)
                {
                    minDistance = newDistance;
                    newPosX = scrollRect.content.GetChild(i).GetComponent<RectTransform>().localPosition.x;
                    PageSelected = i;
                }
            }
        }
        else
        {
            // A slow release snaps to the nearest page. If no page lies beyond the viewed
            // position, the content sits at or past the last page and the tutorial finishes.
            bool isMoveForward = true;
            for (int i = 0; i < scrollRect.content.childCount; i++)
            {
                if ((-scrollRect.content.GetComponent<RectTransform>().localPosition.x) < scrollRect.content.GetChild(i).GetComponent<RectTransform>().localPosition.x)
                {
                    isMoveForward = false;
                }
                newDistance = Mathf.Abs(-scrollRect.content.GetComponent<RectTransform>().localPosition.x - scrollRect.content.GetChild(i).GetComponent<RectTransform>().localPosition.x);
                if (newDistance < minDistance)
                {
                    minDistance = newDistance;
                    newPosX = scrollRect.content.GetChild(i).GetComponent<RectTransform>().localPosition.x;
                    PageSelected = i;
                }
            }
            if (isMoveForward)
            {
                OnTutorialFinished();
            }
        }

        // If a flick found no page in its direction or landed on the same page, fall back to the
        // nearest page. A flick that resolves this way to index 3 finishes the tutorial.
        if (Mathf.Abs(currentVelocity) > 170f)
        {
            if (PageSelected == prePage)
            {
                for (int i = 0; i < scrollRect.content.childCount; i++)
                {
                    newDistance = Mathf.Abs(-scrollRect.content.GetComponent<RectTransform>().localPosition.x - scrollRect.content.GetChild(i).GetComponent<RectTransform>().localPosition.x);
                    if (newDistance < minDistance)
                    {
                        minDistance = newDistance;
                        newPosX = scrollRect.content.GetChild(i).GetComponent<RectTransform>().localPosition.x;
                        PageSelected = i;
                    }
                };
                if (PageSelected == 3)
                    OnTutorialFinished();
            }
        }
    }

    void Snap()
    {
        // While a drag is in progress, the user alone sets the position.
        if (isDragging) return;
        var pos = scrollRect.content.GetComponent<RectTransform>().localPosition;
        var dest = pos;
        dest.x = -newPosX;
        // Moves a tenth of the remaining distance each fixed step, so the motion slows near the
        // target: a gap of 500 becomes 450, then 405.
        pos = Vector3.Lerp(pos, dest, 0.1f);
        scrollRect.content.GetComponent<RectTransform>().localPosition = pos;
        // Every step retargets the pin scale tweens: the selected pin goes toward MaxPinScale and
        // all others toward zero, over 0.2 seconds.
        for (int i = 0; i < Pins.Length; i++)
        {
            if (i == PageSelected)
            {
                Pins[i].GetComponent<RectTransform>().DOScale(Vector3.one * MaxPinScale, 0.2f);
            }
            else
            {
                Pins[i].GetComponent<RectTransform>().DOScale(Vector3.zero, 0.2f);
            }
        }
    }

    /// <summary>
    /// slideId must be a valid child index of the content.
    /// </summary>
    public void ScrollToSlide(int slideId)
    {
        BasicObjects.Instance.FrameRateManager.RequestRender(.55f);
        PageSelected = slideId;
        newPosX = scrollRect.content.GetChild(PageSelected).GetComponent<RectTransform>().localPosition.x;
    }

    public void OnNextSlideButtonPressed()
    {
        BasicObjects.Instance.FrameRateManager.RequestRender(.55f);
        // Index 3 is treated as the last page, so pressing next there finishes instead of
        // advancing.
        if (PageSelected == 3)
        {
            OnTutorialFinished();
        }
        else
        {
            PageSelected++;
            newPosX = scrollRect.content.GetChild(PageSelected).GetComponent<RectTransform>().localPosition.x;
        }
    }

    public void OnSkipButtonPressed()
    {
        // Returns to the first page. Outside the studio the view is recorded in analytics; inside
        // it, all popups are closed.
        PageSelected = 0;
        newPosX = scrollRect.content.GetChild(PageSelected).GetComponent<RectTransform>().localPosition.x;
        if (!IsInStudio)
        {
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.TutorialViewed, new System.Collections.Generic.Dictionary<string, string> { { "Skip Page", PageSelected.ToString(CultureInfo.InvariantCulture) } });
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionAdd, new System.Collections.Generic.Dictionary<string, string> { { "Number of Tutorial viewed", "1" } });
        }
        else
        {
            BasicObjects.Instance.PopupInitializer.CloseAllPopups();
        }
    }

    public void OnTutorialFinished()
    {
        // Opens the linked popup when one is assigned, then returns the slider to the first page.
        if(SkipExitButton != null)
            SkipExitButton.OpenPopUp();
        PageSelected = 0;
        newPosX = scrollRect.content.GetChild(PageSelected).GetComponent<RectTransform>().localPosition.x;
        if (!IsInStudio)
        {
            // A completed tutorial is reported with "4" as the skip page.
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.TutorialViewed, new System.Collections.Generic.Dictionary<string, string> { { "Skip Page", "4" } });
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionAdd, new System.Collections.Generic.Dictionary<string, string> { { "Number of Tutorial viewed", "1" } });
        }
        else
        {
            BasicObjects.Instance.PopupInitializer.CloseAllPopups();
        }
    }
}
