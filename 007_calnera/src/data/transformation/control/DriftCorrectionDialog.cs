/*
 * Provides a single-instance tool window that sets up and runs a drift correction transformation
 * on the viewer's current document. ShowInstance creates the window or brings it forward, seeding
 * the descriptor's default track from an explicit track ID or from the current view selection. The
 * constructor builds the source, result and configuration controls, then subscribes to viewer and
 * document events that lead to updateSource or validateSettings. validateSettings derives the
 * result scope from the chosen range and enables OK only when a trial transformation validates.
 * The first transformation property and the view selection are kept in step, and
 * m_isUpdatingSelection stops each side from echoing the other's change.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.data.transformation.command;
using calnera.data.transformation.control.properties;
using calnera.data.transformation.geometry;
using calnera.ImageAbstraction;
using BrowserControls;
using projection;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

#nullable enable

namespace calnera.data.transformation.control
{
    internal class DriftCorrectionDialog : Form
    {
        /// <summary>
        /// Viewer whose document, scope and selection drive the dialog; ShowInstance also compares
        /// it to decide whether the open dialog can be reused.
        /// </summary>
        private ViewerContext m_viewerContext;

        private DataTransformationDescriptorWrapper m_transformationWrapper;
        private DriftCorrectionTransformationDescriptor m_driftTransformation;
        private DataTransformationSourceControl m_rangeControl;
        private DataTransformationResultControl m_resultControl;
        /// <summary>
        /// Configuration control supplied by the wrapper; it is refreshed whenever annotations in
        /// the document change.
        /// </summary>
        private DriftCorrectionTransformationUI? m_transformationControl;

        /// <summary>
        /// Set while the dialog copies a track ID between the view selection and the track
        /// property, so the change event coming back from the other side is ignored instead of
        /// writing the value back.
        /// </summary>
        private bool m_isUpdatingSelection = false;

        /// <summary>
        /// The one open dialog; OnFormClosed clears it so that the next ShowInstance call builds a
        /// new dialog.
        /// </summary>
        private static DriftCorrectionDialog? m_instance = null;

        #region Constructor and Destructor

        /// <summary>
        /// Shows the single dialog and replaces it if it belongs to a different viewer context. A
        /// given trackId becomes the default track only if it is a linear track; with no trackId,
        /// the view selection decides (see GetSelectedTrackID).
        /// </summary>
        public static void ShowInstance(ViewerContext viewerContext, long? trackId)
        {
            if (
                m_instance != null &&
                m_instance.m_viewerContext != viewerContext
            ) {
                // Closing runs OnFormClosed, which nulls m_instance, so the check below then
                // creates a fresh dialog for the new context.
                m_instance.Close();
            }
            if (m_instance == null) {
                var transformation = new DriftCorrectionTransformationDescriptor {
                    DefaultTrackID = GetSelectedTrackID(viewerContext, trackId),
                };
                m_instance = new DriftCorrectionDialog(viewerContext, new DataTransformationDescriptorWrapper(transformation));
                BrowserUI.WindowManager.openToolWindow(m_instance);
            } else {
                m_instance.Activate();
                if (m_instance.WindowState == FormWindowState.Minimized) {
                    m_instance.WindowState = FormWindowState.Normal;
                }
            }
        }

        protected DriftCorrectionDialog(ViewerContext viewerContext, DataTransformationDescriptorWrapper transformation)
        {
            // Starts as Cancel, so any way of closing other than a successful OK reports Cancel.
            this.DialogResult = DialogResult.Cancel;

            m_viewerContext = viewerContext;
            m_transformationWrapper = transformation;
            // The cast relies on the wrapper holding a drift correction descriptor, which is what
            // ShowInstance builds.
            m_driftTransformation = (DriftCorrectionTransformationDescriptor)transformation.Descriptor;

            // The designer controls must exist first, because initializeAdditionalComponents adds
            // its controls into these group boxes.
            InitializeComponent();
            initializeAdditionalComponents();

            m_resultControl.setTransformationSuffix(transformation.getSuffix());

            // OnFormClosed undoes each of these subscriptions. The selection and document handlers
            // are attached only when those objects exist.
            m_viewerContext.DocumentChanged += onDocumentChanged;
            m_viewerContext.ScopeChanged += onScopeChanged;
            m_viewerContext.ObjectSettingsChanged += onAnnotationSettingsChanged;
            m_viewerContext.ViewerTypeChanged += onViewerTypeChanging;
            m_viewerContext.ViewerTypeChanged += onViewerTypeChanged;

            if (m_viewerContext.getStackViewModel() != null) {
                m_viewerContext.getStackViewModel().getViewSelection().ViewSelectionChanged += onSelectionChanged;
            }

            if (m_viewerContext.getDocument() != null) {
                m_viewerContext.getDocument().ObjectChanged += onAnnotationsChanged;
            }

            // Computes the initial result and the OK state. validateSettings returns early while
            // the OK button, range control or result control is still null.
            validateSettings();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_viewerContext.DocumentChanged -= onDocumentChanged;
            m_viewerContext.ScopeChanged -= onScopeChanged;
            m_viewerContext.ObjectSettingsChanged -= onAnnotationSettingsChanged;
            m_viewerContext.ViewerTypeChanged -= onViewerTypeChanging;
            m_viewerContext.ViewerTypeChanged -= onViewerTypeChanged;
            if (m_viewerContext.getStackViewModel() != null) {
                m_viewerContext.getStackViewModel().getViewSelection().ViewSelectionChanged -= onSelectionChanged;
            }
            if (m_viewerContext.getDocument() != null) {
                m_viewerContext.getDocument().ObjectChanged -= onAnnotationsChanged;
            }

            base.OnFormClosed(e);
            // Cleared after the base handler runs, so ShowInstance constructs a new dialog next
            // time.
            m_instance = null;
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(m_driftTransformation.HelpId);
            hevent.Handled = true;
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Builds the source and result controls from the current stack view model and routes their
        /// change events to validateSettings. The result control gets the range's image as its
        /// source scope, and the wrapper gets the range as its source before any validation runs.
        /// </summary>
        private void initializeAdditionalComponents()
        {
            Text = m_driftTransformation.Name;

            StackViewModel stackViewModel = m_viewerContext.getStackViewModel();

            m_rangeControl = new DataTransformationSourceControl {
                Dock = DockStyle.Fill,
            };
            m_rangeControl.initializeFromDocument(stackViewModel.getDocument(), stackViewModel.getScope(), stackViewModel.ObjectSettings.UseAnalysis);
            m_rangeControl.RangeModified += onRangeChanged;
            m_rangeControl.RangeInvalidated += onRangeChanged;
            m_rangeGroupBox.Controls.Add(m_rangeControl);

            m_resultControl = new DataTransformationResultControl(m_viewerContext.getDocument(), m_driftTransformation.HelpId);
            m_resultControl.setSourceScope(m_rangeControl.TransformationRange.Image);
            m_resultControl.Dock = DockStyle.Fill;
            m_resultControl.ResultInvalidated += onResultChanged;
            m_resultBox.Controls.Add(m_resultControl);

            // The cast assumes the drift correction wrapper always returns this control type.
            m_transformationControl = (DriftCorrectionTransformationUI)m_transformationWrapper.getConfigurationControl();
            m_propertyBox.Controls.Add(m_transformationControl);
            m_propertyBox.Text = $"{m_driftTransformation.Name} Properties";

            m_transformationWrapper.OnChanged += onTransformationPropertiesChanged;
            m_transformationWrapper.setSource(m_rangeControl.TransformationRange);
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Moves the annotation subscription from the old document to the new one. With no new
        /// document there is nothing to transform, so the dialog closes.
        /// </summary>
        private void onDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            if (args.OldDocument != null) {
                args.OldDocument.ObjectChanged -= onAnnotationsChanged;
            }
            if (args.NewDocument != null) {
                updateSource();
                args.NewDocument.ObjectChanged += onAnnotationsChanged;
            } else {
                Close();
            }
        }

        private void onScopeChanged(object? sender, ScopeEventArgs e)
        {
            updateSource();
        }

        private void onAnnotationSettingsChanged(object? sender, EventArgs e)
        {
            updateSource();
        }

        /// <summary>
        /// Detaches the selection handler from the stack view model that is current when this runs.
        /// </summary>
        private void onViewerTypeChanging(object? sender, EventArgs args)
        {
            if (m_viewerContext.getStackViewModel() != null) {
                m_viewerContext.getStackViewModel().getViewSelection().ViewSelectionChanged -= onSelectionChanged;
            }
        }

        /// <summary>
        /// Attaches the selection handler to whichever stack view model is current now.
        /// </summary>
        private void onViewerTypeChanged(object? sender, EventArgs args)
        {
            if (m_viewerContext.getStackViewModel() != null) {
                m_viewerContext.getStackViewModel().getViewSelection().ViewSelectionChanged += onSelectionChanged;
            }
        }

        /// <summary>
        /// Copies the track picked by the view selection into the first transformation property; an
        /// empty selection leaves the property unchanged. An early return inside try still runs the
        /// finally block, but it skips validateSettings.
        /// </summary>
        private void onSelectionChanged(ViewSelection source, ViewSelectionEventArgs args)
        {
            if (m_isUpdatingSelection) return;
            m_isUpdatingSelection = true;

            try {
                if (source.IsEmpty) return;
                var properties = m_transformationWrapper.CreateProperties();
                if (properties == null || properties.Length == 0) return;
                // Assumes that the first property is the track ID, held as an Integer64Property.
                var integerProperty = (Integer64Property)properties[0];

                var trackID = GetSelectedTrackID(m_viewerContext);
                // A -1 result (no context or no document) leaves the property unchanged; any other
                // value is written, including the fallback 0.
                if (trackID > -1) {
                    integerProperty.IntValue = trackID;
                }
            }
            finally {
                m_isUpdatingSelection = false;
            }
            validateSettings();
        }

        private void onAnnotationsChanged(object? sender, ObjectEventArgs e)
        {
            m_transformationControl?.Refresh();
        }

        #endregion

        #region Helper

        /// <summary>
        /// Re-reads the default track, reinitializes both controls from the current document and
        /// scope, then revalidates; document, scope and annotation-settings changes all lead here.
        /// </summary>
        private void updateSource()
        {
            m_driftTransformation.DefaultTrackID = GetSelectedTrackID(m_viewerContext);
            var stackViewModel = m_viewerContext.getStackViewModel();
            m_rangeControl.initializeFromDocument(stackViewModel.getDocument(), stackViewModel.getScope(), stackViewModel.ObjectSettings.UseAnalysis);
            m_resultControl.initializeFromDocument(stackViewModel.getDocument());
            validateSettings();
        }

        /// <summary>
        /// Returns -1 with no context or no document. Otherwise it returns the explicit trackId if
        /// TrackProvider reports it as linear, or, with no trackId, GetFirstValidTrack over the
        /// selected IDs; all remaining cases return 0. For example, a trackId of 7 that is not
        /// linear returns 0 without looking at the selection.
        /// </summary>
        private static long GetSelectedTrackID(ViewerContext viewerContext, long? trackId = null)
        {
            if (viewerContext == null) {
                return -1;
            }

            Document doc = viewerContext.getDocument();
            if (doc == null) {
                return -1;
            }

            TrackProvider trackProvider = new TrackProvider(
                doc,
                viewerContext.getStackViewModel().ObjectSettings.UseAnalysis);

            if (trackId.HasValue) {
                if (trackProvider.IsLinearTrack(trackId.Value)) {
                    return trackId.Value;
                }
            } else {
                long[] selectedIds = viewerContext.getStackViewModel().getViewSelection().ToArray();
                if (selectedIds != null && selectedIds.Length > 0) {
                    return trackProvider.GetFirstValidTrack(selectedIds);
                }
            }
            return 0;
        }

        /// <summary>
        /// Passes the current range to the result control and the wrapper, and disables OK if
        /// either control reports an error. Otherwise it builds a throwaway transformation and asks
        /// for the resulting scope only when its arguments validate. The result control shows that
        /// description (null on failure), and OK is enabled exactly when it is non-null.
        /// </summary>
        private void validateSettings()
        {
            // These guards cover calls made before InitializeComponent and
            // initializeAdditionalComponents have created the controls.
            if(m_okButton == null) return;
            if (m_rangeControl == null) return;
            if (m_resultControl == null) return;
            m_resultControl.setSourceScope(m_rangeControl.TransformationRange.Image);

            m_transformationWrapper.setSource(m_rangeControl.TransformationRange);

            if (!String.IsNullOrEmpty(m_rangeControl.ErrorMessage) || !String.IsNullOrEmpty(m_resultControl.ErrorMessage)) {
                m_okButton.Enabled = false;
                return;
            }

            StringBuilder message = new StringBuilder();
            ScopeDescription? scopeDescription = null;

            // A new transformation is built for each validation, so the one later run by OK is
            // separate from this one.
            var transformation = m_transformationWrapper.createNewTransformation();
            transformation.setTransformationRange(m_rangeControl.TransformationRange);
            if (transformation.validateArguments(message)) {
                scopeDescription = transformation.transformRange();
            }

            m_resultControl.initializeFromScopeDescription(scopeDescription);
            m_okButton.Enabled = scopeDescription != null;
        }

        /// <summary>
        /// After revalidating, switches the viewer to the image chosen as source, skipping null
        /// images and the image already in scope.
        /// </summary>
        private void onRangeChanged(object? sender, EventArgs e)
        {
            validateSettings();

            var image = m_rangeControl.TransformationRange.Image;
            if (m_viewerContext.getStackViewModel().getScope() != image && image != null) {
                StackViewModelCommands.SetScope(m_viewerContext, image);
            }
        }

        private void onResultChanged(object? sender, EventArgs e)
        {
            validateSettings();
        }

        /// <summary>
        /// Updates the range control when the properties affect the range, then selects the track
        /// held in the first property, unless the change came from onSelectionChanged. With a
        /// property value of 12 and a selection whose first item is 5, the selection becomes 12; if
        /// 12 is already first, nothing changes; -1 skips selection altogether.
        /// </summary>
        private void onTransformationPropertiesChanged(object? sender, EventArgs args)
        {
            if (m_isUpdatingSelection) return;
            if (m_rangeControl == null) return;
            if (m_transformationWrapper.arePropertiesInfluencing(PropertyInfluence.Range)) {
                m_rangeControl.updateRangeSettings();
            }

            var properties = m_transformationWrapper.CreateProperties();
            if (properties == null || properties.Length == 0) return;
            
            var integerProperty = (Integer64Property)properties[0];
            long newTrackId = integerProperty.IntValue;

            if (newTrackId != -1) {
                // The flag makes onSelectionChanged ignore the Set below, so the selection is not
                // copied back into the property.
                m_isUpdatingSelection = true;
                try {
                    var viewSelection = m_viewerContext.getStackViewModel().getViewSelection();
                    long? currentTrackId = viewSelection.GetFirst();
                    if (!currentTrackId.HasValue || currentTrackId.Value != newTrackId) {
                        viewSelection.Set(newTrackId);
                    }
                }
                finally {
                    m_isUpdatingSelection = false;
                }
            }
            validateSettings();
        }

        #endregion

        #region Button Event Handler

        /// <summary>
        /// Reads the target settings from the result control and runs a new transformation over the
        /// chosen range. The dialog closes with OK only when the command reports success; otherwise
        /// it stays open.
        /// </summary>
        private void onOKClicked(object sender, EventArgs e)
        {
            DataTransformationRange transformationRange = m_rangeControl.TransformationRange;
            string targetDocumentName = m_resultControl.TargetDocumentName;
            string? existingScopeId = m_resultControl.ExistingScopeId;
            string targetScopName = m_resultControl.TargetScopeName;
            DataTransformation transformation = m_transformationWrapper.createNewTransformation();

            bool result = DataTransformationCommand.ExecuteTransformation(
                transformationRange,
                targetDocumentName,
                targetScopName,
                existingScopeId,
                transformation,
                "Drift Correction");

            if (result) {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void onCancelButtonClicked(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Restores the wrapper's defaults, refreshes the range settings if those properties affect
        /// the range, then revalidates.
        /// </summary>
        private void onResetButtonClicked(object sender, EventArgs e)
        {
            m_transformationWrapper.reset();
            if (m_transformationWrapper.arePropertiesInfluencing(PropertyInfluence.Range)) {
                m_rangeControl.updateRangeSettings();
            }
            validateSettings();
        }

        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer? components = null;
        private Button m_resetButton;
        private Button m_okButton;
        private Button m_cancelButton;
        private GroupBox m_propertyBox;
        private GroupBox m_rangeGroupBox;
        private GroupBox m_resultBox;
        private ToolTip m_toolTip;

        /// <summary>
        /// The components container owns the tooltip, so disposing it releases the tooltip too.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out Source and Result side by side with the properties box spanning both columns
        /// below, and a button strip underneath. OK starts disabled until validateSettings enables
        /// it, and Cancel also serves as the form's Escape button.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_resultBox = new GroupBox();
            this.m_rangeGroupBox = new GroupBox();
            this.m_propertyBox = new GroupBox();
            this.m_resetButton = new Button();
            this.m_cancelButton = new Button();
            this.m_okButton = new Button();
            this.m_toolTip = new ToolTip(this.components);
            TableLayoutPanel content = new TableLayoutPanel();
            DialogButtonPanel dialogButtons = new DialogButtonPanel();
            content.SuspendLayout();
            dialogButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // content
            // 
            content.ColumnCount = 2;
            content.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            content.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            content.Controls.Add(this.m_resultBox, 0, 0);
            content.Controls.Add(this.m_rangeGroupBox, 0, 0);
            content.Controls.Add(this.m_propertyBox, 0, 1);
            content.Dock = DockStyle.Fill;
            content.Location = new Point(0, 0);
            content.Name = "content";
            content.RowCount = 2;
            content.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            content.RowStyles.Add(new RowStyle());
            content.Size = new Size(504, 348);
            content.TabIndex = 0;
            // 
            // m_resultBox
            // 
            this.m_resultBox.AutoSize = true;
            this.m_resultBox.Dock = DockStyle.Fill;
            this.m_resultBox.Location = new Point(258, 12);
            this.m_resultBox.Margin = new Padding(6, 12, 12, 6);
            this.m_resultBox.MinimumSize = new Size(0, 200);
            this.m_resultBox.Name = "m_resultBox";
            this.m_resultBox.Size = new Size(234, 212);
            this.m_resultBox.TabIndex = 1;
            this.m_resultBox.TabStop = false;
            this.m_resultBox.Text = "Result";
            // 
            // m_rangeGroupBox
            // 
            this.m_rangeGroupBox.AutoSize = true;
            this.m_rangeGroupBox.Dock = DockStyle.Fill;
            this.m_rangeGroupBox.Location = new Point(12, 12);
            this.m_rangeGroupBox.Margin = new Padding(12, 12, 6, 6);
            this.m_rangeGroupBox.MinimumSize = new Size(0, 200);
            this.m_rangeGroupBox.Name = "m_rangeGroupBox";
            this.m_rangeGroupBox.Size = new Size(234, 212);
            this.m_rangeGroupBox.TabIndex = 0;
            this.m_rangeGroupBox.TabStop = false;
            this.m_rangeGroupBox.Text = "Source";
            // 
            // m_propertyBox
            // 
            this.m_propertyBox.AutoSize = true;
            content.SetColumnSpan(this.m_propertyBox, 2);
            this.m_propertyBox.Dock = DockStyle.Fill;
            this.m_propertyBox.Location = new Point(12, 236);
            this.m_propertyBox.Margin = new Padding(12, 6, 12, 12);
            this.m_propertyBox.MinimumSize = new Size(0, 100);
            this.m_propertyBox.Name = "m_propertyBox";
            this.m_propertyBox.Size = new Size(480, 100);
            this.m_propertyBox.TabIndex = 2;
            this.m_propertyBox.TabStop = false;
            this.m_propertyBox.Text = "Transformation Properties";
            // 
            // dialogButtons
            // 
            dialogButtons.BorderStyle = DialogButtonPanel.DialogButtonPanelBorderStyle.Top;
            dialogButtons.Controls.Add(this.m_resetButton);
            dialogButtons.Controls.Add(this.m_cancelButton);
            dialogButtons.Controls.Add(this.m_okButton);
            dialogButtons.Location = new Point(0, 348);
            dialogButtons.Name = "dialogButtons";
            dialogButtons.Padding = new Padding(12, 10, 12, 10);
            dialogButtons.Size = new Size(504, 43);
            dialogButtons.TabIndex = 3;
            // 
            // m_resetButton
            // 
            this.m_resetButton.Dock = DockStyle.Left;
            this.m_resetButton.Location = new Point(12, 10);
            this.m_resetButton.Margin = new Padding(6);
            this.m_resetButton.Name = "m_resetButton";
            this.m_resetButton.Size = new Size(75, 23);
            this.m_resetButton.TabIndex = 0;
            this.m_resetButton.Text = "Reset";
            this.m_resetButton.UseVisualStyleBackColor = true;
            this.m_resetButton.Click += new EventHandler(this.onResetButtonClicked);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.Anchor = AnchorStyles.Right;
            this.m_cancelButton.DialogResult = DialogResult.Cancel;
            this.m_cancelButton.Location = new Point(417, 10);
            this.m_cancelButton.Margin = new Padding(6);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new Size(75, 23);
            this.m_cancelButton.TabIndex = 3;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            this.m_cancelButton.Click += new EventHandler(this.onCancelButtonClicked);
            // 
            // m_okButton
            // 
            this.m_okButton.Anchor = AnchorStyles.Right;
            this.m_okButton.Enabled = false;
            this.m_okButton.Location = new Point(336, 10);
            this.m_okButton.Margin = new Padding(6);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new Size(75, 23);
            this.m_okButton.TabIndex = 2;
            this.m_okButton.Text = "OK";
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.Click += new EventHandler(this.onOKClicked);
            // 
            // DriftCorrectionDialog
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new Size(560, 391);
            this.Controls.Add(content);
            this.Controls.Add(dialogButtons);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DriftCorrectionDialog";
            this.ShowIcon = true;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "SingleTransformationDialog";
            content.ResumeLayout(false);
            content.PerformLayout();
            dialogButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }

    /// <summary>
    /// Pairs a preset label with its value. ToString gives only the value, while toLongString gives
    /// "label: value", so a label Fast with value 10 is drawn as "Fast: 10".
    /// </summary>
    class PresetItem
    {
        string m_presetText;
        string m_value;

        public PresetItem(string presetText, string value)
        {
            m_presetText = presetText;
            m_value = value;
        }

        public string toLongString()
        {
            return String.Format("{0}: {1}", m_presetText, m_value);
        }

        public override string ToString()
        {
            return m_value;
        }

        /// <summary>
        /// Draw handler for an owner-drawn ComboBox; a negative e.Index draws only the background.
        /// </summary>
        public static void OnDrawPresetItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0) {
                e.DrawBackground();
                return;
            }
            // Assumes that sender is a ComboBox whose items are PresetItem objects.
            PresetItem item = (PresetItem)((ComboBox)sender).Items[e.Index];
            e.DrawBackground();
            TextRenderer.DrawText(e.Graphics, item.toLongString(), e.Font, e.Bounds, e.ForeColor, TextFormatFlags.VerticalCenter);
            e.DrawFocusRectangle();
        }
    }
}
