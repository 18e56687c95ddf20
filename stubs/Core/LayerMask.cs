// Stand-in for the Unity engine (not the engine): LayerMask and the project's layers and tags,
// read from ProjectSettings/TagManager.txt (lines "layer <number> <name>" and "tag <name>").
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public partial struct LayerMask
    {
        [SerializeField] int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }
        public static int NameToLayer(string layerName)
        {
            TagManager.Load();
            for (int i = 0; i < 32; i++) if (TagManager.layers[i] == layerName) return i;
            return -1;
        }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            // A null array gives 0 in this stub, unlike Unity, which throws an
            // ArgumentNullException.
            if (layerNames != null)
                foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
        public override string ToString() => m_Mask.ToString();
    }

    internal static partial class TagManager
    {
        internal static readonly string[] layers = new string[32];
        internal static readonly HashSet<string> tags = new HashSet<string>();
        static bool loaded;

        internal static void Load()
        {
            if (loaded) return;
            loaded = true;
            layers[0] = "Default"; layers[1] = "TransparentFX"; layers[2] = "Ignore Raycast"; layers[4] = "Water"; layers[5] = "UI";
            foreach (var t in new[] { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" }) tags.Add(t);
            string file = FindFile();
            if (file == null) return;
            foreach (var raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("tag ")) tags.Add(line.Substring(4).Trim());
                else if (line.StartsWith("layer "))
                {
                    string rest = line.Substring(6).Trim();
                    int sp = rest.IndexOf(' ');
                    if (sp > 0 && int.TryParse(rest.Substring(0, sp), out int n) && n >= 0 && n < 32) layers[n] = rest.Substring(sp + 1).Trim();
                }
            }
        }

        static string FindFile()
        {
            const string rel = "ProjectSettings/TagManager.txt";
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string p = Path.Combine(dir.FullName, rel);
                    if (File.Exists(p)) return p;
                }
            return null;
        }

        internal static bool IsTag(string tag) { Load(); return tag != null && tags.Contains(tag); }
    }
}
