// Stand-in for the Unity engine (not the engine): ParticleSystem (particle counts and lifetimes, no positions), its modules and renderer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemShapeType { Sphere, Hemisphere, Cone, Box, Circle, Rectangle }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

    public partial class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode = ParticleSystemRenderMode.Billboard;
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public partial class ParticleSystem : Component
    {
        public partial struct MinMaxCurve
        {
            // constant and constantMax are the same value (the upper bound of a two-constant curve).
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax;
            public float constant { get => constantMax; set => constantMax = value; }
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = 0f; constantMax = constant; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
            /// <summary>
            /// Curve and TwoCurves modes have no curve data in this stub and give constantMax,
            /// where Unity evaluates their curves.
            /// </summary>
            internal float Sample(Func<double> random) =>
                mode == ParticleSystemCurveMode.TwoConstants ? constantMin + (constantMax - constantMin) * (float)random() : constantMax;
        }

        public partial struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;
            public MinMaxGradient(Color color) { this.color = color; gradient = null; }
            public MinMaxGradient(Gradient gradient) { color = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        // Modules are handles: their setters write through to the owning system, as in Unity.
        public partial struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem system) { s = system; }
            public float duration { get => s.m_Duration; set => s.m_Duration = value; }
            public bool loop { get => s.m_Loop; set => s.m_Loop = value; }
            public bool playOnAwake { get => s.m_PlayOnAwake; set => s.m_PlayOnAwake = value; }
            public bool useUnscaledTime { get => s.m_UseUnscaledTime; set => s.m_UseUnscaledTime = value; }
            public MinMaxCurve startLifetime { get => s.m_StartLifetime; set => s.m_StartLifetime = value; }
            public MinMaxCurve startSpeed { get => s.m_StartSpeed; set => s.m_StartSpeed = value; }
            public MinMaxCurve startSize { get => s.m_StartSize; set => s.m_StartSize = value; }
            public MinMaxGradient startColor { get => s.m_StartColor; set => s.m_StartColor = value; }
            public int maxParticles { get => s.m_MaxParticles; set => s.m_MaxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.m_SimulationSpace; set => s.m_SimulationSpace = value; }
        }

        public partial struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem system) { s = system; }
            public bool enabled { get => s.m_EmissionEnabled; set => s.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => s.m_RateOverTime; set => s.m_RateOverTime = value; }
        }

        public partial struct ShapeModule
        {
            readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem system) { s = system; }
            public ParticleSystemShapeType shapeType { get => s.m_ShapeType; set => s.m_ShapeType = value; }
            public Vector3 scale { get => s.m_ShapeScale; set => s.m_ShapeScale = value; }
        }

        public partial struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal VelocityOverLifetimeModule(ParticleSystem system) { s = system; }
            public bool enabled { get => s.m_VelocityEnabled; set => s.m_VelocityEnabled = value; }
            public MinMaxCurve x { get => s.m_VelocityX; set => s.m_VelocityX = value; }
            public MinMaxCurve y { get => s.m_VelocityY; set => s.m_VelocityY = value; }
            public MinMaxCurve z { get => s.m_VelocityZ; set => s.m_VelocityZ = value; }
        }

        public partial struct ColorOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal ColorOverLifetimeModule(ParticleSystem system) { s = system; }
            public bool enabled { get => s.m_ColorEnabled; set => s.m_ColorEnabled = value; }
            public MinMaxGradient color { get => s.m_Color; set => s.m_Color = value; }
        }

        float m_Duration = 5f;
        bool m_Loop = true, m_PlayOnAwake = true, m_UseUnscaledTime;
        MinMaxCurve m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartSize = 1f;
        MinMaxGradient m_StartColor = Color.white;
        int m_MaxParticles = 1000;
        ParticleSystemSimulationSpace m_SimulationSpace;
        bool m_EmissionEnabled = true;
        MinMaxCurve m_RateOverTime = 10f;
        ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
        Vector3 m_ShapeScale = Vector3.one;
        /// <summary>
        /// Velocity, color, shape and simulation-space settings are only stored; with no particle
        /// positions or colors they change nothing here, unlike in Unity.
        /// </summary>
        bool m_VelocityEnabled, m_ColorEnabled;
        MinMaxCurve m_VelocityX, m_VelocityY, m_VelocityZ;
        MinMaxGradient m_Color = Color.white;

        /// <summary>
        /// One generator with a fixed seed serves every system, so each run repeats the same
        /// lifetimes and rates; Unity gives each system its own seed, random unless auto seeding is
        /// turned off.
        /// </summary>
        static readonly System.Random rng = new System.Random(1);
        [NonSerialized] List<float> m_Particles;   // remaining lifetime of each live particle
        [NonSerialized] bool m_Playing, m_Emitting, m_Paused;
        [NonSerialized] float m_Time, m_EmitCarry;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        List<float> Particles => m_Particles ??= new List<float>();

        // playOnAwake: the system starts playing each time it becomes active (as at Awake/activation).
        internal override void EngineEnable()
        {
            if (m_PlayOnAwake) { m_Playing = m_Emitting = true; m_Paused = false; m_Time = 0f; m_EmitCarry = 0f; }
        }

        public bool isPlaying => m_Playing && !m_Paused;
        public int particleCount => Particles.Count;

        public bool IsAlive(bool withChildren = true)
        {
            if (m_Playing || Particles.Count > 0) return true;
            if (withChildren)
                foreach (var p in GetComponentsInChildren<ParticleSystem>())
                    if (p != this && p.IsAlive(false)) return true;
            return false;
        }

        void Each(bool withChildren, Action<ParticleSystem> action)
        {
            action(this);
            if (withChildren)
                foreach (var p in GetComponentsInChildren<ParticleSystem>())
                    if (p != this) action(p);
        }

        public void Play(bool withChildren = true) => Each(withChildren, p =>
        {
            if (p.m_Paused) { p.m_Paused = false; if (p.m_Playing) return; }
            if (!p.m_Playing) { p.m_Playing = p.m_Emitting = true; p.m_Time = 0f; p.m_EmitCarry = 0f; }
        });

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) => Each(withChildren, p =>
        {
            p.m_Playing = p.m_Emitting = p.m_Paused = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.Particles.Clear();
        });

        public void Pause(bool withChildren = true) => Each(withChildren, p => p.m_Paused = true);

        public void Clear(bool withChildren = true) => Each(withChildren, p => p.Particles.Clear());

        public void Emit(int count) => Add(count);

        // Advances the system by t seconds and leaves it paused, as Unity does.
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true) => Each(withChildren, p =>
        {
            if (restart) { p.Particles.Clear(); p.m_Time = 0f; p.m_EmitCarry = 0f; p.m_Playing = false; }
            if (!p.m_Playing) { p.m_Playing = p.m_Emitting = true; }
            p.Advance(t);
            p.m_Paused = true;
        });

        void Add(int count)
        {
            count = Math.Min(count, m_MaxParticles - Particles.Count);
            for (int i = 0; i < count; i++) Particles.Add(m_StartLifetime.Sample(rng.NextDouble));
        }

        void Advance(float dt)
        {
            var list = Particles;
            for (int i = list.Count - 1; i >= 0; i--)
                if ((list[i] -= dt) <= 0f) list.RemoveAt(i);
            if (m_Playing && m_Emitting)
            {
                if (m_EmissionEnabled)
                {
                    m_EmitCarry += m_RateOverTime.Sample(rng.NextDouble) * dt;
                    int n = (int)m_EmitCarry;
                    m_EmitCarry -= n;
                    Add(n);
                }
                m_Time += dt;
                if (m_Time >= m_Duration)
                {
                    if (m_Loop && m_Duration > 0f) m_Time %= m_Duration;
                    else m_Emitting = false;
                }
            }
            if (m_Playing && !m_Emitting && list.Count == 0) m_Playing = false;
        }

        internal override void EngineUpdate(float deltaTime)
        {
            if (!m_Paused) Advance(m_UseUnscaledTime ? Time.unscaledDeltaTime : deltaTime);
        }
    }
}
