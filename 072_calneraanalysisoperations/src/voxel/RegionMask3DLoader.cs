/*
 * Accumulates a 3D region mask from stored objects. The caller sets Selection and UseChildren,
 * passes each object to LoadObject, and reads the union with GetRegionMask. Segment geometry and
 * trace layouts are fetched through a command object created from the factory, which Dispose
 * releases. Region objects, and any object when children are not used, add their own region masks.
 */
using System.Collections.Generic;
using calnera.analysis.impl;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.analysisoperations.voxel
{
    /// <summary>
    /// Loader for 3d regionmask
    /// </summary>
    class RegionMask3DLoader : System.IDisposable
    {
        #region Member Variables

        /// <summary>
        /// Created in the constructor and owned by this loader; Dispose releases it.
        /// </summary>
        private IObjectStoreCommands m_commands;

        private TraceRegionMaskBuilder m_traceRegionMaskBuilder;

        /// <summary>
        /// Starts empty and only grows, as each object's mask is unioned in.
        /// </summary>
        private RegionMask3D m_regionMask;

        /// <summary>
        /// Must be set before LoadObject: its Z bounds clip object masks, and its bounds limit the
        /// child lookup.
        /// </summary>
        public Selection Selection;
        public bool UseChildren;

        #endregion

        #region Properties

        /// <summary>
        /// A missing Z bound means no clipping on that side.
        /// </summary>
        private int Z1 =>
            Selection.Bounds.Z1.GetValueOrDefault(int.MinValue);

        private int Z2 =>
            Selection.Bounds.Z2.GetValueOrDefault(int.MaxValue);

        #endregion
        #region Constructor / Destructor
        /// <summary>
        /// Constructs a  RegionMask3DLoader for the given object store factory
        /// </summary>
        /// <param name="factory">Factory of the underlying object store</param>
        /// <param name="pixelSize">Pixel size of the image</param>
        public RegionMask3DLoader(IObjectStoreFactory factory, PixelSize pixelSize)
        {
            m_regionMask = new RegionMask3D();
            m_traceRegionMaskBuilder = new TraceRegionMaskBuilder(
                new double[] { pixelSize.X, pixelSize.Y, pixelSize.Z },
                0, 0, 0, 1, 1, 1);

            m_commands = factory.CreateCommands();
        }

        #endregion

        #region Public method
        public RegionMask3D GetRegionMask()
        {
            return m_regionMask;
        }
        #endregion

        #region Private method
        private void LoadGeometry(StorageObject storageObject)
        {
            if (storageObject is SegmentObject)
            {
                // The fetched geometries replace the object's own only when the store returns
                // some.
                var geometrys = new List<Geometry>(m_commands.GetGeometry(storageObject.Id));

                if (geometrys.Count > 0)
                {
                    storageObject.Geometries = geometrys;
                }
            }
            else
            {
                TraceObject traceObject = storageObject as TraceObject;
                // A layout is fetched only when the trace has none yet.
                if (traceObject != null && traceObject.Layout == null)
                {
                    traceObject.Layout = m_commands.GetTraceLayout(storageObject.Id);
                }
            }
        }

        public void LoadObject(StorageObject obj)
        {
            // Without children, the object itself counts whatever its kind. With children, the
            // object counts only as a segment, trace or region object, and its resolved children
            // are added.
            LoadObjectCore(obj, !UseChildren);

            if (!UseChildren)
            {
                return;
            }

            // Children are limited to the selection bounds and loaded with allowGroupsAndTracks
            // set to false.
            var children = ObjectStoreHelper.ResolveChildren(m_commands, obj.Id, Selection.Bounds);
            foreach (var child in children)
            {
                LoadObjectCore(child, false);
            }
        }

        public void LoadObjectCore(StorageObject obj, bool allowGroupsAndTracks)
        {
            if (obj is SegmentObject)
            {
                LoadGeometry(obj);
                m_regionMask = RegionMaskOperations3D.Union(m_regionMask, obj.GetRegionMask(Z1, Z2));
            }
            else if (obj is TraceObject traceObject)
            {
                LoadGeometry(obj);
                // The trace mask is built from the layout's trace by the builder set up with the
                // pixel size; Z1 and Z2 are not applied here.
                m_regionMask = RegionMaskOperations3D.Union(m_regionMask, m_traceRegionMaskBuilder.GetRegionMask(traceObject.Layout.Trace));
            }
            else if (obj is RegionObject || allowGroupsAndTracks)
            {
                // Region objects always contribute; other kinds contribute only when
                // allowGroupsAndTracks is true.
                m_regionMask = RegionMaskOperations3D.Union(m_regionMask, obj.GetRegionMask(Z1, Z2));
            }
        }

        #endregion

        #region IDisposable
        /// <summary>
        /// Disposes all used resources
        /// </summary>
        public void Dispose()
        {
            m_commands.Dispose();
        }
        #endregion
    }
}
