/*
 * Palette item that adds an Inspector-set image id to the base drag behavior.
 */
using UnityEngine;

namespace Melvotra.ScorePlayer.Editing
{
    public class BasicDraggableAnnotation : DraggableAnnotationBase
    {
        [SerializeField] private int _imageId;
        
        public int ImageId => _imageId;
    }
}
