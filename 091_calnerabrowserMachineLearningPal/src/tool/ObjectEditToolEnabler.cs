/*
 * Enables object editing only when the base enabler reports data as available and the document's
 * image container allows the WriteDefaultZStack modification.
 */
using calnera.ImageAbstraction;

namespace calnera.browser.MachineLearningPalette.tool
{
    internal class ObjectEditToolEnabler : DataAvailableActionEnabler
    {
        public override bool isEnabled(ViewerContext viewerContext)
        {
            if (!base.isEnabled(viewerContext))
                return false;
            return viewerContext.getDocument().ImageContainer.IsModificationAllowed(calnera.ImageAbstraction.Modifications.WriteDefaultZStack);
        }
    }
}
