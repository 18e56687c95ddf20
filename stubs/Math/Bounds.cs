// Stand-in for the Unity engine (not the engine): Bounds and BoundsInt.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public partial struct Bounds : IEquatable<Bounds>
    {
        Vector3 m_Center;
        Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

        public Vector3 center => m_Center;
        public Vector3 extents => m_Extents;
        public Vector3 size => m_Extents * 2f;
        public Vector3 min => m_Center - m_Extents;
        public Vector3 max => m_Center + m_Extents;

        public void SetMinMax(Vector3 min, Vector3 max) { m_Extents = (max - min) * 0.5f; m_Center = min + m_Extents; }
        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        public void Encapsulate(Bounds bounds) { Encapsulate(bounds.min); Encapsulate(bounds.max); }

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }

        public bool Equals(Bounds other) => m_Center.Equals(other.m_Center) && m_Extents.Equals(other.m_Extents);
        public override bool Equals(object other) => other is Bounds b && Equals(b);
        public override int GetHashCode() => m_Center.GetHashCode() ^ (m_Extents.GetHashCode() << 2);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", m_Center, m_Extents);
    }

    [Serializable]
    public partial struct BoundsInt : IEquatable<BoundsInt>
    {
        Vector3Int m_Position;
        Vector3Int m_Size;

        public BoundsInt(int xMin, int yMin, int zMin, int sizeX, int sizeY, int sizeZ)
        { m_Position = new Vector3Int(xMin, yMin, zMin); m_Size = new Vector3Int(sizeX, sizeY, sizeZ); }

        public int xMin => Math.Min(m_Position.x, m_Position.x + m_Size.x);
        public int yMin => Math.Min(m_Position.y, m_Position.y + m_Size.y);
        public int zMin => Math.Min(m_Position.z, m_Position.z + m_Size.z);
        public int xMax => Math.Max(m_Position.x, m_Position.x + m_Size.x);
        public int yMax => Math.Max(m_Position.y, m_Position.y + m_Size.y);
        public int zMax => Math.Max(m_Position.z, m_Position.z + m_Size.z);

        public bool Equals(BoundsInt other) => m_Position.Equals(other.m_Position) && m_Size.Equals(other.m_Size);
        public override bool Equals(object other) => other is BoundsInt b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(m_Position, m_Size);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Position: {0}, Size: {1}", m_Position, m_Size);
    }
}
