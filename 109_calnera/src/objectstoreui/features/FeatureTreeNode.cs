/*
 * A tree node bound to one FeatureTreeItem, plus a plain record for saving and restoring a node's
 * expanded and checked state. A node saves its feature id and value index together with that
 * state. Loading applies the state to a node the caller has already matched by those two keys.
 */
using calnera.objectstore.features;
using System.Reflection;
using System.Windows.Forms;

namespace calnera.objectstoreui.features
{
    public class FeatureTreeNode : TreeNode
    {
        public FeatureTreeNode(FeatureTreeItem item)
        {
            this.Item = item;
            this.Text = item.ItemText;
        }

        public FeatureTreeItem Item
        {
            get; private set;
        }

        public IFeatureDescriptor<IFeature> FeatureDescriptor
        {
            get
            {
                return this.Item.FeatureDescriptor;
            }
        }

        public string FeatureId
        {
            get
            {
                return this.Item.FeatureId;
            }
        }

        public int FeatureValueIndex
        {
            get
            {
                return this.Item.FeatureValueIndex;
            }
        }

        public FeatureTreeNodeSetting Save()
        {
            return new FeatureTreeNodeSetting()
            {
                FeatureId = this.Item.FeatureId,
                FeatureValueIndex = this.Item.FeatureValueIndex,
                IsExpanded = this.IsExpanded,
                Checked = this.Checked
            };
        }

        /// <summary>
        /// Only expands and never collapses, so a node that is already open stays open. Checked is
        /// assigned only when it differs from the saved value.
        /// </summary>
        public void Load(FeatureTreeNodeSetting setting)
        {
            if (setting.IsExpanded)
            {
                this.Expand();
            }

            if (setting.Checked != this.Checked)
            {
                this.Checked = setting.Checked;
            }
        }
    }

    /// <summary>
    /// Identifies a feature node by FeatureId and FeatureValueIndex. FeatureTreeViewBase also
    /// reuses FeatureId, with a group prefix, to save group rows.
    /// </summary>
    public class FeatureTreeNodeSetting
    {
        [Obfuscation]
        public string FeatureId
        {
            get; set;
        }

        [Obfuscation]
        public int FeatureValueIndex
        {
            get; set;
        }

        [Obfuscation]
        public bool IsExpanded
        {
            get; set;
        }

        [Obfuscation]
        public bool Checked
        {
            get; set;
        }
    }
}
