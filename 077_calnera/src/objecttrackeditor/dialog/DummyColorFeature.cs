/*
 * A record that implements IFeature with one string Color property, declared by its attribute as
 * unitless member 0 of Color value type. All three of its indexed value getters throw.
 */
using System;
using calnera.objectstore.features;

namespace calnera.objecttrackeditor.dialog
{
    public record DummyColorFeature : IFeature
    {
        [UnitlessFeatureMember("Color", 0, ValueDataType.Color)]
        public string Color { get; init; }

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
