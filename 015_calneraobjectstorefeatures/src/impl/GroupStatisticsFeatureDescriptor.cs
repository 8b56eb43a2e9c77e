/*
 * Describes a feature that summarizes one numeric value of a base feature over the child objects
 * of a group-like object. CreateInstance looks up the object and checks its numeric type id. It
 * then collects the children, filtered by tag and optional object type, and hands them with the
 * base descriptor and value index to StatisticsCalculator. The results are copied into a
 * GroupStatisticsFeature. The stored parameter supplies the selection settings, and the base
 * descriptor answers the measure, scope, required part and dependency questions.
 */
using calnera.units;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.features.impl
{
    /// <summary>
    /// Implementing IFeatureDescriptor&lt;IFeature&gt; too lets this descriptor be passed where a
    /// source of that type is taken, such as the operands of the compute feature.
    /// </summary>
    public class GroupStatisticsFeatureDescriptor : FeatureDescriptor<GroupStatisticsFeature>,
        ICustomFeatureDescriptor<GroupStatisticsFeature>,
        IDependentFeatureDescriptor<GroupStatisticsFeature>,
        ITagFeatureDescriptor,
        IFeatureDescriptor<IFeature>
    {
        /// <summary>
        /// Also returned as the saved parameter, as the same object rather than a copy.
        /// </summary>
        GroupStatisticsFeatureParameter m_parameter;
        IFeatureDescriptor<IFeature> m_feature;

        public GroupStatisticsFeatureDescriptor(string id, string name, IFeatureDescriptor<IFeature> feature, GroupStatisticsFeatureParameter parameter)
            : base(id, name, CreateFeatureInfos(feature, parameter))
        {
            m_parameter = parameter;

            m_feature = feature;
        }

        public override string Group => "Custom";

        string ICustomFeatureDescriptor<GroupStatisticsFeature>.FactoryID => GroupStatisticsFeatureDescriptorFactory.ID;
        bool ICustomFeatureDescriptor<GroupStatisticsFeature>.CanRename => true;
        CustomFeatureParameter ICustomFeatureDescriptor<GroupStatisticsFeature>.Parameter => m_parameter;
        void ICustomFeatureDescriptor<GroupStatisticsFeature>.Rename(string name)
        {
            this.Name = name;
        }
        string[] IDependentFeatureDescriptor<GroupStatisticsFeature>.Dependencies => new string[] { m_feature.Id };
        IEnumerable<(IFeatureDescriptor<IFeature>, string)> IDependentFeatureDescriptor<GroupStatisticsFeature>.MemberDependencies
        {
            get
            {
                // The member name comes from the base descriptor, for the configured value index.
                if (m_feature != null)
                    yield return (m_feature, m_feature.GetMemberName(m_parameter.Value));
            }
        }
        bool IDependentFeatureDescriptor<GroupStatisticsFeature>.DependsOn(string featureId)
        {
            return m_feature.Id == featureId;
        }
        /// <summary>
        /// True only when the configured tag equals tag under ordinal string comparison.
        /// </summary>
        bool ITagFeatureDescriptor.UsesTag(string tag)
        {
            return m_parameter?.Tag == tag;
        }


        public override bool IntensityBased => m_feature.IntensityBased;

        /// <summary>
        /// Exposes the typed result as IFeature for callers holding the general interface.
        /// </summary>
        IFeature IFeatureDescriptor<IFeature>.CreateInstance(IFeatureContext context, long objectId, System.Threading.CancellationToken token)
        {
            return CreateInstance(context, objectId, token);
        }

        /// <summary>
        /// Only the base feature's parts are reported, since the statistics read only its values
        /// from the children.
        /// </summary>
        public override ObjectParts GetRequiredParts()
        {
            return m_feature.GetRequiredParts();
        }

        public override bool IsScopeSupported(calnera.ImageAbstraction.ScopeDescription scope)
        {
            return m_feature.IsScopeSupported(scope);
        }

        /// <summary>
        /// Only these four numeric type ids are accepted. CreateInstance checks the same list, so
        /// objects of any other type give null.
        /// </summary>
        public override bool IsObjectSupported(byte objectTypeID)
        {
            switch (objectTypeID)
            {
                case 30:
                case 40:
                case 50:
                case 60:
                    return true;
                default:
                    return false;
            }
        }

        public override GroupStatisticsFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            // A missing object gives null rather than an empty statistics result.
            var objects = context.GetObject(objectId);
            if (objects is null)
                return null;

            if (!IsObjectSupported(objects.NumericTypeId))
                return null;

            long[] children;
            // Subgroups picks ResolveChildren over GetChildren; both get the same tag and optional
            // object type filter.
            if (m_parameter.Subgroups)
                children = context.GetStore().ResolveChildren(objectId, m_parameter.Tag, m_parameter.ObjectType);
            else
                children = context.GetStore().GetChildren(objectId, m_parameter.Tag, m_parameter.ObjectType);

            // The cancellation token is passed on to the calculation over the children.
            var statistics = StatisticsCalculator.Run(context, children, m_feature, m_parameter.Value, token);

            return new GroupStatisticsFeature()
            {
                Min = statistics.Min,
                Max = statistics.Max,
                Sum = statistics.Sum,
                Mean = statistics.Mean,
                Count = statistics.Count,
                SD = statistics.SD
            };
        }

        /// <summary>
        /// Builds six members in the order of the GroupStatisticsFeature index constants. All but
        /// Count take the base value's measure: if the base value has a length measure, SD has that
        /// length measure too. Count is an integer and unitless.
        /// </summary>
        static IReadOnlyList<FeatureMemberInfo> CreateFeatureInfos(IFeatureDescriptor<IFeature> feature, GroupStatisticsFeatureParameter parameter)
        {
            // The measure is read once, from the base feature's selected value.
            var measureInfo = feature.GetValueMeasure(parameter.Value);
            return new List<FeatureMemberInfo>()
            {
                new FeatureMemberInfo()
                {
                    Name = "Min",
                    Description = "Min",
                    Index = GroupStatisticsFeature.MinIndex,
                    MeasureInfo = measureInfo,
                    ValueDataType = ValueDataType.Double,
                },
                new FeatureMemberInfo()
                {
                    Name = "Max",
                    Description = "Max",
                    Index = GroupStatisticsFeature.MaxIndex,
                    MeasureInfo = measureInfo,
                    ValueDataType =ValueDataType.Double,
                },
                new FeatureMemberInfo()
                {
                    Name = "Sum",
                    Description = "Sum",
                    Index = GroupStatisticsFeature.SumIndex,
                    MeasureInfo = measureInfo,
                    ValueDataType = ValueDataType.Double,
                },
                new FeatureMemberInfo()
                {
                    Name = "Mean",
                    Description = "Mean",
                    Index = GroupStatisticsFeature.MeanIndex,
                    MeasureInfo = measureInfo,
                    ValueDataType = ValueDataType.Double
                },
                new FeatureMemberInfo()
                {
                    Name = "Count",
                    Description = "Count",
                    Index = GroupStatisticsFeature.CountIndex,
                    MeasureInfo = KnownMeasureInfos.Unitless,
                    ValueDataType = ValueDataType.Integer
                },
                new FeatureMemberInfo()
                {
                    Name = "SD",
                    Description = "SD",
                    Index = GroupStatisticsFeature.SdIndex,
                    MeasureInfo = measureInfo,
                    ValueDataType = ValueDataType.Double,
                }
            };
        }

    }
}
