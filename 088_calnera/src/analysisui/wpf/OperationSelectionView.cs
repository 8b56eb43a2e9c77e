using calnera.analysis;
using calnera.analysis.core;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace calnera.analysisui.wpf
{

    /// <summary>
    /// View model of the operation selection dialog.
    /// </summary>
    class OperationSelectionViewModel : Vision.Wpf.Controls.PropertyChangedModel
    {
        /// <summary>
        /// Creates an instance with a set of available operations.
        /// </summary>
        /// <param name="activeCategory">Category of the pipeline the selected operation should be added to.</param>
        /// <param name="usedSingleInstanceOps">Operations in the target pipeline that must be used only once.</param>
        /// <returns>Instance with a set of available operations.</returns>
        public static OperationSelectionViewModel Create(OperationCategory activeCategory, string[] usedSingleInstanceOps)
        {
            // create descriptor groupings
            var groups = new GroupOperationDescriptions();

            // assume we allow only operations on same or higher level
            var minCategoryLevel = activeCategory is null ? 0 : activeCategory.OrderedIndex;

            // use categories in operation registry
            var categories = AnalysisCore.AnalysisExtensionRegistry.Categories.ToDictionary(cat => cat.Identifier, 
                cat => new OperationGrouping(cat.Identifier) { Order = cat.OrderedIndex, Name = cat.Name, Brush = ToBrush(cat.Color2)});

            // adapt available descriptors in the UI specific collection
            var items = (from x in AnalysisCore.AnalysisExtensionRegistry.Operations.Where(x => x.IsUserOperation)
                         select new OperationDescriptorViewItem
                         {
                             // Category lookup throws KeyNotFoundException if an operation's
                             // category is missing from the registry's category list, so both must
                             // come from the same registry.
                             Id = x.Identifier,
                             Category = categories[x.Category.Identifier],
                             Name = x.Name,
                             Description = groups.GetDescription(x),
                             SubCategory = groups.GetSubCategory(x),
                             IsDeprecated = x.IsDeprecatedOperation,
                             IsExperimental = x.IsExperimentalOperation,
                             IsVisible = x.Category.OrderedIndex >= minCategoryLevel,
                             IsEnabled = !usedSingleInstanceOps.Contains(x.Identifier),
                             KeyWords = groups.GetKeywords(x),
                             Order = groups.GetOrder(x)
                         })
                         .OrderBy(x => x.Category)
                         .ThenBy(x => x.SubCategory)
                         .ThenBy(x => x.Order)
                         .ThenBy(x => x.Name)
                         .ToList();

            // and finally remove any sub categories that only have one entry (at top level)
            foreach (var category in items.GroupBy(x => x.Category))
            {
                // Items are already sorted by subcategory, so each group holds a contiguous run of
                // the category's items.
                var subCats = category.GroupBy(x => x.SubCategory);

                // Only a single subcategory whose Order is 0 counts as the implicit top level; a
                // lone subcategory with a nonzero order keeps its grouping.
                if (subCats.Count() == 1 && subCats.First().First().SubCategory.Order == 0)
                {
                    foreach (var x in category)
                    {
                        // Clearing the subcategory here also keeps it out of the group-state map
                        // built in the constructor, which skips null subcategories.
                        x.SubCategory = null;
                    }

                    // A flattened category starts collapsed; the saved state applied in the
                    // constructor may reopen it.
                    category.Key.IsOpen = false;
                }
            }
                
            return new OperationSelectionViewModel(items);
        }

        /// <summary>
        /// Record the UI state to restore the dialog state for next launch.
        /// </summary>
        class SavedState
        {
            /// <summary>
            /// Gets or sets categories that have been opened by the user.
            /// </summary>
            public static ISet<string> OpenedCategories
            {
                // A new set is built from preferences on every read, so Contains calls in the
                // constructor each re-read the stored array.
                get => new SortedSet<string>(preferences.AnalysisUIPreferences.ExpandedOperationCategories);
                // A null value is stored as a null array rather than an empty one.
                set => preferences.AnalysisUIPreferences.ExpandedOperationCategories = value?.ToArray();
            }

            public static bool ShowDeprecated
            {
                get => preferences.AnalysisUIPreferences.ShowDeprecatedOperations;
                set => preferences.AnalysisUIPreferences.ShowDeprecatedOperations = value;
            }

            public static bool ShowExperimental
            {
                get => preferences.AnalysisUIPreferences.ShowExperimentalOperations;
                set => preferences.AnalysisUIPreferences.ShowExperimentalOperations = value;
            }
        }

        /// <summary>
        /// Creates an instance with given view items.
        /// </summary>
        protected OperationSelectionViewModel(IList<OperationDescriptorViewItem> items)
        {
            m_items = items;
            
            // restore UI state
            m_showDeprecated = SavedState.ShowDeprecated;
            m_showExperimental = SavedState.ShowExperimental;
            // Any item hidden by the category-level rule in Create means the target pipeline
            // cannot use some operations, so the warning is raised once here and never recomputed.
            m_showWarning = m_items.Any(x => !x.IsVisible); // if the pipeline might have more categories than those shown
            m_compatStyle = preferences.AnalysisUIPreferences.ShowCompactOperations;

            // apply state initially
            m_filteredItems = m_items.Where(ApplyFilter).ToList();

            // get state flag for every local unique category
            var groups = from cat in items.Select(i => i.Category).Where(cat => cat is not null) select cat;
            // Categories and subcategories share one state map, so their Id values are treated as
            // a single key space in the persisted set.
            var subCategories = from cat in items.Select(i => i.SubCategory).Where(cat => cat is not null) select cat;

            // create group-state map using unique names
            m_groupStates = groups.Concat(subCategories)
                .Distinct()
                .ToDictionary(cat => cat, cat => SavedState.OpenedCategories.Contains(cat.Id));

            // restore last known state for all categories
            RestoreGroupState();
        }

        /// <summary>
        /// Gets all items bound by the UI.
        /// </summary>
        public IList<OperationDescriptorViewItem> Items => m_items;

        /// <summary>
        /// Gets the currently visible items bound by the UI.
        /// </summary>
        public IList<OperationDescriptorViewItem> FilteredItems 
        {
            get => m_filteredItems;
            private set
            {
                m_filteredItems = value;
                OnPropertyChanged(nameof(FilteredItems));
            }
        }

        /// <summary>
        /// Gets (or sets) the selected item display in UI.
        /// </summary>
        public OperationDescriptorViewItem SelectedItem
        {
            get => m_selectedItem;
            set
            {
                if (m_selectedItem != value)
                {
                    m_selectedItem = value;
                    OnPropertyChanged(nameof(SelectedItem));
                }
            }
        }

        /// <summary>
        /// Gets or sets a filter string that can be provided by the user to filter the visible set of operations.
        /// When starting with a filter string, the grouping is flattened for an easier result and the state of
        /// the groups is saved to be restored when removing the filter.
        /// </summary>
        public string FilterText
        {
            get => m_filterText;
            set
            {
                if (m_filterText != value)
                {
                    // Group state is saved only on the switch from empty to non-empty filter text,
                    // so editing an existing filter keeps the state captured before filtering
                    // began.
                    if (string.IsNullOrEmpty(m_filterText) && !string.IsNullOrEmpty(value))
                        SaveState();

                    else if (!string.IsNullOrEmpty(m_filterText) && string.IsNullOrEmpty(value))
                        RestoreGroupState();

                    m_filterText = value;
                    // Spaces and commas both separate tokens; "edge, blur" gives two tokens, each
                    // of which must match some text of an item.
                    m_filterTokens = (m_filterText ?? string.Empty).Split(new char[] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries);

                    FilteredItems = m_items.Where(ApplyFilter).ToList();

                    // While filtering, the first enabled, visible and open item is preselected for
                    // keyboard use, and may become null when nothing matches.
                    if (m_filterTokens != null && m_filterTokens.Length > 0)
                        SelectedItem = m_filteredItems.FirstOrDefault(x => x.IsEnabled && x.IsVisible && x.IsOpen);
                }
            }
        }

        /// <summary>
        /// Gets or sets a flag to decide if deprecated operations should be displayed.
        /// </summary>
        public bool ShowDeprecated
        {
            get => m_showDeprecated;
            set
            {
                if (m_showDeprecated != value)
                {
                    m_showDeprecated = value;
                    OnPropertyChanged(nameof(ShowDeprecated));
                    FilteredItems = m_items.Where(ApplyFilter).ToList();
                }
            }
        }

        /// <summary>
        /// Gets or sets a flag to decide if experimental operations should be displayed.
        /// </summary>
        public bool ShowExperimental
        {
            get => m_showExperimental;
            set
            {
                if (m_showExperimental != value)
                {
                    m_showExperimental = value;
                    OnPropertyChanged(nameof(ShowExperimental));
                    FilteredItems = m_items.Where(ApplyFilter).ToList();
                }
            }
        }

        /// <summary>
        /// Gets of sets if the UI should provide a warning that not all operations are visible.
        /// </summary>
        public bool ShowWarning
        {
            get => m_showWarning;
            set
            {
                if (m_showWarning != value)
                {
                    m_showWarning = value;
                    OnPropertyChanged(nameof(ShowWarning));
                }
            }
        }

        /// <summary>
        /// Gets or sets a flag to decide if a compact (one line, icon only) display should be used.
        /// </summary>
        public bool CompactStyle
        {
            get => m_compatStyle;
            set
            {
                if (m_compatStyle != value)
                {
                    m_compatStyle = value;
                    OnPropertyChanged(nameof(CompactStyle));
                }
            }
        }

        /// <summary>
        /// Saves the current group state to be restored later.
        /// </summary>
        public void SaveState()
        {
            // we are showing all during filtering, restore should be done after filtering is done
            if (!string.IsNullOrEmpty(m_filterText))
                return;

            // record init state of all items to be restored after filtering
            foreach (var key in m_groupStates.Keys.ToArray())
            {
                // The user's open state is recorded first, then every group is opened so filter
                // results are not hidden inside collapsed groups.
                m_groupStates[key] = key.IsOpen;
                key.IsOpen = true;
            }

            // save persistent state
            SavedState.OpenedCategories = new SortedSet<string>(m_groupStates.Where(entry => entry.Value).Select(entry => entry.Key.Id));

            // save view mode
            SavedState.ShowDeprecated = ShowDeprecated;
            SavedState.ShowExperimental = ShowExperimental;
        }

        /// <summary>
        /// Restore the group state to be displayed when no filtering is done.
        /// </summary>
        private void RestoreGroupState()
        {
            // Returns every group to the open state recorded by SaveState or read from preferences
            // at construction.
            foreach (var entry in m_groupStates)
                entry.Key.IsOpen = entry.Value;
        }

        /// <summary>
        /// Apply current view (and filter) state to decide if view item can be displayed.
        /// </summary>
        /// <param name="item">View item to check.</param>
        /// <returns>True if item should be displayed, else false.</returns>
        private bool ApplyFilter(OperationDescriptorViewItem item)
        {
            if (!ShowDeprecated && item.IsDeprecated)
                return false;

            if (!ShowExperimental && item.IsExperimental)
                return false;

            if (!item.IsVisible)
                return false;

            // With no tokens, only the deprecated, experimental and visibility rules apply.
            if (m_filterTokens is null || m_filterTokens.Length == 0)
                return true;

            // get text fields
            var texts = item.GetSearchableTexts();

            // check that each filter is contained in at least on text for a positive result
            return m_filterTokens.All(x => texts.Any(text => text.IndexOf(x, System.StringComparison.CurrentCultureIgnoreCase) >= 0));
        }

        /// <summary>
        /// Convert given color to a brush.
        /// </summary>
        private static Brush ToBrush(System.Drawing.Color color)
        {
            return new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        /// <summary>
        /// Disables access to this item.
        /// </summary>
        internal void DisableItem(string descriptorId)
        {
            var item = m_items.FirstOrDefault(x => x.Id == descriptorId);

            if (item is not null)
            {
                // Only the enabled flag changes; the item stays in the filtered list, and the
                // selection is cleared so a disabled operation cannot be chosen.
                item.IsEnabled = false;
                if (SelectedItem is not null && SelectedItem.Id == descriptorId)
                    SelectedItem = null;
            }
        }

        // values
        private readonly IList<OperationDescriptorViewItem> m_items;
        private IList<OperationDescriptorViewItem> m_filteredItems;

        private string m_filterText;
        /// <summary>
        /// Starts empty rather than null so ApplyFilter shows everything before any filter text is
        /// set.
        /// </summary>
        private string[] m_filterTokens = System.Array.Empty<string>();

        private readonly Dictionary<OperationGrouping, bool> m_groupStates;

        // UI states
        private bool m_showWarning;
        private bool m_showDeprecated;
        private bool m_showExperimental;
        private bool m_compatStyle;

        // selected element of UI (for keyboarg control)
        private OperationDescriptorViewItem m_selectedItem;
    }

    /// <summary>
    /// Design only version.
    /// </summary>
    class DesignTimeOperationSelectionViewModel : OperationSelectionViewModel
    {
        public DesignTimeOperationSelectionViewModel() : base(CreateDesignTime()) 
        { 
        }

        private static List<OperationDescriptorViewItem> CreateDesignTime()
        {
            // Design-time items have no category or subcategory, so the group-state map stays
            // empty.
            return new List<OperationDescriptorViewItem>() { new OperationDescriptorViewItem() { Name = "A" }, new OperationDescriptorViewItem() { Name = "B" } };
        }
    }
}
