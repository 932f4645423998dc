// Stand-in for uGUI's layout and canvas components (UnityEngine.UI); plain: they hold their settings; layouts are not recomputed (LayoutRebuilder does nothing).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutSelfController : ILayoutController { }

    [RequireComponent(typeof(RectTransform))]
    public class GridLayoutGroup : UIBehaviour
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }

        [SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);
        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public virtual void SetLayoutVertical() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2, FitInParent = 3, EnvelopeParent = 4 }

        [SerializeField] private AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] private float m_AspectRatio = 1f;
        public AspectMode aspectMode { get => m_AspectMode; set => m_AspectMode = value; }
        public float aspectRatio { get => m_AspectRatio; set => m_AspectRatio = value; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;
        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
        public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    public static class LayoutUtility
    {
        // An enabled LayoutElement's preferred size if set, else a text's preferred size, else the rect's own size.
        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            var le = rect.GetComponent<LayoutElement>();
            if (le != null && le.isActiveAndEnabled && !le.ignoreLayout)
            {
                float p = axis == 0 ? le.preferredWidth : le.preferredHeight;
                if (p >= 0f) return p;
            }
            var text = rect.GetComponent<Text>();
            if (text != null && text.isActiveAndEnabled) return axis == 0 ? text.preferredWidth : text.preferredHeight;
            var tmp = rect.GetComponent<TMPro.TMP_Text>();
            if (tmp != null && tmp.isActiveAndEnabled) return axis == 0 ? tmp.preferredWidth : tmp.preferredHeight;
            // Falls back to the rect's current size. uGUI returns the minimum size, which is 0 by
            // default, when no layout element gives a preferred size.
            return axis == 0 ? rect.rect.width : rect.rect.height;
        }
    }

    // Sets its root canvas's scaleFactor each frame: fixed, or from the screen against the reference resolution (matching width, height or between).
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1 }

        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ScaleFactor = 1f;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] protected float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = Mathf.Max(0.01f, value); }
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }

        /// <summary>
        /// There is no OnDisable here, so the canvas keeps the last factor. uGUI resets the canvas
        /// scale factor to 1 when the scaler is disabled.
        /// </summary>
        protected override void OnEnable() { base.OnEnable(); Handle(); }
        protected virtual void Update() => Handle();

        private void Handle()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas) return;
            // A non-positive reference or screen size falls back to the fixed factor here, and
            // world-space canvases are scaled like screen ones. uGUI has neither fallback and
            // handles world space separately.
            if (m_UiScaleMode == ScaleMode.ConstantPixelSize || m_ReferenceResolution.x <= 0f || m_ReferenceResolution.y <= 0f || Screen.width <= 0 || Screen.height <= 0)
            {
                canvas.scaleFactor = m_ScaleFactor;
                return;
            }
            float logWidth = Mathf.Log(Screen.width / m_ReferenceResolution.x, 2f);
            float logHeight = Mathf.Log(Screen.height / m_ReferenceResolution.y, 2f);
            canvas.scaleFactor = Mathf.Pow(2f, Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight));
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour { }
}
