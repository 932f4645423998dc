/*
 * Comment palette item that hides and shows its surrounding frame image together with the base
 * image while dragged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Melvotra.ScorePlayer.Editing
{
    public class CommentDraggableAnnotation : DraggableAnnotationBase
    {
        [SerializeField] private Image _surroundImage;
        protected override void ToggleVisibility(bool isVisible)
        {
            base.ToggleVisibility(isVisible);
            _surroundImage.enabled = isVisible;
        }

    }
}
