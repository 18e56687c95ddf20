// Stand-in for the Unity engine (not the engine): Bounds and BoundsInt.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public partial struct Bounds : IEquatable<Bounds>
    {
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        /// <summary>
        /// Here center and extents have private setters, and size, min and max are read-only; Unity
        /// lets callers set all five.
        /// </summary>
        public Vector3 center { get; private set; }
        public Vector3 extents { get; private set; }
        public Vector3 size => extents * 2f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        // The box from min to max: its middle, and half its size.
        public void SetMinMax(Vector3 min, Vector3 max) { center = (min + max) * 0.5f; extents = (max - min) * 0.5f; }

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }

        public bool Equals(Bounds other) => center.Equals(other.center) && extents.Equals(other.extents);
        public override bool Equals(object other) => other is Bounds b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(center, extents);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", center, extents);
    }

    [Serializable]
    public partial struct BoundsInt : IEquatable<BoundsInt>
    {
        /// <summary>
        /// In this stub these are private fields with no accessors; Unity's BoundsInt exposes
        /// position and size as settable properties.
        /// </summary>
        Vector3Int position;
        Vector3Int size;

        public BoundsInt(int xMin, int yMin, int zMin, int sizeX, int sizeY, int sizeZ)
        { position = new Vector3Int(xMin, yMin, zMin); size = new Vector3Int(sizeX, sizeY, sizeZ); }

        public int xMin => Math.Min(position.x, position.x + size.x);
        public int yMin => Math.Min(position.y, position.y + size.y);
        public int zMin => Math.Min(position.z, position.z + size.z);
        public int xMax => Math.Max(position.x, position.x + size.x);
        public int yMax => Math.Max(position.y, position.y + size.y);
        public int zMax => Math.Max(position.z, position.z + size.z);

        public bool Equals(BoundsInt other) => position.Equals(other.position) && size.Equals(other.size);
        public override bool Equals(object other) => other is BoundsInt b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(position, size);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Position: {0}, Size: {1}", position, size);
    }
}
