/*
 * Image-only toolbar button that calls the controller's DrillReset. It is enabled while the data
 * model's history holds at least one entry, and this is rechecked on each HistoryChanged event and
 * once during construction.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace calnera.objectstoreui.dialog;

[DesignerCategory( "Generic" )]
class DrillResetToolStripButton : ToolStripButton {
    private ObjectGridViewController m_controller;

    public DrillResetToolStripButton( ObjectGridViewController controller ) {
        Text = "Go to top";
        Image = calnera.objectstoreui.Resources.drill_down_top_16x;
        DisplayStyle = ToolStripItemDisplayStyle.Image;

        m_controller = controller;
        m_controller.DataModel.HistoryChanged += DataModel_HistoryChanged;
        // Sets the initial Enabled state, which would otherwise keep its default until the history
        // first changes.
        DataModel_HistoryChanged( null, EventArgs.Empty );
    }

    protected override void OnClick( EventArgs e ) {
        m_controller.DrillReset();
    }

    private void DataModel_HistoryChanged( object sender, EventArgs e ) {
        Enabled = m_controller.DataModel.History.Count > 0;
    }
}
