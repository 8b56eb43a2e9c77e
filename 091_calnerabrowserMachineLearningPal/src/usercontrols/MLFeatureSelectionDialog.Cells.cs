using System;
using System.Windows.Forms;

namespace calnera.browser.MachineLearningPalette.usercontrols
{
    public partial class MLFeatureSelectionDialog
    {
        /// <summary>
        /// A click on a feature cell switches that feature on or off. Only the custom set can be
        /// edited, only sizes the image supports (columns up to m_maxSize), and the last marked
        /// cell stays on so the table never holds an empty feature set.
        /// </summary>
        private void handleCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (!EditActive || e.RowIndex < 1 || e.ColumnIndex < 1 || e.ColumnIndex > m_maxSize)
                return;

            DataGridViewCell cell = dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex];
            bool value = (bool)cell.Value;
            if (value && NumberOfActiveCells() == 1)
                return;

            cell.Value = !value;
            m_cellsToBeRedrawn.Add(new Tuple<int, int>(e.RowIndex, e.ColumnIndex));
            dataGridView1.InvalidateCell(cell);
        }
    }
}
