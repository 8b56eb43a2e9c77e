/*
 * Runs a dialog for choosing a classifier's features. A grid with a header row, four feature-group
 * rows and seven scale columns shows which group and scale pairs a template uses, and its markers
 * are drawn in the edit colour only while the Custom template is selected. The constructor builds
 * the grid with empty state. SetTemplateAndContext must then be called with the controller,
 * because it loads the scope dimensions, the templates and the Gini importances that most other
 * methods read. Combo-box and 2D/3D events feed AdaptToFeatureSet, RebuildDataResolutionComboBox
 * and CheckSizes, which keep the grid, the zoom and the usable column limit m_maxSize in step.
 * Hovering a cell shows a preview bitmap computed by a background job, and CellPainting redraws
 * only the check cells queued in m_cellsToBeRedrawn.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.model;
using calnera.analysis.core.model;
using static calnera.Browser;
using analysisoperations.classifier;
using analysisoperations.classifier.jobs;
using analysisoperations.classifier.model;
using calnera.browser.cudamanagement;
using calnera.browser.jobs;
using calnera.browser.MachineLearningPalette.model;
using calnera.browser.MachineLearningPalette.viewmodels;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.ImageExportTypes;
using calnera.browser.MachineLearningPalette.Properties;
using calnera.units;
using Vision.Wpf.Controls;
using Rectangle = System.Drawing.Rectangle;
using BrowserControls;

namespace calnera.browser.MachineLearningPalette.usercontrols
{
    using Resources = calnera.browser.MachineLearningPalette.Properties.Resources;
    public partial class MLFeatureSelectionDialog : Form
    {
        #region Private Variables

        /// <summary>
        /// Feature scales in grid order: index i belongs to grid column i + 1. Template features
        /// are matched against these by exact double equality, so a scale not in this list never
        /// appears in the grid.
        /// </summary>
        List<double> FeatureSizes = new List<double>
            { 0.3, 0.7, 1, 1.6, 3.5, 5, 10 };
        /// <summary>
        /// Header text for each scale column, index-aligned with FeatureSizes. UpdateLabels
        /// overwrites these with physical lengths once a scope is known, and the painter draws
        /// these strings rather than the header cells' own values.
        /// </summary>
        List<string> FeatureSizesStrings = new List<string>
            { "0.3 nm", "0.7 nm", "1 nm", "1.6 nm", "3.5 nm", "5.0 nm", "10.0 nm" };

        /// <summary>
        /// Row labels: index r belongs to grid row r + 1. This order must match the row Tags set in
        /// the constructor and the mapping in RowToFeatureGroup.
        /// </summary>
        List<string> FeatureNames = new List<string>
            { "Texture", "Edge", "Intensity", "Orientation" };

        /// <summary>
        /// Set by SetTemplateAndContext; GetAutoTemplate, GetCustomTemplate and the auto-feature
        /// options handler dereference it.
        /// </summary>
        PCPanelController m_pcPanelController;
        PCPanelViewModel m_pcPanelViewModel;
        /// <summary>
        /// Current 2D/3D choice. It decides whether the plane count limits a scale, and it is
        /// passed to the preview job and stored into custom feature sets.
        /// </summary>
        bool m_use3DFeatures;
        /// <summary>
        /// Zoom that belongs to the custom template; GetCustomTemplate writes it into the returned
        /// feature set.
        /// </summary>
        double m_customFeatureZoom;
        bool m_customUse3DFeatures;
        double m_featureZoom;
        /// <summary>
        /// Zoom saved by DeactivateFeatureZoom and restored by ActivateFeatureZoom, so the custom
        /// zoom survives a detour through a fixed-zoom template.
        /// </summary>
        double m_oldFeatureZoom;
        /// <summary>
        /// One-based index of the last scale column whose feature fits the scope at the current
        /// zoom and dimension. Columns beyond it are drawn with a cross and are left out of
        /// NumberOfActiveCells and UpdateCustomFeatureSetFromTable. The value 7 means every column
        /// fits.
        /// </summary>
        int m_maxSize = 7;
        FeatureTemplate m_customFeatureTemplate;
        /// <summary>
        /// Per group and scale importances of a trained classifier; null until SetFeatureEvalution
        /// sees a trained one, which the null-conditional lookups allow for.
        /// </summary>
        List<FeatureGiniImportance> FeatureGiniImportances;
        /// <summary>
        /// Flat preview list indexed row * 7 + column, with zero-based feature row and scale
        /// column; null or empty while no job result has arrived.
        /// </summary>
        List<Bitmap> m_previewImages;
        ViewerContext m_viewerContext;
        /// <summary>
        /// Object whose identity names the job family of preview computations, so all pending
        /// preview jobs can be cancelled together.
        /// </summary>
        object m_featPreviewCalcFamily;
        /// <summary>
        /// Most recent preview job, kept so FormClosed can unsubscribe from it.
        /// </summary>
        UpdateFeatureSelectionPreviewJob m_previewImagesComputationJob = null;
        /// <summary>
        /// Queue of (row, column) check cells whose background and marker the next CellPainting
        /// pass may draw. Each paint removes one matching entry, so a cell absent from the list
        /// gets only its border lines.
        /// </summary>
        List<Tuple<int, int>> m_cellsToBeRedrawn;

        int m_channelIndex;
        int m_planeCount;
        /// <summary>
        /// Smaller of the scope's width and height in pixels; a scale whose pixel extent exceeds it
        /// cannot be computed in 2D.
        /// </summary>
        int m_minimumScopeWidthHeight;
        IImage5D m_scope;
        /// <summary>
        /// Backing field of EditActive; true while the Custom template is in use.
        /// </summary>
        bool m_editActive = false;
        List<string> m_comboxSelection;

        Color m_crossColor = Color.Gray;
        SolidBrush m_textBrush = new SolidBrush(Color.Black);
        Pen m_borderBrush = new Pen(SystemColors.Control, 2);
        /// <summary>
        /// Background for even-indexed columns; odd-indexed columns use SystemColors.Window, giving
        /// vertical stripes.
        /// </summary>
        Color m_unevenRowColor = Color.FromArgb(0xff, 250, 250, 250);

        /// <summary>
        /// Zoom factor to combo text. Keys are matched exactly, so only these four factors can be
        /// shown or selected in the scaling combo box.
        /// </summary>
        Dictionary<double, string> m_zoomlevels;

        bool m_showWarning = false;
        /// <summary>
        /// Read once from preferences; enables the Gini colouring of cell backgrounds but not the
        /// Gini tooltips.
        /// </summary>
        bool m_showGini;
        #endregion

        public MLFeatureSelectionDialog()
        {
            // Must run first, because every following step touches designer-created controls.
            InitializeComponent();
            FormBorderStyle = FormBorderStyle.FixedSingle;

            m_zoomlevels = new Dictionary<double, string>();
            m_zoomlevels.Add(1, "100%");
            m_zoomlevels.Add(0.5, "50%");
            m_zoomlevels.Add(0.25, "25%");
            m_zoomlevels.Add(0.125, "12.5%");

            // Preference "show_gini_importance", false when absent.
            m_showGini = analysisoperations.classifier.MachineLearningPreferencens.PreferencesNode.getBoolean("show_gini_importance", false);

            m_pcPanelViewModel = null;

            m_use3DFeatures = false;
            // m_showWarning already starts false, so the property setter finds no change and does
            // nothing here.
            ShowPreviewWarning = false;
            m_featureZoom = 1.0;
            m_oldFeatureZoom = 1.0;
            m_editActive = false;
            // Sets the saved zoom and the current zoom to 1.0. The scaling combo box is still
            // empty, so the FeatureZoom setter selects nothing yet.
            DeactivateFeatureZoom();
            m_channelIndex = 0;
            m_customFeatureZoom = m_featureZoom;
            m_customUse3DFeatures = m_use3DFeatures;
            m_maxSize = 7;
            m_comboxSelection = new List<string>(4) { "2D Features", "3D Features" };
            m_featPreviewCalcFamily = new object();
            m_cellsToBeRedrawn = new List<Tuple<int, int>>();
            // Queues all 28 check cells so the first paint draws every marker.
            ResetPaintCellSuppression();
            // Row 0 must exist before the feature rows, because every index in the class assumes
            // feature rows start at 1.
            CreateHeader();

            FillFeatureView(FeatureNames[0], false);
            FillFeatureView(FeatureNames[1], true);
            FillFeatureView(FeatureNames[2], false);
            FillFeatureView(FeatureNames[3], true);

            // Row Tags carry the feature group that UpdateCustomFeatureSetFromTable casts back
            // when building a feature set; they must agree with FeatureNames and
            // RowToFeatureGroup.
            dataGridView1.Rows[1].Tag = ClassifierFeatureGroup.Texture;
            dataGridView1.Rows[2].Tag = ClassifierFeatureGroup.Edge;
            dataGridView1.Rows[3].Tag = ClassifierFeatureGroup.Intensity;
            dataGridView1.Rows[4].Tag = ClassifierFeatureGroup.Orientation;

            dataGridView1.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            dataGridView1.AllowUserToResizeRows = false;
            // With the designer size of 688 by 190 this gives 190 / 5 = 38 pixels per row and (688
            // + 2) / 8 = 86 pixels per column, integer division dropping the remainder.
            int rowHeight = (dataGridView1.Size.Height / 5);
            int columnWidth = ((dataGridView1.Size.Width + 2) / (FeatureSizes.Count + 1));
            dataGridView1.RowTemplate.Resizable = DataGridViewTriState.True;
            dataGridView1.RowTemplate.Height = rowHeight;
            dataGridView1.RowTemplate.MinimumHeight = rowHeight;
            dataGridView1.BorderStyle = BorderStyle.None;
            dataGridView1.CellBorderStyle = DataGridViewCellBorderStyle.None;
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                row.Resizable = DataGridViewTriState.True;
                row.MinimumHeight = rowHeight;
                row.Height = rowHeight;
            }
            foreach (DataGridViewColumn column in dataGridView1.Columns)
            {
                column.Resizable = DataGridViewTriState.True;
                column.MinimumWidth = columnWidth;
                column.Width = columnWidth;
            }
            // The designer creates the grid disabled; it is enabled only after its rows and
            // columns are built.
            dataGridView1.Enabled = true;
            // After heights and widths are applied, every row and column is locked against
            // resizing.
            foreach (var item in dataGridView1.Rows)
            {
                ((DataGridViewRow)item).Resizable = DataGridViewTriState.False;
            }
            foreach (var item in dataGridView1.Columns)
            {
                ((DataGridViewColumn)item).Resizable = DataGridViewTriState.False;
            }

            // No scope is known yet, so CanAdaptFeaturesTo rejects every zoom and the combo box
            // stays empty until SetTemplateAndContext rebuilds it.
            RebuildDataResolutionComboBox();

            // No template is selected yet, so the grey legend images are used.
            AdaptLegendPictures();

            // Shows each FeatureTemplate in the combo box by its Name property.
            featureSetSelectionComboBox.DisplayMember = "Name";
            FormClosed += MLFeatureSelectionDialog_FormClosed;
        }

        private void MLFeatureSelectionDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stops pending preview work and drops the images. Only the latest job's JobFinished
            // handler is removed; earlier jobs' handlers stay attached.
            SetText(false);
            JobManager.cancelFamily(m_featPreviewCalcFamily);
            m_previewImages = null;
            if (m_previewImagesComputationJob != null)
                m_previewImagesComputationJob.JobFinished -= PreviewComputationCompleted;
        }


        void UpdateAutoFeatureLabelVisibility()
        {
            // Expects a template to be selected; the selected ID picks the help text shown above
            // the grid.
            FeatureTemplate selectedTemplate = featureSetSelectionComboBox.SelectedItem as FeatureTemplate;
            if (selectedTemplate.ID == "Automatic")
            {
                helpTextLabel.Text = "With an untrained training the table shows all features. "
                                   + "After the first training, it only shows the relevant features.";
            }
            else if (selectedTemplate.ID == "Custom")
            {
                helpTextLabel.Text = "Choose your individual feature set by (de-)selecting cells in the table.";
            }
            else
            {
                helpTextLabel.Text = "";
            }
        }

        public FeatureTemplate GetCustomTemplate()
        {
            FeatureTemplate template = featureSetSelectionComboBox.SelectedItem as FeatureTemplate;
            // When Custom is selected, the table is copied into the custom template first, so
            // edits made since the last capture are included.
            if (template != null && template.ID == "Custom")
            {
                UpdateCustomFeatureSetFromTable();
            }

            // Expects m_customFeatureTemplate to be set, either by SetTemplateAndContext or by an
            // earlier table capture. The channel count comes from the controller's current channel
            // selection.
            m_customFeatureTemplate.FeatureSet.FeatureZoom = m_customFeatureZoom;
            m_customFeatureTemplate.FeatureSet.ChannelCount = m_pcPanelController.ViewModel.SelectedChannels.Count();
            return m_customFeatureTemplate;
        }

        /// <summary>
        /// Returns the user defined Template
        /// </summary>
        public FeatureTemplate GetSelectedTemplate()
        {
            FeatureTemplate template = featureSetSelectionComboBox.SelectedItem as FeatureTemplate;

            // For Automatic, the returned template is either the trained classifier's feature set
            // or the built-in Automatic template; see GetAutoTemplate.
            if (template.ID == "Automatic")
                template = GetAutoTemplate();

            return template;
        }

        public double FeatureZoom
        {
            get => m_featureZoom;
            // Besides storing the value, selects the combo entry with the matching text. Example:
            // 0.5 selects "50%" if RebuildDataResolutionComboBox kept that entry. If the entry is
            // missing, the selection is left unchanged. A changed SelectedIndex raises
            // DataResolutionComboBox_SelectedIndexChanged, which may recompute the zoom, the
            // previews and the column limit.
            private set
            {
                m_featureZoom = value;
                if (m_zoomlevels.TryGetValue(value, out string zoomlevel))
                {
                    for (int i = 0; i < dataResolutionComboBox.Items.Count; i++)
                    {
                        if ((string)dataResolutionComboBox.Items[i] == zoomlevel)
                        {
                            dataResolutionComboBox.SelectedIndex = i;
                        }
                    }
                }
            }
        }

        void SetFeatureEvalution(MLOnnxBaseClassifier classifier)
        {
            // Untrained or null classifiers leave the previous importances in place.
            if (classifier != null && classifier.IsTrained)
            {
                FeatureGiniImportances = classifier.GetFeatureEvaluation();
            }
        }

        bool ShowPreviewWarning
        {
            get => m_showWarning;
            set
            {
                // Only a real change updates the label, so repeated job results with the same flag
                // cause no re-layout.
                if (m_showWarning != value)
                {
                    m_showWarning = value;
                    AdaptWarningLabel();
                }
            }
        }

        void AdaptWarningLabel()
        {
            BrowserUI.RunUI(() =>
            {
                if (m_showWarning)
                {
                    previewWarning.Visible = true;
                    // The first column of the preview header is 25 pixels wide while the warning
                    // icon shows and collapses to 0 otherwise, so "Preview:" moves left when there
                    // is no warning.
                    m_pictureLabelPanel.ColumnStyles[0].Width = 25;
                }
                else
                {
                    previewWarning.Visible = false;
                    m_pictureLabelPanel.ColumnStyles[0].Width = 0;
                }
                m_pictureLabelPanel.Refresh();
            });
        }

        void DeactivateFeatureZoom()
        {
            // Non-custom templates always run at 100% zoom; the current zoom is remembered so
            // ActivateFeatureZoom can bring it back for Custom.
            m_oldFeatureZoom = FeatureZoom;
            FeatureZoom = 1.0;
        }

        void ActivateFeatureZoom()
        {
            FeatureZoom = m_oldFeatureZoom;
        }

        public bool Use3DFeature => m_use3DFeatures;

        internal void SetTemplateAndContext(PCPanelController model)
        {
            m_pcPanelController = model;
            m_pcPanelViewModel = model.ViewModel;
            // Lets F1 help requests on the dialog reach the shared help handler.
            HelpRequested += HelpHelper.OnHelpRequested;

            // Importances are taken only from a clean, trained model, so the colouring and
            // tooltips never describe a classifier that differs from the current settings. The
            // cast requires the classifier to be an MLOnnxBaseClassifier.
            if (!model.ViewModel.IsDirty && model.ViewModel.Classifier != null && ((MLOnnxBaseClassifier)model.ViewModel.Classifier).IsTrained)
                SetFeatureEvalution(model.ViewModel.Classifier);


            // Nothing is selected in the template combo box yet, so no Gini colouring applies;
            // AdaptToFeatureSet recolours once a template is selected below.
            AdaptFeatureViewBackGroundColors();

            FeatureTemplate currentTemplate = model.GetOrSetValidFeatureTemplateSelection();

            // Remembers the Custom template and its zoom; if several templates carry the ID
            // "Custom", the last one wins.
            foreach (FeatureTemplate template in model.ViewModel.FeatureTemplates)
            {
                if (template.ID == "Custom")
                {
                    m_customFeatureTemplate = template;
                    m_customFeatureZoom = template.FeatureSet.FeatureZoom;
                }
            }

            // Entries are appended, not replaced, so all check cells get their markers on the next
            // paint.
            ResetPaintCellSuppression();
            // IMAGE DIMENSIONS
            model.GetMinimalScopeDimensions(out m_planeCount, out m_minimumScopeWidthHeight);
            m_scope = model.ViewerContext.getStackViewModel().getScope();


            // Dimension and channel must be known before the grid is filled and before the preview
            // job starts, because both depend on them.
            m_use3DFeatures = model.ViewModel.Use3DFeatures;
            var selectedChannelIndicies = model.ViewModel.SelectedChannelIndices;
            // With no channel selection the preview uses channel 0.
            m_channelIndex = (selectedChannelIndicies != null) ? selectedChannelIndicies.FirstOrDefault() : 0;
            m_viewerContext = model.ViewerContext;

            // The grid is cleared only for a non-empty template; otherwise the earlier cell values
            // stay.
            if (currentTemplate != null && currentTemplate.FeatureSet != null && currentTemplate.FeatureSet.Count > 0)
            {
                for (int column = 1; column < dataGridView1.ColumnCount; column++)
                {
                    for (int row = 0; row < FeatureNames.Count; row++)
                    {
                        dataGridView1.Rows[row + 1].Cells[column].Value = false;
                    }
                }
            }

            foreach (var item in currentTemplate.FeatureSet)
            {
                for (int i = 0; i < FeatureSizes.Count; ++i)
                {
                    // A feature is marked only if its pixel extent fits the smaller image side
                    // and, in 3D mode, the plane count. Example: a scale whose extent is 21 pixels
                    // on a 16 pixel wide scope stays unmarked even though the template contains
                    // it.
                    if (item.Scale == FeatureSizes[i])
                    {
                        int featureSizeInPixel = FeatureSizeToPixel(FeatureSizes[i], m_featureZoom);
                        bool enabled_2D = true;
                        bool enabled_3D = true;
                        if (m_minimumScopeWidthHeight < featureSizeInPixel)
                        {
                            enabled_2D = false;
                        }
                        if (m_use3DFeatures && m_planeCount < featureSizeInPixel)
                        {
                            enabled_3D = false;
                        }
                        switch (item.Descriptor.Group)
                        {
                            // Raw-data features have no row in the grid and are skipped.
                            case ClassifierFeatureGroup.RAWDATA:
                                break;
                            case ClassifierFeatureGroup.Texture:
                                dataGridView1.Rows[1].Cells[i + 1].Value = enabled_2D && enabled_3D;
                                break;
                            case ClassifierFeatureGroup.Edge:
                                dataGridView1.Rows[2].Cells[i + 1].Value = enabled_2D && enabled_3D;
                                break;
                            case ClassifierFeatureGroup.Intensity:
                                dataGridView1.Rows[3].Cells[i + 1].Value = enabled_2D && enabled_3D;
                                break;
                            case ClassifierFeatureGroup.Orientation:
                                dataGridView1.Rows[4].Cells[i + 1].Value = enabled_2D && enabled_3D;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            UpdatePreviewImages();
            // The 2D/3D switch is offered only when the scope has more than two planes; otherwise
            // the "2D features" label replaces it.
            threeDTwoDButtonEnabled(m_planeCount > 2);

            // Adding items does not select one; the selection, and with it AdaptToFeatureSet,
            // happens in the loop below.
            featureSetSelectionComboBox.Items.AddRange(model.ViewModel.FeatureTemplates.ToArray());
            // Matches m_use3DFeatures, so ThreeDTwoDButton_SelectionChanged, if raised, finds
            // nothing to change.
            threeDTwoDButton.SelectedIndex = m_use3DFeatures ? 1 : 0;

            // Rebuilt now that scope size and dimension are known, so only zoom levels whose
            // smallest feature fits are offered.
            RebuildDataResolutionComboBox();

            for (int i = 0; i < featureSetSelectionComboBox.Items.Count; ++i)
            {
                // Matching is by Name. Setting SelectedIndex raises the selection handler, which
                // reruns AdaptToFeatureSet for the chosen template and refills the grid.
                if ((featureSetSelectionComboBox.Items[i] as FeatureTemplate).Name == model.GetOrSetValidFeatureTemplateSelection().Name)
                    featureSetSelectionComboBox.SelectedIndex = i;
            }

            if (currentTemplate.ID == "Custom")
            {
                // The setter ignores an unchanged value, so this has no effect if
                // AdaptToFeatureSet already set the same state.
                EditActive = true;
            }
            else
            {
                EditActive = false;
            }

            // The order matters: the saved zoom becomes the custom template's zoom, so a later
            // switch to Custom restores it. Then the current zoom and combo selection follow the
            // selected template. Both lines rely on m_customFeatureTemplate having been set.
            m_oldFeatureZoom = m_customFeatureTemplate.FeatureSet.FeatureZoom;
            FeatureZoom = model.GetOrSetValidFeatureTemplateSelection().FeatureSet.FeatureZoom;

            UpdateAutoFeatureLabelVisibility();
        }

        bool EditActive
        {
            get => m_editActive;
            set
            {
                // Changes trigger zoom bookkeeping. Leaving edit mode first copies the table into
                // the custom template, recording the still-active custom zoom, and only then
                // forces the zoom to 100%. Reversing these steps would store 1.0 as the custom
                // zoom. Entering edit mode restores the saved zoom.
                if (value != m_editActive)
                {
                    m_editActive = value;
                    if (!m_editActive)
                    {
                        UpdateCustomFeatureSetFromTable();
                        DeactivateFeatureZoom();
                    }
                    else
                    {
                        ActivateFeatureZoom();
                    }
                }
            }
        }

        void ResetPaintCellSuppression()
        {
            // Adds rows 1 to 4 for columns 1 to 7, 28 entries, without clearing earlier ones, so a
            // cell may be queued more than once.
            for (int i = 1; i < FeatureSizes.Count + 1; ++i)
            {
                for (int j = 1; j < 5; ++j)
                {
                    m_cellsToBeRedrawn.Add(new Tuple<int, int>(j, i));
                }
            }
        }

        void UpdateCustomFeatureSetFromTable()
        {
            // Rebuilds the custom template from scratch from the currently marked cells; every
            // cell must hold a bool or the cast throws.
            var featureSet = new FeatureSet(1);
            for (int i = 1; i < dataGridView1.RowCount; ++i)
            {
                for (int j = 0; j < FeatureSizes.Count; ++j)
                {
                    // Columns at or beyond m_maxSize are dropped even if marked. Example: with
                    // m_maxSize 5 only indices 0 to 4 (0.3 to 3.5) are kept, and marked 5 and 10
                    // cells are ignored.
                    if ((bool)dataGridView1.Rows[i].Cells[j + 1].Value == true
                                    && j < m_maxSize)
                    {
                        featureSet.Add((ClassifierFeatureGroup)dataGridView1.Rows[i].Tag, FeatureSizes[j], m_use3DFeatures);
                    }
                }
            }
            m_customFeatureTemplate = new FeatureTemplate(featureSet, "Custom");

            // The zoom and dimension active at capture time are stored with the template.
            m_customFeatureZoom = m_featureZoom;
            m_customUse3DFeatures = m_use3DFeatures;
            Refresh();
        }

        private void UpdateLabels(double pixelSize)
        {
            for (int i = 0; i < FeatureSizes.Count; i++)
            {
                // The scale times the pixel size, divided by the zoom, is taken as micrometres;
                // AsUnitValue supplies the number and unit symbol shown in the header. A lower
                // zoom gives larger physical sizes for the same scale.
                UnitValue unitVal = Length.Micrometers((FeatureSizes[i] * pixelSize) / m_featureZoom).AsUnitValue();
                FeatureSizesStrings[i] = RoundToSignificantDigits(unitVal.NumericValue, 2).ToString() + " " + unitVal.Symbol;
                // The header cell is invalidated so the painter picks up the new string.
                dataGridView1.InvalidateCell(dataGridView1.Rows[0].Cells[i + 1]);
            }
        }

        float RoundToSignificantDigits(double d, int digits)
        {
            // Zero is handled apart because its logarithm is negative infinity.
            if (d == 0)
                return 0;
            // scale is the power of ten just above d's leading digit. Example: d = 1234 gives
            // floor(3.09) + 1 = 4 and scale 10000; 0.1234 rounds to 0.12, giving 1200.
            double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(d))) + 1);
            return (float)(scale * Math.Round(d / scale, digits));
        }

        private void CreateHeader()
        {
            // One cell per scale plus the empty label cell. The numeric strings stored here are
            // never drawn, because CellPainting draws FeatureSizesStrings instead.
            object[] content = new object[FeatureSizes.Count + 1];
            content[0] = "";

            for (int i = 0; i < FeatureSizes.Count; ++i)
                content[i + 1] = FeatureSizes[i].ToString();

            int idx = dataGridView1.Rows.Add(content);
            foreach (DataGridViewCell cell in dataGridView1.Rows[idx].Cells)
            {
                DataGridViewCellStyle cellStyle = new DataGridViewCellStyle();
                cellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

                cellStyle.Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold);
                cellStyle.ForeColor = SystemColors.ControlText;
                // The selection colours equal the normal ones, so a selected header cell looks
                // unselected.
                cellStyle.SelectionForeColor = cellStyle.ForeColor;
                cellStyle.Padding = new Padding(3, 3, 3, 3);
                cellStyle.BackColor = cell.ColumnIndex > 0 ? Color.White : SystemColors.Control;
                cellStyle.SelectionBackColor = cellStyle.BackColor;
                cell.Style = cellStyle;
                // Header cells are read-only; the grid is edited only from code.
                cell.ReadOnly = true;
            }
        }

        private void FillFeatureView(string name, bool even)
        {
            // The label followed by seven false flags, one per scale; these bool values are the
            // marked state read throughout the class.
            object[] content = new object[] { name, false, false, false, false, false, false, false };
            int idx = dataGridView1.Rows.Add(content);

            foreach (DataGridViewCell cell in dataGridView1.Rows[idx].Cells)
            {
                DataGridViewCellStyle cellStyle = new DataGridViewCellStyle();
                cellStyle.ForeColor = SystemColors.ControlText;
                cellStyle.Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold);
                // At construction no importances exist, so this yields the plain column stripes.
                cellStyle.BackColor = GetBackGroundColorForCell(cell);
                cellStyle.Padding = new Padding(3, 3, 3, 3);
                cell.Style = cellStyle;
                cell.ReadOnly = true;
            }
        }

        Color GetBackGroundColorForCell(DataGridViewCell cell)
        {
            // Header row and label column always use the stripe colours, never Gini colours.
            if (cell.ColumnIndex == 0 || cell.RowIndex == 0)
            {
                return cell.ColumnIndex % 2 != 0 ? SystemColors.Window : m_unevenRowColor;
            }

            double scale = FeatureSizes[cell.ColumnIndex - 1];
            ClassifierFeatureGroup classifierFeatureGroup = RowToFeatureGroup(cell.RowIndex);
            // Looks up the importance entry for this group and scale; the result is null when no
            // importances are loaded and -1 when the pair is missing.
            int? indexOfFeature = FeatureGiniImportances?.FindIndex(featG => featG.FeatureGroup == classifierFeatureGroup && featG.Scale == scale);

            // Gini colouring needs all three: the preference, an entry for the cell, and the
            // Automatic template selected.
            if (m_showGini && indexOfFeature.HasValue && indexOfFeature >= 0 && IsAutoFeatureSetSelected())
                return GiniImportanceToColor(indexOfFeature.Value);

            return cell.ColumnIndex % 2 != 0 ? SystemColors.Window : m_unevenRowColor;
        }

        Color GiniImportanceToColor(int indexOfFeature)
        {
            // Importance is scaled relative to the largest one. Red stays 255 while green and blue
            // fall from 220 to 0. Example: half the maximum gives 220 - 110 = 110, that is (255,
            // 110, 110); the maximum itself gives pure red.
            double max = FeatureGiniImportances.Max(giniImp => giniImp.MaxGiniImportance);
            double perCent = FeatureGiniImportances[indexOfFeature].MaxGiniImportance / max;
            return Color.FromArgb(0xff, 0xff, 220 - (int)(220 * perCent), 220 - (int)(220 * perCent));
        }

        ClassifierFeatureGroup RowToFeatureGroup(int row)
        {
            // Inverse of the row Tags set in the constructor; row 0 and any other row map to
            // RAWDATA, which matches no checkable cell.
            switch (row)
            {
                case 1:
                    return ClassifierFeatureGroup.Texture;
                case 2:
                    return ClassifierFeatureGroup.Edge;
                case 3:
                    return ClassifierFeatureGroup.Intensity;
                case 4:
                    return ClassifierFeatureGroup.Orientation;
                default:
                    return ClassifierFeatureGroup.RAWDATA;
            }
        }

        private void AdaptFeatureViewBackGroundColors()
        {
            // Starts at row and column 1, so header cells keep their own styles.
            for (int i = 1; i < dataGridView1.Rows.Count; i++)
            {
                for (int j = 1; j < dataGridView1.Columns.Count; j++)
                {
                    DataGridViewCell cell = dataGridView1.Rows[i].Cells[j];
                    cell.Style.BackColor = GetBackGroundColorForCell(cell);

                }
            }
        }

        private void RebuildDataResolutionComboBox()
        {
            // Only zoom levels at which the smallest scale still fits the scope, and in 3D the
            // plane count, are offered.
            dataResolutionComboBox.Items.Clear();
            foreach (var i in m_zoomlevels.Keys)
            {
                if (m_zoomlevels.TryGetValue(i, out string zoomlevel) && CanAdaptFeaturesTo(i, m_use3DFeatures))
                    dataResolutionComboBox.Items.Add(zoomlevel);
            }
            // The current zoom's text is reselected when it is a known level.
            if (m_zoomlevels.TryGetValue(m_featureZoom, out string featureZoom))
                dataResolutionComboBox.SelectedItem = featureZoom;
        }

        int FeatureSizeToPixel(double size, double featureZoom)
        {
            // The pixel extent is twice the maximum pixel radius of the scale divided by the zoom,
            // plus one. Example: a radius of 3 at zoom 0.25 gives (int)(24) + 1 = 25 pixels, so a
            // lower zoom needs larger images.
            return (int)(2 * ClassifierFeature.ScaleToMaxPixel(size) / featureZoom) + 1;
        }

        int NumberOfActiveCells()
        {
            int result = 0;

            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                foreach (DataGridViewCell cell in row.Cells)
                {
                    // Header row and label column are skipped before the cast, because their cells
                    // hold strings, not bools. Columns beyond m_maxSize do not count.
                    if (cell.ColumnIndex != 0 && cell.ColumnIndex <= m_maxSize && cell.RowIndex != 0)
                    {
                        if ((bool)cell.Value == true)
                        {
                            ++result;
                        }
                    }
                }
            }

            return result;
        }

        private void UpdatePreviewImages()
        {
            // Before SetTemplateAndContext there is no context or scope, so the constructor path
            // returns here.
            if (m_viewerContext == null)
                return;
            // Update Image labels with Scale information
            UpdateLabels(Math.Max(m_scope.PixelSize.X, m_scope.PixelSize.Y));
            // Clear old preview images
            if (m_previewImages != null)
                m_previewImages.Clear();
            // The placeholder shows the loading text until the job result arrives.
            SetText(false);
            // Start job for updating preview
            m_previewImagesComputationJob = new UpdateFeatureSelectionPreviewJob(
                m_viewerContext,
                dataGridView1,
                FeatureSizes,
                m_channelIndex,
                m_featPreviewCalcFamily,
                m_use3DFeatures,
                m_featureZoom);
            m_previewImagesComputationJob.JobFinished += PreviewComputationCompleted;
            // The family is cancelled before the new job is scheduled, so only the earlier preview
            // jobs are stopped and the new one runs.
            JobManager.cancelFamily(m_featPreviewCalcFamily);
            JobManager.schedule(m_previewImagesComputationJob);
        }

        private void PreviewComputationCompleted(calnera.browser.jobs.Job job)
        {
            BrowserUI.RunUI(() =>
            {
                // Results other than Done are ignored, so an unfinished or failed job does not
                // replace the images.
                if (job.Result == JobResult.Done)
                {
                    UpdateFeatureSelectionPreviewJob updatePreviewJob = job as UpdateFeatureSelectionPreviewJob;
                    m_previewImages = updatePreviewJob.PreviewImages;
                    ShowPreviewWarning = updatePreviewJob.ShowInaccuracyWarning;
                    // The hover hint appears only when at least one preview image was produced.
                    SetText(m_previewImages != null && m_previewImages.Count > 0);
                }
            });
        }

        void SetText(bool loaded)
        {
            BrowserUI.RunUI(() =>
            {
                if (loaded)
                    defaultImage.Text = "Move the mouse pointer over a cell to see a feature preview.";
                else
                    defaultImage.Text = "Loading feature preview...";
            });
        }

        /// <summary>
        /// Displays error text for feature preview.
        /// </summary>
        void ShowText(string message)
        {
            BrowserUI.RunUI(() =>
            {
                defaultImage.Text = message;
            });
        }

        private void CheckSizes()
        {
            if (m_scope != null)
            {
                // Recomputes the column limit; it stays at 7 unless a scale fails the check below.
                int oldMax = m_maxSize;
                m_maxSize = FeatureSizes.Count;
                for (int j = 1; j < FeatureSizes.Count + 1; ++j)
                {
                    int sizeInPixel = FeatureSizeToPixel(FeatureSizes[j - 1], m_featureZoom);
                    // The first scale that exceeds the plane count in 3D, or the smaller image
                    // side, ends the usable range. Example: if the 5 nm scale at j = 6 is the
                    // first to fail, m_maxSize becomes 5.
                    if ((m_use3DFeatures && m_planeCount < sizeInPixel) ||
                        m_minimumScopeWidthHeight < sizeInPixel)
                    {
                        m_maxSize = j - 1;
                        break;
                    }
                }

                if (oldMax != m_maxSize)
                {
                    // Only columns between the old and new limits change appearance. Example: old
                    // 7 and new 5 give columns 6 and 7, which are queued and invalidated for all
                    // four feature rows.
                    int minValue = Math.Min(m_maxSize, oldMax) + 1;
                    int maxValue = Math.Max(m_maxSize, oldMax) + 1;

                    for (int j = minValue; j < maxValue; ++j)
                    {
                        for (int i = 1; i < 5; ++i)
                        {
                            m_cellsToBeRedrawn.Add(new Tuple<int, int>(i, j));
                            dataGridView1.InvalidateCell(dataGridView1.Rows[i].Cells[j]);
                        }
                    }

                    // If the new limit leaves no marked cell, Texture at the smallest scale is
                    // marked, so the selection never becomes empty.
                    if (NumberOfActiveCells() == 0)
                    {
                        m_cellsToBeRedrawn.Add(new Tuple<int, int>(1, 1));
                        dataGridView1.Rows[1].Cells[1].Value = true;
                    }
                }
            }
        }

        private bool CanAdaptFeaturesTo(double featureZoom, bool With3D)
        {
            // Only the smallest scale is tested, so true means at least one column is usable at
            // this zoom, not all of them. Without a scope the answer is false.
            int sizeInPixel = FeatureSizeToPixel(FeatureSizes[0], featureZoom);
            bool enabled2D = true;
            bool enabled3D = true;

            if (m_scope == null || m_minimumScopeWidthHeight < sizeInPixel)
            {
                enabled2D = false;
            }

            if (With3D && m_planeCount < sizeInPixel)
            {
                enabled3D = false;
            }

            if (enabled2D && enabled3D)
                return true;

            return false;
        }

        private void AdaptToFeatureSet(FeatureTemplate currentTemplate)
        {
            // Empty or null templates leave the grid unchanged; only the Configure button, colours
            // and legend are updated below.
            if (currentTemplate != null && currentTemplate.FeatureSet != null && currentTemplate.FeatureSet.Count > 0)
            {
                if (currentTemplate.ID == "Custom")
                {
                    // The saved custom template is used instead of the combo entry, so edits
                    // captured earlier reappear.
                    if (m_customFeatureTemplate != null)
                        currentTemplate = m_customFeatureTemplate;

                    EditActive = true;
                }
                else
                {
                    // This runs before the grid is cleared, so leaving Custom still captures the
                    // custom markings from the table.
                    EditActive = false;
                }

                if (currentTemplate.ID == "Automatic")
                {
                    // Automatic is resolved to the trained classifier's features when available;
                    // see GetAutoTemplate.
                    currentTemplate = GetAutoTemplate();
                }

                for (int i = 1; i < dataGridView1.RowCount; ++i)
                {
                    for (int j = 0; j < FeatureSizes.Count; ++j)
                    {
                        dataGridView1.Rows[i].Cells[j + 1].Value = false;
                    }
                }
                foreach (var item in currentTemplate.FeatureSet)
                {
                    for (int i = 0; i < FeatureSizes.Count; ++i)
                    {
                        // This is the same marking rule as in SetTemplateAndContext: a cell is
                        // marked only if the feature fits at the current zoom and dimension.
                        if (item.Scale == FeatureSizes[i])
                        {
                            int featureSizeInPixel = FeatureSizeToPixel(FeatureSizes[i], m_featureZoom);
                            bool enabled_2D = true;
                            bool enabled_3D = true;
                            if (m_minimumScopeWidthHeight < featureSizeInPixel)
                            {
                                enabled_2D = false;
                            }
                            if (m_use3DFeatures && m_planeCount < featureSizeInPixel)
                            {
                                enabled_3D = false;
                            }
                            switch (item.Descriptor.Group)
                            {
                                case ClassifierFeatureGroup.RAWDATA:
                                    break;
                                case ClassifierFeatureGroup.Texture:
                                    dataGridView1.Rows[1].Cells[i + 1].Value = enabled_2D && enabled_3D;
                                    break;
                                case ClassifierFeatureGroup.Edge:
                                    dataGridView1.Rows[2].Cells[i + 1].Value = enabled_2D && enabled_3D;
                                    break;
                                case ClassifierFeatureGroup.Intensity:
                                    dataGridView1.Rows[3].Cells[i + 1].Value = enabled_2D && enabled_3D;
                                    break;
                                case ClassifierFeatureGroup.Orientation:
                                    dataGridView1.Rows[4].Cells[i + 1].Value = enabled_2D && enabled_3D;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

                if (currentTemplate.ID == "Custom")
                {
                    // The 3D switch appears only if the smallest scale fits in 3D at the current
                    // zoom.
                    if (CanAdaptFeaturesTo(FeatureZoom, true))
                    {
                        threeDTwoDButtonEnabled(true);
                    }
                    else
                    {
                        threeDTwoDButtonEnabled(false);
                    }

                    m_customUse3DFeatures = currentTemplate.FeatureSet.Contains3DFeatures;
                    // The switch follows the template's stored dimension, which may in turn switch
                    // m_use3DFeatures through the selection handler.
                    threeDTwoDButton.SelectedIndex = m_customUse3DFeatures ? 1 : 0;
                    DataResolutionEnabled(true);
                }
                else
                {
                    // Non-custom templates are shown in 2D with fixed scaling;
                    // threeDTwoDButtonEnabled(false) also selects the 2D segment.
                    m_customUse3DFeatures = false;
                    threeDTwoDButtonEnabled(false);
                    DataResolutionEnabled(false);
                }
                // The whole grid is queued and invalidated so every marker is redrawn in the right
                // colour.
                ResetPaintCellSuppression();
                dataGridView1.Invalidate();
            }
            // Auto-feature options are configurable only for the Automatic template.
            m_autoFeatureOptionButton.Enabled = currentTemplate.ID == "Automatic";
            AdaptFeatureViewBackGroundColors();
            AdaptLegendPictures();
        }

        private void AdaptLegendPictures()
        {
            FeatureTemplate template = featureSetSelectionComboBox.SelectedItem as FeatureTemplate;
            // The blue legend images match the blue markers drawn while editing the Custom
            // template; the grey ones match the read-only markers.
            if (template != null && template.ID == "Custom")
            {
                legend_selected_PictureBox.BackgroundImage = Resources.selected_blue;
                legend_unselected_PictureBox.BackgroundImage = Resources.unselected_blue;
            }
            else
            {
                legend_selected_PictureBox.BackgroundImage = Resources.selected;
                legend_unselected_PictureBox.BackgroundImage = Resources.unselected;
            }
        }

        private void DataResolutionEnabled(bool enabled)
        {
            dataResolutionComboBox.Enabled = enabled;
            dataResolutionLabel.Enabled = enabled;
        }

        private void threeDTwoDButtonEnabled(bool enabled)
        {
            if (enabled)
            {
                featureDimensionLabel.Enabled = true;
                onlyTwoDActiveLabel.Visible = false;
                threeDTwoDButton.Visible = true;
            }
            else
            {
                featureDimensionLabel.Enabled = false;
                onlyTwoDActiveLabel.Visible = true;
                threeDTwoDButton.Visible = false;
                // Hiding the switch also forces the 2D segment, so the hidden control never keeps
                // 3D selected.
                threeDTwoDButton.Segments[0].Selected = true;
            }
        }

        FeatureTemplate GetAutoTemplate()
        {
            // The trained feature set is used only when the model is clean, trained and was itself
            // trained for the Automatic template; otherwise the built-in Automatic template stands
            // in. The cast requires an MLOnnxBaseClassifier.
            if (!m_pcPanelViewModel.IsDirty && m_pcPanelViewModel.Classifier != null &&
                ((MLOnnxBaseClassifier)m_pcPanelViewModel.Classifier).IsTrained &&
                m_pcPanelController.GetOrSetValidFeatureTemplateSelection().ID == "Automatic")
            {
                return new FeatureTemplate(((MLOnnxBaseClassifier)m_pcPanelViewModel.Classifier).FeatureSet, "Automatic");
            }
            else
            {
                return FeatureSetHelper.GetBuiltInFeatureTemplates()
                    .Where(temp => temp.ID == "Automatic")
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Change to Selected Template
        /// </summary>
        private void FeatureSetSelectionComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            // Also wired to SelectedIndexChanged in the designer; OnTrainingFinished calls it
            // directly to refresh the grid.
            AdaptToFeatureSet(featureSetSelectionComboBox.SelectedItem as FeatureTemplate);
            UpdateAutoFeatureLabelVisibility();
        }

        /// <summary>
        /// Handle mouse input on feature visualization, enter.
        /// </summary>
        private void handleFeatureViewMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            // The cell is queued first, so its new background is painted even when no previews
            // exist.
            m_cellsToBeRedrawn.Add(new Tuple<int, int>(e.RowIndex, e.ColumnIndex));

            if (m_previewImages == null)
                return;

            int row = e.RowIndex - 1;
            int column = e.ColumnIndex - 1;

            // Header row or label column: no preview applies, so only the caption is reset.
            if (column < 0 || row < 0)
            {
                PreviewImageLabel.Text = "Preview:";
                return;
            }
            PreviewImageLabel.Text = "Preview: " + FeatureNames[row] + " " + FeatureSizesStrings[column];

            // The highlight lasts until handleFeatureViewMouseLeave restores the computed
            // background.
            dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = ColorTranslator.FromHtml("#BBDAF4");

            defaultImage.Visible = false;

            // Index as in m_previewImages. Example: Edge (row 2, r = 1) at 3.5 (column 5, c = 4)
            // gives 1 * 7 + 4 = 11. A non-empty list is expected to hold all 28 entries.
            if (m_previewImages.Count > 0 && m_previewImages[row * (dataGridView1.ColumnCount - 1) + column] != null)
            {

                PreviewPicture.Image = m_previewImages[row * (dataGridView1.ColumnCount - 1) + column];
            }
            else
            {
                int featureSizeInPixel = FeatureSizeToPixel(FeatureSizes[column], m_featureZoom);

                // A missing image is explained by the plane count first, then by image size; if
                // neither applies, the loading text is shown.
                if (m_use3DFeatures && m_planeCount < featureSizeInPixel)
                {
                    ShowText("The computation of this feature needs at least " + featureSizeInPixel.ToString() + " Planes");
                }
                else if (m_minimumScopeWidthHeight < featureSizeInPixel)
                {
                    ShowText("The computation of this feature needs image data with a height and width of at least  " + featureSizeInPixel.ToString() + " Pixels");
                }
                else
                {
                    SetText(false);
                }
                defaultImage.Visible = true;
            }
        }

        /// <summary>
        /// Handle mouse input on feature visualization, leave.
        /// </summary>
        private void handleFeatureViewMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            // The cell is queued so the restored background is repainted.
            m_cellsToBeRedrawn.Add(new Tuple<int, int>(e.RowIndex, e.ColumnIndex));
            int row = e.RowIndex - 1;
            int column = e.ColumnIndex - 1;

            if (column < 0 || row < 0)
                return;

            dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = GetBackGroundColorForCell(dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex]);

            defaultImage.Visible = true;
            PreviewImageLabel.Text = "Preview:";

            // The placeholder reverts to the hover hint or the loading text, depending on whether
            // previews exist.
            SetText(m_previewImages != null && m_previewImages.Count > 0);
        }

        /// <summary>
        /// Paints the cells of the feature visualization.
        /// </summary>
        private void dataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            int borderWidth = 1;
            // Check cells are fully repainted only when queued; otherwise only the border lines
            // below are drawn over them.
            if (e.ColumnIndex > 0 && e.RowIndex > 0) // paint cells with checkboxes
            {
                Tuple<int, int> arg = new Tuple<int, int>(e.RowIndex, e.ColumnIndex);
                if (m_cellsToBeRedrawn.Contains(arg))
                {
                    bool cellValue = (bool)dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
                    e.PaintBackground(e.ClipBounds, false);
                    // Marker diameter grows with the column index: width w + 2(-w/2 + c + 2) = 2c
                    // + 4 for even widths. Example: with 86 by 38 cells, column 1 gives a 6 pixel
                    // circle and column 7 an 18 pixel circle, hinting at the growing scale.
                    Rectangle circleRect = Rectangle.Inflate(
                        e.CellBounds,
                        -e.CellBounds.Width / 2 + e.ColumnIndex + 2,
                        -e.CellBounds.Height / 2 + e.ColumnIndex + 2);

                    // A fixed 20 by 20 square centred in the cell, used for the cross on columns
                    // beyond m_maxSize.
                    Rectangle crossRect = Rectangle.Inflate(
                        e.CellBounds,
                        -e.CellBounds.Width / 2 + 10,
                        -e.CellBounds.Height / 2 + 10);

                    // Blue markers while editing the Custom template, grey otherwise, matching the
                    // legend images.
                    Color filledColor = (EditActive) ? ColorTranslator.FromHtml("#0089FF") : SystemColors.ControlDark;
                    if (cellValue)
                    {
                        var mode = e.Graphics.SmoothingMode;
                        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        // Columns beyond the usable limit show a cross whatever their value,
                        // signalling that the feature cannot be computed.
                        if (e.ColumnIndex > m_maxSize)
                        {
                            e.Graphics.DrawLine(new Pen(m_crossColor, 3), new Point(crossRect.Left, crossRect.Top), new Point(crossRect.Right, crossRect.Bottom));
                            e.Graphics.DrawLine(new Pen(m_crossColor, 3), new Point(crossRect.Right, crossRect.Top), new Point(crossRect.Left, crossRect.Bottom));
                        }
                        else
                        {
                            e.Graphics.FillEllipse(new SolidBrush(filledColor), circleRect);
                        }
                        e.Graphics.SmoothingMode = mode;
                    }
                    else
                    {
                        var mode = e.Graphics.SmoothingMode;
                        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        // The unmarked ring: a circle one pixel smaller on each side is filled
                        // with the cell background, leaving a 1 pixel outline.
                        Rectangle innerCircleRect = Rectangle.Inflate(
                            e.CellBounds,
                            -e.CellBounds.Width / 2 + e.ColumnIndex + 1,
                            -e.CellBounds.Height / 2 + e.ColumnIndex + 1);
                        SolidBrush innerCircle_FillBrush = new SolidBrush(e.CellStyle.BackColor);
                        if (e.ColumnIndex > m_maxSize)
                        {
                            e.Graphics.DrawLine(new Pen(m_crossColor, 3), new Point(crossRect.Left, crossRect.Top), new Point(crossRect.Right, crossRect.Bottom));
                            e.Graphics.DrawLine(new Pen(m_crossColor, 3), new Point(crossRect.Right, crossRect.Top), new Point(crossRect.Left, crossRect.Bottom));
                        }
                        else
                        {
                            e.Graphics.FillEllipse(new SolidBrush(filledColor), circleRect);
                            e.Graphics.FillEllipse(innerCircle_FillBrush, innerCircleRect);
                        }
                        e.Graphics.SmoothingMode = mode;
                    }
                    // Exactly one queued entry is consumed per paint; a later repaint of the same
                    // cell draws only the border lines.
                    m_cellsToBeRedrawn.Remove(arg);
                }
            }
            if (e.ColumnIndex == 0 && e.RowIndex > 0) // paint row names
            {
                string rowString = FeatureNames[e.RowIndex - 1];
                e.Graphics.FillRectangle(new SolidBrush(e.CellStyle.BackColor), e.CellBounds);
                Font font = new Font(SystemFonts.DefaultFont, FontStyle.Regular);
                SizeF sizef = e.Graphics.MeasureString(rowString, font);
                // Row labels are right-aligned with a 10 pixel margin and centred vertically with
                // a 2 pixel downward shift.
                e.Graphics.DrawString(rowString, font, m_textBrush, new PointF((e.CellBounds.Width + e.CellBounds.Left) - sizef.Width - 10, (e.CellBounds.Height / 2f) + e.CellBounds.Top - (sizef.Height / 2) + 2));
                e.Graphics.DrawLine(m_borderBrush, new Point((e.CellBounds.Left + borderWidth), e.CellBounds.Top), new Point(e.CellBounds.Left + borderWidth, e.CellBounds.Bottom));
                e.Graphics.DrawLine(m_borderBrush, new Point(e.CellBounds.Right, (e.CellBounds.Top + borderWidth)), new Point(e.CellBounds.Left, (e.CellBounds.Top + borderWidth)));
            }
            else if (e.ColumnIndex > 0 && e.RowIndex == 0) // paint column names
            {
                // The header draws the physical size strings from UpdateLabels, not the numbers
                // stored in the cells.
                string columnString = FeatureSizesStrings[e.ColumnIndex - 1];
                e.Graphics.FillRectangle(new SolidBrush(e.CellStyle.BackColor), e.CellBounds);
                Font font = new Font(SystemFonts.DefaultFont, FontStyle.Regular);
                SizeF sizef = e.Graphics.MeasureString(columnString, font);
                e.Graphics.DrawString(columnString, font, m_textBrush, new PointF((e.CellBounds.Left) + (int)(e.CellBounds.Width / 2.0 - sizef.Width / 2.0), (e.CellBounds.Height / 2f) + e.CellBounds.Top - (sizef.Height / 2) + 2));
                e.Graphics.DrawLine(m_borderBrush, new Point((e.CellBounds.Left + borderWidth), e.CellBounds.Top), new Point(e.CellBounds.Left + borderWidth, e.CellBounds.Bottom));
                e.Graphics.DrawLine(m_borderBrush, new Point(e.CellBounds.Right, (e.CellBounds.Top + borderWidth)), new Point(e.CellBounds.Left, (e.CellBounds.Top + borderWidth)));
            }

            // The top-left corner is filled with the border colour as a separator; all other cells
            // get a left and a top line.
            if (e.ColumnIndex == 0 && e.RowIndex == 0) // separator
            {
                e.Graphics.FillRectangle(new SolidBrush(m_borderBrush.Color), e.CellBounds);
            }
            else
            {
                e.Graphics.DrawLine(m_borderBrush, new Point((e.CellBounds.Left + borderWidth), e.CellBounds.Top), new Point(e.CellBounds.Left + borderWidth, e.CellBounds.Bottom));
                e.Graphics.DrawLine(m_borderBrush, new Point(e.CellBounds.Right, (e.CellBounds.Top + borderWidth)), new Point(e.CellBounds.Left, (e.CellBounds.Top + borderWidth)));
            }

            // Default painting is suppressed for every cell, so nothing the grid would draw by
            // itself appears.
            e.Handled = true;
        }

        /// <summary>
        /// Handle mouse input on 3D-2D switch button.
        /// </summary>
        private void ThreeDTwoDButton_SelectionChanged(BrowserControls.SegmentedControl.SegmentedControl sender, BrowserControls.SegmentedControl.SelectionChangedEventArgs args)
        {
            // Only a real change of dimension triggers work. The order is: previews for the new
            // mode, the zoom levels valid in that mode, then the column limit.
            if (threeDTwoDButton.SelectedIndex > 0)
            {
                if (!m_use3DFeatures)
                {
                    m_use3DFeatures = true;
                    UpdatePreviewImages();
                    RebuildDataResolutionComboBox();
                    CheckSizes();
                }
            }
            else
            {
                if (m_use3DFeatures)
                {
                    m_use3DFeatures = false;
                    UpdatePreviewImages();
                    RebuildDataResolutionComboBox();
                    CheckSizes();
                }
            }

        }

        private void DataResolutionComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            bool found = false;
            // Requires a selected item; the text is mapped back to its zoom factor.
            string selectedZoomLevel = dataResolutionComboBox.SelectedItem.ToString();

            foreach (var mode in m_zoomlevels.Keys)
            {
                // The factor is accepted only if it is still valid in the current dimension.
                if (m_zoomlevels.TryGetValue(mode, out string zoomlevel) && zoomlevel == selectedZoomLevel && CanAdaptFeaturesTo(mode, m_use3DFeatures)) 
                {
                    // m_featureZoom is set directly rather than through FeatureZoom, so the combo
                    // selection is not set again from inside its own change handler.
                    m_featureZoom = mode;
                    found = true;
                }
            }

            if (found)
            {
                // If 3D is active, or would still fit at the new zoom, the Custom template decides
                // on the switch; otherwise the dialog is forced to 2D.
                if (m_use3DFeatures || CanAdaptFeaturesTo(m_featureZoom, true))
                {
                    FeatureTemplate currentTemplate = featureSetSelectionComboBox.SelectedItem as FeatureTemplate;
                    if (currentTemplate != null && currentTemplate.ID == "Custom")
                    {
                        threeDTwoDButtonEnabled(CanAdaptFeaturesTo(FeatureZoom, true));
                    }
                }
                else
                {
                    threeDTwoDButton.Visible = false;
                    // Here m_use3DFeatures is already false, so selecting the 2D segment matches
                    // the state.
                    threeDTwoDButton.SelectedIndex = 0;
                    onlyTwoDActiveLabel.Visible = true;
                }

                // Previews and the column limit are recomputed for the new zoom.
                UpdatePreviewImages();
                CheckSizes();
            }
        }

        private void dataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            var cell = dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex];
            if (e.ColumnIndex > 0 && e.RowIndex == 0) // on header row, display column name as tool tip
                cell.ToolTipText = $"select all/none features of size {FeatureSizesStrings[e.ColumnIndex - 1]}";
            if (e.ColumnIndex == 0 && e.RowIndex > 0) // on header column, display row name as tool tip
                cell.ToolTipText = $"select all/non {FeatureNames[e.RowIndex - 1]} features";
            if (e.ColumnIndex > 0 && e.RowIndex > 0)
            {
                double scale = FeatureSizes[cell.ColumnIndex - 1];
                ClassifierFeatureGroup classifierFeatureGroup = RowToFeatureGroup(cell.RowIndex);
                int? indexOfFeature = FeatureGiniImportances?.FindIndex(featG => featG.FeatureGroup == classifierFeatureGroup && featG.Scale == scale);
                // The importance appears in the tooltip whenever Automatic is selected and an
                // entry exists, regardless of the show_gini_importance preference that gates the
                // colouring.
                if (IsAutoFeatureSetSelected() && indexOfFeature.HasValue && indexOfFeature >= 0)
                    cell.ToolTipText = $"{FeatureNames[e.RowIndex - 1]} {FeatureSizesStrings[e.ColumnIndex - 1]} (Gini Importance: { FeatureGiniImportances[indexOfFeature.Value].MaxGiniImportance:0.000} )";
                else
                    cell.ToolTipText = $"{FeatureNames[e.RowIndex - 1]} {FeatureSizesStrings[e.ColumnIndex - 1]}";
            }
        }

        bool IsAutoFeatureSetSelected()
        {
            FeatureTemplate selectedTemplate = featureSetSelectionComboBox.SelectedItem as FeatureTemplate;
            // Returns false when nothing is selected.
            return selectedTemplate != null && selectedTemplate.ID == "Automatic";
        }

        private void MLFeatureSelectionDialog_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is enabled in the designer, so Escape closes the dialog even while a
            // child control has focus.
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        private void m_autoFeatureOptionButton_Click(object sender, EventArgs e)
        {
            // The options view model receives true only when training is possible and the
            // controller's template is Automatic.
            var autoFeatureOptionsViewModel = new AutoFeatureOptionsViewModel(
                m_pcPanelViewModel.CanTrain && m_pcPanelController.GetOrSetValidFeatureTemplateSelection().ID == "Automatic");

            var autoFeatureOptionsDialog = new AutoFeatureOptionsDialog()
            {
                DataContext = autoFeatureOptionsViewModel
            };

            // Show the dialog
            WindowDialogExtensions.ShowDialog(autoFeatureOptionsDialog, this, false);

            // Update preferences and re-train if the user pressed OK.
            if (autoFeatureOptionsViewModel.Result == AutoFeatureOptionsResult.Apply)
            {
                // Apply stores the three preferences without retraining.
                MachineLearningPreferencens.PreferenceOptimizeAutoFeaturesForSpeed = autoFeatureOptionsViewModel.WeighFeatures;
                MachineLearningPreferencens.PreferenceRemoveFeaturesWithNoInfluence = autoFeatureOptionsViewModel.RemoveZeroInfluenceFeatures;
                MachineLearningPreferencens.PreferenceMaxAutoFeatures = autoFeatureOptionsViewModel.FeatureNumber;
                this.Enabled = true;
            }
            else if (autoFeatureOptionsViewModel.Result == AutoFeatureOptionsResult.ApplyAndReRun)
            {
                MachineLearningPreferencens.PreferenceOptimizeAutoFeaturesForSpeed = autoFeatureOptionsViewModel.WeighFeatures;
                MachineLearningPreferencens.PreferenceRemoveFeaturesWithNoInfluence = autoFeatureOptionsViewModel.RemoveZeroInfluenceFeatures;
                MachineLearningPreferencens.PreferenceMaxAutoFeatures = autoFeatureOptionsViewModel.FeatureNumber;

                // Clearing the classifier and marking the model dirty make the next training start
                // from scratch; ExecuteTraining runs only if the controller provides it, and
                // reports back through OnTrainingFinished.
                m_pcPanelViewModel.Classifier = null; // cause training
                m_pcPanelViewModel.IsDirty = true;

                m_pcPanelController.ExecuteTraining?.Invoke(OnTrainingFinished, JobSchedulingFlags.None, false);
            }
        }

        private void OnTrainingFinished(MLOnnxInMemoryClassifier classifier)
        {
            // The callback may arrive off the UI thread, so all updates run through
            // BrowserUI.RunUI; a null classifier changes nothing.
            BrowserUI.RunUI(() =>
            {
                if (classifier != null)
                { // Udpate Model if training was successful
                    // Only a trained classifier becomes the model and clears the dirty flag;
                    // SetFeatureEvalution likewise ignores an untrained one.
                    if (classifier.IsTrained)
                    {
                        m_pcPanelViewModel.IsDirty = false;
                        m_pcPanelViewModel.Classifier = classifier;
                    }
                    SetFeatureEvalution(classifier);
                    // Reruns the template handler so the grid and Gini colours reflect the new
                    // importances.
                    FeatureSetSelectionComboBox_SelectedValueChanged(this, EventArgs.Empty);
                    Enabled = true;
                    // The view model's template and the grid are both set to the classifier's
                    // resulting feature set as an Automatic template.
                    m_pcPanelController.ViewModel.SetFeatureTemplate(new FeatureTemplate(classifier.FeatureSet, "Automatic"));
                    AdaptToFeatureSet(new FeatureTemplate(classifier.FeatureSet, "Automatic"));
                }
            });
        }

        private void DefaultImage_Paint(object sender, PaintEventArgs e)
        {
            // Draws a solid border around the 300 by 300 placeholder that sits in the same place
            // as the preview picture.
            ControlPaint.DrawBorder(e.Graphics, defaultImage.ClientRectangle, SystemColors.ActiveBorder, ButtonBorderStyle.Solid);
        }
    }
}
