/*
 * A value type that bundles object view settings with a current plane and a visible frame.
 * Equality and hashing both use all three fields, so equal values always hash alike.
 */
using calnera.visionui;
using DensityExplorer;
using System;

namespace calnera.eveviewer
{
    internal struct EveObjectSettings : IEquatable<EveObjectSettings>
    {
        private ObjectViewSettings m_base;
        private int             m_currentFrame;
        private int             m_currentPlane;

        public ObjectViewSettings Base
        {
            get => m_base;
            set => m_base = value;
        }

        /// <summary>
        /// Returns true when either the primary or the secondary settings contain the type. A null
        /// primary or secondary counts as not containing it.
        /// </summary>
        public bool ShowObjectType(byte objectType)
            => m_base.Primary?.HasObjectType(objectType) == true || m_base.Secondary?.HasObjectType(objectType) == true;

        public int CurrentPlane
        {
            get => m_currentPlane;
            set => m_currentPlane = value;
        }
        /// <summary>
        /// VisibleFrame is stored in m_currentFrame.
        /// </summary>
        public int VisibleFrame
        {
            get => m_currentFrame;
            set => m_currentFrame = value;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(m_base, m_currentPlane, m_currentFrame);
        }

        public override bool Equals(object obj)
        {
            if (obj is EveObjectSettings eos)
                return this == eos;
            return false;
        }

        public bool Equals(EveObjectSettings other)
        {
            return this == other;
        }

        public static bool operator !=(EveObjectSettings a, EveObjectSettings b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Both Equals overloads and != go through this operator, so it is the single definition of
        /// equality. m_base is compared with ObjectViewSettings' own ==.
        /// </summary>
        public static bool operator ==(EveObjectSettings left, EveObjectSettings right)
        {
            return left.m_currentFrame == right.m_currentFrame
                && left.m_currentPlane == right.m_currentPlane
                && left.m_base        == right.m_base;
        }
    }
}
