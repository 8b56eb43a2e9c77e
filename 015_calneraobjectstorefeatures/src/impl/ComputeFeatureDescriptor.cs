/*
 * Builds a custom feature with a single double value, derived from one value of each of two other
 * feature descriptors. The two values are combined by min, max, sum, difference, product or ratio.
 * The constructor works out the member metadata (title and unit measure) statically inside the
 * base constructor call, then keeps the source descriptors, value indexes and operation.
 * CreateInstance asks each source for its feature object for the same object id, reads the indexed
 * doubles and combines them in GetValue. Required parts, scope, object type and intensity
 * questions are answered by combining the answers of both sources.
 */
using calnera.ImageAbstraction;
using calnera.units;
using calnera.units.dimensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.features.impl
{
    public class ComputeFeatureDescriptor : FeatureDescriptor<DoubleValueFeature>,
        ICustomFeatureDescriptor<DoubleValueFeature>,
        IDependentFeatureDescriptor<DoubleValueFeature>
    {
        /// <summary>
        /// Left operand: source descriptor and value index. The B fields hold the right operand,
        /// and the order matters for Difference and Ratio.
        /// </summary>
        readonly IFeatureDescriptor<IFeature> m_featureA;
        readonly int m_indexA;

        readonly IFeatureDescriptor<IFeature> m_featureB;
        readonly int m_indexB;

        readonly ComputeFeatureType m_type;

        public ComputeFeatureDescriptor(string id, string name,
            IFeatureDescriptor<IFeature> featureA, int indexA,
            IFeatureDescriptor<IFeature> featureB, int indexB,
            ComputeFeatureType type)
            : base(id, name, CreateFeatureInfos(featureA, indexA, featureB, indexB, type))
        {
            // Puts the feature in the "Custom" group; the member list has already been passed to
            // the base constructor.
            this.Group = "Custom";

            m_featureA = featureA;
            m_indexA = indexA;
            m_featureB = featureB;
            m_indexB = indexB;
            m_type = type;
        }

        string ICustomFeatureDescriptor<DoubleValueFeature>.FactoryID => ComputeFeatureDescriptorFactory.ID;
        bool ICustomFeatureDescriptor<DoubleValueFeature>.CanRename => true;
        /// <summary>
        /// A new parameter is built from the stored ids, indexes and type on every read, so the
        /// saved form follows the current source descriptor ids.
        /// </summary>
        CustomFeatureParameter ICustomFeatureDescriptor<DoubleValueFeature>.Parameter => new ComputeFeatureParameter()
        {
            FeatureA = m_featureA.Id,
            ValueA = m_indexA,
            FeatureB = m_featureB.Id,
            ValueB = m_indexB,
            Type = m_type
        };

        void ICustomFeatureDescriptor<DoubleValueFeature>.Rename(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Both source ids are listed even when A and B are the same descriptor, which then gives
        /// the same id twice.
        /// </summary>
        string[] IDependentFeatureDescriptor<DoubleValueFeature>.Dependencies => new string[] { m_featureA.Id, m_featureB.Id };
        /// <summary>
        /// Pairs each source descriptor with the member name of the value index taken from it; a
        /// null source is skipped.
        /// </summary>
        IEnumerable<(IFeatureDescriptor<IFeature>,string)> IDependentFeatureDescriptor<DoubleValueFeature>.MemberDependencies
        {
            get
            {
                if (m_featureA != null)
                    yield return (m_featureA, m_featureA.GetMemberName(m_indexA));

                if (m_featureB != null)
                    yield return (m_featureB, m_featureB.GetMemberName(m_indexB));
            }
        }
        bool IDependentFeatureDescriptor<DoubleValueFeature>.DependsOn(string featureId)
        {
            return m_featureA.Id == featureId || m_featureB.Id == featureId;
        }

        /// <summary>
        /// Intensity-based when either source is.
        /// </summary>
        public override bool IntensityBased => m_featureA.IntensityBased || m_featureB.IntensityBased;

        DoubleValueFeature IFeatureDescriptor<DoubleValueFeature>.CreateInstance(IFeatureContext context, long objectId, System.Threading.CancellationToken token)
        {
            return CreateInstance(context, objectId, token);
        }

        /// <summary>
        /// Union of the parts both sources need, since both are evaluated for every object.
        /// </summary>
        public override ObjectParts GetRequiredParts()
        {
            return m_featureA.GetRequiredParts() | m_featureB.GetRequiredParts();
        }

        /// <summary>
        /// Supported only where both sources are, because the result needs a value from each.
        /// </summary>
        public override bool IsScopeSupported(ScopeDescription scope)
        {
            return m_featureA.IsScopeSupported(scope) && m_featureB.IsScopeSupported(scope);
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            return m_featureA.IsObjectSupported(objectTypeID) && m_featureB.IsObjectSupported(objectTypeID);
        }

        public override DoubleValueFeature CreateInstance(IFeatureContext context, long objectId, System.Threading.CancellationToken token)
        {
            // Returns null when the first source gives no feature object, and the second source is
            // then not evaluated.
            var featureObjectA = m_featureA.CreateInstance(context, objectId, token);
            if (featureObjectA == null)
                return null;

            // When A and B are the same descriptor instance, the feature object already computed
            // is reused, so that source is evaluated once, e.g. the ratio of two values of one
            // feature.
            var featureObjectB = m_featureA == m_featureB ? featureObjectA : m_featureB.CreateInstance(context, objectId, token);
            if (featureObjectB == null)
                return null;

            // Example: Difference with 7.5 from A and 2.0 from B gives 5.5.
            return new DoubleValueFeature(GetValue(featureObjectA.GetDoubleValue(m_indexA), featureObjectB.GetDoubleValue(m_indexB), m_type));
        }

        /// <summary>
        /// Combines A and B in that order. Ratio follows IEEE double division, so a zero B gives
        /// positive or negative infinity, or NaN when A is also zero. Unknown types give NaN here,
        /// although the constructor already throws for them in CreateFeatureInfos.
        /// </summary>
        static double GetValue(double m_valueA, double m_valueB, ComputeFeatureType type)
        {
            switch (type)
            {
                case ComputeFeatureType.Min: return Math.Min(m_valueA, m_valueB);
                case ComputeFeatureType.Max: return Math.Max(m_valueA, m_valueB);
                case ComputeFeatureType.Sum: return m_valueA + m_valueB;
                case ComputeFeatureType.Difference: return m_valueA - m_valueB;
                case ComputeFeatureType.Product: return m_valueA * m_valueB;
                case ComputeFeatureType.Ratio: return m_valueA / m_valueB;
                default: return double.NaN;
            }
        }

        /// <summary>
        /// Runs inside the base constructor call, before the fields are set, so it works only from
        /// its arguments. It builds one double member at index 0, named after the operation and
        /// given a matching measure.
        /// </summary>
        static IReadOnlyList<FeatureMemberInfo> CreateFeatureInfos(IFeatureDescriptor<IFeature> featureA, int indexA, IFeatureDescriptor<IFeature> featureB, int indexB, ComputeFeatureType type)
        {
            string title;
            MeasureInfo measureInfo;

            MeasureInfo measureA = featureA.GetValueMeasure(indexA);
            MeasureInfo measureB = featureB.GetValueMeasure(indexB);

            // Sum, Difference, Min and Max keep the source measure only when both sources return
            // the very same MeasureInfo instance; otherwise the result is unitless. If both are
            // null, the null is carried over.
            MeasureInfo sameMeasure = ReferenceEquals(measureA, measureB) ? measureA : KnownMeasureInfos.Unitless;

            MeasureInfo productMeasure = KnownMeasureInfos.Unitless;
            MeasureInfo ratioMeasure = KnownMeasureInfos.Unitless;

            // Product and ratio measures come from the combined dimensions only when both sources
            // report a measure; otherwise they stay unitless.
            if (measureA is not null && measureB is not null)
            {
                var dimProduct = Dimensions.Product(measureA.Dimensions, measureB.Dimensions);
                var dimRatio = Dimensions.Ratio(measureA.Dimensions, measureB.Dimensions);

                productMeasure = DynamicMeasureInfo.Create(dimProduct);
                ratioMeasure = DynamicMeasureInfo.Create(dimRatio);
            }
            
            switch (type)
            {
                case ComputeFeatureType.Product:
                    title = "Product";
                    measureInfo = productMeasure;
                    break;

                case ComputeFeatureType.Ratio:
                    title = "Ratio";
                    measureInfo = ratioMeasure;
                    break;

                case ComputeFeatureType.Sum:
                    title = "Sum";
                    measureInfo = sameMeasure;
                    break;

                case ComputeFeatureType.Difference:
                    title = "Difference";
                    measureInfo = sameMeasure;
                    break;

                case ComputeFeatureType.Min:
                    title = "Min";
                    measureInfo = sameMeasure;
                    break;

                case ComputeFeatureType.Max:
                    title = "Max";
                    measureInfo = sameMeasure;
                    break;

                default:
                    // An unknown operation type makes construction fail here, because this runs in
                    // the constructor's base call.
                    throw new ArgumentOutOfRangeException(nameof(type));
            }

            return new List<FeatureMemberInfo>()
            {
                new FeatureMemberInfo()
                {
                    // Name and Description both carry the operation title, e.g. "Ratio".
                    Name = title,
                    Description = title,
                    Index = 0,
                    ValueDataType = ValueDataType.Double,
                    MeasureInfo = measureInfo
                },
            };
        }
    }
}
