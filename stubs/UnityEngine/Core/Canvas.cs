/*
 * Imitates Unity's UI canvas types without drawing anything. Canvas finds its root by walking
 * parent transforms, and ForceUpdateCanvases raises the pre-render and render events and logs any
 * exception. CanvasRenderer only stores colour, alpha, materials and textures, and
 * GetInheritedAlpha multiplies in the alpha of each enabled CanvasGroup going up the hierarchy,
 * stopping at one that ignores parent groups. Mesh keeps its vertex lists so they can be read
 * back.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [Flags]
    public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    /// <summary>A UI root. Nothing is drawn; its values are kept. A root screen-space canvas drives its RectTransform to the screen size / scaleFactor.</summary>
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases preWillRenderCanvases;
        public static event WillRenderCanvases willRenderCanvases;

        private float m_ScaleFactor = 1f;

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public float scaleFactor
        {
            get => m_ScaleFactor;
            set => m_ScaleFactor = value > 0f ? value : m_ScaleFactor;
        }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public bool overridePixelPerfect { get; set; }
        public bool pixelPerfect { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int renderOrder => 0;
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public int targetDisplay { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName
        {
            get => SortingLayer.IDToName(sortingLayerID);
            set => sortingLayerID = SortingLayer.NameToID(value);
        }
        public int cachedSortingLayerValue => sortingLayerID;
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public float normalizedSortingGridSize { get; set; } = 0.1f;
        public Camera worldCamera { get; set; }
        public bool vertexColorAlwaysGammaSpace { get; set; }

        public bool isRootCanvas
        {
            get
            {
                for (Transform t = transform.m_Parent; !ReferenceEquals(t, null); t = t.m_Parent)
                    if (t.m_GameObject.GetComponent<Canvas>() != null) return false;
                return true;
            }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.m_Parent; !ReferenceEquals(t, null); t = t.m_Parent)
                {
                    var c = t.m_GameObject.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }

        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);
        public Vector2 renderingDisplaySize => new Vector2(Screen.width, Screen.height);

        public static void ForceUpdateCanvases()
        {
            try
            {
                preWillRenderCanvases?.Invoke();
                willRenderCanvases?.Invoke();
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        public static Material GetDefaultCanvasMaterial() => new Material(Shader.Find("UI/Default"));
        public static Material GetETC1SupportedCanvasMaterial() => new Material(Shader.Find("UI/DefaultETC1"));
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        private float m_Alpha = 1f;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;
    }

    /// <summary>Holds what a UI element would render with (colour, alpha, material, texture, depth).</summary>
    [DisallowMultipleComponent]
    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;
        private float m_Alpha = 1f;
        private readonly List<Material> m_Materials = new List<Material>();
        private Texture m_Texture;
        private Texture m_AlphaTexture;

        public bool hasPopInstruction { get; set; }
        public int materialCount { get => m_Materials.Count; set { while (m_Materials.Count < value) m_Materials.Add(null); while (m_Materials.Count > value) m_Materials.RemoveAt(m_Materials.Count - 1); } }
        public int popMaterialCount { get; set; }
        public int absoluteDepth => 0;
        public bool hasMoved => false;
        public bool cullTransparentMesh { get; set; }
        public bool hasRectClipping { get; private set; }
        public int relativeDepth => 0;
        public bool cull { get; set; }
        public Vector2 clippingSoftness { get; set; }

        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
        public void SetAlpha(float alpha) => m_Alpha = alpha;
        public float GetAlpha() => m_Alpha;
        public float GetInheritedAlpha()
        {
            float a = m_Alpha;
            for (Transform t = transform; !ReferenceEquals(t, null); t = t.m_Parent)
            {
                var g = t.m_GameObject.GetComponent<CanvasGroup>();
                if (g != null && g.enabled) { a *= g.alpha; if (g.ignoreParentGroups) break; }
            }
            return a;
        }
        public void SetMaterial(Material material, int index)
        {
            if (materialCount <= index) materialCount = index + 1;
            m_Materials[index] = material;
        }
        public void SetMaterial(Material material, Texture texture) { SetMaterial(material, 0); m_Texture = texture; }
        public Material GetMaterial() => GetMaterial(0);
        public Material GetMaterial(int index) => index < m_Materials.Count ? m_Materials[index] : null;
        public void SetPopMaterial(Material material, int index) { }
        public Material GetPopMaterial(int index) => null;
        public void SetTexture(Texture texture) => m_Texture = texture;
        public Texture GetTexture() => m_Texture;
        public void SetAlphaTexture(Texture texture) => m_AlphaTexture = texture;
        public void SetMesh(Mesh mesh) { }
        public void Clear() { m_Materials.Clear(); m_Texture = null; }
        public void EnableRectClipping(Rect rect) => hasRectClipping = true;
        public void DisableRectClipping() => hasRectClipping = false;
        /// <summary>
        /// These three stream helpers are empty, so the output lists are left unchanged, whereas
        /// Unity fills them from the vertex list or adds them into it.
        /// </summary>
        public static void SplitUIVertexStreams(List<UIVertex> verts, List<Vector3> positions, List<Color32> colors, List<Vector4> uv0S, List<Vector4> uv1S, List<Vector3> normals, List<Vector4> tangents, List<int> indices) { }
        public static void CreateUIVertexStream(List<UIVertex> verts, List<Vector3> positions, List<Color32> colors, List<Vector4> uv0S, List<Vector4> uv1S, List<Vector3> normals, List<Vector4> tangents, List<int> indices) { }
        public static void AddUIVertexStream(List<UIVertex> verts, List<Vector3> positions, List<Color32> colors, List<Vector4> uv0S, List<Vector4> uv1S, List<Vector3> normals, List<Vector4> tangents) { }
    }

    /// <summary>One vertex of UI geometry.</summary>
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;
        public Vector4 uv1;
        public Vector4 uv2;
        public Vector4 uv3;
        public static UIVertex simpleVert = new UIVertex
        {
            position = Vector3.zero, normal = Vector3.back, tangent = new Vector4(1f, 0f, 0f, -1f),
            color = new Color32(255, 255, 255, 255), uv0 = Vector4.zero, uv1 = Vector4.zero, uv2 = Vector4.zero, uv3 = Vector4.zero,
        };
    }

    /// <summary>Geometry container (kept, never drawn).</summary>
    public sealed class Mesh : Object
    {
        private readonly List<Vector3> m_Vertices = new List<Vector3>();
        private readonly List<int> m_Triangles = new List<int>();
        private readonly List<Color32> m_Colors = new List<Color32>();
        private readonly List<Vector2> m_Uv = new List<Vector2>();

        public Vector3[] vertices { get => m_Vertices.ToArray(); set { m_Vertices.Clear(); if (value != null) m_Vertices.AddRange(value); } }
        public int[] triangles { get => m_Triangles.ToArray(); set { m_Triangles.Clear(); if (value != null) m_Triangles.AddRange(value); } }
        public Color32[] colors32 { get => m_Colors.ToArray(); set { m_Colors.Clear(); if (value != null) m_Colors.AddRange(value); } }
        public Vector2[] uv { get => m_Uv.ToArray(); set { m_Uv.Clear(); if (value != null) m_Uv.AddRange(value); } }
        public int vertexCount => m_Vertices.Count;
        public Bounds bounds { get; set; }
        public void Clear() { m_Vertices.Clear(); m_Triangles.Clear(); m_Colors.Clear(); m_Uv.Clear(); }
        public void Clear(bool keepVertexLayout) => Clear();
        public void SetVertices(List<Vector3> inVertices) { m_Vertices.Clear(); m_Vertices.AddRange(inVertices); }
        /// <summary>
        /// The submesh index is ignored and one triangle list is kept, whereas Unity stores the
        /// triangles for that submesh.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh) { m_Triangles.Clear(); m_Triangles.AddRange(triangles); }
        public void SetTriangles(int[] triangles, int submesh) { m_Triangles.Clear(); m_Triangles.AddRange(triangles); }
        public void SetColors(List<Color32> inColors) { m_Colors.Clear(); m_Colors.AddRange(inColors); }
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) { m_Uv.Clear(); m_Uv.AddRange(uvs); } }
        /// <summary>
        /// Vector4 UVs, normals and tangents are dropped here, and RecalculateBounds leaves bounds
        /// as they were. Unity stores these channels and recomputes bounds from the vertices.
        /// </summary>
        public void SetUVs(int channel, List<Vector4> uvs) { }
        public void SetNormals(List<Vector3> inNormals) { }
        public void SetTangents(List<Vector4> inTangents) { }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetTriangles(indices, submesh);
        public void RecalculateBounds() { }
        public void RecalculateNormals() { }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct SortingLayer
    {
        private int m_Id;
        public int id => m_Id;
        public string name => IDToName(m_Id);
        public int value => m_Id;
        /// <summary>
        /// Only the Default layer exists here, and other ids map to generated names. Unity takes
        /// its sorting layers, their names and their ids from the project's settings.
        /// </summary>
        public static SortingLayer[] layers => new[] { new SortingLayer { m_Id = 0 } };
        public static string IDToName(int id) => id == 0 ? "Default" : "Layer" + id;
        public static int NameToID(string name) => name == "Default" || string.IsNullOrEmpty(name) ? 0 : (name.StartsWith("Layer") && int.TryParse(name.Substring(5), out int i) ? i : 0);
        public static int GetLayerValueFromID(int id) => id;
        public static int GetLayerValueFromName(string name) => NameToID(name);
        public static bool IsValid(int id) => id == 0;
    }
}
