/*
 * Edits the scattergram selection of a ColocViewModel, either as a table of polygon vertices or as
 * two channel intensity ranges, chosen by the model's edit mode at construction. The selection
 * present at construction is kept so RevertSelection can restore it. With preview on, every edit
 * calls ApplySelection(true), which writes a new selection into the view model straight away.
 * Turning preview off reverts to the kept selection. The preview checkbox state is stored in the
 * plugin's preferences node.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;

using BrowserControls;
using BrowserControls.Dialogs;

using calnera.browser.preferences;

using Colocalization.data;
using Colocalization.wpf;

using CalneraBrowser = calnera.Browser;

namespace Colocalization.palette
{
    [DesignerCategory("")]
    class SetSelectionDialog : StatusDialog
    {
        SliderRangeDialogPart m_ch1Range;
        SliderRangeDialogPart m_ch2Range;
        ControlDialogPart     m_gridViewPart;
        CheckBox              m_preview;
        DataGridView          m_gridView;
        DataTable             m_dataTable;        
        ColocViewModel        m_viewModel;
        ColocSelection        m_initialSelection;


        public SetSelectionDialog(ColocViewModel viewModel)
        {
            // Decides which parts and layout are built; ApplySelection repeats the same test to
            // pick how to read them.
            bool polygonEdit = viewModel.EditMode == ScattergramEditModes.Polygon;

            StartPosition = FormStartPosition.CenterParent;
            Text = "Colocalized Voxels";
            Size size;
            if (polygonEdit)
            {
                ActivePanel.Header = "Specify a region of intensity combinations.";
                ActivePanel.DefaultMessage = "Voxels that have intensity values in the specified region for channel X and Y will be considered as colocalized.";
                size = new Size(500, 350);
            }
            else
            {
                ActivePanel.Header = "Specify the intensity range for channel X and Y.";
                ActivePanel.DefaultMessage = "Voxels that have intensity values in the specified range for channel X and Y will be considered as colocalized.";
                size = new Size(500, 250);
            }            
            // Scaled once and used as both the minimum and the initial size.
            size = ApplyAutoScaleDimensions(size);
            MinimumSize = size;
            Size = size;   

            // Preview
            
            m_preview = new CheckBox();
            m_preview.Text = "Show &Preview";
            m_preview.Anchor = AnchorStyles.Left;
            m_preview.Checked = getPreferencesNode().getBoolean("SetSelectionDialogPreview", 
                                                                false);
            // The handler is attached only after the stored value is restored. Otherwise restoring
            // true would call ApplySelection before m_viewModel is assigned.
            m_preview.CheckedChanged += handlePreviewChecked;
            ButtonPanel.Controls.Add(m_preview);

            // Controls

            if (polygonEdit)
            {
                m_gridView = new DataGridView();
                m_gridView.DataError += handleDataGridViewDataError;
                m_gridView.Anchor = AnchorStyles.Top | AnchorStyles.Left |
                                    AnchorStyles.Right | AnchorStyles.Bottom;
                m_gridViewPart = new ControlDialogPart(m_gridView);

                AddPart(m_gridViewPart);                
            }
            else
            {
                m_ch1Range = new SliderRangeDialogPart();
                m_ch1Range.Name = "Channel X:";
                m_ch1Range.Slider.TickStyle = System.Windows.Forms.TickStyle.None;
                
                m_ch2Range = new SliderRangeDialogPart();
                m_ch2Range.Name = "Channel Y:";
                m_ch2Range.Slider.TickStyle = System.Windows.Forms.TickStyle.None;

                AddPart(m_ch1Range);
                AddPart(m_ch2Range);
            }                        

            CreatePartControls();
            

			m_viewModel = viewModel;
            // Kept so RevertSelection can assign it back to the view model.
            m_initialSelection = m_viewModel.Selection;

            if (polygonEdit)
            {
                // Datatable
                m_dataTable = new DataTable();                
                
                // Byte columns limit vertex coordinates to 0–255. Input that can't be converted
                // raises the grid's DataError event, which handleDataGridViewDataError handles.
                DataColumn colX = new DataColumn("Channel X", typeof(byte));
                DataColumn colY = new DataColumn("Channel Y", typeof(byte));
                m_dataTable.Columns.Add(colX);
                m_dataTable.Columns.Add(colY);

                System.Drawing.Point[] pts = m_initialSelection.GetPoints();
                foreach (System.Drawing.Point p in pts)
                {
                    m_dataTable.Rows.Add(p.X, p.Y);
                }
                m_gridView.DataSource = m_dataTable;

                // Sorting is turned off because ApplySelection reads the table rows in order as
                // the polygon vertex order.
                m_gridView.Columns[0].SortMode = DataGridViewColumnSortMode.NotSortable;
                m_gridView.Columns[1].SortMode = DataGridViewColumnSortMode.NotSortable;

                m_gridView.CellEndEdit += handleCellEndEdit;
                m_gridView.UserDeletedRow += handleUserDeletedRow;
                m_gridView.RowValidated += handleRowValidated;
            }
            else
            {
                if (m_initialSelection.IsEmpty)
                {
                    // An empty selection starts both ranges at 64–192 within 0–255.
                    m_ch1Range.SetSliderRange(0, 255, 64, 192);
                    m_ch2Range.SetSliderRange(0, 255, 64, 192);
                }
                else
                {
                    System.Drawing.Rectangle selectionRect = m_initialSelection.Bounds;
                    // Rectangle Left/Right map to channel X and Top/Bottom to channel Y, matching
                    // Rectangle.FromLTRB in ApplySelection.
                    m_ch1Range.SetSliderRange(0, 255, selectionRect.Left, selectionRect.Right);
                    m_ch2Range.SetSliderRange(0, 255, selectionRect.Top, selectionRect.Bottom);
                }
                {
                    // The same handler serves drags in progress and finished changes, so the
                    // preview follows the slider live.
                    EventHandler<RangeEventArgs> eh = handleRangeChange;
                    m_ch1Range.Slider.RangeChanging += eh;
                    m_ch1Range.Slider.RangeChanged += eh;
                    m_ch2Range.Slider.RangeChanging += eh;
                    m_ch2Range.Slider.RangeChanged += eh;
                }
            }
        }                
        
        /// <summary>
        /// Builds a new selection from the current controls and assigns it to the view model. A row
        /// with errors cancels the whole update.
        /// </summary>
        public void ApplySelection(bool isPreview)
        {
            bool polygonEdit = m_viewModel.EditMode == ScattergramEditModes.Polygon;
            bool last = false;
            ColocSelection selection = new ColocSelection();
            if (polygonEdit)
            {            
                System.Drawing.Point[] points = new System.Drawing.Point[m_dataTable.Rows.Count];
                for (int i = 0; i < points.Length; i++)
                {
                    DataRow row = m_dataTable.Rows[i];
                    // Returns before the view model is touched, so the previous selection stays in
                    // place.
                    if (row.HasErrors)
                    {
                        return;                        
                    }
                    // Empty cells count as 0; a new row with only X = 40 gives the vertex (40, 0).
                    byte x = (row.ItemArray[0] == DBNull.Value) ? (byte)0 : (byte)row.ItemArray[0];
                    byte y = (row.ItemArray[1] == DBNull.Value) ? (byte)0 : (byte)row.ItemArray[1];
                    points[i] = new System.Drawing.Point(x, y);
                }                
                selection.Set(points);
            }                
            else
            {
                int x1 = m_ch1Range.Slider.LeftValue;
                int x2 = m_ch1Range.Slider.RightValue;
                int y1 = m_ch2Range.Slider.LeftValue;
                int y2 = m_ch2Range.Slider.RightValue;                
                // Slider ends become rectangle edges: X 64–192 and Y 10–255 give FromLTRB(64, 10,
                // 192, 255).
                selection.Set(System.Drawing.Rectangle.FromLTRB(x1, y1, x2, y2));

                // switch to rect dialog if selection quits one edge
                last = !isPreview && 
                        m_viewModel.EditMode == default(ScattergramEditModes) && 
                       (x2 < 255 || y2 < 255);
            }            
            m_viewModel.Selection = selection;

            // Happens only on a final, non-preview apply while the model is in the default edit
            // mode, and only if either upper end is below 255. X 64–255 with Y 0–200 switches,
            // because 200 < 255. The switch comes after the selection has been assigned.
            if (last)
            {
                m_viewModel.EditMode = ScattergramEditModes.Rectangle;
            }
        }

        public void RevertSelection()
        {
            m_viewModel.Selection = m_initialSelection;
        }

        protected override void OnHelpRequested(HelpEventArgs e)
        {
            e.Handled = true;
            ContextHelpProvider.ShowHelp(6003);
        }

        void handleDataGridViewDataError(object sender, DataGridViewDataErrorEventArgs e)
        {            
            // Conversion errors are swallowed: no exception is thrown and the event is not
            // cancelled.
            e.Cancel = false;
            e.ThrowException = false;            
        }
        
        void handleCellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewCell cell = m_gridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
            // A cleared cell is set to 0, in line with how ApplySelection reads DBNull.
            if (cell.Value == DBNull.Value)
            {
                cell.Value = (byte)0;
            }
            
            if (m_preview.Checked)
            {                
                // Preview applies never switch the edit mode, because isPreview is true.
                ApplySelection(true);
            }
        }

        void handleRowValidated(object sender, DataGridViewCellEventArgs e)
        {
            if (m_preview.Checked)
            {                
                // Row validation re-applies, so committing a new vertex row updates the preview.
                ApplySelection(true);
            }
        }

        void handleUserDeletedRow(object sender, DataGridViewRowEventArgs e)
        {
            if (m_preview.Checked)
            {                
                // Deleting a vertex row updates the preview with the remaining points.
                ApplySelection(true);
            }
        }

        void handleRangeChange(object sender, RangeEventArgs e)
        {
            if (m_preview.Checked)
            {                
                // Called for each RangeChanging and RangeChanged event, but it does nothing while
                // preview is off.
                ApplySelection(true);
            }
        }
        
        void handlePreviewChecked(object sender, EventArgs e)
        {
            // The preference is written on every toggle, so the next dialog opens with the same
            // preview state.
            getPreferencesNode().setBoolean("SetSelectionDialogPreview", 
                                            m_preview.Checked);
            if (m_preview.Checked)
            {                
                ApplySelection(true);
            }
            else
            {
                // Unchecking restores the initial selection and drops any previewed edits.
                RevertSelection();
            }
        }

        IPreferencesNode getPreferencesNode()
        {
            // The same node, keyed by the plugin identifier, is used both to read and to write the
            // preview preference.
            return CalneraBrowser.PreferencesService.getPreferencesRootNode("com.calnera.browser.plugin.ColocalizationPlugin");
        }        
    }
}
