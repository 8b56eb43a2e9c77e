/*
 * Holds export and import options for meshed objects, plus a record pairing each exported geometry
 * with its object id, frame and name. ObjectExporter reads ObjectIds to pick what to export and
 * SplitByTimepoint to choose one file or one per frame.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace calnera.objectstore.meshing
{
    public class ObjectExportSettings : ObjectMeshingSettings
    {
        public bool SplitByTimepoint { get; set; }
        public static float DefaultMaxSurfaceAreaMetricRatio => 0.0f;
        public static float DefaultExportErrorToleranceFactor => 0.001f;

        /// <summary>
        /// Excluded from JSON, so the id set has to be assigned in code before an export runs.
        /// </summary>
        [JsonIgnore]
        public ISet<long>? ObjectIds { get; set; }
    }

    public struct ObjectGeometry
    {
        public long ObjectId { get; set; }
        public int Frame { get; set; }
        public string Name { get; set; }
        public calnera.eve.GeometryInstance Geometry { get; set; }

        /// <summary>
        /// Surface colour components are taken as 0..1 fractions; 0.5 becomes 127 because the byte
        /// cast truncates, and alpha is left opaque.
        /// </summary>
        public System.Drawing.Color Color { get { return System.Drawing.Color.FromArgb((byte)(Geometry.SurfaceColor.Red * 255), (byte)(Geometry.SurfaceColor.Green * 255), (byte)(Geometry.SurfaceColor.Blue * 255)); } }

        public ObjectGeometry(long id, int frame, string name, calnera.eve.GeometryInstance geo)
        {
            ObjectId = id;
            Frame = frame;
            Name = name;
            Geometry = geo;
        }
    }

    public class ObjectImportSettings
    {
        public bool ScaleToDataset { get; set; }
        public float ConversionFactor { get; set; }
        public bool RelativeToCenter { get; set; }
    }
}
