/*
 * A dialog where the user picks a data transformation, sets its source range, its properties and
 * the result target, watches a live preview and then runs the transformation. The constructor
 * builds the designer layout, adds the preview, selection, source and result controls and the
 * property editor, and then fills them from the viewer context and the optional user data. Events
 * from the child controls go to handlers that refresh the settings panel, run validateSettings to
 * set the OK state and error text, and rebuild the preview. OK stops the preview and runs a
 * command. Closing the form, or a failing constructor, calls cleanUp.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

using calnera.ImageAbstraction;
using calnera.objectstore.math;
using BrowserControls;
using StackViewModelEventHandler = calnera.browser.StackViewModelEventHandler;

namespace calnera.data.transformation.control
{
    /// <summary>
    /// Shown with the Cancel button as CancelButton, so Escape closes it with DialogResult.Cancel.
    /// OK sets DialogResult.OK only after a successful run.
    /// </summary>
    internal class DataTransformationGallery : Form
    {
        /// <summary>
        /// The dialog's own help id. It goes to the form and the result control, and the
        /// description and property boxes fall back to it when no transformation is selected.
        /// </summary>
        private const int HelpID = 3000;

        private ContextHelpProvider m_helpProvider;
        private browser.ViewerContext m_viewerContext;
        private Container components;
        #region components
        #region Group Controls
        private GroupBox m_transformationsBox;
        private GroupBox m_rangeGroupBox;
        private GroupBox m_resultBox;
        private GroupBox m_propertyBox;
        #endregion Group Controls
        #region Buttons
        private Button m_okButton;
        private Button m_cancelButton;
        #endregion Buttons
        private DataTransformationPreviewControl m_previewControl;
        private DataTransformationSelectionControl m_selectionControl;
        private DataTransformationSourceControl m_rangeControl;
        private DataTransformationResultControl m_resultControl;

        private TextBox m_transformationDescriptionTextBox;

        private Button m_resetButton;
        private browser.PropertyEditor m_propertyEditor;
        private ToolTip m_toolTip;
        private Button m_helpButton;
        #endregion components

        /// <summary>
        /// Wrappers returned by the selection control. Each one is cleaned up in cleanUp, whether
        /// or not it was ever selected.
        /// </summary>
        private List<DataTransformationDescriptorWrapper> m_availableTransformations;
        /// <summary>
        /// The current choice, or null. Only this wrapper has its OnChanged event wired to
        /// onTransformationPropertiesChanged.
        /// </summary>
        private DataTransformationDescriptorWrapper m_selectedTransformation;
        private GroupBox m_descriptionBox;
        private SplitContainer m_split;

        /// <summary>
        /// InitializeComponent must run first, because the later steps add controls into m_split
        /// and the group boxes and use the components container. If any step throws, cleanUp
        /// releases the preview, the wrappers and the editor built so far, and the exception is
        /// rethrown.
        /// </summary>
        public DataTransformationGallery(browser.ViewerContext viewerContext, object userData)
        {
            try
            {
                m_viewerContext = viewerContext;

                InitializeComponent();

                initializeAdditionalComponents();

                initializeContent(userData);

                // Moves and resizes the form only after its content exists, so that FitOnScreen
                // works on the final bounds.
                Rectangle bounds = new Rectangle(Location.X, Location.Y, Width, Height);
                bounds = calnera.browser.ui.Screen.FitOnScreen(bounds);
                Location = bounds.Location;
                Width = bounds.Width;
                Height = bounds.Height;
            }
            catch
            {
                cleanUp();
                throw;
            }
        }

        /// <summary>
        /// Creates the controls the designer does not, docks each into its host and wires its
        /// events. The property editor is not placed here; updateTransformationSettings puts it
        /// into m_propertyBox when the selected transformation has no custom UI.
        /// </summary>
        private void initializeAdditionalComponents()
        {
            m_previewControl = new DataTransformationPreviewControl(m_viewerContext.getDocument());
            m_previewControl.Dock = DockStyle.Fill;
            m_split.Panel1.Controls.Add(m_previewControl);

            m_selectionControl = new DataTransformationSelectionControl();
            m_selectionControl.Dock = DockStyle.Fill;
            m_selectionControl.SelectedDescriptorChanged += onTransformationSelected;
            m_transformationsBox.Controls.Add(m_selectionControl);

            m_rangeControl = new DataTransformationSourceControl();
            m_rangeControl.Dock = DockStyle.Fill;
            m_rangeControl.RangeModified += onRangeChanged;
            m_rangeControl.RangeInvalidated += onRangeInvalidated;
            m_rangeGroupBox.Controls.Add(m_rangeControl);

            m_resultControl = new DataTransformationResultControl(m_viewerContext.getDocument(), HelpID);
            m_resultControl.Dock = DockStyle.Fill;
            m_resultControl.ResultInvalidated += onResultInvalidated;
            m_resultBox.Controls.Add(m_resultControl);

            m_propertyEditor = new browser.PropertyEditor();
            m_propertyEditor.Dock = DockStyle.Fill;
            m_propertyEditor.getPropertyGrid().PropertySort = PropertySort.Categorized;
            m_propertyEditor.HelpVisible = true;
            m_propertyEditor.ListVisible = false;
            m_propertyEditor.ToolbarVisible = false;
            m_propertyEditor.ComboboxVisible = false;
            m_propertyEditor.getPropertyGrid().PropertySort = PropertySort.Alphabetical;

            // Built on the components container, so Dispose releases it together with the tooltip.
            m_helpProvider = new ContextHelpProvider(components);
            m_helpProvider.SetHelpID(this, HelpID);
        }

        /// <summary>
        /// The order matters. The source must be set up first, because
        /// determineInitialTransformation and the preview both read
        /// m_rangeControl.TransformationRange. The direct call to onTransformationSelected then
        /// syncs the panels, the validation and the preview with whatever the selection control now
        /// holds.
        /// </summary>
        private void initializeContent(object userData)
        {
            initializeSourceSelection();

            initializeTransformationList(userData);

            initializePreview();

            onTransformationSelected(null, null);

            // For a Plane3D, a distance ratio is computed from the range's width, height, plane
            // count and pixel size together with the plane, and handed to the preview as its
            // initial plane setting.
            if (userData != null && userData is Plane3D)
            {
                var transformationRange = m_rangeControl.TransformationRange;
                double rangeMaxFactor = geometry.VectorUtils.getNormalizedDistanceRatio(transformationRange.Bounds.Width, transformationRange.Bounds.Height, transformationRange.Planes.Count,
                    transformationRange.Image.PixelSize.X, transformationRange.Image.PixelSize.Y, transformationRange.Image.PixelSize.Z, (Plane3D)userData);
                m_previewControl.setInitialPlane(rangeMaxFactor);                
            }
        }

        private void initializeSourceSelection()
        {
            // The viewer context must also be a StackViewModelEventHandler; otherwise the cast
            // throws.
            var stackViewModel = ((StackViewModelEventHandler)m_viewerContext).getStackViewModel();
            m_rangeControl.initializeFromDocument(stackViewModel.getDocument(), stackViewModel.getScope(), stackViewModel.ObjectSettings.UseAnalysis);
            // Seeds the result control with the source image scope; validateSettings repeats this
            // every time.
            m_resultControl.setSourceScope(m_rangeControl.TransformationRange.Image);
        }

        private void initializeTransformationList(object userData)
        {
            var allTransformations = DataTransformationRegistryImpl.Registry().getAllTransformations();
            var availableTransformations = new List<DataTransformationDescriptor>();
            var initialTransformation = determineInitialTransformation(userData);
            foreach (var transformation in allTransformations)
            {
#pragma warning disable CS0618
                if (transformation.IsUserFilter)
                    availableTransformations.Add(transformation);
#pragma warning restore CS0618
                }
            // The selection control turns the descriptors into wrappers and may preselect
            // initialTransformation. Its returned list is kept for cleanup.
            m_availableTransformations = m_selectionControl.initializeFromDescriptors(availableTransformations, initialTransformation);
        }

        /// <summary>
        /// Picks the preselection in a fixed priority. First, a view selection with a valid track
        /// gives drift correction with that track as default. Next, a Plane3D in userData gives a
        /// free rotation with that projection plane. Otherwise it returns null.
        /// </summary>
        private DataTransformationDescriptorWrapper determineInitialTransformation(object userData)
        {
            var stackViewModel = ((StackViewModelEventHandler)m_viewerContext).getStackViewModel();
            var viewSelection = stackViewModel.getViewSelection().ToArray();
            if (viewSelection != null && viewSelection.Length > 0)
            {
                var trackProvider = new geometry.TrackProvider(stackViewModel.getDocument(), stackViewModel.ObjectSettings.UseAnalysis);
                long trackID = trackProvider.GetFirstValidTrack(viewSelection);
                // A track id of 0 means no valid track was found, so the code falls through to the
                // Plane3D check.
                if (trackID != 0)
                {
#pragma warning disable CS0618
                    var wrapper = new DataTransformationDescriptorWrapper(new geometry.DriftCorrectionTransformationDescriptor() { DefaultTrackID = trackID });
#pragma warning restore CS0618
                    // The wrapper is bound to the current range before it reaches the selection
                    // control.
                    wrapper.setSource(m_rangeControl.TransformationRange);
                    return wrapper;
                }
            }

            if (userData != null && userData is Plane3D)
            {
#pragma warning disable CS0618
                var wrapper = new DataTransformationDescriptorWrapper(new geometry.FreeDataRotationDescriptor() { ProjectionPlane = (Plane3D)userData });
#pragma warning restore CS0618
                wrapper.setSource(m_rangeControl.TransformationRange);
                return wrapper;
            }

            return null;
        }

        private void initializePreview()
        {
            m_previewControl.initializeFromRange(m_rangeControl.TransformationRange);
        }

        //called each time something has changed that could have influence on the validity of the dialog
        //does not perform maintenance on property values, setting values back to default values or updating the preview
        private void validateSettings()
        {
            // Returns quietly if called before the controls exist.
            if (m_okButton == null)
                return;
            if (m_previewControl == null)
                return;
            if (m_rangeControl == null)
                return;
            if (m_resultControl == null)
                return;

            // The range may have changed since the last call, so the result control's source scope
            // is refreshed before its error message is read.
            m_resultControl.setSourceScope(m_rangeControl.TransformationRange.Image);

            // Messages are joined with a blank line. For example, no selection plus a range error
            // gives the prompt, two newlines and then the range error. If all three parts are
            // empty, OK is enabled and the preview error is cleared.
            var message = string.Empty;
            if (m_selectedTransformation == null)
            {
                message = "Please select a transformation from the list on the right.";
            }

            if (!string.IsNullOrEmpty(m_rangeControl.ErrorMessage))
            {
                if (!string.IsNullOrEmpty(message))
                    message += "\n\n";
                message += m_rangeControl.ErrorMessage;
            }

            if (!string.IsNullOrEmpty(m_resultControl.ErrorMessage))
            {
                if (!string.IsNullOrEmpty(message))
                    message += "\n\n";
                message += m_resultControl.ErrorMessage;
            }

            if (!string.IsNullOrEmpty(message))
            {
                m_okButton.Enabled = false;
                m_previewControl.ErrorText = message;
            }
            else
            {
                m_okButton.Enabled = true;
                m_previewControl.ErrorText = string.Empty;
            }
        }

        /// <summary>
        /// Forwards the id to the selection control. The dialog's m_selectedTransformation changes
        /// only through onTransformationSelected.
        /// </summary>
        internal void SelectTransformation(string transformationId)
        {
            m_selectionControl.SelectTransformation(transformationId);
        }

        private void onTransformationSelected(object sender, EventArgs e)
        {
            if (m_selectionControl == null)
                return;
            if (m_resultControl == null)
                return;

            // Unhooks the old wrapper first, so that its later property changes no longer drive
            // this dialog.
            if (m_selectedTransformation != null)
            {
                m_selectedTransformation.OnChanged -= onTransformationPropertiesChanged;
            }

            m_selectedTransformation = m_selectionControl.SelectedDescriptor;

            // Without a selection, the result name suffix falls back to "transformed".
            m_resultControl.setTransformationSuffix(m_selectedTransformation == null ? "transformed" : m_selectedTransformation.getSuffix());
            // Settings come first because they call setSource. Validation must come before the
            // preview, because updatePreview can only keep or clear the OK state that
            // validateSettings set.
            updateTransformationSettings();
            validateSettings();
            updatePreview();

            if (m_selectedTransformation != null)
            {
                // Hooked only after the refresh, so exactly one wrapper is wired at a time.
                m_selectedTransformation.OnChanged += onTransformationPropertiesChanged;
            }
        }

        /// <summary>
        /// An invalidated range is not pushed into the transformation; only the OK state and the
        /// preview are refreshed.
        /// </summary>
        private void onRangeInvalidated(object sender, EventArgs e)
        {
            validateSettings();
            updatePreview();
        }

        /// <summary>
        /// A modified range also goes through updateTransformationSettings, which rebinds the
        /// transformation to the new range.
        /// </summary>
        private void onRangeChanged(object sender, EventArgs e)
        {
            updateTransformationSettings();
            validateSettings();
            updatePreview();
        }

        /// <summary>
        /// A result-side change affects only the OK state and the error text, so the preview is not
        /// rebuilt.
        /// </summary>
        private void onResultInvalidated(object sender, EventArgs e)
        {
            validateSettings();
        }

        private void onTransformationPropertiesChanged(object sender, System.EventArgs args)
        {
            if (m_selectedTransformation == null)
                return;
            if (m_rangeControl == null)
                return;

            // The PropertyInfluence flags decide what to refresh. Properties rebuilds the settings
            // panel, and Range makes the source control recompute its range settings.
            if (m_selectedTransformation.arePropertiesInfluencing(PropertyInfluence.Properties))
                updateTransformationSettings();

            if (m_selectedTransformation.arePropertiesInfluencing(PropertyInfluence.Range))
                m_rangeControl.updateRangeSettings();

            // Refreshes the grid so that values changed as a side effect of another property show
            // up. A custom UI is left to update itself.
            if (!m_selectedTransformation.hasCustomUI() && m_propertyEditor != null)
                m_propertyEditor.getPropertyGrid().Refresh();

            validateSettings();

            updatePreview();
        }

        private void onApplyButtonClicked(object sender, EventArgs e)
        {
            // The preview is stopped before executing. If executeTransformation returns false, the
            // dialog stays open.
            stopPreview();
            if (executeTransformation())
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void onHelpButtonClick(object sender, EventArgs e)
        {
            // With nothing selected, Help does nothing.
            if (m_selectedTransformation != null)
                ContextHelpProvider.ShowHelp(m_selectedTransformation.HelpId);
        }

        private void onResetButtonClicked(object sender, EventArgs e)
        {
            // Stops the preview, resets, then rebuilds the preview, because resetTransformation
            // itself does not update it.
            stopPreview();

            resetTransformation();
            updatePreview();
        }

        private void OnClosed(object sender, FormClosedEventArgs e)
        {
            // Releases the preview, the wrappers and the editor; the components container is
            // released in Dispose.
            cleanUp();
        }

        private void updateTransformationSettings()
        {
            if (m_descriptionBox == null)
                return;
            if (m_propertyBox == null)
                return;
            if (m_transformationDescriptionTextBox == null)
                return;

            if (m_selectedTransformation != null)
            {
                // setSource reports whether the range gave the wrapper a new context, which
                // decides below whether the grid is rebuilt.
                var isNewContext = m_selectedTransformation.setSource(m_rangeControl.TransformationRange);

                m_descriptionBox.Text = string.Format("{0} Description", m_selectedTransformation.Name);
                m_propertyBox.Text = string.Format("{0} Properties", m_selectedTransformation.Name);
                
                m_transformationDescriptionTextBox.Text = string.Format("{0}", m_selectedTransformation.Descriptor.Description);

                m_helpProvider.SetHelpID(m_descriptionBox, m_selectedTransformation.HelpId);
                m_helpProvider.SetHelpID(m_propertyBox, m_selectedTransformation.HelpId);

                // The box contents are replaced only when the wanted control is not already shown,
                // so switching back and forth does not re-add the same control.
                if (m_selectedTransformation.hasCustomUI())
                {
                    var configurationControl = m_selectedTransformation.getConfigurationControl();
                    if (!m_propertyBox.Controls.Contains(configurationControl))
                    {
                        m_propertyBox.Controls.Clear();
                        m_propertyBox.Controls.Add(configurationControl);
                    }
                }
                else if (m_propertyEditor != null)
                {
                    if (!m_propertyBox.Controls.Contains(m_propertyEditor))
                    {
                        m_propertyBox.Controls.Clear();
                        m_propertyBox.Controls.Add(m_propertyEditor);
                    }

                    // A reference comparison: the grid is reselected only when it shows a
                    // different object.
                    if (m_propertyEditor.GetSelection() != m_selectedTransformation)
                    {
                        m_propertyEditor.SetSelection(m_selectedTransformation);
                    }

                    //if source image has changed we need to reinitializae due to possibly changed visible property attributes
                    if (isNewContext)
                    {
                        m_propertyEditor.SetSelection(null);
                        m_propertyEditor.SetSelection(m_selectedTransformation);
                    }
                }
            }
            else
            {
                // With no selection, the titles and text go back to their defaults, the property
                // area is emptied and the help falls back to HelpID.
                m_descriptionBox.Text = "Transformation Description";
                m_propertyBox.Text = "Transformation Properties";
                
                m_transformationDescriptionTextBox.Text = "No transformation selected.";

                m_propertyBox.Controls.Clear();

                m_helpProvider.SetHelpID(m_descriptionBox, HelpID);
                m_helpProvider.SetHelpID(m_propertyBox, HelpID);
            }
        }

        /// <summary>
        /// Does nothing without a range control or a selection. The range settings are recomputed
        /// only when the transformation's properties influence the range.
        /// </summary>
        private void resetTransformation()
        {
            if (m_rangeControl == null)
                return;

            if (m_selectedTransformation != null)
            {
                m_selectedTransformation.reset();

                updateTransformationSettings();

                if (m_selectedTransformation.arePropertiesInfluencing(PropertyInfluence.Range))
                    m_rangeControl.updateRangeSettings();

                validateSettings();
            }
        }

        /// <summary>
        /// A fresh transformation is created from the wrapper on each call and bound to the current
        /// range. Only if validateArguments succeeds is transformRange run. Its ScopeDescription
        /// feeds both the preview and the result control; on failure the preview is invalidated and
        /// the result stays null.
        /// </summary>
        private void updatePreview()
        {
            if (m_rangeControl == null)
                return;
            if (m_previewControl == null)
                return;
            if (m_resultControl == null)
                return;

            ScopeDescription result = null;
            var transformationError = new StringBuilder();
            if (m_selectedTransformation != null)
            {
                var transformation = m_selectedTransformation.createNewTransformation();
                transformation.setTransformationRange(m_rangeControl.TransformationRange);
                if (transformation.validateArguments(transformationError))
                {
                    result = transformation.transformRange();
                    m_previewControl.updatePreview(m_rangeControl.TransformationRange, result, transformation, m_selectedTransformation);
                }
                else
                {
                    m_previewControl.invalidatePreview();
                }
            }
            else
            {
                // With no selection, the preview shows only the source range.
                m_previewControl.updatePreview(m_rangeControl.TransformationRange, null, null, null);
            }

            // Called with null when nothing was computed, which leaves the result control without
            // a target description.
            m_resultControl.initializeFromScopeDescription(result);
            // Combined with the earlier state rather than replacing it. For example, if
            // validateSettings enabled OK but the arguments failed, result is null and OK is
            // disabled; if validation had disabled it, a good result cannot enable it again.
            m_okButton.Enabled = m_okButton.Enabled && result != null && string.IsNullOrEmpty(m_resultControl.ErrorMessage);
            if (m_okButton.Enabled)
                m_previewControl.ErrorText = string.Empty;
            else
            {
                // The error text is overwritten only when a transformation is selected and there
                // is text to show. Otherwise the message set by validateSettings stays.
                if (m_selectedTransformation != null)
                {
                    if (!string.IsNullOrEmpty(m_resultControl.ErrorMessage))
                        transformationError.AppendLine(m_resultControl.ErrorMessage);

                    var errorText = transformationError.ToString();
                    if (!string.IsNullOrEmpty(errorText))
                        m_previewControl.ErrorText = errorText;
                }
            }
        }

        private void stopPreview()
        {
            if (m_previewControl == null)
                return;

            m_previewControl.stopPreview();
        }

        private bool executeTransformation()
        {
            // Each guard returns false, which keeps the dialog open.
            if (m_selectedTransformation == null)
                return false;
            if (m_rangeControl == null)
                return false;
            if (m_resultControl == null)
                return false;

            DataTransformationRange selectedRange = m_rangeControl.TransformationRange;
            string targetDocumentName = m_resultControl.TargetDocumentName;
            string targetScopeName = m_resultControl.TargetScopeName;
            string targetScopeId = m_resultControl.ExistingScopeId;
            // A new transformation instance is built for execution rather than reusing a preview
            // instance.
            var transformation = m_selectedTransformation.createNewTransformation();
            var transformationName = m_selectedTransformation.Name;
            // The command's boolean decides whether onApplyButtonClicked closes the dialog with
            // OK.
            return command.DataTransformationCommand.ExecuteTransformation(selectedRange, targetDocumentName, targetScopeName, targetScopeId, transformation, transformationName);
        }

        private void cleanUp()
        {
            if (m_previewControl != null)
                m_previewControl.cleanUp();

            if (m_availableTransformations != null)
            {
                foreach (var transformation in m_availableTransformations)
                {
                    transformation.cleanUp();
                }
            }

            // Nulling the editor makes the later null checks in updateTransformationSettings and
            // onTransformationPropertiesChanged skip it.
            if (m_propertyEditor != null)
            {
                m_propertyEditor.Dispose();
                m_propertyEditor = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The components container owns the tooltip and the help provider, so disposing it
            // releases both.
            if (disposing)
                if ((components != null))
                    components.Dispose();
            base.Dispose(disposing);
        }


        #region WindowsFormDesigner generated
        /// <summary>
        /// The right panel of m_split holds a table with two columns at 45 and 55 percent. The
        /// transformation list spans two rows in column 0, with source and result stacked in column
        /// 1. Description, properties and buttons span both columns, and the properties row takes
        /// all spare height. Panel2 is fixed with a minimum width of 480, so resizing the form
        /// grows only the preview panel. OK starts disabled until validation enables it.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            m_helpButton = new Button();
            m_resetButton = new Button();
            m_cancelButton = new Button();
            m_okButton = new Button();
            m_transformationsBox = new GroupBox();
            m_rangeGroupBox = new GroupBox();
            m_resultBox = new GroupBox();
            m_descriptionBox = new GroupBox();
            m_transformationDescriptionTextBox = new TextBox();
            m_propertyBox = new GroupBox();
            m_split = new SplitContainer();
            m_toolTip = new ToolTip(components);
            DialogButtonPanel dialogButtonPanel = new DialogButtonPanel();
            TableLayoutPanel rightTableLayout = new TableLayoutPanel();
            dialogButtonPanel.SuspendLayout();
            rightTableLayout.SuspendLayout();
            m_descriptionBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)m_split).BeginInit();
            m_split.Panel2.SuspendLayout();
            m_split.SuspendLayout();
            SuspendLayout();
            // 
            // dialogButtonPanel
            // 
            rightTableLayout.SetColumnSpan(dialogButtonPanel, 2);
            dialogButtonPanel.Controls.Add(m_helpButton);
            dialogButtonPanel.Controls.Add(m_resetButton);
            dialogButtonPanel.Controls.Add(m_cancelButton);
            dialogButtonPanel.Controls.Add(m_okButton);
            dialogButtonPanel.Dock = DockStyle.Fill;
            dialogButtonPanel.Location = new Point(3, 765);
            dialogButtonPanel.Name = "dialogButtonPanel";
            dialogButtonPanel.Padding = new Padding(12, 10, 12, 10);
            dialogButtonPanel.Size = new Size(474, 43);
            dialogButtonPanel.TabIndex = 5;
            // 
            // m_helpButton
            // 
            m_helpButton.Anchor = AnchorStyles.Left;
            m_helpButton.BackgroundImageLayout = ImageLayout.Center;
            m_helpButton.Location = new Point(12, 10);
            m_helpButton.Margin = new Padding(6);
            m_helpButton.Name = "m_helpButton";
            m_helpButton.Size = new Size(75, 23);
            m_helpButton.TabIndex = 0;
            m_helpButton.Text = "Help";
            m_helpButton.UseVisualStyleBackColor = true;
            m_helpButton.Click += onHelpButtonClick;
            // 
            // m_resetButton
            // 
            m_resetButton.Anchor = AnchorStyles.Left;
            m_resetButton.Location = new Point(93, 10);
            m_resetButton.Margin = new Padding(6);
            m_resetButton.Name = "m_resetButton";
            m_resetButton.Size = new Size(75, 23);
            m_resetButton.TabIndex = 1;
            m_resetButton.Text = "Reset";
            m_toolTip.SetToolTip(m_resetButton, "Clicking this button will reset the properties of the currently selected transformation to their initial values.");
            m_resetButton.UseVisualStyleBackColor = true;
            m_resetButton.Click += onResetButtonClicked;
            // 
            // m_cancelButton
            // 
            m_cancelButton.Anchor = AnchorStyles.Right;
            m_cancelButton.DialogResult = DialogResult.Cancel;
            m_cancelButton.Location = new Point(387, 10);
            m_cancelButton.Margin = new Padding(6);
            m_cancelButton.Name = "m_cancelButton";
            m_cancelButton.Size = new Size(75, 23);
            m_cancelButton.TabIndex = 3;
            m_cancelButton.Text = "Cancel";
            m_toolTip.SetToolTip(m_cancelButton, "Clicking this button will closes this dialog without performing any transformation of the data.\r\n");
            m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // m_okButton
            // 
            m_okButton.Anchor = AnchorStyles.Right;
            m_okButton.Enabled = false;
            m_okButton.Location = new Point(306, 10);
            m_okButton.Margin = new Padding(6);
            m_okButton.Name = "m_okButton";
            m_okButton.Size = new Size(75, 23);
            m_okButton.TabIndex = 2;
            m_okButton.Text = "OK";
            m_toolTip.SetToolTip(m_okButton, "Clicking this button will execute the current transformation on the source and saving the result as specified.\r\n");
            m_okButton.UseVisualStyleBackColor = true;
            m_okButton.Click += onApplyButtonClicked;
            // 
            // rightTableLayout
            // 
            rightTableLayout.AutoSize = true;
            rightTableLayout.ColumnCount = 2;
            rightTableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45F));
            rightTableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 55F));
            rightTableLayout.Controls.Add(m_transformationsBox, 0, 0);
            rightTableLayout.Controls.Add(m_rangeGroupBox, 1, 0);
            rightTableLayout.Controls.Add(m_resultBox, 1, 1);
            rightTableLayout.Controls.Add(m_descriptionBox, 0, 2);
            rightTableLayout.Controls.Add(m_propertyBox, 0, 3);
            rightTableLayout.Controls.Add(dialogButtonPanel, 0, 4);
            rightTableLayout.Dock = DockStyle.Fill;
            rightTableLayout.Location = new Point(0, 0);
            rightTableLayout.Margin = new Padding(0);
            rightTableLayout.Name = "rightTableLayout";
            rightTableLayout.RowCount = 5;
            rightTableLayout.RowStyles.Add(new RowStyle());
            rightTableLayout.RowStyles.Add(new RowStyle());
            rightTableLayout.RowStyles.Add(new RowStyle());
            rightTableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            rightTableLayout.RowStyles.Add(new RowStyle());
            rightTableLayout.Size = new Size(480, 811);
            rightTableLayout.TabIndex = 0;
            // 
            // m_transformationsBox
            // 
            m_transformationsBox.Dock = DockStyle.Fill;
            m_transformationsBox.Location = new Point(12, 12);
            m_transformationsBox.Margin = new Padding(12, 12, 6, 6);
            m_transformationsBox.Name = "m_transformationsBox";
            m_transformationsBox.Padding = new Padding(6, 3, 6, 6);
            rightTableLayout.SetRowSpan(m_transformationsBox, 2);
            m_transformationsBox.Size = new Size(198, 412);
            m_transformationsBox.TabIndex = 0;
            m_transformationsBox.TabStop = false;
            m_transformationsBox.Text = "Available Transformations";
            // 
            // m_rangeGroupBox
            // 
            m_rangeGroupBox.Dock = DockStyle.Fill;
            m_rangeGroupBox.Location = new Point(222, 12);
            m_rangeGroupBox.Margin = new Padding(6, 12, 12, 6);
            m_rangeGroupBox.Name = "m_rangeGroupBox";
            m_rangeGroupBox.Size = new Size(246, 200);
            m_rangeGroupBox.TabIndex = 1;
            m_rangeGroupBox.TabStop = false;
            m_rangeGroupBox.Text = "Source";
            // 
            // m_resultBox
            // 
            m_resultBox.Dock = DockStyle.Fill;
            m_resultBox.Location = new Point(222, 224);
            m_resultBox.Margin = new Padding(6, 6, 12, 6);
            m_resultBox.Name = "m_resultBox";
            m_resultBox.Size = new Size(246, 200);
            m_resultBox.TabIndex = 2;
            m_resultBox.TabStop = false;
            m_resultBox.Text = "Result";
            // 
            // m_descriptionBox
            // 
            rightTableLayout.SetColumnSpan(m_descriptionBox, 2);
            m_descriptionBox.Controls.Add(m_transformationDescriptionTextBox);
            m_descriptionBox.Dock = DockStyle.Fill;
            m_descriptionBox.Location = new Point(12, 436);
            m_descriptionBox.Margin = new Padding(12, 6, 12, 6);
            m_descriptionBox.Name = "m_descriptionBox";
            m_descriptionBox.Padding = new Padding(6, 3, 3, 3);
            m_descriptionBox.Size = new Size(456, 62);
            m_descriptionBox.TabIndex = 3;
            m_descriptionBox.TabStop = false;
            m_descriptionBox.Text = "Transformation Description";
            // 
            // m_transformationDescriptionTextBox
            // 
            m_transformationDescriptionTextBox.BorderStyle = BorderStyle.None;
            m_transformationDescriptionTextBox.Dock = DockStyle.Fill;
            m_transformationDescriptionTextBox.Location = new Point(6, 16);
            m_transformationDescriptionTextBox.Multiline = true;
            m_transformationDescriptionTextBox.Name = "m_transformationDescriptionTextBox";
            m_transformationDescriptionTextBox.ReadOnly = true;
            m_transformationDescriptionTextBox.ScrollBars = ScrollBars.Vertical;
            m_transformationDescriptionTextBox.Size = new Size(447, 43);
            m_transformationDescriptionTextBox.TabIndex = 0;
            m_transformationDescriptionTextBox.Text = "No transformation selected.";
            // 
            // m_propertyBox
            // 
            rightTableLayout.SetColumnSpan(m_propertyBox, 2);
            m_propertyBox.Dock = DockStyle.Fill;
            m_propertyBox.Location = new Point(12, 510);
            m_propertyBox.Margin = new Padding(12, 6, 12, 12);
            m_propertyBox.Name = "m_propertyBox";
            m_propertyBox.Size = new Size(456, 240);
            m_propertyBox.TabIndex = 4;
            m_propertyBox.TabStop = false;
            m_propertyBox.Text = "Transformation Properties";
            // 
            // m_split
            // 
            m_split.BackColor = SystemColors.ControlDarkDark;
            m_split.Dock = DockStyle.Fill;
            m_split.FixedPanel = FixedPanel.Panel2;
            m_split.Location = new Point(0, 0);
            m_split.Name = "m_split";
            // 
            // m_split.Panel1
            // 
            m_split.Panel1.BackColor = SystemColors.Control;
            // 
            // m_split.Panel2
            // 
            m_split.Panel2.BackColor = SystemColors.Control;
            m_split.Panel2.Controls.Add(rightTableLayout);
            m_split.Panel2MinSize = 480;
            m_split.Size = new Size(1264, 811);
            m_split.SplitterDistance = 779;
            m_split.SplitterWidth = 5;
            m_split.TabIndex = 0;


            // 
            // DataTransformationGallery
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = m_cancelButton;
            ClientSize = new Size(1264, 811);
            Controls.Add(m_split);
            MinimizeBox = false;
            MinimumSize = new Size(800, 650);
            Name = "DataTransformationGallery";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Data Transformation Gallery";
            FormClosed += OnClosed;
            dialogButtonPanel.ResumeLayout(false);
            rightTableLayout.ResumeLayout(false);
            rightTableLayout.PerformLayout();
            m_descriptionBox.ResumeLayout(false);
            m_descriptionBox.PerformLayout();
            m_split.Panel2.ResumeLayout(false);
            m_split.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)m_split).EndInit();
            m_split.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
#endregion WindowsFormDesigner generated
