/*
 * Image-only toolbar button that calls the controller's DrillDown. It is enabled only while the
 * grid selection holds at least one item, and this is rechecked on every selection change and once
 * during construction.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace calnera.objectstoreui.dialog;

[DesignerCategory( "Generic" )]
class DrillDownToolStripButton : ToolStripButton {
    private ObjectGridViewController m_controller;

    public DrillDownToolStripButton( ObjectGridViewController controller ) {
        Text = "Drill down";
        Image = calnera.objectstoreui.Resources.drill_down_down_16x;
        DisplayStyle = ToolStripItemDisplayStyle.Image;

        m_controller = controller;
        m_controller.GridViewModel.SelectionModel.Changed += SelectionModel_Changed;
        // Runs the handler once so Enabled is correct before the first selection change.
        SelectionModel_Changed( null, EventArgs.Empty );
    }

    protected override void OnClick( EventArgs e ) {
        m_controller.DrillDown();
    }

    private void SelectionModel_Changed( object sender, EventArgs e ) {
        Enabled = m_controller.GridViewModel.SelectionModel.Count > 0;
    }
}
