using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Row of page pins under the pages: one per page, the current one highlighted. Clicking a pin
/// turns to its page; page turns are blocked until that turn has finished.
/// </summary>
public class PPinsContainerBehaviour : MonoBehaviour
{
    public PScrollerBehaviour PScroller;
    public Button PinPrefab;
    public RectTransform Container;
    public Color ActiveColor = Color.white;
    public Color InactiveColor = new Color(1, 1, 1, 0.4f);
    /// <summary>
    /// Length of a page turn started by a pin, in seconds.
    /// </summary>
    public float TurnDuration = 0.25f;

    public bool CanSwitchPages { get; private set; } = true;

    private readonly List<Button> pins = new List<Button>();

    public void CreatePins(int pageCount)
    {
        foreach (var pin in pins)
            Destroy(pin.gameObject);
        pins.Clear();

        for (int i = 0; i < pageCount; i++)
        {
            int pageId = i;
            var pin = Instantiate(PinPrefab, Container);
            pin.onClick.AddListener(() => OnPinClick(pageId));
            pins.Add(pin);
        }

        // A single page needs no pins.
        Container.gameObject.SetActive(pageCount > 1);
    }

    public void SetActivePin(int pageId)
    {
        for (int i = 0; i < pins.Count; i++)
            pins[i].image.color = i == pageId ? ActiveColor : InactiveColor;
    }

    public void OnPinClick(int pageId)
    {
        if (!CanSwitchPages)
            return;

        PScroller.SetPage(pageId, TurnDuration);
        StartCoroutine(BlockWhileTurningCoroutine());
    }

    private IEnumerator BlockWhileTurningCoroutine()
    {
        CanSwitchPages = false;
        yield return new WaitForSeconds(TurnDuration);
        CanSwitchPages = true;
    }
}
