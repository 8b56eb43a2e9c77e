/*
 * Creates a custom object-count feature through a feature editor and shows its chosen values as
 * columns. Run passes an optional ObjCountFeatureParameter from userData to RunInternal.
 * RunInternal builds a CreateFeatureRequest for the store picked by UseAnalysis, pre-fills its
 * properties from the parameter and lets ObjCountFeatureEditor create the feature. A created
 * feature is added to the FeatureRegistry. Its selected values become columns in the given grid
 * view or, without one, in the open object store dialog.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstore.features.impl;
using calnera.objectstoreui.dialog;
using calnera.objectstoreui.featureeditors;
using calnera.objectstoreui.features;
using static calnera.BrowserUI;

namespace calnera.objectstoreui.actions
{
    /// <summary>
    /// Create a feature that can count objects in a group over time.
    /// </summary>
    class CreateCountFeatureAction : UIContributionInfo
    {
        //################################################

        /// <remarks/>
        public CreateCountFeatureAction()
        {
            id = "objectstoreui.actions.CreateCountFeature";
            label = "Create Count Feature...";
        }
        
        //################################################

        public override void Run(ViewerContext viewerContext, object userData)
        {
            // userData of any other type, or null, runs the editor with no preset properties. Run
            // passes no grid view in either case.
            var parameter = userData as ObjCountFeatureParameter;
            if (parameter != null)
                RunInternal(viewerContext, null, parameter);
            else
                RunInternal(viewerContext, null, null);
        }

        //################################################
        
        private void RunInternal(ViewerContext viewerContext, ObjectGridView gridView, ObjCountFeatureParameter featureParameter)
        {
            var stackModel = viewerContext.getStackViewModel();
            var factory = FeatureRegistry.Instance.GetFeatureDescriptorFactory("calnera.objectstore.features.child");
            var request = new CreateFeatureRequest(
                DocumentObjectStore.GetStore(
                    stackModel.getDocument(),
                    stackModel.ObjectSettings.UseAnalysis))
            { 
                Owner = BrowserUI.WindowManager.GetBrowserWindow(viewerContext).GetForm(),
                Factory = factory,
                Properties = new Dictionary<string, object>()
            };

            // Without a parameter the properties stay empty. With one, the name is the tag plus "
            // Count", so a tag of "Nuclei" gives "Nuclei Count".
            if (featureParameter != null)
            {
                request.Properties.Add("name", AsText(featureParameter) + " Count");
                request.Properties.Add("objectType", featureParameter.ObjectType);
                request.Properties.Add("subgroups", featureParameter.Subgroups);
                request.Properties.Add("tag", featureParameter.Tag);
            }

            ((IFeatureEditor)ObjCountFeatureEditor.Instance).CreateFeature(request);
            // A null Feature means the editor created nothing, so nothing is registered or shown.
            if (request.Feature == null) return;

            FeatureRegistry.Instance.AddCustomFeature(request.Feature);

            var items = request.SelectedValues;
            if (items != null && items.Any())
            {
                if (gridView != null)
                {
                    var columns = items.Select(item => new FeatureColumn(item.Feature, item.ValueIndex));
                    gridView.Columns.AddRange(columns, true);
                }
                else
                {
                    // When no object store dialog is open, the selected values are not shown
                    // anywhere.
                    var dialog = ObjectStoreDialog.FindInstance();
                    if (dialog != null)
                    {
                        var references = items.Select(x => new FeatureValueReference(x.Feature.Id, x.ValueIndex));
                        dialog.Actions1.ShowFeatureColumns(references);
                    }
                }
            }
        }

        private static string AsText(ObjCountFeatureParameter parameter)
        {
            // A null parameter or tag yields an empty string, which makes the name just " Count".
            if (parameter == null || parameter.Tag == null) return string.Empty;

            return parameter.Tag;
        }
    }
}
