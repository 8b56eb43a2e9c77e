/*
 * Defines the records that describe trace edges and tubes, and wraps an eve.GeometryInstance with
 * a CompoundId, a type and a semantic hint. The wrapper's ZScalingFactor writes straight into the
 * wrapped instance's Scaling, so the two share the z-scale state.
 */
using calnera.eveviewer.extension;
using calnera.eveviewer.geometry.objects;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;

namespace calnera.eveviewer.geometry.Objects.Geometry
{
    record ConnectedEdgeInfo(List<Vector4> Positions, System.Drawing.Color EdgeColor, calnera.objectstore.TraceEdge FirstEdge, calnera.objectstore.TraceEdge LastEdge);

    internal record struct TraceTubeGeometry(eve.GeometryInstance Cone, eve.GeometryInstance StartCap, eve.GeometryInstance EndCap)
    {
        public eve.GeometryInstance Cone { readonly get; set; } = Cone;
        public eve.GeometryInstance StartCap { readonly get; set; } = StartCap;
        public eve.GeometryInstance EndCap { readonly get; set; } = EndCap;
    }

    internal class TraceGeometryInstance
    {
        public TraceGeometryInstance(eve.GeometryInstance geoInstance, TraceGeometryType type, TraceGeometrySemanticHint hint, long componentId, long subComponentIndex = 0)
        {
            Id = new CompoundId(componentId, subComponentIndex);
            GeoInstance = geoInstance;
            Type = type;
            SemanticHint = hint;
        }

        /// <summary>
        /// Sets SemanticHint to Default. As in the other constructor, subComponentIndex defaults to
        /// 0, not the -1 that the one-argument CompoundId constructor uses.
        /// </summary>
        public TraceGeometryInstance(eve.GeometryInstance geoInstance, TraceGeometryType type, long componentId, long subComponentIndex = 0)
        {
            Id = new CompoundId(componentId, subComponentIndex);
            GeoInstance = geoInstance;
            Type = type;
            SemanticHint = TraceGeometrySemanticHint.Default;
        }

        public eve.GeometryInstance GeoInstance { get; set; }
        public CompoundId Id { get; set; }
        public TraceGeometryType Type { get; set; }
        public TraceGeometrySemanticHint SemanticHint { get; set; }

        /// <summary>
        /// Starts at 1, so the first change divides by 1 and leaves Scaling as it was before the
        /// new factor is applied.
        /// </summary>
        private float zScalingFactor = 1;
        public float ZScalingFactor
        {
            get
            {
                return zScalingFactor;
            }
            set
            {
                var prev = zScalingFactor;
                zScalingFactor = value;
                if (prev != value)
                {
                    // Undoes the previous factor and then applies the new one, so Z always holds
                    // base Z divided by the current factor. For example, going from 1 to 2 leaves
                    // Z as it is and then multiplies it by 0.5; going from 2 to 4 multiplies Z by
                    // 2 and then by 0.25, giving base/4.
                    GeoInstance.Scaling /= new Vector3(1, 1, 1.0f / prev);
                    GeoInstance.Scaling *= new Vector3(1, 1, 1.0f / zScalingFactor);
                }
            }
        }
    }
}
