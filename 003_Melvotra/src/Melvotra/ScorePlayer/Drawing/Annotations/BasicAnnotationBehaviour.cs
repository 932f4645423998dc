using Melvotra.Framework;
using Melvotra.Model.Studio;
using UnityEngine;
using UnityEngine.UI;

namespace Melvotra.ScorePlayer.Drawing.Annotations
{
    /// <summary>
    /// Sticker annotation: the image of its image id, centred on its position.
    /// </summary>
    public class BasicAnnotationBehaviour : AnnotationBaseBehaviour
    {
        [SerializeField]
        private Image _image;

        public Annotation BasicAnnotationData => (Annotation)_annotationData;
        public override Vector2 AnnotationPivot => Vector2.one * 0.5f;
        protected override bool IsDraggable => true;
        protected override AnnotationTypeFlags AnnotationType => AnnotationTypeFlags.Basic;

        protected override void Setup()
        {
            _image.sprite = PersistentSingletonPrefab<AnnotationsRenderingManager>.Instance
                .GetSpriteForAnnotation(BasicAnnotationData.ImageId);
        }

        public override void UpdatePositionAndScale()
        {
            base.UpdatePositionAndScale();
            UpdateSpriteSize();
        }

        /// <summary>
        /// The sticker keeps its sprite's pixel size times the scale, e.g. 64 px at scale 1.5 gives
        /// 96 px, the extent the renderer tests for visibility.
        /// </summary>
        public void UpdateSpriteSize()
        {
            Vector2 size = _image.sprite.rect.size * Scale;
            RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
            RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
        }

        public override bool IsEqualTo(AnnotationBaseBehaviour other)
        {
            if (other is not BasicAnnotationBehaviour basicAnnotationBehaviour)
                return false;

            return BasicAnnotationData.IsEqualTo(basicAnnotationBehaviour.BasicAnnotationData);
        }
    }
}
