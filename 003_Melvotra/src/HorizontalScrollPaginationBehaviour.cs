/*
 * Pages a horizontal ScrollRect left or right using arrow buttons that appear only while a mouse
 * is present, which Update re-checks each frame. ScrollPage works out which child cards are
 * visible from the content's X and picks an edge card shifted by PersistentItemCount. It then
 * tweens the content with DOTween so that card lines up with a viewport edge, within the
 * scrollable range. A running tween blocks further page requests until it completes. IsOver tracks
 * whether the pointer is over this object.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions.Must;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HorizontalScrollPaginationBehaviour : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Slack, in content units, added on both sides of the viewport when deciding which cards count
    /// as visible.
    /// </summary>
    public float CardTolerance = 20f;

    public ScrollRect Scroll;
    /// <summary>
    /// Card offset used to pick the edge card that a page turn lines up.
    /// </summary>
    public int PersistentItemCount = 1;

    [Range(0.1f, 1)]
    public float ScrollTime = 0.5f;

    [Header("My Cabinet"), SerializeField]
    public CabinetScrollManagerBehaviour ScrollManager;
    public bool IsRecent;

    [Space, SerializeField]
    public HorizontalScrollButtonBehaviour LeftButton;
    [SerializeField]
    public HorizontalScrollButtonBehaviour RightButton;

    public bool IsOver
    {
        get;
        private set;
    }

    private float targetX;
    /// <summary>
    /// The running page tween, cleared when it completes.
    /// </summary>
    private Tweener tween;

    private bool isEnabled;

    private void Awake()
    {
        SetEnabled(Input.mousePresent);
    }

    private void Update()
    {
        UpdateState();
    }

    public void UpdateState()
    {
        // Checked every frame, so the arrows show or hide when a mouse is connected or removed.
        if (isEnabled != Input.mousePresent)
        {
            SetEnabled(Input.mousePresent);
        }
    }

    private void SetEnabled(bool state)
    {
        isEnabled = Input.mousePresent;
        LeftButton.gameObject.SetActive(isEnabled);
        RightButton.gameObject.SetActive(isEnabled);
    }

    #region Event triggers

    public void OnPointerEnter(PointerEventData evt)
    {
        OnMouseEnter();
    }

    public void OnMouseEnter()
    {
        IsOver = true;
    }

    public void OnPointerExit(PointerEventData evt)
    {
        OnMouseExit();
    }

    public void OnMouseExit()
    {
        IsOver = false;
    }

    public void OnDisable()
    {
        // Hover state is dropped when the object is disabled.
        IsOver = false;
    }

    #endregion

    public void ScrollPage(bool isNext)
    {
        if (tween != null && tween.IsPlaying())
            return;

        // X is 0 at the start and grows more negative as the content scrolls. minScroll is the
        // lowest allowed value, e.g. content 1200 wide in a 400 viewport gives -800.
        targetX = Scroll.content.anchoredPosition.x;

        float wrapWidth = Scroll.viewport.rect.width;
        float contentWidth = Scroll.content.rect.width;
        float minScroll = -contentWidth + wrapWidth;
        float buttonWidth = TransformUtils.GetRectTransform(LeftButton).rect.width;

        // right is horizontal end, and left is horizontal begin
        RectTransform edgeElement = null;
        if (isNext)
        {
            // Next takes the card PersistentItemCount before the last visible one and puts its
            // right edge just past the left button. If no such card exists, it scrolls to the end.
            edgeElement = GetVisible(false, false, -PersistentItemCount);

            targetX = (edgeElement != null) ?
                -GetScaledEdge(edgeElement, false) + buttonWidth : minScroll;
        }
        else
        {
            // Previous finds the card PersistentItemCount after the first visible one and puts its
            // right edge at the viewport's right side. If that leaves the start behind, it then
            // aligns the first card right of the button instead; otherwise it goes to 0.
            edgeElement = GetVisible(true, false, PersistentItemCount);

            targetX = (edgeElement != null) ? -GetScaledEdge(edgeElement, false) + wrapWidth : 0;
            if (targetX < 0)
            {
                edgeElement = GetVisibleFrom(true, false, -targetX, 0, buttonWidth);
                targetX = (edgeElement != null) ? -GetScaledEdge(edgeElement, false) + buttonWidth : 0;
            }
            else
            {
                targetX = 0;
            }
        }

        TweenX(targetX);
    }

    private RectTransform GetVisible(bool isFirstNotLast, bool isLeftNotRight, int indexOffset = 0, float leftOffset = 0f)
    {
        // Starts the search from the current scroll position.
        return GetVisibleFrom(isFirstNotLast, isLeftNotRight, -Scroll.content.anchoredPosition.x, indexOffset, leftOffset);
    }

    private RectTransform GetVisibleFrom(bool isFirstNotLast, bool isLeftNotRight, float startX, int indexOffset = 0, float leftOffset = 0f)
    {
        float viewWidth = Scroll.viewport.rect.width;
        // The visible window in content X, widened by CardTolerance on each side, with leftOffset
        // pushing its left end further right.
        float rightX = startX + viewWidth + CardTolerance;

        startX += leftOffset - CardTolerance;

        Stack<RectTransform> stack = new Stack<RectTransform>();
        RectTransform ret = null;

        foreach (Transform child in Scroll.content.transform)
        {
            RectTransform element = child as RectTransform;
            float x = GetScaledEdge(element, isLeftNotRight);

            // First mode pushes cards up to the first one whose chosen edge reaches the window's
            // left end, then goes on past indexOffset more such cards.
            if (isFirstNotLast)
            {
                stack.Push(element);
                if (startX <= x)
                {
                    if (indexOffset <= 0)
                        break;

                    --indexOffset;
                }
            }
            else
            {
                // Last mode pushes every card whose edge lies inside the window. Beyond the
                // window, a positive indexOffset keeps that many more cards, and zero or negative
                // stops at once.
                if (rightX < x)
                {
                    if (indexOffset == 1)
                    {
                        stack.Push(element);
                        break;
                    }

                    if (indexOffset <= 1)
                        break;

                    stack.Push(element);
                    --indexOffset;
                }
                else
                {
                    stack.Push(element);
                }
            }
        }

        // A negative offset steps back by popping but never empties the stack, e.g. offset -1 with
        // visible A, B, C leaves B on top.
        while (1 < stack.Count && indexOffset < 0)
        {
            stack.Pop();
            ++indexOffset;
        }

        // An offset that was not fully used means the requested card does not exist, so null is
        // returned.
        if (indexOffset != 0)
        {
            ret = null;
        }
        else if (0 < stack.Count)
        {
            ret = stack.Peek();
        }

        stack.Clear();

        return ret;
    }

    /// <summary>
    /// Returns a card's left or right edge from offsetMin or offsetMax, corrected for an X scale
    /// other than 1 around the pivot. E.g. width 100, scale 1.2 and pivot 0.5 push the right edge
    /// out by 10.
    /// </summary>
    private float GetScaledEdge(RectTransform element, bool isLeftNotRight)
    {
        float x = 0;
        if (isLeftNotRight)
        {
            x = element.offsetMin.x;
            if (element.localScale.x != 1f)
            {
                x -= element.rect.width * (element.localScale.x - 1f) * element.pivot.x;
            }
        }
        else
        {
            x = element.offsetMax.x;
            if (element.localScale.x != 1f)
            {
                x += element.rect.width * (element.localScale.x - 1f) * (1f - element.pivot.x);
            }
        }
        return x;
    }

    private void TweenX(float targetX)
    {
        // Asks for rendering during the tween time plus a small margin.
        BasicObjects.Instance.FrameRateManager.RequestRender(ScrollTime + 0.05f);

        // Limit targetX to the bounds of the scroll area
        targetX = Mathf.Clamp(targetX, Scroll.viewport.rect.width - Scroll.content.rect.width, 0);

        // Clearing the reference on completion is what lets ScrollPage accept the next request.
        tween = Scroll.content.DOLocalMoveX(targetX, ScrollTime).SetEase(Ease.OutQuint).OnComplete(() =>
        {
            tween = null;

        });
    }
}
