namespace calnera.objectstore.geometry
{
    /// <summary>
    /// One shape of a stored object: a type id, its bounds and a type-specific data blob.
    /// </summary>
    public abstract class Geometry
    {
        private GeometryBounds m_bounds;

        public long Id { get; set; }

        /// <summary>
        /// The object the geometry belongs to; its id is stored with the geometry.
        /// </summary>
        public StorageObject Parent { get; set; }

        public abstract byte NumericTypeId { get; }

        /// <summary>
        /// The stored form of the shape; null where the bounds say everything.
        /// </summary>
        public abstract byte[] Data { get; set; }

        public GeometryBounds Bounds
        {
            get => m_bounds ??= UpdateBounds(null);
            set => m_bounds = value;
        }

        public virtual void Translate(int dx, int dy, int dz)
        {
            Bounds.Offset(dx, dy, dz);
        }

        /// <summary>
        /// Recomputes the bounds from the shape.
        /// </summary>
        public void UpdateBounds()
        {
            m_bounds = UpdateBounds(m_bounds);
        }

        protected abstract GeometryBounds UpdateBounds(GeometryBounds oldBounds);
    }
}
