// Stand-in for UnityEngine.Bounds: an axis-aligned box kept as centre and extents.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds : IEquatable<Bounds>
    {
        private Vector3 m_Center;
        private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 extents
        {
            get { return m_Extents; }
            set { m_Extents = value; }
        }

        public Vector3 size
        {
            get { return m_Extents * 2f; }
            set { m_Extents = value * 0.5f; }
        }

        public Vector3 min
        {
            get { return m_Center - m_Extents; }
        }

        public Vector3 max
        {
            get { return m_Center + m_Extents; }
        }

        /// <summary>
        /// This is private here, though Unity makes SetMinMax public, and min and max above lack
        /// Unity's setters.
        /// </summary>
        private void SetMinMax(Vector3 mn, Vector3 mx)
        {
            m_Extents = (mx - mn) * 0.5f;
            m_Center = mn + m_Extents;
        }

        public void Encapsulate(Vector3 point)
        {
            Vector3 mn = min;
            Vector3 mx = max;
            SetMinMax(
                new Vector3(Math.Min(mn.x, point.x), Math.Min(mn.y, point.y), Math.Min(mn.z, point.z)),
                new Vector3(Math.Max(mx.x, point.x), Math.Max(mx.y, point.y), Math.Max(mx.z, point.z)));
        }

        public bool Equals(Bounds other)
        {
            return m_Center.Equals(other.m_Center) && m_Extents.Equals(other.m_Extents);
        }

        public override bool Equals(object other)
        {
            return other is Bounds b && Equals(b);
        }

        public override int GetHashCode()
        {
            return m_Center.GetHashCode() ^ (m_Extents.GetHashCode() << 2);
        }
    }
}
