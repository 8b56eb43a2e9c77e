/*
 * Image-only toolbar button that calls the controller's DrillUp. It is enabled while the data
 * model's history is not empty, and this is rechecked on each HistoryChanged event and once during
 * construction.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace calnera.objectstoreui.dialog;

[DesignerCategory( "Generic" )]
class DrillUpToolStripButton : ToolStripButton {
    private ObjectGridViewController m_controller;

    public DrillUpToolStripButton( ObjectGridViewController controller ) {
        Text = "Go up";
        Image = calnera.objectstoreui.Resources.drill_down_up_16x;
        DisplayStyle = ToolStripItemDisplayStyle.Image;

        m_controller = controller;
        m_controller.DataModel.HistoryChanged += DataModel_HistoryChanged;
        // Sets the initial Enabled state, which would otherwise keep its default until the history
        // first changes.
        DataModel_HistoryChanged( null, EventArgs.Empty );
    }

    protected override void OnClick( EventArgs e ) {
        m_controller.DrillUp();
    }

    private void DataModel_HistoryChanged( object sender, EventArgs e ) {
        Enabled = m_controller.DataModel.History.Count > 0;
    }
}
