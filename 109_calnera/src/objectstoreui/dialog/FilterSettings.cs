/*
 * Shows and edits the object filter held by the view model's Source selection: a checked tag list
 * with a search box, an any/all tag mode, an object type list, current plane and time point
 * checkboxes, and a viewer mode that shows all or only selected objects. Setting Model subscribes
 * to the view model, the source selection and the data model's content mode, then fills the
 * controls from the current selection. User edits go back through Source.UpdateSelection, while
 * the m_suspendUpdate counter makes handlers ignore the events raised when code itself sets
 * control state. Tag checks are debounced through m_tagUpdateTimer before the filter is applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.browser.ui;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.commands.jobs;
using calnera.objectstore.features;
using calnera.objectstoreui.actions;
using calnera.objectstoreui.data;
using calnera.visionui;

namespace calnera.objectstoreui.dialog
{
    internal partial class FilterSettings : UserControl
    {
        #region - Fields -

        FilterSettingsViewModel m_model;
        ObjectTypeEntry[] m_allTypeEntries;
        ObjectTypeEntry[] m_parentTypeEntries;
        /// <summary>
        /// A counter rather than a flag, so nested suspensions work: OnPropertyChanged raises it
        /// and then calls UpdateListbox, which raises it again. Handlers do nothing while it is
        /// non-zero.
        /// </summary>
        int m_suspendUpdate;
        /// <summary>
        /// Starts as empty arrays, so UpdateListbox, ApplyFilter and item lookups need no null
        /// checks before the model first reports Items.
        /// </summary>
        TagReference[] m_tagList = new TagReference[0];
        /// <summary>
        /// Kept in the same order as the list view items, so a list view item index is also an
        /// index into this array.
        /// </summary>
        TagReference[] m_visibleTagList = new TagReference[0];

        #endregion

        #region - Ctor -

        public FilterSettings()
        {
            InitializeComponent();

            m_allTypeEntries = ObjectTypeEntry.GetAllEntries();
            // The combo box shows these parent-only entries when the data model's content mode is
            // Parents, and the full list otherwise.
            m_parentTypeEntries = ObjectTypeEntry.GetParentEntries();
            m_filterLabel.Image = global::TeltaTec.Resources.Images.object_filter_16;
        }
        #endregion

        #region - Properties -

        public FilterSettingsViewModel Model
        {
            get { return m_model; }
            set
            {
                // Detaches from the previous model first, so its events no longer reach this
                // control after a swap.
                if (m_model != null)
                {
                    m_model.PropertyChanged -= OnPropertyChanged;
                    m_model.Source.SelectionChanged -= OnSelectionChanged;
                    m_model.DataModel.ContentModeChanged -= OnSelectionChanged;
                }

                m_model = value;
                if (m_model != null)
                {
                    m_model.PropertyChanged += OnPropertyChanged;
                    m_model.Source.SelectionChanged += OnSelectionChanged;
                    m_model.DataModel.ContentModeChanged += OnSelectionChanged;

                    // Runs directly rather than through BrowserUI.RunAsync, so the controls
                    // already match the new model's selection when the setter returns.
                    OnSelectionChangedCore();
                    UpdateOrderState();
                }
            }
        }

        public ViewerContext ViewerContext { get; set; }

        #endregion

        #region - Overrides -

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            BrowserControls.ContextHelpProvider.ShowHelp(5002);
            hevent.Handled = true;
        }
   
        #endregion

        #region - Event Handlers -

        private void m_Any_Click(object sender, EventArgs e)
        {
            // m_Any and m_All work as a pair. Clicking the button that is already checked changes
            // nothing and does not apply the filter again.
            if (!m_Any.Checked)
            {
                m_Any.Checked = true;
                m_All.Checked = false;

                ApplyFilter();
            }
        }

        private void m_All_Click(object sender, EventArgs e)
        {
            if (!m_All.Checked)
            {
                m_Any.Checked = false;
                m_All.Checked = true;

                ApplyFilter();
            }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FilterSettingsViewModel.Items))
            {
                m_tagList = m_model.Items.ToArray();
                // Rebuilding the list adds checked items, which raises ItemChecked. The suspension
                // stops those events from writing back or starting the timer.
                ++m_suspendUpdate;
                UpdateListbox();
                --m_suspendUpdate;
                UpdateStatus();
            }
            if (e.PropertyName == nameof(FilterSettingsViewModel.ShowOnlySelected))
            {
                // Suspended so that setting SelectedIndex does not run ApplyShowInViewer and push
                // the value back to the viewer.
                ++m_suspendUpdate;
                m_showInViewer.SelectedIndex = (m_model.ShowOnlySelected == true) ? 1 : 0;
                --m_suspendUpdate;
                UpdateClearButton();
            }
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            // Deferred through BrowserUI.RunAsync instead of running inside the raising event.
            BrowserUI.RunAsync(OnSelectionChangedCore);
        }

        private void OnSelectionChangedCore()
        {
            var selection = m_model.Source.Selection;
            if (selection == null)
                return;

            ++m_suspendUpdate;
            // DataSource is reassigned only when the other entry array is needed, so an unchanged
            // list is not bound again. SelectedItem becomes null when no entry matches the
            // selection's ObjectType.
            var types = (m_model.DataModel.ContentMode == ObjectDataContentMode.Parents) ? m_parentTypeEntries : m_allTypeEntries;
            if (m_typeFilter.DataSource != types)
            {
                m_typeFilter.DataSource = types;
            }
            m_typeFilter.SelectedItem = types.FirstOrDefault(x => x.Type == selection.ObjectType);
            m_All.Checked = selection.AllTags;
            m_Any.Checked = !selection.AllTags;
            m_currentZ.Checked = selection.Z.HasValue;
            m_currentT.Checked = selection.T.HasValue;
            --m_suspendUpdate;
            UpdateClearButton();
        }

        private void m_listview_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (m_suspendUpdate != 0)
                return;

            // Writes the check state into the TagReference shown at that row. Stop then Start
            // restarts the interval, so quick successive checks lead to one ApplyFilter on the
            // next tick.
            m_visibleTagList[e.Item.Index].Selected = e.Item.Checked;
            m_tagUpdateTimer.Stop();
            m_tagUpdateTimer.Start();
        }

        private void m_filter_TextChanged(object sender, EventArgs e)
        {
            if (m_suspendUpdate != 0)
                return;

            UpdateListbox();
            UpdateStatus();
        }

        /// <summary>
        /// Builds the visible list in three steps. It adds selection tags missing from m_tagList as
        /// selected entries, keeps entries that are selected or contain the search text, and sorts
        /// by name. Example: list [b (unchecked), a], selection tags [a, c], search "b" gives c
        /// added as selected, b kept by match, and a shown as [a, b, c].
        /// </summary>
        void UpdateListbox()
        {
            ++m_suspendUpdate;

            var tags = m_tagList;

            // Also add selected text tags that are not in the list.
            if (m_model.Source.Selection != null && m_model.Source.Selection.Tags != null)
            {
                // Tags in the selection that the model does not list still appear, checked, so an
                // active filter on them stays visible and can be unchecked.
                tags = tags.Union(m_model.Source.Selection.Tags.Where(tag => !m_tagList.Any(tagRef => tagRef.TagName == tag))
                                                                .Select(tag => new TagReference { Selected = true, TagName = tag }))
                                                             .ToArray();
            }

            var searchText = m_searchTextBox.Text;
            if (!string.IsNullOrWhiteSpace(searchText))
            {
                tags = tags
                    .Where(x => x.Selected || x.TagName.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    .ToArray();
            }
            tags = tags.OrderBy(x => x.TagName).ToArray();

            // When the names and states match what is shown, the list view is left alone to avoid
            // a rebuild. The array is still swapped, so later item checks write to the current
            // objects.
            if (TagReference.AreSame(m_visibleTagList, tags))
            {
                m_visibleTagList = tags;
            }
            else
            {
                m_visibleTagList = tags;
                var items = m_visibleTagList.Select(x =>
                    new ListViewItem()
                    {
                        Text = x.TagName,
                        Checked = x.Selected,
                    })
                    .ToArray();

                m_listview.BeginUpdate();
                m_listview.Items.Clear();
                m_listview.Items.AddRange(items);
                m_listview.EndUpdate();
            }

            --m_suspendUpdate;
        }
       
        void ApplyFilter()
        {
            // Takes the selected names from m_tagList and the current any/all mode, then applies
            // both in one UpdateSelection call.
            var tags = m_tagList.Where(tag => tag.Selected).Select(t => t.TagName).ToArray();
            var allTags = m_All.Checked;

            m_model.Source.UpdateSelection(sel =>
            {
                sel.Tags = tags;
                sel.AllTags = allTags;
            });
        }

        void UpdateStatus()
        {
            // Counts all model items, not only the ones that pass the search text.
            m_tagsLabel.Text = $"Tags: {m_model.Items.Count}";
        }

        void UpdateOrderState()
        {
            if (m_model == null)
                return;

            m_orderName.Checked = m_model.Order == TagFilterOrders.Name;
            m_orderCount.Checked = m_model.Order == TagFilterOrders.Count;
        }

        void UpdateClearButton()
        {
            var selection = m_model.Source.Selection;
            // Example: Tags null or empty, Z and T null and ObjectType null makes the selection
            // empty. The button is then enabled only when ShowOnlySelected is set.
            var hasEmptySelection = (selection.Tags == null || selection.Tags.Length == 0) &&
                                    !selection.Z.HasValue &&
                                    !selection.T.HasValue &&
                                    !selection.ObjectType.HasValue;

            m_clearFilterButton.Enabled = (!hasEmptySelection) || m_model.ShowOnlySelected;
        }

        void orderName_Click(object sender, EventArgs e)
        {
            // The designer hides both order buttons. These handlers store the order on the model,
            // refresh the list and update the checked state of the buttons.
            m_model.Order = TagFilterOrders.Name;
            UpdateListbox();
            UpdateOrderState();
        }

        void orderCount_Click(object sender, EventArgs e)
        {
            m_model.Order = TagFilterOrders.Count;
            UpdateListbox();
            UpdateOrderState();
        }

        void m_typeFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_suspendUpdate != 0)
                return;

            var entry = m_typeFilter.SelectedItem as ObjectTypeEntry;
            // Ignores changes that leave no ObjectTypeEntry selected, for example while the
            // DataSource is being rebound.
            if (entry == null)
                return;

            m_model.Source.UpdateSelection(sel => sel.ObjectType = entry.Type);
        }

        void m_currentZ_CheckedChanged(object sender, EventArgs e)
        {
            if (m_suspendUpdate != 0 || ViewerContext == null)
                return;

            // Stores the viewer's plane at the moment of checking. Unchecking sets Z to null,
            // which removes the plane restriction.
            int? z = m_currentZ.Checked ? (int?)ViewerContext.getStackViewModel().getPlane() : null;
            m_model.Source.UpdateSelection(sel => sel.Z = z);
        }

        void m_currentT_CheckedChanged(object sender, EventArgs e)
        {
            if (m_suspendUpdate != 0 || ViewerContext == null)
                return;

            int? t = m_currentT.Checked ? (int?)ViewerContext.getStackViewModel().getTick() : null;
            m_model.Source.UpdateSelection(sel => sel.T = t);
        }

        void clearFilterButton_Click(object sender, EventArgs e)
        {
            // Resets every part of the selection in one update, then switches the viewer back to
            // showing all objects.
            m_model.Source.UpdateSelection(sel =>
            {
                sel.Tags = null;
                sel.AllTags = false;
                sel.Z = null;
                sel.T = null;
                sel.ObjectType = null;
            });
            ApplyShowInViewer(false);
        }
        void m_listview_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the single header-less column as wide as the list's client area.
            m_listview.Columns[0].Width = m_listview.ClientSize.Width;
        }

        #endregion

        void m_tagUpdateTimer_Tick(object sender, EventArgs e)
        {
            ApplyFilter();
            UpdateStatus();

            // Stopping here makes the timer fire once per burst of checks, until the next
            // ItemChecked starts it again.
            m_tagUpdateTimer.Stop();
        }

        private void removeTagToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Takes the selected tags from the model's Items, not from the list view's check
            // marks. Nothing happens when none are selected.
            var tagIds = m_model.Items.Where(i => i.Selected)
                                        .Select(i => i.TagId)
                                        .ToArray();

            if (tagIds.Length == 0)
                return;

            var message = "Are you sure you want to remove the selected tags from all objects?";
            var result = MessageBox.Show(this, message, "Delete Tag", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result == DialogResult.OK)
            {
                // The job gets the document and whether it uses SDB storage, and runs as a
                // freestanding job after the user confirms.
                var isSDB = m_model.DataModel.Source.StorageType == calnera.browser.image.DocumentStorageType.SDB;
                var job = new RemoveTagJob(m_model.DataModel.Source.Document, isSDB, tagIds);
                Browser.JobManager.schedule(job, JobSchedulingFlags.Freestanding);
            }
        }

        /// <summary>
        /// Works only when exactly one list item is checked. The scope's current tag names are
        /// passed to the dialog along with the old name.
        /// </summary>
        private void renameTagToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selection = m_listview.CheckedItems.Cast<ListViewItem>().Select(item => item.Text).ToArray();
            if (selection.Length != 1)
                return;

            var document = m_model.Source.Document;
            var factory = m_model.Source.Factory;
            var image = m_model.Source.Image;
            var isSDB = m_model.Source.StorageType == calnera.browser.image.DocumentStorageType.SDB;

            if (factory == null || document == null || image == null)
                return;

            var scopeId = factory.GetScopeID(m_model.DataModel.Source.Image);
            string[] tagNames;
            using (var commands = factory.CreateCommands())
            {
                tagNames = commands.GetTagsForScope(scopeId)
                    .Select(t => t.Name)
                    .ToArray();
            }

            var oldName = selection[0];
            string newName = string.Empty;
            using (var renameTagDialog = new RenameTagDialog())
            {
                renameTagDialog.InitTagNames(oldName, tagNames);
                if (renameTagDialog.ShowDialog(this) == DialogResult.OK)
                {
                    newName = renameTagDialog.TagName;
                }
                else
                {
                    return;
                }
            }
            // A cancelled dialog returns above, and an unchanged name returns here, so no command
            // runs in either case.
            if (oldName == newName)
                return;

            var command = new RenameTagCommand(document, scopeId, oldName, newName)
            {
                UseAnalysisStore = isSDB
            };

            if (Browser.ExecuteCommand(command))
            {
                // After a successful rename, the tag filter becomes just the new name, keeping the
                // current any/all mode.
                m_model.Source.UpdateSelection(sel =>
                    {
                        sel.Tags = new[] { newName };
                        sel.AllTags = m_All.Checked;
                    });
            }
        }

        private void tagContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var count = m_listview.CheckedItems.Count;
            // The menu does not open while nothing is checked. Rename and style are shown only
            // when exactly one tag is checked.
            if (count == 0)
                e.Cancel = true;

            m_renameTagToolStripMenuItem.Visible = (count == 1);
            m_styleTagToolStripMenuItem.Visible = (count == 1);
        }

        private void styleTagToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selection = m_listview.CheckedItems.Cast<ListViewItem>().Select(item => item.Text).ToArray();
            if (selection.Length != 1)
                return;

            var tagName = selection[0];
            // Runs the named action with the viewer context and the single checked tag name.
            BrowserUI.ActionManager.runActionWithLogging("calnera.objectstoreui.wpf.actions.CreateTagStyle", ViewerContext, tagName, "objects_dialog");
        }

        private void m_showInViewer_SelectionChanged(BrowserControls.SegmentedControl.SegmentedControl sender, BrowserControls.SegmentedControl.SelectionChangedEventArgs args)
        {
            bool showOnlySelected = m_showInViewer.SelectedIndex == 1;
            ApplyShowInViewer( showOnlySelected );
        }

        private void ApplyShowInViewer( bool showOnlySelected )
        {
            // Does nothing while updates are suspended or when there is no viewer or stack view
            // model. The settings are read, changed and assigned back only when the value differs.
            if (m_suspendUpdate != 0 || ViewerContext == null)
                return;
            var stackViewModel = ViewerContext.getStackViewModel();
            if (stackViewModel == null)
                return;

            var objectSettings = stackViewModel.ObjectSettings;
            if ( objectSettings.ShowOnlySelected != showOnlySelected )
            {
                objectSettings.ShowOnlySelected = showOnlySelected;
                stackViewModel.ObjectSettings = objectSettings;
            }
        }
    }
}
