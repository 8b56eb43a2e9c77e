/*
 * Holds a marker's type, position, size, visibility and geometry, and raises an event when one of
 * them is set. Position and Size raise their events on every assignment, even with the same value.
 * Visibility and Geometry raise theirs only when the value actually changes. Each instance takes
 * the next number from a static counter as its Id. ObjectId is a plain property that raises no
 * event.
 */
using System;

using calnera.browser.interop;
using calnera.eve;

using Vector3 = calnera.browser.interop.Vector3;

namespace calnera.eveviewer.tools
{
    class FeedbackMarker : IFeedbackMarker
    {
        /// <summary>
        /// Starts at -1 until a caller assigns it, and changing it notifies nobody.
        /// </summary>
        public long ObjectId { get; set; } = -1; // default value

        private bool m_visibility;
        private MarkerType m_type;
        private Vector3 m_position;
        private Vector3 m_size;
        private int m_id;
        private static int s_idCounter = 0;
        private GeometryInstance m_geometry;

        public event EventHandler PositionChanged;
        public event EventHandler SizeChanged;
        public event EventHandler VisibilityChanged;
        public event EventHandler GeometryChanged;

        internal FeedbackMarker(MarkerType type, GeometryInstance geometry)
        {
            m_type = type;
            // Pre-increment makes the first marker 1, and each later one gets the next number.
            m_id = ++s_idCounter;
            m_geometry = geometry;
        }
        public int Id => m_id;
        public MarkerType Type => m_type;
        public Vector3 Position
        {
            get => m_position;
            set
            {
                // No equality check here, so subscribers are told about every assignment.
                m_position = value;
                OnPositionChanged();
            }
        }

        public Vector3 Size
        {
            get => m_size;
            set
            {
                m_size = value;
                OnSizeChanged();
            }
        }
        public bool Visibility
        {
            get => m_visibility;
            set
            {
                if(m_visibility != value)
                {
                    m_visibility = value;
                    OnVisibilityChanged();
                }
            }
        }

        public GeometryInstance Geometry
        {
            get => m_geometry;
            set
            {
                // Compares with GeometryInstance's != operator, so assigning the same instance
                // again raises nothing.
                if (m_geometry != value)
                {
                    m_geometry = value;
                    OnGeometryChanged();
                }
            }
        }

        /// <summary>
        /// The null-conditional calls mean a change with no subscribers is simply dropped.
        /// </summary>
        protected void OnPositionChanged() => PositionChanged?.Invoke(this, EventArgs.Empty);
        protected void OnSizeChanged() => SizeChanged?.Invoke(this, EventArgs.Empty);
        protected void OnVisibilityChanged() => VisibilityChanged?.Invoke(this, EventArgs.Empty);
        protected void OnGeometryChanged() => GeometryChanged?.Invoke(this, EventArgs.Empty);
    }
}
