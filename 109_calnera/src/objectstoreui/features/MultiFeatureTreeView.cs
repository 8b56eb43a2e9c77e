using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using calnera.objectstore.features;

namespace calnera.objectstoreui.features;

/// <summary>
/// A <see cref="TreeView" /> with check boxes in which several features can be chosen; checking a
/// group checks all its visible features.
/// </summary>
public class MultiFeatureTreeView : FeatureTreeViewBase
{
    private bool m_updating;

    public MultiFeatureTreeView()
    {
        CheckBoxes = true;
    }

    /// <summary>
    /// Checks the items matching the given references (feature id and value index).
    /// </summary>
    public void AddSelection(IEnumerable<FeatureValueReference> selection)
    {
        if (selection == null)
        {
            return;
        }
        foreach (var reference in selection)
        {
            foreach (var item in m_featureItems.Where(x => x.FeatureId == reference.FeatureId && x.FeatureValueIndex == reference.ValueIndex))
            {
                item.IsChecked = true;
            }
        }
        FilterItems(null);
        OnSelectionChanged(System.EventArgs.Empty);
    }

    public void AddSelection(IEnumerable<FeatureItem> selection)
    {
        AddSelection(selection?.Where(x => x?.Feature != null).Select(x => new FeatureValueReference(x.Feature.Id, x.ValueIndex)));
    }

    /// <summary>
    /// Gets the checked items, hidden ones included, in tree item order.
    /// </summary>
    public FeatureItem[] GetSelectedItems()
    {
        return m_featureItems.Where(x => x.IsChecked)
                             .Select(x => new FeatureItem { Feature = x.FeatureDescriptor, ValueIndex = x.FeatureValueIndex })
                             .ToArray();
    }

    public FeatureValueReference[] GetSelection()
    {
        return m_featureItems.Where(x => x.IsChecked)
                             .Select(x => new FeatureValueReference(x.FeatureId, x.FeatureValueIndex))
                             .ToArray();
    }

    /// <summary>
    /// Counts the checked items and how many of them the current filter hides.
    /// </summary>
    public void CountSelection(out int selected, out int hidden)
    {
        var visible = new HashSet<FeatureTreeItem>(m_featureNodes.Select(x => x.Item));
        var checkedItems = m_featureItems.Where(x => x.IsChecked).ToArray();
        selected = checkedItems.Length;
        hidden = checkedItems.Count(x => !visible.Contains(x));
    }

    protected override void OnAfterCheck(TreeViewEventArgs e)
    {
        base.OnAfterCheck(e);
        if (m_updating)
        {
            return;
        }
        m_updating = true;
        try
        {
            SetChecked(e.Node, e.Node.Checked);
        }
        finally
        {
            m_updating = false;
        }
        OnSelectionChanged(System.EventArgs.Empty);
    }

    private static void SetChecked(TreeNode node, bool value)
    {
        node.Checked = value;
        if (node is FeatureTreeNode featureNode)
        {
            featureNode.Item.IsChecked = value;
        }
        foreach (TreeNode child in node.Nodes)
        {
            SetChecked(child, value);
        }
    }
}
