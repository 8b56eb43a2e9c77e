/*
 * Resolves the style that applies to an object by evaluating rules against the object's image, and
 * returns null when the object has no image scope or when no style resolves.
 */
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.styles;
using calnera.objectstore.styles;

namespace calnera.objectstore.featureprovider
{
    public class EffectiveStyleFeatureDescriptor : AbstractObjectStyleFeatureDescriptor
    {
        public EffectiveStyleFeatureDescriptor() : base(featureId:"calnera.analysis.features.objectestyle", name:"Object Style")
        { }

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Parts;
        }

        public override ObjectStyleFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            var image = context.GetDocumentScope(objectId);
            if (image is null)
                return null;

            var contextKey = "rulecontext" + image.NumericId;
            // One RuleContextProxy is kept per image id in the shared feature context, so all
            // objects of the same image reuse it instead of rebuilding the rule context.
            var styleResolver = context.GetOrAdd(contextKey, () => new RuleContextProxy(context, image));

            var style = styleResolver.RuleContext.GetStyle(objectId, token);
            if (style is null)
                return null;

            return new ObjectStyleFeature(style, true);
        }
    }
}
