/*
 * Adds a Perform Plane Wise toggle for operations implementing IPlaneWiseOperation. The item is
 * shown only when the operation can run both in 2D and in 3D; its check mark mirrors
 * PerformPlaneWise, and clicking it flips that flag on the operation.
 */
using System;
using System.Windows.Forms;
using calnera.analysis.core;

namespace calnera.analysisui.controls
{
    internal class PlanewiseActionsAdatper : IOperationActionAdapter
    {
        private readonly IOperationActionOwner m_owner;
        private ToolStripMenuItem m_setPerformPlaneWiseMenuItem;

        public PlanewiseActionsAdatper(IOperationActionOwner owner)
        {
            this.m_owner = owner;
        }

        public void Init(ToolStripItemCollection toolStripItemCollection)
        {
            var op = this.m_owner.OperationAdapter.Operation as IPlaneWiseOperation;
            if (op is not null)
            {
                this.m_setPerformPlaneWiseMenuItem = new ToolStripMenuItem("Perform Plane Wise");
                // Visibility set here is recomputed on every menu opening, where CanPerformIn2D
                // and CanPerformIn3D are read again.
                this.m_setPerformPlaneWiseMenuItem.Visible = op.CanPerformIn2D && op.CanPerformIn3D;
                this.m_setPerformPlaneWiseMenuItem.Click += this.OnPerformPlaneWise_Click;
                toolStripItemCollection.Add(this.m_setPerformPlaneWiseMenuItem);
            }
        }

        public void OnMenuOpening(bool settingsEditable)
        {
            var op = this.m_owner.OperationAdapter.Operation as IPlaneWiseOperation;
            if (op is not null)
            {
                if (op.CanPerformIn2D && op.CanPerformIn3D)
                {
                    this.m_setPerformPlaneWiseMenuItem.Visible = op.CanPerformIn2D && op.CanPerformIn3D;
                    this.m_setPerformPlaneWiseMenuItem.Checked = op.PerformPlaneWise;
                    this.m_setPerformPlaneWiseMenuItem.Enabled = settingsEditable;
                }
                else
                    this.m_setPerformPlaneWiseMenuItem.Visible = false;
            }
        }

        private void OnPerformPlaneWise_Click(object sender, EventArgs e)
        {
            // Flips the flag on the live operation; the check mark picks up the new value the next
            // time the menu opens.
            if (this.m_owner.OperationAdapter.Operation as IPlaneWiseOperation is IPlaneWiseOperation imget)
                imget.PerformPlaneWise = !imget.PerformPlaneWise;
        }
    }
}
