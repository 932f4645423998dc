/*
 * Text field variant of the draggable annotation that shows or hides its icon image together with
 * the base visibility.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Melvotra.ScorePlayer.Editing
{
    public class TextFieldDraggableAnnotation : DraggableAnnotationBase
    {
        [SerializeField] private Image _iconImage;

        protected override void ToggleVisibility(bool isVisible)
        {
            base.ToggleVisibility(isVisible);
            _iconImage.enabled = isVisible;
        }
    }
}
