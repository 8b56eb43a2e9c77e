/*
 * Count settings stored as public fields, which Newtonsoft.Json reads and writes just like
 * properties.
 */
using Newtonsoft.Json;
using System;

namespace calnera.objectstore.features.impl
{
    public record ObjCountFeatureParameter : CustomFeatureParameter
    {
        public string? Tag;
        public bool Subgroups;
        public int? ObjectType;

        /// <summary>
        /// Returns itself unchanged, since it holds no feature ids that a mapping could rewrite.
        /// </summary>
        public override CustomFeatureParameter ApplyMapping(CustomFeatureMapping mapping)
        {
            return this;
        }

        public static ObjCountFeatureParameter? FromJSON(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<ObjCountFeatureParameter>(json);
            }
            catch (Exception)
            { }
            return null;
        }
    }
}
