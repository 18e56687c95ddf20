// Stand-in for the Unity engine (not the engine): Animator (parameters and a current state whose time advances), controllers and clips.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class AnimationClip : Object
    {
        // Host part: the clip length is settable (an asset property in Unity).
        public float length { get; set; }
        /// <summary>
        /// An empty body here: Unity writes the clip's pose at that time onto the GameObject, while
        /// this stub changes nothing.
        /// </summary>
        public void SampleAnimation(GameObject go, float time) { }
    }

    public partial class RuntimeAnimatorController : Object
    {
        // Host part: a controller is made by the host, and its clip list is settable.
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public partial struct AnimatorStateInfo
    {
        readonly string m_Name;
        internal AnimatorStateInfo(string name, float normalizedTime, float length)
        {
            m_Name = name; this.normalizedTime = normalizedTime; this.length = length;
        }
        public float normalizedTime { get; }
        public float length { get; }
        public bool IsName(string name) => name == m_Name || name == "Base Layer." + m_Name;
    }

    public partial class Animator : Behaviour
    {
        RuntimeAnimatorController m_Controller;
        public float speed = 1f;
        [NonSerialized] Dictionary<string, bool> m_Bools;
        [NonSerialized] Dictionary<string, float> m_Floats;
        [NonSerialized] string m_State;
        [NonSerialized] float m_Time;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set { m_Controller = value; Rebind(); }
        }

        Dictionary<string, bool> Bools => m_Bools ??= new Dictionary<string, bool>();
        Dictionary<string, float> Floats => m_Floats ??= new Dictionary<string, float>();

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        public void SetBool(string name, bool value) => Bools[name] = value;
        public bool GetBool(string name) => Bools.TryGetValue(name, out bool v) && v;
        public void SetFloat(string name, float value) => Floats[name] = value;
        // A trigger stays set until reset (no state machine consumes it); GetBool reads it.
        public void SetTrigger(string name) => Bools[name] = true;
        public void ResetTrigger(string name) => Bools[name] = false;

        string State => m_State ??= DefaultState();

        string DefaultState()
        {
            var clips = m_Controller != null ? m_Controller.animationClips : null;
            return clips != null && clips.Length > 0 && clips[0] != null ? clips[0].name : "";
        }

        float StateLength()
        {
            if (m_Controller != null && m_Controller.animationClips != null)
                foreach (var clip in m_Controller.animationClips)
                    if (clip != null && clip.name == State) return clip.length;
            return 1f;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (stateName != State) { m_State = stateName; m_Time = 0f; }
            if (!float.IsNegativeInfinity(normalizedTime)) m_Time = normalizedTime;
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            string name = State;
            if (stateNameHash != 0 && m_Controller != null && m_Controller.animationClips != null)
                foreach (var clip in m_Controller.animationClips)
                    if (clip != null && StringToHash(clip.name) == stateNameHash) name = clip.name;
            Play(name, layer, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(State, m_Time, StateLength());
        /// <summary>
        /// Always false in this stub, which has no transitions; Unity reports true while a state
        /// blends into another.
        /// </summary>
        public bool IsInTransition(int layerIndex) => false;

        public void Rebind()
        {
            m_Bools?.Clear(); m_Floats?.Clear();
            m_State = null; m_Time = 0f;
        }

        public void Update(float deltaTime)
        {
            float length = StateLength();
            m_Time += deltaTime * speed / (length > 0f ? length : 1e-6f);
        }

        internal override void EngineUpdate(float deltaTime)
        {
            if (enabled) Update(deltaTime);
        }
    }
}
