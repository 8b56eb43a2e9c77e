/*
 * Models a named, colored area stored as a normalized rectangle, with an optional algorithm role
 * and a lazily built region mask. Setting Name or Color raises PropertyChanged. Changing the role
 * also notifies the role and raises ValidationRequired, which a SubregionCollection forwards to
 * its listeners. GeometrySubregion takes its rectangle from a geometry's bounds and builds its
 * mask from that geometry, while the base class yields a null mask.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using calnera.browser;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using DynamicsModule;

namespace dynamics.model
{
    /// <summary>
    /// Flag values for the kind of subregion. All sets every bit, so it can be used to match any
    /// type.
    /// </summary>
    [Flags]
    public enum SubregionTypes : byte
    {
        None = 0x00,
        Rectangle = 0x01,
        Geometry = 0x02,
        All = 0xFF
    }

    public class Subregion : INotifyPropertyChanged, RequiresValidation
    {
        private string m_name;
        private long m_id;
        private Rectangle m_rectangle;
        private Color m_color;
        private AlgorithmInput m_role;

        private SubregionTypes m_subRegionType;

        private RegionMask m_mask;
        /// <summary>
        /// A separate flag lets a null mask be cached too, so CreateRegionMask runs at most once
        /// per instance.
        /// </summary>
        private bool m_maskCreated;

        public Subregion(long id, string name, Bounds2D bounds, Color color)
        {
            m_id = id;
            m_name = name;
            // The rectangle is built from the bounds' first corner and its sizes, then passed
            // through RectUtil.Normalize at the end of the constructor.
            m_rectangle = new Rectangle(bounds.X1, bounds.Y1, bounds.SizeX, bounds.SizeY);
            m_color = color;
            m_role = null;
            m_subRegionType = SubregionTypes.Rectangle;

            m_mask = null;
            m_maskCreated = false;

            RectUtil.Normalize(ref m_rectangle);
        }

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                // Name and Color raise PropertyChanged on every set, even when the value is
                // unchanged.
                m_name = value; OnPropertyChanged("Name");
            }
        }
        public Color Color
        {
            get
            {
                return m_color;
            }
            set
            {
                m_color = value; OnPropertyChanged("Color");
            }
        }
        public AlgorithmInput AlgorithmRole
        {
            get
            {
                return m_role;
            }
            set
            {
                // Setting the same role again, by reference, does nothing. Setting null skips the
                // role notification but still raises both events.
                if (m_role == value)
                {
                    return;
                }
                m_role = value;
                if (null != value)
                {
                    // The role's Assigned event fires before PropertyChanged and
                    // ValidationRequired, so its handlers see the new role already stored.
                    value.internalAssignedToSubregion(this);
                }
                OnPropertyChanged("AlgorithmRole");
                OnValidateionRequired();
            }
        }

        public Rectangle Rectangle { get { return m_rectangle; } }
        public long ObjectId { get { return m_id; } }
        public SubregionTypes SubregionType { get { return m_subRegionType; } protected set { m_subRegionType = value; } }

        public virtual RegionMask RegionMask
        {
            get
            {
                // The mask is built on first access and the same result is returned afterwards.
                if (!m_maskCreated)
                {
                    m_mask = CreateRegionMask();
                    m_maskCreated = true;
                }
                return m_mask;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ValidationRequired;

        public override string ToString()
        {
            return m_name;
        }

        protected virtual RegionMask CreateRegionMask()
        {
            return null;
        }

        /// <summary>
        /// CallerMemberName supplies the caller's name when no argument is given; the setters here
        /// pass their names explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        protected void OnValidateionRequired()
        {
            if (null != ValidationRequired)
            {
                ValidationRequired(this, EventArgs.Empty);
            }
        }
    }

    public class GeometrySubregion : Subregion
    {
        private Geometry m_geometry;

        public GeometrySubregion(long id, string name, Geometry geometry, Color color)
            : base(id, name, geometry.Bounds.Bounds2D, color)
        {
            m_geometry = geometry;
            SubregionType = SubregionTypes.Geometry;
        }
        public Geometry Geometry { get { return m_geometry; } }

        protected override RegionMask CreateRegionMask()
        {
            // Called only once, by the RegionMask getter on its first access.
            return m_geometry.GetRegionMask();
        }
    }

    /// <summary>
    /// Adds no members. It names the observable collection of subregions, which forwards each
    /// subregion's ValidationRequired.
    /// </summary>
    public class SubregionCollection : ObservableCollection<Subregion>
    {
    }
}
