/*
 * A tree view that lists registered features, grouped either by feature group or by the set of
 * object types each feature supports. Initialize filters the registry into a flat array of items,
 * UpdateGrouping stamps each item's grouping key, and FilterItems rebuilds every node from those
 * items under the current text filter and excluded categories. Nodes take their checked state from
 * the items' IsChecked flags on each rebuild. Node state can be saved and restored as settings
 * keyed by feature id and value index, with group rows marked by a prefix.
 */
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstoreui.preferences;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace calnera.objectstoreui.features
{
    [DesignerCategory("Generic")]
    public class FeatureTreeViewBase : TreeView
    {
        public FeatureTreeViewBase()
            : base()
        {
        }

        #region Tree Settings

        /// <summary>
        /// Setting a different mode regroups the items and rebuilds with no text filter. Setting
        /// the same mode does nothing.
        /// </summary>
        [DefaultValue(FeatureGroupingModes.Category)]
        public FeatureGroupingModes Grouping
        {
            get
            {
                return this.m_groupMode;
            }
            set
            {
                if (this.m_groupMode != value)
                {
                    this.m_groupMode = value;
                    this.UpdateGrouping(null);
                }
            }
        }

        /// <summary>
        /// Turns a filter object into the two predicates the other overload takes. Each null list
        /// in the filter skips its test, and a null scope skips the scope check. Export-only
        /// features are dropped unless ExportFeatures is set.
        /// </summary>
        public void Initialize(FeatureTreeViewFilter filter)
        {
            string[] exportIds = KnownFeatures.ExportOnlyIds;
            bool checkScopeDescription = filter.ScopeDescription != null;
            this.Initialize(new Func<IFeatureDescriptor<IFeature>, bool>((descr) =>
            {
                if (checkScopeDescription && !descr.IsScopeSupported(filter.ScopeDescription))
                {
                    return false;
                }

                if (!filter.ExportFeatures && exportIds.Contains(descr.Id))
                {
                    return false;
                }

                if (filter.IncludeGroups != null && !filter.IncludeGroups.Contains(descr.Group))
                {
                    return false;
                }

                if (filter.ExcludeGroups != null && filter.ExcludeGroups.Contains(descr.Group))
                {
                    return false;
                }

                // The object-type test passes if the feature supports at least one listed type.
                // Each id is narrowed to a byte for the descriptor call.
                if (filter.ObjectTypes != null && !filter.ObjectTypes.Any((type) => descr.IsObjectSupported((byte)type)))
                {
                    return false;
                }

                return true;
            }), new Func<IFeatureDescriptor<IFeature>, int, bool>((descr, valueIndex) =>
            {
                // This test runs per value index, so a multi-valued feature can keep only some of
                // its values.
                if (filter.ValueTypes != null &&
                    !filter.ValueTypes.Contains(descr.GetValueType(valueIndex)))
                {
                    return false;
                }

                return true;
            }));
        }

        /// <summary>
        /// Either predicate may be null, which accepts everything. Features with no values are
        /// always dropped, and developer features are dropped unless the preference shows them.
        /// </summary>
        public void Initialize(Func<IFeatureDescriptor<IFeature>,
                               bool> showFeature,
                               Func<IFeatureDescriptor<IFeature>,
                               int,
                               bool> showValue)
        {
            bool isDevFeature(IFeatureDescriptor<IFeature> fd)
            {
                return KnownFeatures.DeveloperFeatures.Contains(fd.Id);
            }

            bool showDevFeatures = ObjectPreferences.ShowDeveloperFeatures;

            // Filter the features from the Registry
            var features = FeatureRegistry.Instance.Features.ToList();

            var featureItems = new List<FeatureTreeItem>();
            foreach (IFeatureDescriptor<IFeature> feature in features)
            {
                if (feature.ValueCount == 0)
                {
                    continue;
                }

                if (showFeature != null && !showFeature(feature))
                {
                    continue;
                }

                if (!showDevFeatures && isDevFeature(feature))
                {
                    continue;
                }

                string featureName = feature.Name;
                // A multi-valued feature gives one item per accepted value. Example: three values
                // with index 1 rejected give items for indices 0 and 2. A single-valued feature
                // gives one item, shown under the feature name, provided value 0 passes.
                if (feature.ValueCount > 1)
                {
                    for (int i = 0; i < feature.ValueCount; i++)
                    {
                        if (showValue != null && !showValue(feature, i))
                        {
                            continue;
                        }
                        string valueName = feature.GetValueName(i);

                        featureItems.Add(new FeatureTreeItem(feature,
                                                             featureName,
                                                             i,
                                                             valueName));
                    }
                }
                else
                {
                    if (showValue != null && !showValue(feature, 0))
                    {
                        continue;
                    }
                    featureItems.Add(new FeatureTreeItem(feature,
                                                         featureName));
                }
            }

            // Replaces the previous items wholesale; the new items are created with IsChecked
            // false.
            this.m_featureItems = featureItems.ToArray();
            this.UpdateGrouping(null);
        }

        /// <summary>
        /// Rebuilds the whole node list from m_featureItems on each call. The text is lowercased
        /// here so that Match compares case-insensitively. Any non-blank text also makes the
        /// rebuilt subgroups expand.
        /// </summary>
        public void FilterItems(string text)
        {
            bool expandNodes = false;

            IEnumerable<FeatureTreeItem> items = this.m_featureItems;
            if (!string.IsNullOrWhiteSpace(text))
            {
                string filter = text.ToLower();
                items = from x in items
                        where x.Match(filter)
                        select x;
                expandNodes = true;
            }
            
            // Category exclusion applies after the text filter, whether or not any text was given.
            if (m_excludeCategories?.Length >0)
            {
                items = from x in items
                        where !x.HasAnyCategory(m_excludeCategories)
                        select x;
            }

            // Sorts groups by key, with "All" mapped to the empty string so it sorts first.
            var groupedFeatures = from x in items
                                  group x by x.Grouping into @group
                                  orderby @group.Key == "All" ? string.Empty : @group.Key
                                  select @group;

            var treeNodes = new List<TreeNode>();
            var featureNodes = new List<FeatureTreeNode>();
            foreach (var group in groupedFeatures)
            {
                var groupNode = new TreeNode(group.Key);
                treeNodes.Add(groupNode);

                var subGroupedFeatures = from x in @group
                                         group x by x.FeatureName into subGroup
                                         orderby subGroup.Key
                                         select subGroup;

                foreach (var subGroup in subGroupedFeatures)
                {
                    bool hasChecked = false;
                    var subGroupItems = subGroup.ToArray();

                    TreeNode itemsNode = groupNode;
                    // When the subgroup's first item belongs to a feature with several values, an
                    // intermediate node named after the feature is added. Otherwise the items hang
                    // directly under the group node.
                    if (subGroupItems[0].FeatureDescriptor.ValueCount > 1)
                    {
                        itemsNode = new TreeNode(subGroupItems[0].FeatureName);
                        groupNode.Nodes.Add(itemsNode);
                    }

                    foreach (var item in subGroupItems)
                    {
                        var itemNode = new FeatureTreeNode(item);
                        itemsNode.Nodes.Add(itemNode);

                        featureNodes.Add(itemNode);
                        hasChecked |= item.IsChecked;
                        itemNode.Checked = item.IsChecked;
                    }

                    // Uses a non-short-circuit or: the node opens when a text filter is active or
                    // when any of its items is checked.
                    if (expandNodes | hasChecked)
                    {
                        itemsNode.Expand();
                    }

                    if (itemsNode != groupNode)
                    {
                        // A feature node is checked only when every one of its values is checked.
                        itemsNode.Checked = subGroupItems.All((x) => x.IsChecked);
                    }
                }
                groupNode.Expand();
                // A group is checked only when all of its direct children are checked, whether
                // those are intermediate feature nodes or single-valued items.
                groupNode.Checked = groupNode.Nodes.Cast<TreeNode>().All((x) => x.Checked);
            }

            // Kept as a flat array so FindNode can search feature nodes without walking the tree.
            this.m_featureNodes = featureNodes.ToArray();

            // BeginUpdate and EndUpdate hold off repainting while the old nodes are cleared and
            // the new ones are added.
            this.BeginUpdate();
            this.Nodes.Clear();
            this.Nodes.AddRange(treeNodes.ToArray());
            this.EndUpdate();
        }

        /// <summary>
        /// A changed mode restamps the grouping keys before rebuilding. An unchanged mode only
        /// reapplies the filter text.
        /// </summary>
        public void UpdateGrouping(FeatureGroupingModes mode,
                                   string filterText)
        {
            if (this.m_groupMode != mode)
            {
                this.m_groupMode = mode;
                this.UpdateGrouping(filterText);
            }
            else
            {
                this.FilterItems(filterText);
            }
        }

        /// <summary>
        /// The list is stored, so later rebuilds from text or grouping changes keep applying the
        /// exclusions.
        /// </summary>
        public void UpdateExcludeCategories(string[] excludeCategories,
                                            string filterText)
        {
            m_excludeCategories = excludeCategories;
            this.FilterItems(filterText);
        }

        /// <summary>
        /// Returns null when no node matches, for example when the feature is filtered out of the
        /// current tree.
        /// </summary>
        public FeatureTreeNode FindNode(string featureId,
                                        int valueIndex)
        {
            return this.m_featureNodes.FirstOrDefault((x) => x.FeatureId == featureId && x.FeatureValueIndex == valueIndex);
        }

        /// <summary>
        /// Searches only top-level nodes and matches the group text exactly.
        /// </summary>
        public TreeNode FindGroupNode(string name)
        {
            foreach (TreeNode node in Nodes)
            {
                if (node.Text == name)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Records each top-level group with the group prefix on its text. It then records the
        /// feature nodes found directly under the group, and those found one level deeper under an
        /// intermediate feature node.
        /// </summary>
        public FeatureTreeNodeSetting[] SaveSettings()
        {
            var settings = new List<FeatureTreeNodeSetting>();
            foreach (TreeNode rootNode in this.Nodes)
            {
                var rootSetting = new FeatureTreeNodeSetting();
                rootSetting.FeatureId = FeatureTreeViewBase.GroupPrefix + rootNode.Text;
                rootSetting.Checked = rootNode.Checked;
                rootSetting.IsExpanded = rootNode.IsExpanded;
                settings.Add(rootSetting);

                foreach (TreeNode subNode in rootNode.Nodes)
                {
                    if (subNode is FeatureTreeNode featureSubNode)
                    {
                        settings.Add(featureSubNode.Save());
                    }

                    // The foreach casts each grandchild to FeatureTreeNode. In trees built by
                    // FilterItems only feature nodes sit at that depth, and a single-valued
                    // feature node has no children.
                    foreach (FeatureTreeNode node in subNode.Nodes)
                    {
                        settings.Add(node.Save());
                    }
                }
            }
            return settings.ToArray();
        }

        /// <summary>
        /// Settings that match no group or node in the current tree are skipped, so the tree must
        /// already be built. Group rows are expanded or collapsed to match the setting, while
        /// feature nodes can only be expanded.
        /// </summary>
        public void RestoreSettings(FeatureTreeNodeSetting[] settings)
        {
            if (settings == null || settings.Length == 0)
            {
                return;
            }

            foreach (var setting in settings)
            {
                if (setting == null)
                {
                    continue;
                }

                // A group setting is recognized by its prefix, and the rest of its id is the group
                // text. Example: "group:Shape" looks up the group named Shape.
                if (setting.FeatureId != null && setting.FeatureId.StartsWith(FeatureTreeViewBase.GroupPrefix))
                {
                    var groupName = setting.FeatureId.Substring(FeatureTreeViewBase.GroupPrefix.Length);
                    var node = this.FindGroupNode(groupName);
                    if (node != null)
                    {
                        if (setting.IsExpanded)
                        {
                            node.Expand();
                        }
                        else
                        {
                            node.Collapse();
                        }

                        if (setting.Checked != node.Checked)
                        {
                            node.Checked = setting.Checked;
                        }
                    }
                }
                else
                {
                    var node = this.FindNode(setting.FeatureId, setting.FeatureValueIndex);
                    if (node != null)
                    {
                        node.Load(setting);
                    }
                }
            }
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Nothing in this class raises the event directly; derived classes raise it through
        /// OnSelectionChanged.
        /// </summary>
        public event EventHandler FeatureSelectionChanged;

        protected void OnSelectionChanged(EventArgs e)
        {
            this.FeatureSelectionChanged?.Invoke(this,
                                                 e);
        }

        #endregion

        /// <summary>
        /// A null first argument sorts first, then a null second one sorts last. Otherwise
        /// descriptors are ordered by Group, then by Name.
        /// </summary>
        private static int CompareByGroupThanName(IFeatureDescriptor<IFeature> featureA,
                                                  IFeatureDescriptor<IFeature> featureB)
        {
            if (featureA == null)
            {
                return -1;
            }

            if (featureB == null)
            {
                return 1;
            }

            int result = string.Compare(featureA.Group, featureB.Group);
            if (result == 0)
            {
                result = string.Compare(featureA.Name,
                                        featureB.Name);
            }
            return result;
        }


        /// <summary>
        /// Each item's key is the descriptor's Group in category mode, and otherwise the list of
        /// object types it supports. The initial empty array still leads to an empty rebuild.
        /// </summary>
        private void UpdateGrouping(string filterText)
        {
            if (this.m_featureItems == null)
            {
                return;
            }

            foreach (FeatureTreeItem item in this.m_featureItems)
            {
                item.Grouping = (m_groupMode == FeatureGroupingModes.Category)
                                ? item.FeatureDescriptor.Group
                                : this.GetObjectTypes(item.FeatureDescriptor);
            }

            this.FilterItems(filterText);
        }

        /// <summary>
        /// Computed once, when the class is first used.
        /// </summary>
        private static int[] KnownTypes = ObjectTypes.GetAll();

        /// <summary>
        /// Returns "All" when the feature supports every known type. Otherwise it returns the names
        /// of the supported types, sorted and comma-joined: types A and B give "A, B", and no
        /// supported type gives an empty key.
        /// </summary>
        private string GetObjectTypes(IFeatureDescriptor<IFeature> feature)
        {
            var knownTypes = FeatureTreeViewBase.KnownTypes
                                                .Where((id) => feature.IsObjectSupported((byte)id))
                                                .ToArray();
            if (knownTypes.Length == FeatureTreeViewBase.KnownTypes.Length)
            {
                return "All";
            }

            var objectTypes = from id in knownTypes
                              select ObjectTypes.GetName(id) into name
                              orderby name
                              select name;
            return string.Join(", ",
                               objectTypes);
        }

        protected FeatureGroupingModes m_groupMode;

        /// <summary>
        /// Marks group rows in saved settings so that RestoreSettings can tell them apart from
        /// feature ids.
        /// </summary>
        private const string GroupPrefix = "group:";
        /// <summary>
        /// These arrays start empty so that filtering, lookups and saving work before Initialize
        /// has run.
        /// </summary>
        protected FeatureTreeItem[] m_featureItems = new FeatureTreeItem[0];
        protected FeatureTreeNode[] m_featureNodes = new FeatureTreeNode[0];
        protected string[] m_excludeCategories = new string[0];
    }
}
