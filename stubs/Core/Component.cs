// Stand-in for the Unity engine (not the engine): Component, Behaviour and MonoBehaviour
// (coroutines, Invoke), with the engine hooks other stand-in components override.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        [NonSerialized] internal GameObject gameObject_;
        [NonSerialized] internal bool awoken, enabledState, started;

        public GameObject gameObject => gameObject_;
        public Transform transform => gameObject_?.transform_;
        internal override string GetName() => gameObject_?.name;
        internal override void SetName(string value) { if (gameObject_ != null) gameObject_.name = value; }
        public bool CompareTag(string tag) => gameObject_.CompareTag(tag);

        public T GetComponent<T>() => gameObject_.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject_.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject_.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject_.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject_.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject_.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject_.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => gameObject_.GetComponentInParent<T>(includeInactive);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject_.SendMessage(methodName, value, options); }

        // Engine hooks for stand-in components (not scripts): called every frame for components of
        // active live objects (after Update / after LateUpdate), and when the component starts or
        // stops being enabled and active in the hierarchy.
        internal virtual void EngineUpdate(float deltaTime) { }
        internal virtual void EngineLateUpdate() { }
        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
        internal virtual bool WantsEnabled => true;
    }

    public partial class Behaviour : Component
    {
        [NonSerialized] internal bool enabled_ = true;
        public bool enabled
        {
            get => enabled_;
            set { if (enabled_ == value) return; enabled_ = value; if (gameObject_ != null && !destroyed) Engine.Activate(this); }
        }
        public bool isActiveAndEnabled => enabled_ && gameObject_ != null && gameObject_.IsLive;
        internal override bool WantsEnabled => enabled_;
    }

    public partial class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMethod(GetType(), methodName, value);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            object r;
            try { r = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }); }
            catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            return r is IEnumerator e2 ? Engine.StartCoroutine(this, e2, methodName) : null;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) Engine.StopCoroutine(routine); }
        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            foreach (var c in coroutines.ToArray()) if (c.root == routine) Engine.StopCoroutine(c);
        }
        public void StopCoroutine(string methodName)
        {
            foreach (var c in coroutines.ToArray()) if (c.methodName == methodName) Engine.StopCoroutine(c);
        }
        public void StopAllCoroutines() { foreach (var c in coroutines.ToArray()) Engine.StopCoroutine(c); }

        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
        public void CancelInvoke(string methodName) { Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName); }
    }
}
