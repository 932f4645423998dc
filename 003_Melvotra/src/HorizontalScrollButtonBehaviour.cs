/*
 * Slides a previous-page or next-page button in at the edge of a horizontal scroll while the
 * pointer is over the pagination area, and pages the scroll when clicked. Update runs a four-state
 * machine, with 0 hidden, 1 appearing, 2 shown and 3 hiding, that interpolates the button's
 * anchored x between 0 and AppearPosX over AnimationTime and requests renders while it animates.
 * When the content fits the view or the scroll already sits at the end this button points to, the
 * button is pulled back to 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class HorizontalScrollButtonBehaviour : MonoBehaviour {
    /// <summary>
    /// True for the next-page button, which appears by moving left by its own width; false for the
    /// previous-page button, which moves right.
    /// </summary>
    public bool IsNextScroll = true;
    public HorizontalScrollPaginationBehaviour Pagination;
    public RectTransform MyRect;
    public int MyState = 0;
    float AnimationTime = 0.25f;
    float StateChangeTime;
    float StateChangePosX;
    float AppearPosX;

	void Start () {
        if (Pagination == null)
        {
            return;
        }
        if (Pagination.Scroll == null)
        {
            Debug.LogError("No Scroll attached to " + gameObject.name);
        }

        // For a next button 60 units wide, AppearPosX is -60, so showing it moves it 60 units left
        // of its rest position at x 0.
        AppearPosX = IsNextScroll ? -MyRect.sizeDelta.x : MyRect.sizeDelta.x;
    }

    void Update () {
        if (Pagination == null) { return; }

        // The button hides when the content is no wider than the viewport, or when the scroll is
        // within 0.00001 of the end this button would move toward.
        if (TransformUtils.GetRectTransform(Pagination.Scroll).rect.width >= Pagination.Scroll.content.rect.width ||
            (Pagination.Scroll.horizontalNormalizedPosition < 0.00001f && !IsNextScroll) ||
            (Pagination.Scroll.horizontalNormalizedPosition > 0.99999f && IsNextScroll))
        {
            MyState = 0;
            if (MyRect.anchoredPosition.x != 0)
            {
                // Retreats at twice the normal rate, covering the full width in half of
                // AnimationTime; for example, 60 units take 0.125 s. The position is clamped so it
                // stops exactly at 0.
                float change = MyRect.rect.width / AnimationTime * Time.deltaTime * 2;
                if (MyRect.anchoredPosition.x > 0)
                {
                    MyRect.anchoredPosition = new Vector2(MyRect.anchoredPosition.x - change, MyRect.anchoredPosition.y);
                    if (MyRect.anchoredPosition.x < 0)
                    {
                        MyRect.anchoredPosition = new Vector2(0, MyRect.anchoredPosition.y);
                    }
                }
                else
                {
                    MyRect.anchoredPosition = new Vector2(MyRect.anchoredPosition.x + change, MyRect.anchoredPosition.y);
                    if (MyRect.anchoredPosition.x > 0)
                    {
                        MyRect.anchoredPosition = new Vector2(0, MyRect.anchoredPosition.y);
                    }
                }
            }
            return;
        }

        bool MouseOnScroll = MouseIsOnScroll();
        switch (MyState)
        {
            case 0:
                if (MouseOnScroll)
                {
                    // Start time and position are stored at every transition, so each animation
                    // starts from wherever the button is and a hide can reverse midway without a
                    // jump.
                    StateChangeTime = Time.time;
                    StateChangePosX = MyRect.anchoredPosition.x;
                    MyState = 1;
                    BasicObjects.Instance.FrameRateManager.RequestRender();
                }
                break;
            case 1:
                BasicObjects.Instance.FrameRateManager.RequestRender();
                if (MouseOnScroll)
                {
                    if (Time.time - StateChangeTime > AnimationTime)
                    {
                        MyState = 2;
                        MyRect.anchoredPosition = new Vector2(AppearPosX, MyRect.anchoredPosition.y);
                    }
                    else
                    {
                        // Linear interpolation: 0.1 s into a 0.25 s animation from 0 to -60 gives
                        // a factor of 0.4 and an x of -24.
                        float factor = (Time.time - StateChangeTime) / AnimationTime;
                        float NewXPos = StateChangePosX + (AppearPosX - StateChangePosX) * factor;
                        MyRect.anchoredPosition = new Vector2(NewXPos, MyRect.anchoredPosition.y);
                    }
                }
                else
                {
                    StateChangeTime = Time.time;
                    StateChangePosX = MyRect.anchoredPosition.x;
                    MyState = 3;
                }
                break;
            case 2:
                if (!MouseOnScroll)
                {
                    StateChangeTime = Time.time;
                    StateChangePosX = MyRect.anchoredPosition.x;
                    MyState = 3;
                    BasicObjects.Instance.FrameRateManager.RequestRender();
                }
                break;
            case 3:
                // Every frame of the hiding animation requests a render, just as the appearing
                // state does.
                BasicObjects.Instance.FrameRateManager.RequestRender();
                if (!MouseOnScroll)
                {
                    if (Time.time - StateChangeTime > AnimationTime)
                    {
                        MyState = 0;
                        MyRect.anchoredPosition = new Vector2(0, MyRect.anchoredPosition.y);
                    }
                    else
                    {
                        float factor = (Time.time - StateChangeTime) / AnimationTime;
                        float NewXPos = StateChangePosX + (0 - StateChangePosX) * factor;
                        MyRect.anchoredPosition = new Vector2(NewXPos, MyRect.anchoredPosition.y);
                    }
                }
                else
                {
                    StateChangeTime = Time.time;
                    StateChangePosX = MyRect.anchoredPosition.x;
                    MyState = 1;
                }
                break;
        }
    }

    bool MouseIsOnScroll()
    {
        return Pagination.IsOver;
    }

    public void OnClick()
    {
        Pagination.ScrollPage(IsNextScroll);
    }
}
