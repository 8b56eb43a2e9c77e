/*
 * Base settings control for the deprecated image machine-learning operations: the user picks,
 * imports or upgrades a VigraConfiguration training and can watch a live preview. SetOperation
 * must run first. It stores the operation, experiment and adapter, subscribes to source-document
 * events, builds the SimplePreview, and then either auto-loads the first valid training or applies
 * the configuration already stored on the operation. Every load path (menu items, the selection
 * dialog, .training and .ilp imports, refresh) ends in SetConfiguration, which writes the
 * configuration to the operation, reconfigures the pipeline, optionally matches channels and
 * refreshes the preview. Derived classes supply the channel selector, the open button and the UI
 * updates through virtual members, and DisposeSettingsControl undoes the subscriptions and
 * disposes the preview.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.design;
using calnera.analysis.classifier.classifier.model;
using calnera.analysis.classifier.model;
using calnera.analysis.core;
using calnera.analysis.ui.settings;
using static calnera.BrowserUI;
using calnera.ImageAbstraction;
using calnera.machinelearning.core;
// using calnera.ui.common.Analysis.Preview;
using calnera.analysis.ui.classifier.util;
using calnera.analysis.preview;
using calnera.browser;
using BrowserControls;
using TeltaTec;
using TeltaTec.Resources;
// using calnera.ImageCore.Channel;
// using calnera.analysis.operation.vigra;
// using calnera.analysis.operation.description;
using System.Xml;
// using calnera.ui.common.controls;
// using calnera.ImageAbstraction.Enums;
using MessageBox = System.Windows.Forms.MessageBox;

namespace calnera.analysis.ui.classifier.imageML_deprecated
{
    public class IlastikBaseControl : UserControl, ISettingsControl, DisposableSettingsControl, IPreviewSettingsControl, IPreviewViewModel, IContextMenuSettingsControl, ContextAwareSettingsControl
    {  
        /// <summary>
        /// The preview made by the constructor has no operation; SetOperation replaces it with one
        /// bound to the ML operation. DisposeSettingsControl sets it to null.
        /// </summary>
        protected SimplePreview m_preview;
        protected Operation m_operation;
        /// <summary>
        /// Refers to the same object as m_operation, cast to the ML interface in SetOperation. That
        /// cast throws if the operation does not implement the interface.
        /// </summary>
        protected calnera.analysis.classifier.operation.vigra.IIlastikImageMLOperation m_MLoperation;
        protected Experiment m_experiment;
        protected ViewerContext m_viewerContext;
        
        IUIAdapter < ISerializer > adaptor;
        /// <summary>
        /// Refilled and reversed in place each time a training menu is built. Only its first five
        /// entries become menu items.
        /// </summary>
        private List<ImageTrainingBasicInfo> m_trainings;
        /// <summary>
        /// Stays null when SetOperation finds no source document, yet the training-list helpers
        /// receive it regardless.
        /// </summary>
        protected MLMetaInfoHelper m_metaInfoHelper;

        readonly ToolStripMenuItem m_importTraining;
        readonly ToolStripMenuItem m_importIlastik;
        readonly ToolStripMenuItem m_showAll;
        readonly ToolStripMenuItem m_updateFeatureCalculationToIPL;
        readonly ToolStripMenuItem m_loadTraining;

        protected int m_lastWidth;
        protected bool m_drawBorder;
        /// <summary>
        /// Set to true while a file import applies a configuration, and reset after a successful
        /// import.
        /// </summary>
        protected bool m_isUpdatingOperation;

        /// <summary>
        /// Set to true only when SetOperation auto-loads a training.
        /// </summary>
        protected bool m_performChannelMatchWhenConnected;

        /// <summary>
        /// The menu items are created once here so that menu rebuilds can reuse them. Their click
        /// handlers rely on SetOperation having stored the operation and experiment.
        /// </summary>
        public IlastikBaseControl()
        {
            m_performChannelMatchWhenConnected = false;
            m_drawBorder = false;
            m_preview = new SimplePreview();
            m_loadTraining = new ToolStripMenuItem("Choose Training");
            m_metaInfoHelper = null;
            m_importTraining = new ToolStripMenuItem("Import...", null, FileClassifier_Click)
            {
                Image = Images16.FileImport,
            };
            m_importIlastik = new ToolStripMenuItem("Import from Ilastik...", null, FileIlastik_Click);
            m_showAll = new ToolStripMenuItem("Open Training...", null, Document_Click);
            m_updateFeatureCalculationToIPL = new ToolStripMenuItem("Update current Training to new Features", null, UpdateFeatureCaluclationToIPL_Click);
        }

        #region ISettingsControl own Implementation
        /// <summary>
        /// Both properties return null unless a derived class overrides them. Most callers use
        /// null-conditional access, but SetConfiguration dereferences the selector directly when
        /// channel matching is requested.
        /// </summary>
        public virtual IlastikMultiChannelSelector IlastikMultiChannelSelector { get; }
        public virtual BrowserControls.PaletteSettingsToolStrip OpenButton { get; }
        #endregion
        #region self-implementation
        /// <summary>
        /// Preview, selector and configuration setup below all read fields assigned in the first
        /// lines, so the assignments must come first.
        /// </summary>
        public void SetOperation(Experiment experiment, calnera.analysis.core.Operation operation, IUIAdapter<ISerializer> adaptor)
        {
            this.m_operation = operation;
            m_MLoperation = (calnera.analysis.classifier.operation.vigra.IIlastikImageMLOperation)operation;
            m_experiment = experiment;
            this.adaptor = adaptor;
            // The meta-info helper and the three event subscriptions exist only when a source
            // document is present. DisposeSettingsControl removes the subscriptions under the same
            // condition.
            if (m_experiment.SourceDocument != null)
            {
                m_metaInfoHelper = new MLMetaInfoHelper(m_experiment.SourceDocument, adaptor);
                m_experiment.SourceDocument.ColorSettingsChanged += OnDocumentChannelSettingsChanged;
                m_experiment.SourceDocument.ChannelNameChanged += OnDocumentChannelSettingsChanged;
                m_experiment.SourceDocument.AnalysisChanged += OnDocumentChannelSettingsChanged;
            }

            // If SetViewerContext already ran, the stored viewer context carries over to the new
            // preview.
            m_preview = new SimplePreview(m_MLoperation)
            {
                Context = m_viewerContext,
                PreviewText = "Machine Learning"
            };
            m_preview.Enabled += OnPreviewEnabled;
            // The selector gets a callback that refreshes the preview. The callback is
            // null-conditional, so it becomes a no-op once the preview is disposed.
            IlastikMultiChannelSelector?.SetOperation(experiment, operation, () => m_preview?.Update());

            // Auto-loading happens only when no configuration is stored and the operation asks for
            // it. The first entry of the valid-training list is applied without channel matching.
            if(m_MLoperation.Configuration == null && m_MLoperation.AutoLoadConfiguration)
            {
                var lastImageTraining = IlastikMLUtil.GetAllValidImageMLVigraTrainings(m_metaInfoHelper, m_operation).FirstOrDefault();
                if (lastImageTraining != null)
                {
                    m_performChannelMatchWhenConnected = true;
                    SetConfiguration(IlastikMLUtil.GetConfig(m_experiment.SourceDocument, lastImageTraining.MetadataId), false);
                }
                else
                {
                    // With no training available, the panel UI is still refreshed, with a null
                    // configuration.
                    UpdateTrainingPanelUI();

                }
            }
            else
            {
                // A stored configuration is reapplied as-is, even when it is null.
                SetConfiguration(m_MLoperation.Configuration, false);
            }

            // Cleared afterwards so that a later SetOperation on the same operation takes the
            // stored-configuration branch instead of auto-loading again.
            m_MLoperation.AutoLoadConfiguration = false;
        }

        /// <summary>
        /// Order matters here. The warning flag is cleared and the panel updated, the configuration
        /// is assigned and announced, then the pipeline is reconfigured before channel matching,
        /// which needs the new feature channel dimensions. The preview is refreshed last, and only
        /// if it is enabled.
        /// </summary>
        protected void SetConfiguration(VigraConfiguration configuration, bool withChannelMatching = true)
        {
            m_MLoperation.AutoMatchingWarning = false;
            UpdateTrainingPanelUI(configuration);

            m_MLoperation.Configuration = configuration;
            m_operation.NotifyPropertiesChanged();
            // update/reconfigure as soon as possible since we need the feature channel dimensions for the Channel Renaming
            m_operation.Pipeline.ConfigureAll(m_operation.Adapter.Index);
            if (withChannelMatching)
            {
                IlastikMultiChannelSelector.PerformChannelMatching();
            }

            if (m_preview.IsEnabled)
                m_preview.Update();
            UpdateUIControls(SettingsControlChanges.None);
        }

        /// <summary>
        /// Rebuilds the drop-down of the Choose Training menu item. Without a source document and
        /// scope the existing items are left untouched.
        /// </summary>
        protected void RefreshContextMenu()
        {
            calnera.browser.Document srcDoc = m_experiment?.SourceDocument;
            IImage5D srcImage = m_experiment?.SourceScope;
            if (srcDoc == null || srcImage == null)
                return;
            m_trainings = IlastikMLUtil.GetAllValidImageMLVigraTrainings(m_metaInfoHelper, m_operation);
            // The helper's order is reversed, so the menu shows the trainings from the end of the
            // returned list first.
            m_trainings.Reverse();
            var savedTrainings = IlastikMLUtil.GetAllSavedTraining(m_metaInfoHelper);
            m_loadTraining.DropDownItems.Clear();
            // The upgrade entry appears only when a configuration is loaded, its feature set is
            // not yet allowed non-VIGRA calculation, and it was not imported from Ilastik. The
            // item text changes to match.
            if (m_MLoperation.Configuration != null && !m_MLoperation.Configuration.Classifier.FeatureSet.AllowedToUseNonVIGRACalculation && !m_MLoperation.Configuration.IlastikImport)
            {
                m_loadTraining.DropDownItems.Add(m_updateFeatureCalculationToIPL);
                m_loadTraining.Text = "Choose or upgrade Training";
            }
            else
            {
                m_loadTraining.Text = "Choose Training";
            }
            // The count is capped at five. For example, 8 valid trainings give 5 items; 0 give
            // none, and then no separator follows.
            for (int i = 0; i < Math.Min(m_trainings.Count, 5); i++)
            {
                var trainings = new TrainingOperatorItem(m_trainings[i], null)
                {
                    Checked = false
                };
                trainings.Click += HandleLoadTraining_Click;
                m_loadTraining.DropDownItems.Add(trainings);
            }
            if (m_trainings.Count > 0)
            {
                m_loadTraining.DropDownItems.Add(new ToolStripSeparator());
            }
            // Whether the Open Training entry appears is decided by the helper from the saved
            // trainings.
            if (IlastikMLUtil.ShowShowAll(savedTrainings))
            {
                m_loadTraining.DropDownItems.Add(m_showAll);
            }
            // This separator is added only if something precedes it, so the import entries never
            // sit under a leading separator.
            if (m_loadTraining.DropDownItems.Count > 0)
            {
                m_loadTraining.DropDownItems.Add(new ToolStripSeparator());
            }
            // Fresh import items are created on every rebuild, whereas OpenButton_Click reuses the
            // fields made in the constructor.
            m_loadTraining.DropDownItems.Add(new ToolStripMenuItem("Import...", Images16.FileImport, FileClassifier_Click));
            m_loadTraining.DropDownItems.Add(new ToolStripMenuItem("Import from Ilastik...", null, FileIlastik_Click));
        }

        /// <summary>
        /// Hook for derived controls; it does nothing here. It is called with null when
        /// SetOperation finds no training to auto-load.
        /// </summary>
        protected virtual void UpdateTrainingPanelUI(VigraConfiguration configuration = null) { }
        #endregion

        #region IPreviewSettingsControl
        public event EventHandler PreviewStateChanged;
        public event EventHandler PreviewSupportChanged;
        /// <summary>
        /// The state is derived from the preview's visibility. The setter acts and raises
        /// PreviewStateChanged only when the value actually changes.
        /// </summary>
        public PreviewStates PreviewState
        {
            get => m_preview.IsVisible ? PreviewStates.Active : PreviewStates.Inactive;
            set
            {
                if (PreviewState != value)
                {
                    m_preview.IsVisible = (value == PreviewStates.Active);
                    PreviewStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Preview is supported only when the preview has a viewer context whose factory id is the
        /// 2D stack viewer.
        /// </summary>
        public bool IsPreviewSupported => m_preview?.Context != null && m_preview.Context.getViewerFactoryId() == "stackviewmodule.viewer.2D" ? true : false;
        public OutputVisualization OutputControlVisualization => OutputVisualization.All;
        public OutputVisualization OutputDialogVisualization => OutputVisualization.All;
        public string AdditionalInformationAboutOutputs => string.Empty;

        #endregion

        #region ISettingsControl implementation
        /// <summary>
        /// Reverses the subscriptions made in SetViewerContext and SetOperation, then disposes the
        /// channel selector, the meta-info helper and the preview.
        /// </summary>
        public void DisposeSettingsControl()
        {
            if (m_viewerContext != null)
                m_viewerContext.ViewerTypeChanged -= ViewerContext_ViewerTypeChanged;
            IlastikMultiChannelSelector?.Dispose();
            if (m_experiment != null && m_experiment.SourceDocument != null)
            {
                m_metaInfoHelper.Dispose();
                m_experiment.SourceDocument.ColorSettingsChanged -= OnDocumentChannelSettingsChanged;
                m_experiment.SourceDocument.ChannelNameChanged -= OnDocumentChannelSettingsChanged;
                m_experiment.SourceDocument.AnalysisChanged -= OnDocumentChannelSettingsChanged;
            }
            if(m_preview != null)
            {
                // The preview is disabled before disposal and the field is nulled, so later
                // preview callbacks and OnPreviewEnabled return without doing anything.
                m_preview.IsEnabled = false;
                m_preview.Dispose();
                m_preview = null;
            }
        }
        #endregion

        #region IPreviewSettingsProvider Members

        public IPreviewSettingsAdapter GetPreviewSettingsAdapter()
        {
            return m_preview;
        }

        #endregion

        #region IContextMenuSettingsProvider Members

        /// <summary>
        /// Each call rebuilds the drop-down and adds the same m_loadTraining item again, followed
        /// by a new separator.
        /// </summary>
        public void InitContextMenu(ToolStripItemCollection menuItems)
        {
            RefreshContextMenu();
            menuItems.Add(m_loadTraining);
            menuItems.Add(new ToolStripSeparator());
        }

        /// <summary>
        /// Hook for derived controls; it does nothing in this base class.
        /// </summary>
        public virtual void InitializeOperation()
        {
            return;
        }
        /// <summary>
        /// Enabled is true only when the adapter reports that it has not executed. With a null
        /// operation or adapter, null == false evaluates to false, so loading is disabled.
        /// </summary>
        public void OnContextMenuOpening(bool settingsEditable)
        {
            RefreshContextMenu();
            m_loadTraining.Enabled = m_operation?.Adapter?.IsExecuted == false;
        }

        public virtual void UpdateUIControls(SettingsControlChanges changes)
        {

        }
        #endregion

        #region IPreviewSettingsControl Implementation
        /// <summary>
        /// May run before SetOperation; the preview built there then picks up the stored context.
        /// PreviewSupportChanged is raised because IsPreviewSupported depends on the context.
        /// </summary>
        public void SetViewerContext(calnera.browser.ViewerContext viewerContext)
        {
            m_viewerContext = viewerContext;
            m_preview.Context = viewerContext;
            PreviewSupportChanged?.Invoke(this, EventArgs.Empty);
            if (m_viewerContext != null)
                m_viewerContext.ViewerTypeChanged += ViewerContext_ViewerTypeChanged;
        }
        #endregion

        /// <summary>
        /// Builds the open button's drop-down the same way as the context menu, but without the
        /// upgrade entry. It returns early when no derived class supplies an open button.
        /// </summary>
        protected void OpenButton_Click(object sender, EventArgs e)
        {
            calnera.browser.Document srcDoc = m_experiment?.SourceDocument;
            IImage5D srcImage = m_experiment?.SourceScope;
            if (srcDoc == null || srcImage == null)
                return;
            // get Metadata
            m_trainings = IlastikMLUtil.GetAllValidImageMLVigraTrainings(m_metaInfoHelper, m_operation);
            m_trainings.Reverse();
            var savedTrainings = IlastikMLUtil.GetAllSavedTraining(m_metaInfoHelper);
            var items = OpenButton?.SettingsButton.DropDownItems;
            if (items == null)
                return;
            items.Clear();
            for (int i = 0; i < Math.Min(m_trainings.Count, 5); i++)
            {
                var trainings = new TrainingOperatorItem(m_trainings[i], null)
                {
                    Checked = false
                };
                trainings.Click += HandleLoadTraining_Click;
                items.Add(trainings);
            }
            if (m_trainings.Count > 0)
            {
                items.Add(new ToolStripSeparator());
            }
            if (IlastikMLUtil.ShowShowAll(savedTrainings))
            {
                items.Add(m_showAll);
                items.Add(new ToolStripSeparator());
            }

            items.Add(m_importTraining);
            items.Add(m_importIlastik);
        }
        /// <summary>
        /// Reloads the training whose name equals the current configuration's name and reapplies it
        /// with channel matching. Nothing happens when no configuration is loaded or no name
        /// matches.
        /// </summary>
        protected void RefreshButton_Click(object sender, EventArgs e)
        {
            VigraConfiguration oldConfiguration = m_MLoperation.Configuration;
            if (oldConfiguration == null)
                return;
            ImageTrainingBasicInfo training = IlastikMLUtil.GetAllValidImageMLVigraTrainings(m_metaInfoHelper, m_operation).Find(t => t.TrainingName == oldConfiguration.Name);
            if (training == null)
                return;
            VigraConfiguration config = IlastikMLUtil.GetConfig(m_experiment.SourceDocument, training.MetadataId);
            SetConfiguration(config);
        }
        /// <summary>
        /// Each menu item carries its training descriptor, whose MetadataId selects the
        /// configuration stored in the source document.
        /// </summary>
        private void HandleLoadTraining_Click(object sender, EventArgs e)
        {
            if(sender is TrainingOperatorItem item)
                SetConfiguration(IlastikMLUtil.GetConfig(m_experiment.SourceDocument, item.Descriptor.MetadataId));
        }
        /// <summary>
        /// Imports a .training XML file. An untrained or unparseable configuration is reported and
        /// rejected, and the pixel sizes are reconciled with the connected input before the
        /// configuration is applied. Any exception is shown in a message box.
        /// </summary>
        private void FileClassifier_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "Import Training";
                dialog.Filter = "calnera training|*.training|All Files|*.*";
                dialog.Multiselect = false;
                dialog.CheckFileExists = true;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        m_isUpdatingOperation = true;
                        // The filter also allows all files, but only names ending in .training are
                        // loaded. Any other choice skips straight to the UI refresh.
                        if (dialog.FileName.EndsWith(".training"))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.Load(dialog.FileName);
                            string error;
                            VigraConfiguration config = VigraConfigSerializer.LoadConfiguration(doc, out error);
                            if(config == null || !config.IsTrained)
                            {
                                // An error text shorter than three characters is replaced by a
                                // generic message before the failure dialog is shown.
                                if (error.Length < 3)
                                    error = "The Import was not succesful.";
                                BrowserControls.MessageBox box = new BrowserControls.MessageBox("Import failed", error, "Import Training failed", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                WindowManager.showDialog(box);
                                return;
                            } 
                            
                            // Pixel sizes are reconciled only when the primary input is connected.
                            // Otherwise the configuration is applied unchanged.
                            InputPort Input = m_operation.GetPrimaryInputPort();
                            if (Input != null && Input.IsConnected)
                            {
                                // If the feature sizes cannot be adapted, the user must confirm.
                                // OK overwrites the configuration's pixel sizes with the input's,
                                // and Cancel aborts the import. Otherwise the feature set adapts
                                // by itself.
                                if (!config.Classifier.FeatureSet.FeatureSizeAdaptionPossible(Input.Extent.PixelSize))
                                {
                                    IlastikMLUtil.GetPixelSizeAsText(out string imagePixelSize, out string configPixelSize, config, m_operation);
                                    // Ask user if he wants to use the pixel sizes 
                                    if (MessageBox.Show($"This training was created on an image set with pixel size {configPixelSize}, but the current image set has a pixel size of {imagePixelSize}. The feature sizes have to be adapted to fit this image set.", "Pixel sizes are too different", MessageBoxButtons.OKCancel) != DialogResult.Cancel)
                                    {
                                        SetPixelSize(config, Input.Extent.PixelSize);
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    config.Classifier.FeatureSet.AdaptToPixelSize(Input.Extent.PixelSize);
                                }
                            }
                            SetConfiguration(config);
                        }
                        m_isUpdatingOperation = false;
                        UpdateUIControls(SettingsControlChanges.None);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(null, "Failed to import training settings: " + ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the pixel size into the classifier's feature set and stores it as an X, Y, Z
        /// array. For example, a pixel size of (0.5, 0.5, 2) gives {0.5, 0.5, 2}. A null
        /// configuration is ignored.
        /// </summary>
        private void SetPixelSize(VigraConfiguration config, PixelSize pixelSize)
        {
            if (config == null)
                return;
            config.Classifier?.FeatureSet.SetPixelSize(pixelSize);
            config.PixelSizes = new double[]
            {
                                pixelSize.X,
                                pixelSize.Y,
                                pixelSize.Z
            };
        }

        /// <summary>
        /// Imports an Ilastik project. Unlike the .training import, there is no adaptability check
        /// or user prompt; when a connected input with an extent exists, its pixel size simply
        /// overwrites the configuration's.
        /// </summary>
        private void FileIlastik_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "Import Training";
                dialog.Filter = "Ilastik export|*.ilp|All Files|*.*";
                dialog.Multiselect = false;
                dialog.CheckFileExists = true;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        m_isUpdatingOperation = true;

                        VigraConfiguration config = VigraConfigSerializer.LoadConfigurationFromIlastik(dialog.FileName);
                        // Drops the last four characters of the file name to form the training
                        // name, e.g. cells.ilp becomes cells.
                        config.Name = dialog.SafeFileName.Remove(dialog.SafeFileName.Length - 4, 4);
                        InputPort Input = m_operation.GetPrimaryInputPort();
                        if(Input != null && Input.IsConnected && Input.Extent != null)
                        {
                            SetPixelSize(config, Input.Extent.PixelSize);
                        }
                        SetConfiguration(config);

                        m_isUpdatingOperation = false;
                        UpdateUIControls(SettingsControlChanges.None);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(null, "Failed to import training settings: " + ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Offered only through the upgrade entry added in RefreshContextMenu. It allows non-VIGRA
        /// calculation on the feature set, and on the custom feature set if there is one, then
        /// reconfigures the whole pipeline.
        /// </summary>
        private void UpdateFeatureCaluclationToIPL_Click(object sender, EventArgs e)
        {
            m_MLoperation.Configuration.Classifier.FeatureSet.AllowedToUseNonVIGRACalculation = true;            if (m_MLoperation.Configuration.CustomFeatureSet != null)
            m_MLoperation.Configuration.CustomFeatureSet.AllowedToUseNonVIGRACalculation = true;
            m_operation.Pipeline.ConfigureAll();
        }

        private void Document_Click(object sender, EventArgs e)
        {
            calnera.browser.Document srcDoc = m_experiment?.SourceDocument;
            if (srcDoc == null)
                return;

            // The Ilastik filter descriptor lists voxel trainings. Every other operation lists
            // segmenter trainings.
            MLOperationType type = MLOperationType.Segmenter;
            if (m_operation.Descriptor.Identifier == "calnera.analysis.filter.Ilastik")
                type = MLOperationType.Voxel;

            using (VigraTrainingSelectionDialog dialog = new VigraTrainingSelectionDialog(m_viewerContext, m_metaInfoHelper, type))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    if (dialog.Configuration is VigraConfiguration config)
                    {
                        // Untrained configurations from the dialog are ignored. Trained ones go
                        // through the same pixel-size check as the .training import.
                        if (config.IsTrained)
                        {
                            InputPort Input = m_operation.GetPrimaryInputPort();
                            if (Input != null && Input.IsConnected)
                            {
                                if (!config.Classifier.FeatureSet.FeatureSizeAdaptionPossible(Input.Extent.PixelSize))
                                {
                                    IlastikMLUtil.GetPixelSizeAsText(out string imagePixelSize, out string configPixelSize, config, m_operation);
                                    // Ask user if he wants to use the pixel sizes 
                                    if (MessageBox.Show($"This training was created on an image set with pixel size {configPixelSize}, but the current image set has a pixel size of {imagePixelSize}. The feature sizes have to be adapted to fit this image set.", "Pixel sizes are too different", MessageBoxButtons.OKCancel) != DialogResult.Cancel)
                                    {
                                        SetPixelSize(config, Input.Extent.PixelSize);
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    config.Classifier.FeatureSet.AdaptToPixelSize(Input.Extent.PixelSize);
                                }
                            }
                            SetConfiguration(config);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changes are ignored once the operation has executed. Otherwise UpdateUIControls is
        /// passed to BrowserUI.RunUI with ColorChanged.
        /// </summary>
        private void OnDocumentChannelSettingsChanged(object s, EventArgs e)
        {
            if (m_operation.Adapter.IsExecuted)
                return;

            calnera.BrowserUI.RunUI(UpdateUIControls, SettingsControlChanges.ColorChanged);
        }

        /// <summary>
        /// When the preview becomes disabled it is also hidden, so PreviewState reports Inactive.
        /// </summary>
        private void OnPreviewEnabled(object sender, EventArgs e)
        {
            if (m_preview == null)
                return;
            if (!m_preview.IsEnabled)
            {
                m_preview.IsVisible = false;
            }
        }

        /// <summary>
        /// A viewer type change can change IsPreviewSupported, so listeners are told to check it
        /// again.
        /// </summary>
        private void ViewerContext_ViewerTypeChanged(object sender, EventArgs e)
        {
            PreviewSupportChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
