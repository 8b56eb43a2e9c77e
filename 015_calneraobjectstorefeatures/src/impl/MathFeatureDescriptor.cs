/*
 * Describes a custom double-valued feature computed by a formula over members of other features,
 * each member bound to a formula parameter name. Its required parts, scope support and intensity
 * flag are derived from the referenced features. CreateInstance evaluates the formula for one
 * object by attaching a fresh MathExpressionEvaluator to a new NCalc Expression. The Parameter
 * property turns the descriptor back into a MathFeatureParameter, from which the factory can
 * rebuild it.
 */
using calnera.ImageAbstraction;
using NCalc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using calnera.units;
using calnera.units.dimensions;

namespace calnera.objectstore.features.impl
{
    public class MathFeatureDescriptor : FeatureDescriptor<DoubleValueFeature>, ICustomFeatureDescriptor<DoubleValueFeature>, IDependentFeatureDescriptor<DoubleValueFeature>
    {
        private readonly string m_formula;
        private readonly MathFeatureDescriptorWithIndex<IFeature>[] m_features;
        private readonly IFeatureDescriptor<IFeature>[] m_objectLevelFeatures;

        public MathFeatureDescriptor(string id, string name, string formula, int dimensionLength, int dimensionTime, MathFeatureDescriptorWithIndex<IFeature>[] features) 
            : base(id, name, CreateFeatureInfos(dimensionLength, dimensionTime))
        {
            Group = "Custom";
            m_features = features;
            m_formula = formula;
            // Object-level features are the subset consulted by IsObjectSupported; scope support
            // still checks every referenced feature.
            m_objectLevelFeatures = MathHelper.GetObjectLevelFeatures(formula, features);
        }
		string ICustomFeatureDescriptor<DoubleValueFeature>.FactoryID => MathFeatureDescriptorFactory.ID;

		bool ICustomFeatureDescriptor<DoubleValueFeature>.CanRename => true;

		/// <summary>
		/// Dimensions are read back from the single member info built in CreateFeatureInfos. Each
		/// reference stores the member name rather than its index, and the factory maps the name
		/// back to an index when rebuilding.
		/// </summary>
		CustomFeatureParameter ICustomFeatureDescriptor<DoubleValueFeature>.Parameter => new MathFeatureParameter()
        {
            Features = m_features.Select(f => new MathFeatureMemberReference(f.Parameter, f.Feature.Id, f.Feature.GetMemberName(f.Index))).ToArray(),
            Formula = m_formula,
            DimensionLength = GetFeatureMemberInfos().First().MeasureInfo.Dimensions.Length,
            DimensionTime = GetFeatureMemberInfos().First().MeasureInfo.Dimensions.Time,
        };

        void ICustomFeatureDescriptor<DoubleValueFeature>.Rename(string name)
        {
            Name = name;
		}

		string[] IDependentFeatureDescriptor<DoubleValueFeature>.Dependencies => m_features.Select(f => f.Feature.Id).ToArray();

        public IEnumerable<(IFeatureDescriptor<IFeature> dependency, string usage)> MemberDependencies => m_features.Select(f => (f.Feature, f.Feature.GetMemberName(f.Index)));

        bool IDependentFeatureDescriptor<DoubleValueFeature>.DependsOn(string featureId) => m_features.Any(f => f.Feature.Id == featureId);
        
        public override bool IntensityBased => m_features.Any(f => f.Feature.IntensityBased);

        DoubleValueFeature IFeatureDescriptor<DoubleValueFeature>.CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
			return this.CreateInstance(context, objectId, token);
		}

		/// <summary>
		/// Combines the required-parts flags of all referenced features with bitwise OR; with no
		/// references the result is None.
		/// </summary>
		public override ObjectParts GetRequiredParts()
        {
            var required = ObjectParts.None;
            foreach(var feat in m_features)
            {
                required |= feat.Feature.GetRequiredParts();
            }
            return required;
        }

        /// <summary>
        /// All() is true for an empty array, so a formula with no referenced features supports
        /// every scope.
        /// </summary>
        public override bool IsScopeSupported(ScopeDescription scope)
        {
            return m_features.All(f => f.Feature.IsScopeSupported(scope));
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            return m_objectLevelFeatures.All(f => f.IsObjectSupported(objectTypeID));
        }

        public override DoubleValueFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            var evaluator = new MathExpressionEvaluator(m_features, context, objectId, token);
            try
            {
                var expression = new Expression(m_formula);
                MathHelper.PrepareExpression(expression);
                expression.EvaluateFunction += evaluator.OnEvaluateFunction;
                expression.EvaluateParameter += evaluator.OnEvaluateParameter;

                return new DoubleValueFeature(Convert.ToDouble(expression.Evaluate()));
            }
			catch
			{ 
                return null;
			}
        }

        /// <summary>
        /// The single member has index 0, and its measure is built from the given length and time
        /// dimensions.
        /// </summary>
        private static IReadOnlyList<FeatureMemberInfo> CreateFeatureInfos(int dimensionLength, int dimensionTime)
        {
            return new List<FeatureMemberInfo> {
                new FeatureMemberInfo
                {
                    Name = "Value",
                    Description = "Value",
                    Index = 0,
                    ValueDataType = ValueDataType.Double,
                    MeasureInfo = DynamicMeasureInfo.Create(new Dimensions(dimensionLength, dimensionTime))
                }
            };
        }
	}
}
