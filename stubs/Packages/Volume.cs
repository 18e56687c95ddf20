// Stand-in for the Unity engine (not the engine): URP Volume, VolumeProfile, VolumeComponent, DepthOfField (values only).
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public partial class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public partial class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c != null && c.GetType() == typeof(T)) { component = (T)c; return true; }
            component = null;
            return false;
        }

    }

    public partial class Volume : MonoBehaviour
    {
        public VolumeProfile sharedProfile;
        VolumeProfile instanced;

        // Like the engine: reading profile gives this Volume its own copy of sharedProfile.
        public VolumeProfile profile
        {
            get
            {
                if (instanced == null && sharedProfile != null)
                {
                    instanced = ScriptableObject.CreateInstance<VolumeProfile>();
                    foreach (var c in sharedProfile.components)
                    {
                        if (c == null) continue;
                        var copy = (VolumeComponent)ScriptableObject.CreateInstance(c.GetType());
                        copy.active = c.active;
                        instanced.components.Add(copy);
                    }
                }
                return instanced;
            }
            set => instanced = value;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public partial class DepthOfField : VolumeComponent { }
}
