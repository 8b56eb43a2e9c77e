/*
 * Adds a "Segments" submenu to an operation's context menu and binds its items to the settings of
 * a segmentation operation. Init creates every item once, and only when the owner's operation is a
 * SegmentationOperationBase. OnMenuOpening then rebuilds the submenu from those stored items each
 * time the menu opens, so Init must run first. The click handlers read the owner's current
 * operation again and write AllowHoles or Connectivity straight onto it.
 */
using System;
using System.Windows.Forms;
using calnera.analysis.segmentation;

namespace calnera.analysisui.controls;

internal class SegmentationOperationAdapter : IOperationActionAdapter
{
    #region Fields

    /// <summary>
    /// Gives access to the operation that the handlers and the menu refresh act on.
    /// </summary>
    private readonly IOperationActionOwner m_owner;
    /// <summary>
    /// These items stay null unless Init found a segmentation operation; the other methods only
    /// touch them behind the same type check.
    /// </summary>
    private ToolStripMenuItem m_allowHolesMenuItem;
    private ToolStripMenuItem m_segmentsMenuItem;
    private ToolStripMenuItem m_planeFaceConnectivityMenuItem;
    private ToolStripMenuItem m_planeFullConnectivityMenuItem;
    private ToolStripMenuItem m_faceConnectivityMenuItem;
    private ToolStripMenuItem m_xyConnectivityMenuItem;
    private ToolStripMenuItem m_fullConnectivityMenuItem;

    #endregion // Fields

    #region Constructors

    public SegmentationOperationAdapter(IOperationActionOwner owner)
    {
        m_owner = owner;
    }

    #endregion // Constructors

    #region IOperationActionAdapter

    /// <summary>
    /// The click handlers are attached here, once per item, so rebuilding the submenu later never
    /// adds a second subscription.
    /// </summary>
    public void Init(ToolStripItemCollection toolStripItemCollection)
    {
        // Any other operation type gets no "Segments" entry at all.
        if (m_owner.OperationAdapter.Operation is SegmentationOperationBase)
        {
            m_segmentsMenuItem = new ToolStripMenuItem("Segments");
            m_allowHolesMenuItem = new ToolStripMenuItem("Allow Holes", null, OnAllowHoles_Click);
            m_planeFaceConnectivityMenuItem = new ToolStripMenuItem("Face connectivity (2D only)", null, OnConnectivity_Click);
            m_planeFullConnectivityMenuItem = new ToolStripMenuItem("Full connectivity (2D only)", null, OnConnectivity_Click);
            m_faceConnectivityMenuItem = new ToolStripMenuItem("Face connectivity", null, OnConnectivity_Click);
            m_xyConnectivityMenuItem = new ToolStripMenuItem("Full connectivity in X/Y", null, OnConnectivity_Click);
            m_fullConnectivityMenuItem = new ToolStripMenuItem("Full connectivity in X/Y/Z", null, OnConnectivity_Click);

            // Only the parent item is added now; its dropdown is filled in OnMenuOpening.
            toolStripItemCollection.Add(m_segmentsMenuItem);
        }
    }

    public void OnMenuOpening(bool settingsEditable)
    {
        if (m_owner.OperationAdapter.Operation is SegmentationOperationBase operation)
        {
            // Clearing first keeps the submenu from growing each time the menu opens, because the
            // same item instances are added back.
            m_segmentsMenuItem.DropDownItems.Clear();
            AddAllowHoleItems(operation, settingsEditable);
            // The "-" text makes a separator between the hole setting and the connectivity
            // choices.
            m_segmentsMenuItem.DropDownItems.Add("-");
            AddConnectivityItems(operation, settingsEditable);
        }
    }

    #endregion // IOperationActionAdapter

    #region Private Methods

    private void AddAllowHoleItems(SegmentationOperationBase operation, bool settingsEditable)
    {
        m_segmentsMenuItem.DropDownItems.Add(m_allowHolesMenuItem);
        m_allowHolesMenuItem.Checked = operation.AllowHoles;
        m_allowHolesMenuItem.Enabled = settingsEditable;
    }

    private void AddConnectivityItems(SegmentationOperationBase operation, bool settingsEditable)
    {
        // The default filter hides every type whose IsPlaneOnly is true; an IConnectivityOperation
        // replaces it with its own Supports check.
        Func<ConnectivityType, bool> supports = conn => !conn.IsPlaneOnly();
        if (operation is IConnectivityOperation connectivityOperation)
        {
            supports = connectivityOperation.Supports;
        }

        void addItem(ToolStripMenuItem menuItem, ConnectivityType connectivity)
        {
            if (supports(connectivity))
            {
                m_segmentsMenuItem.DropDownItems.Add(menuItem);
                // The items act as radio choices, so at most one shows a check: the one matching
                // the operation's current Connectivity.
                menuItem.Checked = operation.Connectivity == connectivity;
                // Unsupported types are left out entirely, while supported ones are only greyed
                // out when settings cannot be edited.
                menuItem.Enabled = settingsEditable;
            }
        }

        addItem(m_planeFaceConnectivityMenuItem, ConnectivityType.PlaneFace);
        addItem(m_planeFullConnectivityMenuItem, ConnectivityType.PlaneFull);
        addItem(m_faceConnectivityMenuItem, ConnectivityType.Face);
        addItem(m_xyConnectivityMenuItem, ConnectivityType.FullXY);
        addItem(m_fullConnectivityMenuItem, ConnectivityType.Full);
    }

    #endregion // Private Methods

    #region Event Handlers

    /// <summary>
    /// All five connectivity items share this handler and tell themselves apart by the sender.
    /// </summary>
    private void OnConnectivity_Click(object sender, EventArgs e)
    {
        if (m_owner.OperationAdapter.Operation is SegmentationOperationBase operation)
        {
            if (sender == m_planeFaceConnectivityMenuItem)
            {
                operation.Connectivity = ConnectivityType.PlaneFace;
            }
            else if (sender == m_planeFullConnectivityMenuItem)
            {
                operation.Connectivity = ConnectivityType.PlaneFull;
            }
            else if (sender == m_faceConnectivityMenuItem)
            {
                operation.Connectivity = ConnectivityType.Face;
            }
            else if (sender == m_xyConnectivityMenuItem)
            {
                operation.Connectivity = ConnectivityType.FullXY;
            }
            else
            {
                // The full-connectivity item ends up here, and so would any other sender.
                operation.Connectivity = ConnectivityType.Full;
            }
        }
    }

    private void OnAllowHoles_Click(object sender, EventArgs e)
    {
        if (m_owner.OperationAdapter.Operation is SegmentationOperationBase operation)
        {
            // A toggle: each click flips the stored value, and the check mark follows on the next
            // menu opening.
            operation.AllowHoles = !operation.AllowHoles;
        }
    }

    #endregion // Event Handlers
}
