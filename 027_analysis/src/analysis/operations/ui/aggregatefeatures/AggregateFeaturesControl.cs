/*
 * Shows how many aggregation columns are configured for an aggregate-features operation and how
 * many of its features no longer resolve in the feature registry, and opens a dialog to change the
 * configuration. SetOperation stores the operation and experiment, subscribes to the operation's
 * property changes and the registry's feature changes, and fills the label; DisposeSettingsControl
 * removes both subscriptions. A registry change calls the operation's NotifyPropertiesChanged on
 * the UI thread, and operation property changes queue a label refresh. The click handler builds a
 * configuration factory, shows the dialog, applies accepted settings and raises an aggregation
 * store change on the document.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.analysis.ui;
using calnera.analysis.core;
using calnera.analysisoperations.aggregatefeatures;
using calnera.analysis;
using System.IO;
using calnera.analysisui.aggregation;
using calnera.objectstore.aggregation;
using calnera.browser;
using calnera.objectstore.features;
using calnera.objectstore.features.aggregation.json;

#pragma warning disable CS1998, CA1416, CS0067, CS0169, CS0649

namespace analysis.operations.ui.aggregatefeatures
{
    public partial class AggregateFeaturesControl : UserControl, DisposableSettingsControl
    {
        AggregateFeaturesOperation m_operation;
        Experiment m_experiment;

        /// <summary>
        /// Above zero only while UpdateUI is running; the click handler ignores clicks during that
        /// time.
        /// </summary>
        int m_updateUI = 0;

        public AggregateFeaturesControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before the control is used, since UpdateUI and the click handler read
        /// both fields; the experiment must be non-null for GetConfigFactory.
        /// </summary>
        public void SetOperation(AggregateFeaturesOperation operation, Experiment experiment)
        {
            m_operation = operation;
            m_experiment = experiment;
            m_operation.PropertyChanged += OnOperationPropertyChanged;
            FeatureRegistry.Instance.FeaturesChanged += OnFeaturesChanged;
            UpdateUI();
        }

        /// <summary>
        /// Saves the pipeline as a side effect, so each call, including each label refresh, saves
        /// it before the factory reads the descriptor and pipeline.
        /// </summary>
        private ConfigAggregateViewModelFactory GetConfigFactory()
        {
            Document document = m_experiment.SourceDocument;
            IAggregationStoreFactory aggregateFactory = AnalysisCore.Site.GetObjectStoreFactory(document, true).GetAggregationStoreFactory();

            //We have to save Pipeline to access the latest m_description of our Pipeline, e.g. region names etc.
            m_experiment.SavePipeline();
            
            return new ConfigAggregateViewModelFactory(aggregateFactory, m_experiment.PipelineDescriptor, m_experiment.Pipeline);
        }

        /// <summary>
        /// FeatureRegistry.Instance is shared, so without this unsubscribe it would keep calling
        /// this control; clearing m_operation makes refreshes already queued by
        /// OnOperationPropertyChanged do nothing.
        /// </summary>
        public void DisposeSettingsControl()
        {
            FeatureRegistry.Instance.FeaturesChanged -= OnFeaturesChanged;
            if (m_operation != null)
            {
                m_operation.PropertyChanged -= OnOperationPropertyChanged;
                m_operation = null;
            }
        }

        private void OnOperationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The refresh is queued rather than run inline, so the null check covers disposal
            // between queueing and running.
            BrowserUI.RunAsync(() => { if (m_operation != null) UpdateUI(); });
        }

        private void OnFeaturesChanged(object sender, EventArgs e)
        {
            BrowserUI.RunUI(m_operation.NotifyPropertiesChanged);
        }

        private void UpdateUI()
        {
            m_updateUI++;
            HcaSettings settings = GetConfigFactory().GetHcaSettings();
            // Null Columns counts as zero columns.
            int numberOfColumns = settings.Columns == null ? 0 : settings.Columns.Length;
            AggregateFeatureInfo[] missingFeatures = Array.Empty<AggregateFeatureInfo>();
            if (m_operation.Features is { Length: > 0 })
            {
                // A feature is missing when the registry returns no descriptor for its id; null or
                // empty Features leaves the array empty.
                missingFeatures = m_operation.Features.Where(feat => FeatureRegistry.Instance.GetFeatureDescriptor(feat.FeatureId) == null).ToArray();
            }
            m_featureCount.Text = GetNumFeaturesAsText(numberOfColumns, missingFeatures);
            m_updateUI--;
        }

        private string GetNumFeaturesAsText(int numberOfColumns, AggregateFeatureInfo[] missingFeatures = null)
        {
            int missingSize = missingFeatures == null ? 0 : missingFeatures.Length;
            // With 3 columns and no missing features only the column part plus " selected" is
            // shown; with 2 missing features ", " and the converted feature count plus " missing"
            // are appended.
            if (missingSize <= 0)
                return $"{Vision.Wpf.Controls.IntSingularPluralConverter.ConvertValue(numberOfColumns, "column")} selected";
            return
                $"{Vision.Wpf.Controls.IntSingularPluralConverter.ConvertValue(numberOfColumns, "column")} selected, " +
                $"{Vision.Wpf.Controls.IntSingularPluralConverter.ConvertValue(missingSize, "feature")} missing";
        }

        private void m_configureFeatures_Click(object sender, EventArgs e)
        {
            if (m_updateUI > 0) return;
            if (m_experiment == null || m_experiment.Pipeline == null) return;

            ConfigAggregateViewModelFactory factory = GetConfigFactory();
            ConfigAggregateViewModel viewModel = factory.Create();
            ConfigAggregateDialog dialog = new ConfigAggregateDialog();
            dialog.DataContext = viewModel;
            viewModel.SetupComplete();
            // A null dialog result is treated like Cancel, so nothing is applied.
            if (!(BrowserUI.WindowManager.ShowDialog(dialog) ?? false))
            {
                return;
            }

            factory.ApplyViewModel(viewModel);

            // Lets listeners on the document's aggregation store react to the settings just
            // applied.
            m_experiment.SourceDocument.RaiseAggregationStoreChanged(new AggregationStoreEventArgs() { RunId = -1, RegionId = -1 });

            // Refreshes the label from the new settings; this saves the pipeline once more through
            // GetConfigFactory.
            UpdateUI();
        }
    }
}
