/*
 * Supplies the style saved for an object as a feature. CreateInstance asks the context's commands
 * for that object's stored style and wraps it, and no object parts need to be loaded for this.
 */
using System.Threading;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.styles;

namespace calnera.objectstore.featureprovider
{
    public class StoredObjectStyleFeatureDescriptor : AbstractObjectStyleFeatureDescriptor
    {
        public StoredObjectStyleFeatureDescriptor()
            : base("calnera.analysis.features.storedobjectstyle", "Stored Object Style")
        {
        }

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.None;
        }

        public override ObjectStyleFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            StoredObjectStyle style = context.GetCommands().GetObjectStyle(objectId);
            // An object with no stored style yields null, not a default style.
            if (style == null)
                return null;

            return new ObjectStyleFeature(style.Style, false);
        }
    }
}
