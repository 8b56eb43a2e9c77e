/*
 * Base entity for every stored object: id, name, color, scope, bounds, and links to parents, tags
 * and geometries. When no bounds were set, they are computed from the geometries on first read.
 * DeepCopy builds a new instance of the runtime type that carries the same values but no Id and no
 * Parents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using calnera.objectstore.geometry;

namespace calnera.objectstore
{
    public abstract class StorageObject
    {
        private ObjectBounds m_bounds;

        public const long INVALID_ID = 0;

        protected StorageObject()
        {
            // Setting the mapped InternalScopeId here also sets the unmapped ScopeID to -1.
            InternalScopeId = -1;
        }

        [Key]
        public long Id { get; set; }

        [NotMapped]
        public abstract byte NumericTypeId { get; }

        public string Name { get; set; }

        public ObjectBounds Bounds
        {
            get
            {
                // Null bounds are filled from the geometries on read; with no geometries they stay
                // all zeros.
                if (m_bounds == null)
                    UpdateBounds();

                return m_bounds;
            }

            set
            {
                m_bounds = value;
            }
        }

        public int Color { get; set; }

        [Column("Scope_Id")]
        public long InternalScopeId
        {
            get { return ScopeID.Value; }
            set { ScopeID = new ScopeID(value); }
        }

        [NotMapped]
        public ScopeID ScopeID { get; set; }

        public virtual ICollection<ParentObject> Parents { get; set; }
        public virtual ICollection<ObjectTag> Tags { get; set; }
        public virtual ICollection<Geometry> Geometries { get; set; }

        public void UpdateBounds()
        {
            if (m_bounds == null)
                m_bounds = new ObjectBounds();

            var geometries = Geometries;
            // With no geometries the existing values are kept, which are zeros for a freshly
            // created box.
            if (geometries == null || !geometries.Any())
                return;

            GeometryBounds bounds = null;
            foreach (var geom in geometries)
            {
                if (bounds == null)
                {
                    bounds = geom.Bounds.Copy();
                }
                else
                {
                    bounds.Union(geom.Bounds);
                }
            }

            // Only the spatial axes are copied; T1 and T2 keep whatever they held before.
            m_bounds.X1 = bounds.X1;
            m_bounds.X2 = bounds.X2;
            m_bounds.Y1 = bounds.Y1;
            m_bounds.Y2 = bounds.Y2;
            m_bounds.Z1 = bounds.Z1;
            m_bounds.Z2 = bounds.Z2;
        }

        public virtual StorageObject DeepCopy()
        {
            // The runtime type needs a public parameterless constructor. Id is left at INVALID_ID
            // and Parents at null.
            var result = (StorageObject)Activator.CreateInstance(GetType());
            // Reading Bounds may compute it first, and the copy then shares that same ObjectBounds
            // instance. Tags and Geometries get new lists holding the same elements.
            result.Bounds = Bounds;
            result.Color = Color;
            result.Name = Name;
            result.InternalScopeId = InternalScopeId;
            result.Tags = (Tags != null) ? new List<ObjectTag>(Tags) : null;
            result.Geometries = (Geometries != null) ? new List<Geometry>(Geometries) : null;
            return result;
        }
    }
}
