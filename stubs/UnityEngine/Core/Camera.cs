/*
 * Imitates Unity's camera and renderer types without drawing. Camera.main scans the engine's game
 * objects for an active, enabled camera, and LayerMask knows only the built-in layer names.
 * Viewport conversions scale through pixelRect, which is derived from the normalized rect and the
 * target texture or screen size.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public struct Ray
    {
        private Vector3 m_Origin;
        private Vector3 m_Direction;
        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
        public Vector3 origin { get => m_Origin; set => m_Origin = value; }
        public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
        public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;
        public override string ToString() => "Origin: " + m_Origin + ", Dir: " + m_Direction;
    }

    public struct LayerMask
    {
        private int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
        public static string LayerToName(int layer) => layer switch { 0 => "Default", 1 => "TransparentFX", 2 => "Ignore Raycast", 4 => "Water", 5 => "UI", _ => "" };
        /// <summary>
        /// Only Unity's built-in layer names are known here, so layers defined in a project's
        /// settings resolve to -1, whereas Unity would find them.
        /// </summary>
        public static int NameToLayer(string layerName) => layerName switch { "Default" => 0, "TransparentFX" => 1, "Ignore Raycast" => 2, "Water" => 4, "UI" => 5, _ => -1 };
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    /// <summary>
    /// A camera that renders nothing. Screen/world conversions are the overlay-canvas identity
    /// (world units are screen pixels), which is what the UI code relies on.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreCull;
        public static CameraCallback onPreRender;
        public static CameraCallback onPostRender;

        public enum MonoOrStereoscopicEye { Left = 0, Right = 1, Mono = 2 }

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var go in Engine.s_GameObjects)
                {
                    if (go.m_Destroyed || !go.activeInHierarchy) continue;
                    var c = go.GetComponent<Camera>();
                    if (c == null || !c.enabled) continue;
                    if (go.tag == "MainCamera") return c;
                    first ??= c;
                }
                // Falls back to the first active, enabled camera when none is tagged MainCamera,
                // unlike Unity, which gives null in that case.
                return first;
            }
        }

        public static Camera current => main;

        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (var o in Engine.FindAll(typeof(Camera), false)) if (((Camera)o).enabled) list.Add((Camera)o);
                return list.ToArray();
            }
        }

        public static int allCamerasCount => allCameras.Length;

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; } = -1f;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
        public int targetDisplay { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;
        public Matrix4x4 worldToCameraMatrix { get; set; } = Matrix4x4.identity;
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        private int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        private int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public Rect pixelRect
        {
            get => new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight);
            set => rect = new Rect(value.x / Math.Max(1, TargetWidth), value.y / Math.Max(1, TargetHeight), value.width / Math.Max(1, TargetWidth), value.height / Math.Max(1, TargetHeight));
        }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public int scaledPixelWidth => pixelWidth;
        public int scaledPixelHeight => pixelHeight;
        public float aspect
        {
            get => m_Aspect > 0f ? m_Aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => m_Aspect = value;
        }
        private float m_Aspect;
        public void ResetAspect() => m_Aspect = 0f;

        /// <summary>Renders nothing (there is no renderer); the target keeps its content.</summary>
        public void Render()
        {
            onPreRender?.Invoke(this);
            onPostRender?.Invoke(this);
        }
        public void RenderDontRestore() => Render();
        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            fieldOfView = other.fieldOfView; orthographic = other.orthographic; orthographicSize = other.orthographicSize;
            nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; depth = other.depth;
            backgroundColor = other.backgroundColor; clearFlags = other.clearFlags; cullingMask = other.cullingMask;
            targetTexture = other.targetTexture; rect = other.rect;
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Vector3 WorldToScreenPoint(Vector3 position, MonoOrStereoscopicEye eye) => position;
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 ScreenToWorldPoint(Vector3 position, MonoOrStereoscopicEye eye) => position;
        public Vector3 ScreenToViewportPoint(Vector3 position)
            => new Vector3((position.x - pixelRect.x) / Math.Max(1f, pixelRect.width), (position.y - pixelRect.y) / Math.Max(1f, pixelRect.height), position.z);
        public Vector3 ViewportToScreenPoint(Vector3 position)
            => new Vector3(pixelRect.x + position.x * pixelRect.width, pixelRect.y + position.y * pixelRect.height, position.z);
        public Vector3 WorldToViewportPoint(Vector3 position) => ScreenToViewportPoint(WorldToScreenPoint(position));
        public Vector3 ViewportToWorldPoint(Vector3 position) => ScreenToWorldPoint(ViewportToScreenPoint(position));
        /// <summary>
        /// The ray always points along world forward from the screen point, whereas Unity casts it
        /// through the camera's projection.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos) => new Ray(new Vector3(pos.x, pos.y, transform != null ? transform.position.z : 0f), Vector3.forward);
        public Ray ViewportPointToRay(Vector3 pos) => ScreenPointToRay(ViewportToScreenPoint(pos));
    }

    public abstract class Renderer : Component
    {
        private Material m_Material;
        private Material[] m_Materials = new Material[0];
        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public Material material
        {
            get { if (m_Material == null && sharedMaterial != null) m_Material = new Material(sharedMaterial); return m_Material ?? sharedMaterial; }
            set { m_Material = value; sharedMaterial = value; }
        }
        public Material sharedMaterial { get; set; }
        public Material[] materials { get => m_Materials; set => m_Materials = value ?? new Material[0]; }
        public Material[] sharedMaterials { get => m_Materials; set => m_Materials = value ?? new Material[0]; }
        /// <summary>
        /// Always a zero-size box at the transform position, unlike Unity, where it encloses the
        /// rendered geometry in world space.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Bounds localBounds { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
        public int sortingOrder { get; set; }
        public bool receiveShadows { get; set; }
        public void ResetBounds() { }
        public void ResetLocalBounds() { }
        public int rendererPriority { get; set; }
    }

    public sealed class MeshRenderer : Renderer { }
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; }
    }
    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
        public Mesh sharedMesh { get; set; }
    }
}
