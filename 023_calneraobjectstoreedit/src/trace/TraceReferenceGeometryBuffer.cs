/*
 * Caches the region mask of the reference object behind each trace part, keyed by part id. A
 * cached mask is reused only while the part still points at the same reference object id.
 * Otherwise the mask is reloaded from the object store through a new command set, and the entry is
 * replaced. A null part returns a new empty mask without caching. A reference id of 0, or an
 * object the store does not return, gives an empty mask that is cached like any other.
 */
using calnera.objectstore.commands;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.edit.trace
{
    public class TraceReferenceGeometryBuffer
    {
        private ObjectEditSession m_session;

        private Dictionary<int, Tuple<long, RegionMask3D>> m_referenceGeometries = new Dictionary<int, Tuple<long, RegionMask3D>>();

        public TraceReferenceGeometryBuffer(ObjectEditSession session)
        {
            this.m_session = session;
        }
        
        public void BufferReferenceGeometry(TraceBase part, RegionMask3D mask)
        {
            // A later call for the same part id overwrites the earlier entry, whatever reference
            // id it held.
            m_referenceGeometries[part.Id] = new Tuple<long,RegionMask3D>(part.ReferenceObjectId, mask);
        }

        public RegionMask3D GetReferenceGeometry(TraceBase part)
        {
            if (part == null)
            {
                return new RegionMask3D();
            }

            if (m_referenceGeometries.TryGetValue(part.Id, out var rgm) && rgm.Item1 == part.ReferenceObjectId)
            {
                return rgm.Item2;
            }
            else
            {
                RegionMask3D mask;
                if (part.ReferenceObjectId == 0)
                {
                    mask = new RegionMask3D();
                }
                else
                {
                    // The command set is created per load and disposed right after.
                    using (var commands = m_session.CreateObjectStoreCommands())
                    {
                        var obj = commands.GetObject(part.ReferenceObjectId);
                        if (obj == null)
                        {
                            mask = new RegionMask3D();
                        }
                        else
                        {
                            // The geometries are loaded and attached to the object before its
                            // region mask is requested.
                            obj.Geometries = commands.GetGeometry(part.ReferenceObjectId).ToArray();
                            mask = obj.GetRegionMask();
                        }
                    }
                }

                BufferReferenceGeometry(part, mask);
                return mask;
            }
        }
    }
}
