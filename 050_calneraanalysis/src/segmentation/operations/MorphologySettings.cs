/*
 * Value-type settings for one morphological step. Type and Shape are written to JSON as enum names
 * rather than numbers. A default instance is inactive, has Type None and has a zero radius.
 */
using calnera.ImageAbstraction;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using calnera.objectstore.regionmask;
using System;
using System.Xml.Serialization;

namespace calnera.analysis.segmentation.operations
{    
    public struct MorphologySettings
    {
        public bool Active;

        [JsonConverter(typeof(StringEnumConverter))]
        public ThresholdMorphologyType Type;
        [JsonConverter(typeof(StringEnumConverter))]
        public StructuringElement Shape;
        public double Radius;

        public bool DefinedInVoxels;

        public bool In3D;

    }
}
