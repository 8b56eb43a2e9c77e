using System.Linq;
using System.Windows.Forms;

using calnera.objectstore.features;

namespace calnera.objectstoreui.features;

/// <summary>
/// A <see cref="TreeView" /> control displaying selectable item for feature creation.
/// </summary>
public class SingleFeatureTreeView : FeatureTreeViewBase
{
    /// <summary>
    /// Gets the selected item or null if no item is selected.
    /// </summary>
    /// <returns>The selected <see cref="FeatureItem"/>, or null.</returns>
    public FeatureItem? GetSelectedItem()
    {
        // At most one item is checked, because OnAfterSelect clears all the others first. The
        // first checked item is taken.
        var selected = m_featureItems.FirstOrDefault(x => x.IsChecked);
        if (selected != null)
        {
            var ret = new FeatureItem
            {
                Feature =  selected.FeatureDescriptor,
                ValueIndex = selected.FeatureValueIndex
            };
            return ret;
        }
        return null;
    }

    /// <summary>
    /// This uses the same lookup as GetSelectedItem but returns a reference by feature id and value
    /// index.
    /// </summary>
    public FeatureValueReference? GetSelection()
    {
        var selected = m_featureItems.FirstOrDefault(x => x.IsChecked);
        if (selected != null)
        {
            var ret = new FeatureValueReference(selected.FeatureId, selected.FeatureValueIndex);
            return ret;
        }
        return null;
    }


    protected override void OnAfterSelect(TreeViewEventArgs e)
    {
        bool changed = false;
        // Every check is cleared before the new node is checked, which keeps the single-selection
        // rule. Selecting a node that is not a FeatureTreeNode, such as a group, leaves nothing
        // checked, so the selection becomes null.
        foreach (var item in m_featureItems.Where(x => x.IsChecked))
        {
            item.IsChecked = false;
            changed = true;
        }

        if (e.Node is FeatureTreeNode node)
        {
            node.Item.IsChecked = true;
            changed = true;
        }

        // The event is raised only when a check was cleared or set.
        if (changed)
        {
            OnSelectionChanged(EventArgs.Empty);
        }
    }

}
