/*
 * Lets the user choose, load, import or refresh a trained object-classification configuration for
 * an ObjectClassificationOperation, and passes preview events on to the host. SetOperation must
 * run first: it stores the operation, experiment and adaptor, builds the input adapter, preview
 * and metadata helper, then shows either the start layout or the operator layout depending on
 * whether the configuration is trained. Each loading path (dropdown item, context menu, selection
 * dialog, file import, refresh button, InitializeOperation) ends in SetConfiguration, which
 * updates the labels and refresh button, assigns the configuration and notifies the operation.
 * Saved trainings are read as XML strings from the document's metadata store and deserialized.
 * DisposeSettingsControl detaches handlers and disposes the preview, helper and input adapter.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.design;
using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.classifier.util;
using calnera.analysisui.settings;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.machinelearning.core;
using calnera.machinelearning.core.oc;
// using imagecore.utilities;
using TeltaTec.Resources;
using BrowserControls;
using MessageBox = System.Windows.Forms.MessageBox;

namespace calnera.analysis.ui.classifier
{
    public partial class ObjectClassificationControl :
        UserControl,
        IContextMenuSettingsControl,
        IPreviewSettingsControl,
        IPreviewViewModel,
        ISettingsControl,
        ContextAwareSettingsControl,
        IOutputSettingsControl
    {
        /// <summary>
        /// Binds the InputSelection model to the operation's first input port; created in
        /// SetOperation, then disposed and set to null in DisposeSettingsControl.
        /// </summary>
        private InputSelectionModelAdapter m_inputAdapter;
        /// <summary>
        /// Null before SetOperation and after DisposeSettingsControl, which is why the preview
        /// members check for null and fall back to defaults.
        /// </summary>
        private ui.preview.Preview preview;
        private ObjectClassificationOperation operation;
        private Experiment experiment;
        private ViewerContext viewerContext;
        private IUIAdapter<ISerializer> adaptor;
        /// <summary>
        /// Created in SetOperation only when the experiment has a source document; it supplies the
        /// trained meta-infos used by both menus, the refresh button and HasANewerVersion.
        /// </summary>
        protected MLMetaInfoHelper m_metaInfoHelper;
        /// <summary>
        /// Built once in the constructor; openTraining and importTraining are the same instances
        /// re-added each time the open-button dropdown is rebuilt.
        /// </summary>
        private ToolStripMenuItem openTraining;
        private ToolStripMenuItem importTraining;
        /// <summary>
        /// Has no click handler of its own; it is only a parent whose children InitContextMenu
        /// adds.
        /// </summary>
        private ToolStripMenuItem loadTraining;
        private int m_lastWidth;

        public event EventHandler PreviewStateChanged;
        public event EventHandler PreviewSupportChanged;
        
        public ObjectClassificationControl()
        {
            // Read before InitializeComponent applies the designer size.
            m_lastWidth = Width;
            InitializeComponent();
            // The renderer draws no border around the toolstrip that holds the refresh button.
            RefreshButtonContainer.Renderer = new BorderlessToolStripRenderer();
            ImageList il = new();
            il.Images.Add(Images16.FileImport);
            m_openButton.ImageList = il;
            // The dropdown is rebuilt on every opening, so it lists the trainings saved at that
            // moment.
            m_openButton.SettingsButton.DropDownOpening += m_openButton_Click;
            // Index 0 is the FileImport image added to the image list just above.
            m_openButton.SettingsButton.ImageIndex = 0;
            openTraining = new ToolStripMenuItem("Open Training...", null, OpenTraining_Click);
            importTraining = new ToolStripMenuItem("Import...", null, ImportTraining_Click);
            importTraining.Image = Images16.FileImport;
            loadTraining = new ToolStripMenuItem("Choose Training", null);
           
        }
        /// <summary>
        /// Runs through BrowserUI.RunUI and needs SetOperation to have stored the operation and
        /// experiment. After connecting the input port, it only replaces a missing or untrained
        /// configuration, taking the first trained training saved in the document.
        /// </summary>
        public void InitializeOperation()
        {
            BrowserUI.RunUI(() =>
            {
                SettingsControlGeneralInitializations.ConnectInputPort(
                    operation.InputPorts[0], 1, 0);
                if (operation.Configuration == null || !operation.Configuration.IsTrained)
                {
                    var config = GetFirstSavedTraining(experiment.SourceDocument);
                    // GetFirstSavedTraining never returns null, so this check is all that
                    // separates a usable training from the empty fallback.
                    if (config.IsTrained)
                    {
                        OperatorTableLayout.Visible = true;
                        StartTableLayyout.Visible = false;
                        SetConfiguration(config);
                    }
                }
            });
        }
        public void SetOperation(Experiment experiment, 
            ObjectClassificationOperation operation, 
            IUIAdapter<ISerializer> adaptor)
        {
            this.operation = operation;
            this.experiment = experiment;
            this.adaptor = adaptor;
            m_inputAdapter = new InputSelectionModelAdapter(InputSelection.Model, this.operation.InputPorts[0], false);

            preview = new ui.preview.Preview(experiment, operation);
            preview.UseOutputStyle = true;
            preview.PreviewStateChanged += OnPreviewStateChanged;
            preview.PreviewSupportChanged += OnPreviewSupportChanged;

            // A null experiment is tolerated here, but then m_metaInfoHelper stays null.
            if (experiment?.SourceDocument != null)
            {
                m_metaInfoHelper = new MLMetaInfoHelper(experiment.SourceDocument, this.adaptor);
            }

            if (this.operation.Configuration.IsTrained)
            {
                OperatorTableLayout.Visible = true;
                StartTableLayyout.Visible = false;
                // Passing false lets UpdateTrainingConfigurationUI decide, through
                // HasANewerVersion, whether the refresh button is shown.
                SetConfiguration(this.operation.Configuration, false);
            }
            else
            {
                OperatorTableLayout.Visible = false;
                StartTableLayyout.Visible = true;
            }
        }

        /// <summary>
        /// An untrained configuration gets a fixed height of 30 at the proposed width, enough for
        /// the single-row start layout. When operation is null, "null == false" is false, so the
        /// base size is used, as for a trained configuration.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            if (operation?.Configuration.IsTrained == false)
            {
                return new Size(proposedSize.Width, 30);
            }
            else
            {
                if (m_lastWidth != Width)
                {
                    m_lastWidth = Width;
                }
                return base.GetPreferredSize(proposedSize);
            }
        }

        public void SetViewerContext(ViewerContext viewerContext)
        {
            this.viewerContext = viewerContext;
            if (this.viewerContext != null)
            {
                this.viewerContext.ViewerTypeChanged += ViewerContext_ViewerTypeChanged;
            }
        }

        /// <summary>
        /// Outputs are hidden in both the control and the dialog, and no extra output text is
        /// supplied.
        /// </summary>
        OutputVisualization IOutputSettingsControl.OutputControlVisualization
        {
            get
            {
                return OutputVisualization.Hidden;
            }
        }

        OutputVisualization IOutputSettingsControl.OutputDialogVisualization
        {
            get
            {
                return OutputVisualization.Hidden;
            }
        }

        string IOutputSettingsControl.AdditionalInformationAboutOutputs
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A change of viewer type is passed on as a preview-support change, so the host asks
        /// IsPreviewSupported again.
        /// </summary>
        private void ViewerContext_ViewerTypeChanged(object sender, EventArgs e)
        {
            PreviewSupportChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handlers come off before the preview is disposed, so this control stops re-raising its
        /// events. Preview and input adapter are set to null, so the preview properties return
        /// their defaults afterwards. m_metaInfoHelper is disposed but keeps its reference.
        /// </summary>
        public void DisposeSettingsControl()
        {
            if (viewerContext != null)
            {
                viewerContext.ViewerTypeChanged -= ViewerContext_ViewerTypeChanged;
            }
            if (this.preview != null)
            {
                this.preview.PreviewStateChanged -= OnPreviewStateChanged;
                this.preview.PreviewSupportChanged -= OnPreviewSupportChanged;
                this.preview.Dispose();
                this.preview = null;
            }
            m_metaInfoHelper?.Dispose();
            if (m_inputAdapter != null)
            {
                m_inputAdapter.Dispose();
                m_inputAdapter = null;
            }
        }
        private void OnPreviewStateChanged(object sender, EventArgs e)
        {
            PreviewStateChanged?.Invoke(this, EventArgs.Empty);
        }
        private void OnPreviewSupportChanged(object sender, EventArgs e)
        {
            PreviewSupportChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The UI is updated before the operation sees the new configuration. isImported true hides
        /// the refresh button instead of comparing with saved versions, and an untrained
        /// configuration is still assigned, though its labels are left as they were.
        /// </summary>
        private void SetConfiguration(ObjectClassificationConfiguration config, bool isImported = false)
        {
            UpdateTrainingConfigurationUI(config, isImported);
            operation.Configuration = config;
            operation.NotifyPropertiesChanged();
        }

        /// <summary>
        /// Builds the context submenu: up to five trained trainings, a separator if any exist,
        /// Create..., Open Training... only when at least one exists, a separator, then Import....
        /// For example, seven trainings give the first five items, separator, Create..., Open
        /// Training..., separator, Import....
        /// </summary>
        void IContextMenuSettingsControl.InitContextMenu(ToolStripItemCollection menuItems)
        {
            var document = experiment?.SourceDocument;
            var scope = experiment?.SourceScope;
            if (document == null || scope == null)
                return;

            var configurations = m_metaInfoHelper.GetOnlyTrainedMetaInfos();

            for (int i = 0; i < Math.Min(configurations.Count, 5); i++)
            {
                TrainingOperatorItem item = new(configurations[i], null);
                item.Checked = false;
                item.Click += HandleLoadTraining_Click;
                loadTraining.DropDownItems.Add(item);
            }

            if (configurations.Count > 0)
            {
                loadTraining.DropDownItems.Add(new ToolStripSeparator());
            }

            loadTraining.DropDownItems.Add(new ToolStripMenuItem("Create...", null, CreateTraining_Click));

            if (configurations.Count > 0)
            {
                loadTraining.DropDownItems.Add(new ToolStripMenuItem("Open Training...", null, OpenTraining_Click));
            }

            loadTraining.DropDownItems.Add(new ToolStripSeparator());
            loadTraining.DropDownItems.Add(new ToolStripMenuItem("Import...", Images16.FileImport, ImportTraining_Click));
            menuItems.Add(loadTraining);
            menuItems.Add(new ToolStripSeparator());
        }

        void IContextMenuSettingsControl.OnContextMenuOpening(bool settingsEditable)
        {
            // A null operation or adapter makes the comparison true, so the menu stays enabled; it
            // is disabled only once the adapter reports it has executed.
            loadTraining.Enabled = operation?.Adapter?.IsExecuted != true;
        }

        /// <summary>
        /// Hands training creation to a logged browser action, passing the viewer context; this
        /// control does not change its configuration here.
        /// </summary>
        private void CreateTraining_Click(object sender, EventArgs e)
        {
            BrowserUI.ActionManager.runActionWithLogging("ml.oc.actions.ShowTrainingPanel", viewerContext, true, "ml_objectClassification");
        }
        /// <summary>
        /// Clears and refills the dropdown. Unlike the context menu, Open Training... appears only
        /// when more than five trainings exist. Three trainings give three items, separator,
        /// Import...; six give five items, separator, Open Training..., separator, Import....
        /// </summary>
        private void m_openButton_Click(object sender, EventArgs e)
        {
            Document document = experiment?.SourceDocument;
            IImage5D scope = experiment?.SourceScope;
            if (document == null || scope == null)
                return;

            var configurations = m_metaInfoHelper.GetOnlyTrainedMetaInfos();
            var dropdownCollection = m_openButton.SettingsButton.DropDownItems;
            dropdownCollection.Clear();

            for (int i = 0; i < Math.Min(configurations.Count, 5); i++)
            {
                TrainingOperatorItem item = new(configurations[i], null);
                item.Checked = false;
                item.Click += HandleLoadTraining_Click;
                dropdownCollection.Add(item);
            }
            if (configurations.Count > 0)
            {
                dropdownCollection.Add(new ToolStripSeparator());
            }
            if (configurations.Count > 5)
            {
                dropdownCollection.Add(openTraining);
                dropdownCollection.Add(new ToolStripSeparator());
            }
            dropdownCollection.Add(importTraining);
        }
        private void HandleLoadTraining_Click(object sender, EventArgs e)
        {
            TrainingOperatorItem item = sender as TrainingOperatorItem;
            if (item != null)
            {
                // The item's descriptor carries the metadata id; GetConfig returns null both for
                // unreadable XML and for a failed deserialization, and either case shows the error
                // box.
                var config = GetConfig(experiment.SourceDocument, item.Descriptor.MetadataId);
                if (config == null)
                {
                    FailedToLoadConfigMessage();
                    return;
                }
                SetConfiguration(config, false);
            }
        }
        private void SelectTraining()
        {
            var document = experiment?.SourceDocument;
            if (document == null)
                return;

            // The using statement disposes the dialog; only an OK result with a non-null
            // configuration is applied.
            using var trainingDialog = new TrainingSelectionDialog(viewerContext, m_metaInfoHelper, MLOperationType.Object);
            DialogResult result = trainingDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                IConfiguration config = trainingDialog.Configuration;
                if (config != null)
                {
                    SetConfiguration(config as ObjectClassificationConfiguration, false);
                }
            }
        }

        /// <summary>
        /// Only file names ending in ".octraining" are parsed, so a file picked through the All
        /// Files filter is ignored without a message. Null or untrained results are turned into
        /// exceptions, so the catch shows their reason in the error box, just as it does for XML
        /// load errors.
        /// </summary>
        private void ImportTraining()
        {
            bool isImport = true;

            using OpenFileDialog ofd = new()
            {
                Title = "Import Training",
                Filter = "calnera training|*.octraining|All Files|*.*",
                Multiselect = false,
                CheckFileExists = true
            };
            DialogResult result = ofd.ShowDialog();
            if (result == DialogResult.OK)
            {
                try
                {
                    if (ofd.FileName.EndsWith(".octraining"))
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.Load(ofd.FileName);

                        ObjectClassificationConfiguration configuration = ObjectClassificationSerializer.DeserializeConfiguration(xmlDocument);

                        if (configuration == null)
                        {
                            throw new Exception("The selected file doesn't contain a valid object classification training.");
                        }
                        if (!configuration.IsTrained)
                        {
                            throw new Exception($"{configuration.Name} isn't trained, and can't be loaded in the operation.");
                        }
                        // isImport is true, so the refresh button is hidden for an imported
                        // training.
                        SetConfiguration(configuration, isImport);
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show(null, "Failed to import training settings: " + exc.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Looks for saved trained trainings with the current configuration's name. With no match
        /// the button is hidden; otherwise the first match, in the helper's order, is loaded.
        /// </summary>
        private void RefreshButton_Click(object sender, EventArgs e)
        {
            ObjectClassificationConfiguration currentConfiguration = operation.Configuration;
            var newConfigurations = m_metaInfoHelper.GetOnlyTrainedMetaInfos().Where(t => t.TrainingName == currentConfiguration.Name);

            if (!newConfigurations.Any())
            {
                RefreshButtonContainer.Visible = false;
                return;
            }
            var configuration = GetConfig(experiment.SourceDocument, newConfigurations.First().MetadataId);
            if (configuration == null)
            {
                FailedToLoadConfigMessage();
                return;
            }

            SetConfiguration(configuration, false);
        }

        private void FailedToLoadConfigMessage()
        {
            MessageBox.Show(null, "Failed to load object classification", "Serialization Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// "Newer" here means "different": the first saved training with the same name is
        /// serialized and its InnerXml compared as a string with the current configuration's. Any
        /// difference returns true; no match or an unloadable entry returns false.
        /// </summary>
        private bool HasANewerVersion(ObjectClassificationConfiguration currentConfiguration)
        {
            var newConfigurations = m_metaInfoHelper.GetOnlyTrainedMetaInfos().Where(t => t.TrainingName == currentConfiguration.Name);
            if (newConfigurations == null || !newConfigurations.Any())
            {
                return false;
            }
            var newestConfiguration = GetConfig(experiment.SourceDocument, newConfigurations.First().MetadataId);
            if (newestConfiguration == null)
            {
                return false;
            }

            XmlDocument newConfigXml = ObjectClassificationSerializer.SerializeConfiguration(newestConfiguration);
            XmlDocument currentConfigXml = ObjectClassificationSerializer.SerializeConfiguration(currentConfiguration);
            
            return !string.Equals(newConfigXml.InnerXml, currentConfigXml.InnerXml);
        }

        private void ImportTraining_Click(object sender, EventArgs e)
        {
            ImportTraining();
        }

        private void OpenTraining_Click(object sender, EventArgs e)
        {
            SelectTraining();
        }

        /// <summary>
        /// Scans global metadata entries carrying the classifier tag and returns the first one that
        /// deserializes to a trained configuration. Entries that fail to parse are skipped by the
        /// empty catch.
        /// </summary>
        private ObjectClassificationConfiguration GetFirstSavedTraining(Document document)
        {
            ObjectClassificationConfiguration config = new ObjectClassificationConfiguration();

            var query = new imagecore.metadata.MetadataQuery();
            query.Tag = ObjectClassificationSerializer.METADATA_CLASSIFIER_TAG;
            query.Parts = imagecore.metadata.MetadataEntryParts.Global;
            using (var metadataStore = document.CreateMetadataStore())
            {
                var resultEnumerable = metadataStore.Query(query);
                foreach (var item in resultEnumerable)
                {
                    try
                    {
                        var xDoc = new XmlDocument();
                        xDoc.LoadXml(item.StringValue);
                        // A null result keeps the previous value, as an exception does, so the
                        // method never returns null.
                        config = ObjectClassificationSerializer.DeserializeConfiguration(xDoc) ?? config;
                        if(config != null && config.IsTrained)
                        {
                            return config;
                        }

                    }
                    catch
                    {

                    }
                }
                // Reached when no entry was trained: the result is the last configuration that
                // deserialized, or the new empty one created above.
                return config;

            }
        }
        /// <summary>
        /// If GetMetadataById returns null, the dereference inside the try is caught and null is
        /// returned. An exception thrown by GetMetadataById itself is outside the try and
        /// propagates.
        /// </summary>
        private ObjectClassificationConfiguration GetConfig(Document document, long id)
        {
            using (var metadataStore = document.CreateMetadataStore())
            {
                var item = metadataStore.GetMetadataById(id, imagecore.metadata.MetadataEntryParts.Global);
                try
                {
                    var xDoc = new XmlDocument();
                    xDoc.LoadXml(item.StringValue);
                    return ObjectClassificationSerializer.DeserializeConfiguration(xDoc);
                }
                catch { }
                return null;
            }
        }
        /// <summary>
        /// An untrained configuration leaves the labels and refresh button unchanged. Otherwise the
        /// button shows only for a non-imported training whose saved version differs, and the info
        /// label reads "Feature Set: " followed by the bundle name.
        /// </summary>
        private void UpdateTrainingConfigurationUI(ObjectClassificationConfiguration configuration, bool isImported = false)
        {
            if (!configuration.IsTrained)
            {
                return;
            }

            RefreshButtonContainer.Visible = isImported ? false : HasANewerVersion(configuration);
            
            TrainingName.Text = configuration.Name;
            
            string infoLabel = "Feature Set: " 
                               + configuration.Bundle.Name;
            InfoLabel.Text = infoLabel;
        }

        /// <summary>
        /// False until SetOperation creates the preview, and again after DisposeSettingsControl.
        /// </summary>
        public bool IsPreviewSupported 
        {
            get
            {
                if (this.preview == null)
                    return false;
                return this.preview.IsPreviewSupported;
            }
        }

        public PreviewStates PreviewState 
        {
            get
            {
                if (this.preview == null)
                    return PreviewStates.None;
                return preview.PreviewState;
            }
            // PreviewStateChanged is raised even when there is no preview to receive the new
            // state.
            set
            {
                if (preview != null)
                    preview.PreviewState = value;
                PreviewStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IPreviewSettingsAdapter GetPreviewSettingsAdapter()
        {
            return this.preview;
        }
        /// <summary>
        /// Four cases: operator layout shown with a trained configuration refreshes the preview;
        /// start layout shown with an untrained one does nothing; otherwise the layouts are swapped
        /// to match. For example, a configuration that becomes trained while the start layout shows
        /// falls to the third branch and reveals the operator layout.
        /// </summary>
        public void UpdateUIControls(SettingsControlChanges changes)
        {
            
            if (OperatorTableLayout.Visible && operation.Configuration.IsTrained)
            {
                if (preview != null)
                {
                    preview.Update();
                }
                return;
            }
            if (StartTableLayyout.Visible && !operation.Configuration.IsTrained)
            {
                return;
            }
            if (operation.Configuration.IsTrained)
            {
                OperatorTableLayout.Visible = true;
                StartTableLayyout.Visible = false;
                return;
            }
            OperatorTableLayout.Visible = false;
            StartTableLayyout.Visible = true;
        }

        //ToolstripRendrer for buttons with no borders when flat
        private class BorderlessToolStripRenderer : ToolStripSystemRenderer
        {
            public BorderlessToolStripRenderer() : base() { }

            /// <summary>
            /// Only the border step is overridden, so background and items are still drawn by the
            /// base renderer.
            /// </summary>
            protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
            {

            }
        }
    }
}
