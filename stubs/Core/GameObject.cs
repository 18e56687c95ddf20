// Stand-in for the Unity engine (not the engine): GameObject (activation, components, tags, layers,
// messages, finding, scene membership) and the host-side prefab maker.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal Transform transform_;
        [NonSerialized] internal bool activeSelf_ = true;
        [NonSerialized] internal bool prefabRoot;
        [NonSerialized] internal int sceneHandle;
        [NonSerialized] string name_;
        [NonSerialized] internal string tag_ = "Untagged";
        [NonSerialized] int layer_;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            name_ = name;
            Type tt = components?.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            Init(tt, false);
            if (components != null)
                foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, Type transformType, bool prefab) { name_ = name; Init(transformType, prefab); }

        void Init(Type transformType, bool prefab)
        {
            prefabRoot = prefab;
            sceneHandle = prefab ? 0 : SceneManager.activeHandle;
            Engine.objects.Add(this);
            var tr = (Transform)Activator.CreateInstance(transformType, true);
            transform_ = tr;
            Attach(tr);
        }

        // Host part: an object outside the scene (like a prefab asset): no lifecycle calls for it or
        // its children, Find* skips it, scene loads keep it; Instantiate of it makes a live copy.
        public static GameObject CreatePrefab(string name) => new GameObject(name, typeof(Transform), true);

        internal override string GetName() => name_;
        internal override void SetName(string value) { name_ = value; }

        public Transform transform => transform_;
        public int layer
        {
            get => layer_;
            set { if (value < 0 || value > 31) Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]"); else layer_ = value; }
        }
        public string tag
        {
            get => tag_;
            set { if (!TagManager.IsTag(value)) throw new UnityException("Tag: " + value + " is not defined."); tag_ = value; }
        }
        public bool CompareTag(string tag) => tag_ == tag;
        public Scene scene => new Scene(sceneHandle);
        public bool activeSelf => activeSelf_;
        public bool activeInHierarchy => activeSelf_ && (transform_.parent_ == null || transform_.parent_.gameObject.activeInHierarchy);
        internal bool InPrefab => transform_.root.gameObject.prefabRoot;
        internal bool IsLive => !destroyed && activeInHierarchy && !InPrefab;

        public void SetActive(bool value)
        {
            if (activeSelf_ == value || destroyed) return;
            Engine.ChangeHierarchy(this, () => activeSelf_ = value);
        }

        internal void SetSceneRecursive(int handle)
        {
            sceneHandle = handle;
            foreach (var c in transform_.children) c.gameObject.SetSceneRecursive(handle);
        }

        internal void Attach(Component c)
        {
            c.gameObject_ = this;
            components.Add(c);
            Engine.components.Add(c);
            Engine.version++;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (transform_.GetType() != componentType) Engine.SwapTransform(this, componentType);
                return transform_;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1 })
                    if (req != null && GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
            var c = (Component)Activator.CreateInstance(componentType, true);
            if (c is MonoBehaviour) Engine.FillSerializedDefaults(c);
            Attach(c);
            Engine.Activate(c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform_.children.ToArray())
                foreach (var g in child.gameObject.Descendants(includeInactive)) yield return g;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var g in Descendants(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Descendants(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();

        IEnumerable<GameObject> Ancestors(bool includeInactive)
        {
            for (var t = transform_; t != null; t = t.parent_)
                if (includeInactive || t.gameObject.activeInHierarchy) yield return t.gameObject;
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            foreach (var g in Ancestors(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!activeInHierarchy) return;
            if (!Engine.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // Calls the method on every MonoBehaviour of this object, disabled ones included (used for
        // the physics messages OnCollision*/OnTrigger*).
        internal void SendEngineMessage(string method, object arg) { Engine.Send(this, method, arg); }

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            // A name containing '/' must match one object's whole name here; Unity treats it as a
            // hierarchy path.
            foreach (var g in Engine.objects) if (g.name_ == name && !g.destroyed && g.activeInHierarchy && !g.InPrefab) return g;
            return null;
        }
        static void CheckTag(string tag) { if (!TagManager.IsTag(tag)) throw new UnityException("Tag: " + tag + " is not defined."); }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            CheckTag(tag);
            foreach (var g in Engine.objects) if (g.tag_ == tag && !g.destroyed && g.activeInHierarchy && !g.InPrefab) return g;
            return null;
        }
    }
}
