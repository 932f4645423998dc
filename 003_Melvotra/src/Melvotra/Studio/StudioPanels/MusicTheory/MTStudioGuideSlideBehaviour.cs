/*
 * Fills one guide slide: main and secondary text, an image with an overlaid texts prefab or a
 * video, and, on the recap slide, the list of recap buttons. The parent guide calls these setters
 * during its setup, and the finish button tells the studio player that the guide is done.
 */
using System.Collections.Generic;
using Melvotra.Framework;
using Melvotra.UI.Components;
using UnityEngine;
using UnityEngine.UI;

namespace Melvotra.Studio.StudioPanels.MusicTheory
{
    public class MTStudioGuideSlideBehaviour : MonoBehaviour
    {
        public Text MainText;
        public Text SecondaryText;
        public RawImage MainImage;

        public MelvotraVideoPlayer Video;

        public RectTransform RecapsContainer;
        public RectTransform[] RecapButtons;

        public Button FinishButton;

        public string videoUrl;

        private void Awake()
        {
            // The video stays hidden until `SetVideo` gives it an address.
            if (Video != null)
            {
                Video.gameObject.SetActive(false);
            }

            if (FinishButton != null)
            {
                FinishButton.onClick.AddListener(OnFinishButtonClicked);
            }
        }

        private void OnFinishButtonClicked()
        {
            SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.OnMTGuideFinished();
        }

        public void SetVideo(string localVideoAddress)
        {
            if (Video == null)
            {
                return;
            }

            videoUrl = localVideoAddress;
            Video.gameObject.SetActive(true);
            // The video object is shown before `Initialize` is called.
            Video.Initialize(videoUrl);
        }

        public void SetTextsContainer(RectTransform textsContainerPrefab)
        {
            if (textsContainerPrefab == null)
            {
                return;
            }

            // Parented under the image; zero offsets then make the container's edges match its
            // anchors inside the image.
            var containerRect = Instantiate(textsContainerPrefab, MainImage.transform, true);
            containerRect.localScale = Vector3.one;
            containerRect.offsetMin = Vector2.zero;
            containerRect.offsetMax = Vector2.zero;
        }

        public void TrySetImageAndText(string text, Texture2D tex)
        {
            // A '|' splits the text into main and secondary parts; for "A|B|C" the main text is
            // "A", the secondary text is "B" and "C" is dropped.
            if (text.Contains("|"))
            {
                var texts = text.Split('|');
                MainText.text = texts[0];
                SecondaryText.text = texts[1];
            }
            else
            {
                MainText.text = text;
            }

            if (tex == null)
            {
                // Hides the image's parent, not just the image, when there is no texture.
                MainImage.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                MainImage.texture = tex;
                if (Video != null)
                {
                    Video.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Requires no more recap texts than `RecapButtons`, and every button must have the same
        /// height as the first.
        /// </summary>
        public void SetRecaps(List<VocabularyTerm> recapTexts)
        {
            var mainRectHeight = RecapsContainer.sizeDelta.y;
            var buttonsHeight = recapTexts.Count * RecapButtons[0].sizeDelta.y;

            // For a 600-high container with 5 buttons of 100, the stack is 500 high and 50 is left
            // at each end.
            var spacingAtEnds = (mainRectHeight - buttonsHeight) / 2f;
            var scaling = 1f;

            // With 8 such buttons the stack is 800 high, so spacing drops to 0 and the buttons are
            // placed 75 apart instead of 100; only positions are scaled, not sizes.
            if (buttonsHeight > mainRectHeight)
            {
                scaling = mainRectHeight / buttonsHeight;
                spacingAtEnds = 0;
            }

            for (var i = 0; i < recapTexts.Count; i++)
            {
                RecapButtons[i].GetComponentInChildren<Text>().text = recapTexts[i].Get();
                RecapButtons[i].anchoredPosition =
                    new Vector2(0, -spacingAtEnds - RecapButtons[i].sizeDelta.y * i * scaling);
            }

            // Buttons beyond the number of recap texts are hidden.
            for (var i = recapTexts.Count; i < RecapButtons.Length; i++)
            {
                RecapButtons[i].gameObject.SetActive(false);
            }
        }
    }
}
