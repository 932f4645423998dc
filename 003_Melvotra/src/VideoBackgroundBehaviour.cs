/*
 * Enables the assigned raw image when this object awakens.
 */
using UnityEngine;
using UnityEngine.UI;

public class VideoBackgroundBehaviour : MonoBehaviour
{
  public RawImage MyImage;

  void Awake()
  {
    MyImage.enabled = true;
  }
}
