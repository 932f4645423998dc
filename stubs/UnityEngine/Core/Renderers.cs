/*
 * The renderers only keep their settings. ParticleSystem keeps just a playing or paused flag,
 * which Play and Stop also copy to child systems.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LineAlignment { View = 0, TransformZ = 1 }
    public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3 }

    /// <summary>Keeps its points, widths and colours (nothing is drawn).</summary>
    public sealed class LineRenderer : Renderer
    {
        private readonly List<Vector3> m_Positions = new List<Vector3>();

        public int positionCount
        {
            get => m_Positions.Count;
            set
            {
                value = Math.Max(0, value);
                while (m_Positions.Count < value) m_Positions.Add(Vector3.zero);
                if (m_Positions.Count > value) m_Positions.RemoveRange(value, m_Positions.Count - value);
            }
        }

        [Obsolete("Use positionCount instead.")]
        public int numPositions { get => positionCount; set => positionCount = value; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = AnimationCurve.Constant(0f, 1f, 1f);
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Count) throw new UnityException("LineRenderer.SetPosition index out of bounds!");
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Count) throw new UnityException("LineRenderer.GetPosition index out of bounds!");
            return m_Positions[index];
        }

        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            for (int i = 0; i < positions.Length && i < m_Positions.Count; i++) m_Positions[i] = positions[i];
        }

        public int GetPositions(Vector3[] positions)
        {
            if (positions == null) return 0;
            int n = Math.Min(positions.Length, m_Positions.Count);
            for (int i = 0; i < n; i++) positions[i] = m_Positions[i];
            return n;
        }

        /// <summary>
        /// Simplify does nothing here; in Unity it removes points that lie within the tolerance of
        /// the line.
        /// </summary>
        public void Simplify(float tolerance) { }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool emitting { get; set; } = true;
        public void Clear() { }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    /// <summary>Play/Stop/Pause state only; no particles.</summary>
    public sealed class ParticleSystem : Component
    {
        private bool m_Playing;
        private bool m_Paused;

        public bool isPlaying => m_Playing;
        public bool isPaused => m_Paused;
        public bool isStopped => !m_Playing && !m_Paused;
        public bool isEmitting => m_Playing;
        /// <summary>
        /// The count is always 0, and Emit, Clear and Simulate do nothing, so no particle ever
        /// exists in this stub.
        /// </summary>
        public int particleCount => 0;
        public float time { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;
        public uint randomSeed { get; set; }
        /// <summary>
        /// Each read returns a new module struct whose properties are plain auto-properties, so a
        /// value set through it never reaches the system. In Unity, module setters change the
        /// system itself. The same holds for emission.
        /// </summary>
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule();

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            m_Playing = true; m_Paused = false;
            if (withChildren) foreach (var c in GetComponentsInChildren<ParticleSystem>(true)) if (c != this) { c.m_Playing = true; c.m_Paused = false; }
        }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            m_Playing = false; m_Paused = false;
            if (withChildren) foreach (var c in GetComponentsInChildren<ParticleSystem>(true)) if (c != this) { c.m_Playing = false; c.m_Paused = false; }
        }
        public void Pause() => Pause(true);
        /// <summary>
        /// The withChildren argument is ignored, so child systems keep playing, whereas Unity
        /// pauses them too.
        /// </summary>
        public void Pause(bool withChildren) { if (m_Playing) { m_Playing = false; m_Paused = true; } }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Emit(int count) { }
        public void Simulate(float t) { }
        public void Simulate(float t, bool withChildren) { }
        /// <summary>
        /// Alive here means playing; in Unity a stopped system stays alive while its particles
        /// remain.
        /// </summary>
        public bool IsAlive() => m_Playing;
        public bool IsAlive(bool withChildren) => m_Playing;

        public struct MainModule
        {
            private readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem ps) { m_System = ps; }
            public float duration { get; set; }
            public bool loop { get; set; }
            public bool playOnAwake { get; set; }
            public float simulationSpeed { get; set; }
            public MinMaxCurve startLifetime { get; set; }
            public MinMaxCurve startSpeed { get; set; }
            public MinMaxCurve startSize { get; set; }
            public MinMaxGradient startColor { get; set; }
            public int maxParticles { get; set; }
        }

        public struct EmissionModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve rateOverTime { get; set; }
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public MinMaxCurve(float constant) { this.constant = constant; constantMin = constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) { constant = max; constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
