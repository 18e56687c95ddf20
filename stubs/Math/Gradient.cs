// Stand-in for the Unity engine (not the engine): Gradient, GradientColorKey, GradientAlphaKey (the gradient holds its keys).
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public partial struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public partial class Gradient
    {
        /// <summary>
        /// The keys are private here and can only be written through SetKeys; Unity also exposes
        /// colorKeys and alphaKeys as settable properties.
        /// </summary>
        GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = (GradientColorKey[])colorKeys.Clone(); Array.Sort(this.colorKeys, (p, q) => p.time.CompareTo(q.time));
            this.alphaKeys = (GradientAlphaKey[])alphaKeys.Clone(); Array.Sort(this.alphaKeys, (p, q) => p.time.CompareTo(q.time));
        }
    }
}
