/*
 * Freehand line annotation drawn with a LineRenderer from the point list in its Line data, scaled
 * by the current scale. Points are added one screen point at a time. After each addition, the
 * point before the newest is dropped if it is closer than MinimumPointDistance to its predecessor
 * or nearly collinear with its neighbours. Line colour alpha decides the kind: full opacity
 * selects the marker material and marker depth, and any other alpha selects the highlight
 * material. Each redraw also fits the renderer's local bounds and the raycast collider to the
 * points' box.
 */
using System.Linq;
using Melvotra.Model.Studio;
using Melvotra.ScorePlayer.Utils;
using UnityEngine;

namespace Melvotra.ScorePlayer.Drawing.Annotations
{
    public class MarkerAnnotationBehaviour : AnnotationBaseBehaviour
    {
        /// <summary>
        /// Lower limit for each half-extent of the bounds, so thin or short strokes still get a
        /// collider at least 40 units across.
        /// </summary>
        private const float ColliderMinSize = 20;
        public const float HighlighterOpacity = 0.4f;
        public const float MarkerOpacity = 1.0f;
        public const float MinimumPointDistance = 5.0f; // based on first value taken from Studio (5px)
        public const float MarkerMaxAngleThreshold = 45.0f; // based on first value taken from Studio (45°)

        private const float MarkerCollinearAngleThreshold = 5.0f; // based on first value taken from Studio (5°)

        [SerializeField]
        private Material _highlightMaterial;

        [SerializeField] 
        private Material _baseMarkerMaterial;

        [SerializeField] 
        private LineRenderer _myLineRenderer;

        private Material _maskedMarkerMaterial;

        public Line MarkerData => (Line)_annotationData;
        /// <summary>
        /// Only an alpha of about 1.0 counts as a marker; every other alpha, not just
        /// HighlighterOpacity, is treated as a highlighter.
        /// </summary>
        public bool IsMarker => Mathf.Approximately(MarkerData.LineColor.a, MarkerOpacity);

        public override Vector2 AnnotationPivot => Vector2.one * 0.5f;
        protected override bool IsDraggable => false;

        protected override AnnotationTypeFlags AnnotationType => AnnotationTypeFlags.Marker;


        protected override void Awake()
        {
            base.Awake();
            SetupComponents();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // RecalculateMaterial returns early when the renderer or data is missing, so enabling
            // before data is assigned does nothing here.
            RecalculateMaterial();
        }

        private void SetupComponents()
        {
            if (_myLineRenderer == null)
                _myLineRenderer = GetComponent<LineRenderer>();
        }

        protected override void Setup()
        {
            RecalculateMaterial();
            
            _myLineRenderer.startColor = MarkerData.LineColor;
            _myLineRenderer.endColor = MarkerData.LineColor;
            

            // Depth comes from the line's index among the score line's annotations and from the
            // marker flag.
            float annotationZPosition = ScoreAnnotationUtils.GetLineZPositionBasedOnIndex(
                ScoreAnnotationUtils.GetLineZIndex(ScoreLineData, MarkerData), IsMarker);

            RectTransform.SetLocalZ(
                annotationZPosition);
        }

        private void RecalculateMaterial()
        {
            if (_myLineRenderer == null || MarkerData == null)
            {
                return;
            }

            _myLineRenderer.material = Mathf.Approximately(MarkerData.LineColor.a, MarkerOpacity)
                ? _baseMarkerMaterial
                : _highlightMaterial;
        }
        
        public override void UpdatePositionAndScale()
        {
            base.UpdatePositionAndScale();
            UpdatePointsPositions();
        }

        /// <summary>
        /// An insertIndex of -1 appends. The redundancy check that follows always inspects the last
        /// three points, whatever index was used.
        /// </summary>
        public void AddScreenPoint(Vector2 screenPoint, int insertIndex = -1)
        {
            Vector2 localPosition = TransformScreenPointToLocalPosition(screenPoint);

            if (insertIndex == -1)
                MarkerData.Points.Add(localPosition);
            else
                MarkerData.Points.Insert(insertIndex, localPosition);

            TryRemovePreviousRedundantPoint();

            UpdatePointsPositions();
        }

        private void TryRemovePreviousRedundantPoint()
        {
            // Fewer than three points leaves nothing to compare. Example of the distance rule:
            // with (0,0), (3,0), (10,0), the point (3,0) lies 3 from (0,0), below 5, so it is
            // removed.
            if (MarkerData.Points.Count < 3)
                return;
           
            //if the analyzed point is too close to the previous one - remove it
            Vector2 analyzedPoint = MarkerData.Points[MarkerData.Points.Count - 2];
            if (Vector2.Distance(analyzedPoint, MarkerData.Points[MarkerData.Points.Count - 3]) < MinimumPointDistance)
            {
                MarkerData.Points.RemoveAt(MarkerData.Points.Count - 2);
                return;
            }

            //if the angle is smaller than specified threshold - remove analyzed point
            Vector2 a = MarkerData.Points[MarkerData.Points.Count - 1] - MarkerData.Points[MarkerData.Points.Count - 2];
            Vector2 b = MarkerData.Points[MarkerData.Points.Count - 2] - MarkerData.Points[MarkerData.Points.Count - 3];
            if (Vector2.Angle(a, b) < MarkerCollinearAngleThreshold)
            {
                MarkerData.Points.RemoveAt(MarkerData.Points.Count - 2);
                return;
            }
        }

        /// <summary>
        /// Stroke width and points are multiplied by Scale on every call; the stored data stays
        /// unscaled.
        /// </summary>
        public void UpdatePointsPositions()
        {
            _myLineRenderer.startWidth = MarkerData.LineWidth * Scale;
            _myLineRenderer.endWidth = MarkerData.LineWidth * Scale;
            
            var scaledPoints = MarkerData.Points.Select(p => p * Scale).ToList();
            
            UpdateRenderBounds(scaledPoints);
            
            _myLineRenderer.positionCount = scaledPoints.Count;
            for (int i = 0; i < scaledPoints.Count; i++)
            {
                _myLineRenderer.SetPosition(i, scaledPoints[i]);
            }
        }
        
        /// <summary>
        /// The point list must not be empty, because Min and Max throw InvalidOperationException on
        /// an empty sequence.
        /// </summary>
        private void UpdateRenderBounds(System.Collections.Generic.List<Vector2> scaledPoints)
        {
            _myLineRenderer.ResetLocalBounds();
            var bounds = _myLineRenderer.localBounds;

            float minX = scaledPoints.Min(vec => vec.x);
            float minY = scaledPoints.Min(vec => vec.y);
            float maxX = scaledPoints.Max(vec => vec.x);
            float maxY = scaledPoints.Max(vec => vec.y);
            // Half the stroke width plus half the span. Example: points spanning x 0 to 100 with
            // width 4 give 2 + 50 = 52; all y at 0 gives 2, which is then raised to 20.
            float extentsX = _myLineRenderer.startWidth / 2.0f + Mathf.Abs(maxX - minX) / 2.0f;
            float extentsY = _myLineRenderer.startWidth / 2.0f + Mathf.Abs(maxY - minY) / 2.0f;

            //minimum collider size
            extentsX = Mathf.Max(extentsX, ColliderMinSize);
            extentsY = Mathf.Max(extentsY, ColliderMinSize);
            float centerX = (maxX + minX) / 2.0f;
            float centerY = (maxY + minY) / 2.0f;
            
            // The z centre and z extent are kept from the freshly reset bounds; only x and y are
            // fitted to the points.
            bounds.center = new Vector3(centerX, centerY, bounds.center.z);
            bounds.extents = new Vector3(extentsX, extentsY, bounds.extents.z);
            _myLineRenderer.localBounds = bounds;

            UpdateRaycastCollider(bounds);
        }

        private void UpdateRaycastCollider(Bounds localBounds)
        {
            // The collider takes the same size and centre as the renderer bounds, in local units.
            _raycastColliderRectTransform.sizeDelta = localBounds.size;
            _raycastColliderRectTransform.anchoredPosition = localBounds.center;
        }

        public override bool IsEqualTo(AnnotationBaseBehaviour other)
        {
            if (other is not MarkerAnnotationBehaviour markerAnnotationBehaviour)
                return false;

            return MarkerData.IsEqualTo(markerAnnotationBehaviour.MarkerData);
        }
    }
}
