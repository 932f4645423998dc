/*
 * Pages a panel sideways one panel width at a time. It tweens the anchored x to start − width ×
 * currentBlock over 0.5 s and swaps the arrow textures to show which directions remain.
 * currentBlock runs from 0 to NumberOfBlocks inclusive, so the default of 4 gives five positions.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class HorizontalSlider : MonoBehaviour
{
    float AnnotationPanelWidth;
    float AnnotationPanelStartX;
    int currentBlock = 0;
    public RawImage LeftButton;
    public RawImage RightButton;
    public Texture Inactive;
    public Texture Active;
    public int NumberOfBlocks = 4;
    void Awake()
    {
        // Read in Awake, before any tween moves the panel.
        AnnotationPanelWidth = GetComponent<RectTransform>().sizeDelta.x;
        AnnotationPanelStartX = GetComponent<RectTransform>().anchoredPosition.x;
    }

    public void OnSlideButtonClick(bool right)
    {
        if (right)
        {
            if (currentBlock == NumberOfBlocks)
            {
                return;
            }
            else
                currentBlock++;
        }
        else
        {
            if (currentBlock == 0)
            {
                return;
            }
            else
                currentBlock--;
        }
        // For example, width 800, start 0 and block 2 give x = −1600; y is always set to 0.
        GetComponent<RectTransform>().DOAnchorPos(new Vector2(AnnotationPanelStartX - AnnotationPanelWidth * currentBlock, 0), 0.5f).SetEase(Ease.OutQuad);
        // The right arrow is dimmed at the last block and the left arrow at block 0.
        if (currentBlock == NumberOfBlocks)
        {
            RightButton.texture = Inactive;
            LeftButton.texture = Active;
        }
        else
        {
            if (currentBlock == 0)
            {
                RightButton.texture = Active;
                LeftButton.texture = Inactive;
            }
            else
            {
                RightButton.texture = Active;
                LeftButton.texture = Active;
            }
        }
    }
}
