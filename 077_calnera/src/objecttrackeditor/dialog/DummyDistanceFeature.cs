/*
 * A record that implements IFeature with one double Distance property, declared by its attribute
 * as length member 0. All three of its indexed value getters throw.
 */
using System;
using calnera.objectstore.features;

namespace calnera.objecttrackeditor.dialog
{
    public record DummyDistanceFeature : IFeature
    {
        [LengthFeatureMember("Distance", 0)]
        public double Distance { get; init; }

        /// <summary>
        /// Every indexed read throws NotImplementedException, whatever index is passed.
        /// </summary>
        public long? GetInt64Value(int index)
        {
            throw new NotImplementedException();
        }

        public double GetDoubleValue(int index)
        {
            throw new NotImplementedException();
        }

        public string GetStringValue(int index)
        {
            throw new NotImplementedException();
        }
    }
}
