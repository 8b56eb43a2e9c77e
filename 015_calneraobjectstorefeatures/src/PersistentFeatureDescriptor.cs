/*
 * Describes a feature whose values were stored in the object store rather than computed. The
 * parameter's value list becomes one member per value, each with a name, a data type and a unit.
 * To read an object's instance, the descriptor resolves the persistent feature id through the
 * store commands, fetches the stored bytes, and decodes them with GenericFeature.FromBytes using
 * the members' data types.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using calnera.objectstore.geometry;
using calnera.units;

namespace calnera.objectstore.features
{
    public class PersistentFeatureDescriptor : FeatureDescriptor<GenericFeature>, IPersistentFeatureDescriptor
    {
        public PersistentFeatureParameter Parameter { get; }

        public PersistentFeatureDescriptor(PersistentFeatureParameter parameter) : base(parameter.Identifier, parameter.Name, CreateFeatureInfo(parameter.Values))
        {
            Parameter = parameter;
        }

        public override string Group => "Persistent";
        public string FactoryID => PersistentFeatureDescriptorFactory.Id;
        public bool CanRename => false;

        CustomFeatureParameter ICustomFeatureDescriptor<GenericFeature>.Parameter => Parameter;
        
        /// <summary>
        /// Always throws, which matches CanRename being false.
        /// </summary>
        public void Rename(string name)
        {
            throw new System.InvalidOperationException();
        }
        
        public override GenericFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            IObjectStoreCommands cmds = context.GetCommands();

            long featureId = cmds.GetOrCreatePersistentFeature(this);
            if (featureId == 0)
            {
                return null; // no instance yet
            }
            byte[] value = cmds.GetPersistentValue(objectId, featureId);

            return GenericFeature.FromBytes(GetValueDataTypes(), value);
        }

        public override ObjectParts GetRequiredParts() => ObjectParts.Attributes;

        public GenericFeature CreateFeature() => new GenericFeature(GetValueDataTypes());
        
        public GenericFeature RestoreFeature(byte[] data)
        {
            return GenericFeature.FromBytes(GetValueDataTypes(), data);
        }
        
        private ValueDataType[] GetValueDataTypes()
        {
            // The data types come back in member order, which CreateFeatureInfo takes from each
            // value's position in the parameter's Values.
            return GetFeatureMemberInfos().Select(i => i.ValueDataType).ToArray();
        }

        private static IReadOnlyList<FeatureMemberInfo> CreateFeatureInfo(PersistentFeatureParameterValue[] values)
        {
            // Each value becomes a member whose Index is its position, and whose Name joins the
            // descriptor id and name with a dot: for example, id "A" and name "B" give "A.B".
            return values
                .Select((value, index) => new FeatureMemberInfo()
                {
                    Description = GetValueName(value), 
                    Index = index,
                    MeasureInfo = GetMeasureInfo(value),
                    Name = $"{value.FeatureDescriptorId}.{value.FeatureDescriptorName}",
                    ValueDataType = value.DataType
                })
                .ToList();
        }

        private static string GetValueName(PersistentFeatureParameterValue value)
        {
            // The description is the member description followed by the descriptor name, for
            // example "Mean, Intensity"; when the two are equal, the name appears only once.
            return value.FeatureDescriptorName != value.FeatureMemberDescription
                ? $"{value.FeatureMemberDescription}, {value.FeatureDescriptorName}"
                : value.FeatureDescriptorName;
        }

        private static MeasureInfo GetMeasureInfo(PersistentFeatureParameterValue valueInfo)
        {
            // If no known measure matches the unit name, numeric values fall back to unitless,
            // while non-numeric values are left with a null unit.
            MeasureInfo unit = KnownMeasureInfos.FromName(valueInfo.Unit);

            if (unit == null && ValueDataTypeUtil.IsNumeric(valueInfo.DataType))
            {
                unit = KnownMeasureInfos.Unitless;
            }

            return unit;
        }
    }
}
