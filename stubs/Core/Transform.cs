// Stand-in for the Unity engine (not the engine): Transform (local TRS, parent chain, children).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Vector3 localPosition_;
        [NonSerialized] internal Quaternion localRotation_ = new Quaternion(0f, 0f, 0f, 1f);
        [NonSerialized] internal Vector3 localScale_ = new Vector3(1f, 1f, 1f);
        [NonSerialized] internal Transform parent_;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        // Quaternion and vector helpers on raw components, so the hierarchy math does not depend on
        // which operators the math types offer.
        internal static Quaternion Mul(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        internal static Quaternion Inv(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n <= 0f) return new Quaternion(0f, 0f, 0f, 1f);
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }
        internal static Vector3 Rot(Quaternion q, Vector3 v)
        {
            float x = q.x * 2f, y = q.y * 2f, z = q.z * 2f;
            float xx = q.x * x, yy = q.y * y, zz = q.z * z, xy = q.x * y, xz = q.x * z, yz = q.y * z;
            float wx = q.w * x, wy = q.w * y, wz = q.w * z;
            return new Vector3(
                (1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
                (xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
                (xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
        }
        static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);
        static float SafeDiv(float a, float b) => b == 0f ? 0f : a / b;
        static Quaternion Norm(Quaternion q)
        {
            float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return n <= 0f ? new Quaternion(0f, 0f, 0f, 1f) : new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }
        internal static Quaternion AxisAngle(Vector3 axis, float degrees)
        {
            float len = (float)Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            if (len <= 0f) return new Quaternion(0f, 0f, 0f, 1f);
            double half = degrees * Math.PI / 360.0;
            float s = (float)Math.Sin(half) / len;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        public Vector3 localPosition { get => localPosition_; set => localPosition_ = value; }
        public Quaternion localRotation { get => localRotation_; set => localRotation_ = Norm(value); }
        public Vector3 localScale { get => localScale_; set => localScale_ = value; }
        public Vector3 localEulerAngles { get => localRotation_.eulerAngles; set => localRotation_ = Norm(Quaternion.Euler(value)); }

        public Vector3 position
        {
            get => parent_ == null ? localPosition_ : parent_.TransformPoint(localPosition_);
            set => localPosition_ = parent_ == null ? value : parent_.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parent_ == null ? localRotation_ : Mul(parent_.rotation, localRotation_);
            set => localRotation_ = Norm(parent_ == null ? value : Mul(Inv(parent_.rotation), value));
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale
        {
            get
            {
                if (parent_ == null) return localScale_;
                var p = parent_.lossyScale;
                // Scales are multiplied axis by axis, with the rotations between parent and child
                // ignored; Unity derives lossyScale from the world matrix, so results differ under
                // a rotated parent with non-uniform scale.
                return V(p.x * localScale_.x, p.y * localScale_.y, p.z * localScale_.z);
            }
        }
        public Vector3 right => Rot(rotation, V(1f, 0f, 0f));
        public Vector3 up => Rot(rotation, V(0f, 1f, 0f));
        public Vector3 forward => Rot(rotation, V(0f, 0f, 1f));

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = Rot(localRotation_, V(p.x * localScale_.x, p.y * localScale_.y, p.z * localScale_.z));
            local = V(local.x + localPosition_.x, local.y + localPosition_.y, local.z + localPosition_.z);
            return parent_ == null ? local : parent_.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parent_ != null) p = parent_.InverseTransformPoint(p);
            var d = Rot(Inv(localRotation_), V(p.x - localPosition_.x, p.y - localPosition_.y, p.z - localPosition_.z));
            return V(SafeDiv(d.x, localScale_.x), SafeDiv(d.y, localScale_.y), SafeDiv(d.z, localScale_.z));
        }
        /// <summary>
        /// Built from position, rotation and the axis-wise lossyScale, so unlike Unity's matrix
        /// this one carries no skew from rotated, non-uniformly scaled parents.
        /// </summary>
        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

        public void Rotate(Vector3 axis, float angle) { localRotation = Mul(localRotation_, AxisAngle(axis, angle)); }

        public Transform parent { get => parent_; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parent_ != null) t = t.parent_; return t; } }
        public int childCount => children.Count;
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, where Unity
        /// throws a UnityException saying the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];
        public bool IsChildOf(Transform parent) { for (var t = this; t != null; t = t.parent_) if (t == parent) return true; return false; }
        /// <summary>
        /// Enumerates a copy taken at the start, so children reparented or destroyed during a
        /// foreach are still visited, unlike Unity's enumerator, which reads the live child count
        /// on each step.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in cur.children) if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parent_ || destroyed) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot set the parent: it is a child of this transform."); return; }
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            Engine.ChangeHierarchy(gameObject_, () =>
            {
                parent_?.children.Remove(this);
                parent_ = p;
                if (p != null) { p.children.Add(this); gameObject_.SetSceneRecursive(p.gameObject.sceneHandle); }
                if (worldPositionStays)
                {
                    position = wp; rotation = wr;
                    if (p == null) localScale_ = ws;
                    else { var ps = p.lossyScale; localScale_ = V(SafeDiv(ws.x, ps.x), SafeDiv(ws.y, ps.y), SafeDiv(ws.z, ps.z)); }
                }
            });
        }
    }
}
