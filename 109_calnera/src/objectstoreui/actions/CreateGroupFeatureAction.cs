/*
 * Opens the group-statistics feature editor, registers the feature it produces, and shows any
 * values the user picked as columns. Run chooses one of three entry paths: a context-menu click on
 * a FeatureColumn, a GroupStatisticsFeatureParameter passed as user data, or neither. RunInternal
 * turns what it is given into prefilled request properties and passes the request to the editor.
 * It stops if the request comes back without a feature. Picked values go to the grid view the
 * action started from. Without one, they go to an open ObjectStoreDialog if one exists, and
 * otherwise they are not shown anywhere.
 */
using System.Collections.Generic;
using System.Linq;

using calnera.browser;
using calnera.ImageAbstraction;

using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstore.features.impl;

using calnera.objectstoreui.featureeditors;
using calnera.objectstoreui.features;
using calnera.objectstoreui.dialog;

namespace calnera.objectstoreui.actions
{
    internal class CreateGroupFeatureAction : UIContributionInfo
    {
        public CreateGroupFeatureAction()
        {
            id = "objectstoreui.actions.CreateGroupFeature";
            label = "Create Group Statistics Feature...";
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            ContextMenuSelection gridViewData = ImageAbstraction.Adaptable.GetAdapter<ContextMenuSelection>(userData);
            if (gridViewData != null)
            {
                // A context-menu selection on a column that is not a FeatureColumn does not return
                // here. It falls through to the parameter check and then to the unprefilled call.
                if (gridViewData.GridView.Columns[gridViewData.Column] is FeatureColumn column)
                {
                    // Only the clicked column's feature and value index are carried over. The grid
                    // view is passed on so that the chosen columns come back to the same grid.
                    FeatureItem featureItem = new() { Feature = column.Feature, ValueIndex = column.ValueIndex };
                    RunInternal(viewerContext, gridViewData.GridView, featureItem, null);
                    return;
                }
            }
            if (userData is GroupStatisticsFeatureParameter featureParameter)
            {
                RunInternal(viewerContext, null, null, featureParameter);
                return;
            }

            // With no grid view, item or parameter, the editor opens with an empty property
            // dictionary.
            RunInternal(viewerContext, null, null, null);
        }

        void RunInternal(ViewerContext viewerContext,
            ObjectGridView gridView,
            FeatureItem featureItem,
            GroupStatisticsFeatureParameter featureParameter)
        {
            StackViewModel stackViewModel = viewerContext.getStackViewModel();
            var factory = FeatureRegistry.Instance.GetFeatureDescriptorFactory("calnera.objectstore.features.groupstatistics");
            // The store is picked by the view's UseAnalysis setting, so the feature is created
            // against whichever store the view currently shows.
            var request = new CreateFeatureRequest(DocumentObjectStore.GetStore(stackViewModel.getDocument(), stackViewModel.ObjectSettings.UseAnalysis))
            {
                Owner = BrowserUI.WindowManager.GetBrowserWindow(viewerContext).GetForm(),
                Factory = factory,
                Properties = new Dictionary<string, object>()
            };

            // A feature item takes precedence over a parameter. Run never passes both, so only one
            // branch fills the properties.
            if (featureItem != null)
            {
                FeatureValueReference reference = new(featureItem.Feature.Id, featureItem.ValueIndex);
                request.Properties.Add("feature", reference);
                string name = featureItem.AsText() + " (stat.)";
                request.Properties.Add("name", name);
            }
            else if (featureParameter != null)
            {
                FeatureValueReference reference = new(featureParameter.FeatureId, featureParameter.Value);
                request.Properties.Add("feature", reference);
                // The name is built by AsText and suffixed. A tag "T" with value name "V" of a
                // feature "N" gives "T (V, N) (stat.)".
                request.Properties.Add("name", AsText(featureParameter) + " (stat.)");
                request.Properties.Add("objectType", featureParameter.ObjectType);
                request.Properties.Add("subgroups", featureParameter.Subgroups);
                request.Properties.Add("tag", featureParameter.Tag);
            }
            ((IFeatureEditor)GroupStatisticsFeatureEditor.Instance).CreateFeature(request);

            // Nothing is registered and no columns are added when the editor leaves the request
            // without a feature.
            if (request.Feature == null)
            {
                return;
            }
            // The feature is added to the registry before its values are turned into columns.
            FeatureRegistry.Instance.AddCustomFeature(request.Feature);

            IEnumerable<FeatureItem> selectedValues = request.SelectedValues;
            if (selectedValues != null && selectedValues.Any())
            {
                if (gridView != null)
                {
                    // add to same viewer, in which this action has been started
                    var columns = selectedValues.Select(item => new FeatureColumn(item.Feature, item.ValueIndex));
                    gridView.Columns.AddRange(columns, true);
                }
                else
                {
                    // add to possibly different viewer (e.g. if the action was started from the feature preset analysis)
                    var track = ObjectStoreDialog.FindInstance();
                    if (track != null)
                    {
                        var columns = selectedValues.Select(x => new FeatureValueReference(x.Feature.Id, x.ValueIndex));
                        track.Actions1.ShowFeatureColumns(columns);
                    }
                }
            }
        }

        /// <summary>
        /// Builds "value name, feature name" from the registry descriptor and wraps it with the
        /// tag. Value "V" of feature "N" with tag "T" gives "T (V, N)". Tag only gives "T". An
        /// unknown feature id without a tag gives an empty string.
        /// </summary>
        static string AsText(GroupStatisticsFeatureParameter parameter)
        {
            if (parameter == null)
            {
                return string.Empty;
            }
            string text = string.Empty;

            if (parameter.FeatureId != null)
            {
                var descriptor = FeatureRegistry.Instance.GetFeatureDescriptor(parameter.FeatureId);
                if (descriptor != null)
                {
                    text = string.Format("{0}, {1}", descriptor.GetValueName(parameter.Value), descriptor.Name);
                }
            }
            if (parameter.Tag != null)
            {
                text = string.IsNullOrEmpty(text) ? parameter.Tag : (parameter.Tag + " (" + text + ")");
            }
            return text;
        }
    }
}
