/*
 * Matches storage objects by an optional numeric type and an optional tag name. On a match it
 * merges its stored base style into the style being built, through the context. When the base
 * style carries dynamic coloring and has no "c" property, a color is computed per object and
 * merged instead; for gradients, feature data is kept on the context for this rule. Refresh flags
 * are worked out once, at construction, from the coloring mode and the feature descriptor.
 */
using calnera.objectstore.features;
using calnera.objectstore.styles.intern;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.styles
{
    public class BasicEngineRule : IEngineRule
    {
        public BasicEngineRule(StyleRule rule)
        {
            m_baseStyle = ObjectStyle.SafeFromJson(rule.Style);
            // Dynamic coloring is dropped when the base style sets "c" itself, so the fixed value
            // wins. A null here makes Apply take the plain merge path and makes GetRefreshFlags
            // return None.
            m_dynamicColoring = m_baseStyle.HasProperty("c") ? null : m_baseStyle.DynamicColoring;
            m_tagName = rule.Tag?.Name;
            RefreshFlags = GetRefreshFlags();
        }

        public BasicEngineRule(ObjectStyle style, string tagName = null)
        {
            m_baseStyle = style;
            m_dynamicColoring = m_baseStyle.HasProperty("c") ? null : m_baseStyle.DynamicColoring;
            m_tagName = tagName;
            RefreshFlags = GetRefreshFlags();
        }

        public RuleRefreshFlags RefreshFlags { get; }

        /// <summary>
        /// Returns false when the object doesn't match. Otherwise it returns whatever
        /// context.UpdateStyle reports for the merge.
        /// </summary>
        public virtual bool Apply(RuleContext context, StorageObject obj, ObjectStyle style, CancellationToken token)
        {
            if (!Applies(context, obj))
                return false;

            // The computed-color path is skipped when the target style already has "c", so an
            // earlier value is not overridden by a computed one.
            if (m_dynamicColoring is null || style.HasProperty("c"))
                return context.UpdateStyle(style, m_baseStyle);

            FeatureColorData features = null;
            if (m_dynamicColoring.Mode == ObjectColoringMode.Gradient)
                features = context.GetOrAdd(this, () => FeatureColorData.Create(context, m_dynamicColoring));

            // Works on a fresh copy so that clearing DynamicColoring and setting Color never
            // change the shared m_baseStyle used by later calls.
            var baseStyle = new ObjectStyle();
            baseStyle.MergeWith(m_baseStyle);
            // Both styles lose their coloring options so that the merged result holds a concrete
            // color rather than instructions to compute one.
            style.DynamicColoring = null;
            baseStyle.DynamicColoring = null;
            baseStyle.Color = ObjectStyleRuleResolver.GetColor(context, m_dynamicColoring, features, obj, token);
            return context.UpdateStyle(style, baseStyle);
        }

        protected virtual bool Applies(RuleContext context, StorageObject obj)
        {
            // A null ObjectType places no type restriction, so every object passes this check.
            int? requiredType = m_baseStyle.ObjectType;
            if (requiredType is not null && obj.NumericTypeId != requiredType.Value)
                return false;

            if (m_tagName != null)
            {
                // Tags are loaded before obj.Tags is read. The name comparison is an exact,
                // case-sensitive string match.
                context.LoadTags(obj);
                return obj.Tags.Any(tag => tag.Name == m_tagName);
            }

            return true;
        }

        /// <summary>
        /// InterObjects maps to OtherObjects. Gradient adds ImageData for intensity-based features
        /// and PixelSize for features needing the Mask part. Any other mode, or a gradient whose
        /// feature is not registered, gives None.
        /// </summary>
        private RuleRefreshFlags GetRefreshFlags()
        {
            RuleRefreshFlags result = RuleRefreshFlags.None;
            if (m_dynamicColoring is not null)
            {
                switch (m_dynamicColoring.Mode)
                {
                    case ObjectColoringMode.InterObjects:
                        result |= RuleRefreshFlags.OtherObjects;
                        break;
                    case ObjectColoringMode.Gradient:
                        IFeatureDescriptor<IFeature> feature = FeatureRegistry.Instance.GetFeatureDescriptor(m_dynamicColoring.FeatureId);
                        if (feature is not null)
                        {
                            if (feature.IntensityBased)
                                result |= RuleRefreshFlags.ImageData;
                            if (feature.GetRequiredParts().HasPart(ObjectParts.Mask))
                                result |= RuleRefreshFlags.PixelSize;
                        }
                        break;
                }
            }

            return result;
        }

        private ObjectStyle m_baseStyle;
        private DynamicColoringOptions m_dynamicColoring;
        private string m_tagName;
    }
}
