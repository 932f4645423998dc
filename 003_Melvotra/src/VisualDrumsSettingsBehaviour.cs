/*
 * Settings popup for the drum hand mode, stored under the PlayerPrefs key "VisualDrumsHandMode"
 * that the drum display reads. The toggle image whose index equals the mode shows as checked. The
 * preview and its name labels are mirrored when the mode is not 0. The visual instrument is reset
 * both when the popup opens and when it closes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VisualDrumsSettingsBehaviour : MonoBehaviour
{
  public VisualInstrumentsManagerBehaviour VisualInstrumentsManager;
  public RectTransform DrumsVisual;
  public List<RectTransform> DrumNameTexts;
  public List<RawImage> HandToggleImages;
  public Texture2D CheckedTexture, UncheckedTexture;
  public void OnOpened()
  {
    VisualInstrumentsManager.ResetVisualInstrument();
    UpdatePopUpVisuals();
  }

  private void UpdatePopUpVisuals()
  {
    int _handMode = PlayerPrefs.GetInt("VisualDrumsHandMode", 0);

    for (int i = 0; i < HandToggleImages.Count; i++)
      HandToggleImages[i].texture = i == _handMode ? CheckedTexture : UncheckedTexture;

    DrumsVisual.localScale = new Vector3(_handMode == 0 ? 1 : -1, 1);
    for (int i = 0; i < DrumNameTexts.Count; i++)
      DrumNameTexts[i].localScale = new Vector3(_handMode == 0 ? 1 : -1, 1);
  }

  public void OnSetHandClick(int handMode)
  {
    // Saves immediately, so the choice persists before the popup is closed.
    PlayerPrefs.SetInt("VisualDrumsHandMode", handMode);
    PlayerPrefs.Save();
    UpdatePopUpVisuals();
  }

  public void ClosePopUp()
  {
    VisualInstrumentsManager.ResetVisualInstrument();
    BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponent<Canvas>());
  }
}
