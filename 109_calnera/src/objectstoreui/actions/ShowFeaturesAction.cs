/*
 * Shows feature columns in the objects dialog if it is already open. userData has to be a
 * FeatureValueReference array; any other value, or no open dialog, makes the action do nothing.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using System.Windows.Forms;
using calnera.browser;
using calnera.objectstore;

namespace calnera.objectstoreui.actions
{
    class ShowFeaturesAction : UIContributionInfo
    {
        public ShowFeaturesAction()
        {
            id = "objectstoreui.actions.ShowFeatures";
            label = "Show Features...";
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
			if (viewerContext == null)
			{
				return;
			}
			var diag = dialog.ObjectStoreDialog.FindInstance();
			if (diag != null)
			{
				var refs = userData as FeatureValueReference[];
				if (refs != null)
				{
					diag.Actions1.ShowFeatureColumns(refs);
				}
			}
        }
    }
}
