/*
 * Holds the three numbers that define a Symmetry 2D descriptor, with JSON parsing and channel
 * remapping.
 */
using calnera.objectstore.features;
using Newtonsoft.Json;
using System;

namespace calnera.objectstore.featureprovider
{
	public record Symmetry2DFeatureParameter : CustomFeatureParameter
	{
        public int Channel { get; set; }
        public int RadialDependency { get; set; }
        public int AngularDependency { get; set; }

        public override CustomFeatureParameter ApplyMapping(CustomFeatureMapping mapping)
        {
	        // -1 is shape-only and has no channel to map. Otherwise a copy with the mapped channel
	        // is returned and this instance stays unchanged.
	        if (this.Channel == -1)
		        return this;

	        return this with {Channel = mapping.GetMappedChannel(this.Channel)};
		}

        public static Symmetry2DFeatureParameter FromJSON(string json)
        {
            try
            {
                // Any deserialization exception yields null, which CreateFromJson passes on as
                // null.
                return JsonConvert.DeserializeObject<Symmetry2DFeatureParameter>(json);
            }
            catch (Exception)
            {
	            // ignored
            }

	        return null;
        }
    }
}
