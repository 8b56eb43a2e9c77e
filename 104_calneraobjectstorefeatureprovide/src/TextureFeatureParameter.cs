/*
 * Holds the channel, size and normalize settings of a texture feature, and lets them be read from
 * JSON and remapped to another channel numbering.
 */
using System;
using calnera.objectstore.features;
using Newtonsoft.Json;

namespace calnera.objectstore.featureprovider
{
    public record TextureFeatureParameter : CustomFeatureParameter
    {

        public int Channel {
            get;
            set;
        }

        public double Size
        {
            get;
            set;
        }

        public bool Normalize
        {
            get;
            set;
        }


        public override CustomFeatureParameter ApplyMapping( CustomFeatureMapping mapping )
        {
            // The with expression returns a copy, so the original keeps its channel and only the
            // copy carries the mapped one.
            return this with { Channel = mapping.GetMappedChannel( Channel ) };
        }

        public static TextureFeatureParameter? FromJSON( string json )
        {
            try {
                return JsonConvert.DeserializeObject<TextureFeatureParameter>( json );
            }
            catch ( Exception ) {
                // Any parse failure yields null instead of an exception, so callers must check the
                // result.
                return null;
            }
        }
    }
}
