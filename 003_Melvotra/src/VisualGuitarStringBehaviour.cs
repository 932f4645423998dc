/*
 * Shows or hides one string marker: it positions the marker horizontally, sets its sprite, label
 * and transparency, and can mirror the label for the chosen hand.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using static Define;

public class VisualGuitarStringBehaviour : MonoBehaviour
{
    public int StringId;
    public Image MyImage;
    public Text MyText;
    public RawImage StringImage;

    public RectTransform MyRect;

    public void SetString(int stringId)
    {
        StringId = stringId;
        ResetString();
    }

    public void ResetString()
    {
        Hide();
    }

    public void SetHandMode(int selectedHand)
    {
        // Abs strips any earlier mirroring so the sign comes only from the hand, e.g. scale x of
        // -2 becomes 2 for the right hand and -2 otherwise.
        float scaleValue = Mathf.Abs(MyText.GetComponent<RectTransform>().localScale.x);
        MyText.GetComponent<RectTransform>().localScale = new Vector3(selectedHand == (int)EPlayableHand.RIGHT ? scaleValue : -scaleValue, 1);
    }

    public void Display(Sprite displaySprite, string displayText, float xPos, bool halfTransparent)
    {
        MyImage.sprite = displaySprite;
        MyText.text = displayText;

        // Half transparency sets alpha 0.5 on both images; the label keeps its alpha.
        MyImage.color = new Color(1, 1, 1, halfTransparent ? .5f : 1);
        StringImage.color = new Color(1, 1, 1, halfTransparent ? .5f : 1);

        // Only x moves; the marker keeps its current y.
        MyRect.anchoredPosition = new Vector2(xPos, MyRect.anchoredPosition.y);

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
