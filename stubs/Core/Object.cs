// Stand-in for the Unity engine (not the engine): UnityEngine.Object (identity, null after Destroy,
// Destroy, Instantiate, DontDestroyOnLoad, the Find* family).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Object
    {
        static int nextInstanceId;
        [NonSerialized] internal int instanceId = ++nextInstanceId;
        internal Object CopyWithNewId() { var o = (Object)MemberwiseClone(); o.instanceId = ++nextInstanceId; return o; }
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) { objectName = value; }
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool Same(Object a, Object b)
        {
            bool an = a is null, bn = b is null;
            if (an && bn) return true;
            if (bn) return a.destroyed;
            if (an) return b.destroyed;
            return ReferenceEquals(a, b);
        }
        public static bool operator ==(Object x, Object y) => Same(x, y);
        public static bool operator !=(Object x, Object y) => !Same(x, y);
        public static implicit operator bool(Object exists) => !(exists is null) && !exists.destroyed;

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            // Objects that are neither a GameObject nor a Component are marked destroyed at once
            // and the delay t is ignored for them, unlike Unity, which waits out t and then
            // destroys after the current update loop.
            if (obj is GameObject || obj is Component) Engine.ScheduleDestroy(obj, t);
            else obj.destroyed = true;
        }
        public static void DestroyImmediate(Object obj) { if (!(obj is null)) Engine.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Objects that are neither a GameObject nor a Component are ignored here without a
            // message, while Unity's DontDestroyOnLoad accepts any Object.
            if (go == null) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.SetSceneRecursive(SceneManagement.SceneManager.dontDestroyHandle);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Engine.Clone(original, parent, true, position, rotation);

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Engine.Find<T>(false, sortMode).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => Engine.Find<T>(findObjectsInactive == FindObjectsInactive.Include, sortMode).ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => Engine.Find<T>(false, FindObjectsSortMode.InstanceID).FirstOrDefault();
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
            => Engine.Find<T>(findObjectsInactive == FindObjectsInactive.Include, FindObjectsSortMode.InstanceID).FirstOrDefault();
    }
}
