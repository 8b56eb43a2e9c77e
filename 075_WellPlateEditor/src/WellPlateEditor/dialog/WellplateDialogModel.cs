using calnera.ImageAbstraction;
using Vision.Wpf.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Data;

namespace WellPlateEditor.dialog
{
    class WellplateDialogModel : PropertyChangedModel
    {
        #region members

        bool m_hasError = false;
        bool m_hasWarning = false;
        string m_editorDialogName = DefaultEditorDialogName;
        WellEntryModel m_currentItem = null;
        WellEntryModel m_lastModifiedItem = null;
        string m_currentWellplateType = null;

        ObservableCollection<WellEntryModel> m_items = null;
        ICollectionView m_filteredItems = null;
        string m_filterText = null;
        string m_currentSortOrder = null;

        #endregion

        #region construction

        public WellplateDialogModel()
        {
            // before initializing items
            CurrentSortOrder = SortOrderItems.FirstOrDefault(); // "Image Set";

            Items = new ObservableCollection<WellEntryModel>();

            ResetEntryCommand = new RelayCommand(ResetEntry_Execute, ResetEntry_CanExecute);
        }

        public void InitializeItems(IEnumerable<WellEntryModel> items)
        {
            // The selection is captured by id before the collection is replaced, because the new
            // collection holds different instances; the same image set is selected again in the
            // new list, or nothing if its id is missing.
            string imagesetId = this.CurrentItem?.ImagesetId;

            // The Items setter also rebuilds the view, filter, sort and flags, so the following
            // assignment of m_filteredItems yields the same default view again.
            Items = new ObservableCollection<WellEntryModel>(items);
            m_filteredItems = CollectionViewSource.GetDefaultView(Items);

            SetCurrentItem(imagesetId);

            // Flags are computed by the Items setter before validation runs, so they are
            // computed again once validation has finished.
            ValidateAll();
            UpdateWarningOrError();
        }

        public void InitializeWellplateType(int count)
        {
            // A count that matches no standard plate definition falls back to "Auto", so an
            // unknown plate size never leaves the selection empty.
            CurrentWellplateType = WellplateTypeItems.FirstOrDefault((string t) => t.Equals(count.ToString())) ?? WellplateTypeAuto;
        }

        #endregion

        #region commands

        /// <summary>
        /// Get the command that resets the current item.
        /// </summary>
        public ICommand ResetEntryCommand { get; }

        /// <summary>
        /// Get or set the clear all well entries command.
        /// </summary>
        public ICommand ClearAllCommand { get; set; }

        /// <summary>
        /// Get or set the auto-fill command.
        /// </summary>
        public ICommand AutoAssignCommand { get; set; }

        /// <summary>
        /// Get or set the command to save changes and close the dialog, setting the dialog result to true.
        /// </summary>
        public ICommand SaveChangesCommand { get; set; }

        /// <summary>
        /// Get or set the command to close the dialog and discard changes, setting the dialog result to false.
        /// </summary>
        public ICommand RevertChangesCommand { get; set; }

        #endregion

        #region current item

        /// <summary>
        /// Get or set the currently selected item. 
        /// </summary>
        public WellEntryModel CurrentItem
        {
            get { return m_currentItem; }
            set
            {
                if (m_currentItem != value)
                {
                    if (m_currentItem != null)
                    {
                        // Unsubscribing from the previous entry keeps edits to an entry that is no
                        // longer selected from being reported as the last modified item.
                        m_currentItem.PropertyChanged -= CurrentItem_PropertyChanged;
                    }

                    m_currentItem = value;

                    if (m_currentItem != null)
                    {
                        m_currentItem.PropertyChanged += CurrentItem_PropertyChanged;
                    }

                    OnPropertyChanged(nameof(CurrentItem));
                }
            }
        }

        /// <summary>
        /// Called when the currently selected item has changed.  
        /// </summary>
        private void CurrentItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of WellDescriptor triggers revalidation, because that is the only
            // field the duplicate check compares.
            if ((sender is WellEntryModel entry) && (e.PropertyName == nameof(WellEntryModel.WellDescriptor)))
            {
                this.LastModifiedItem = entry;
            }
        }

        /// <summary>
        /// Sets the current item, based upon its imageset id.
        /// </summary>
        public void SetCurrentItem(string imagesetId)
        {
            this.CurrentItem = this.FindItem(imagesetId);
        }

        /// <summary>
        /// Finds a well entry by its imageset id.
        /// </summary>
        public WellEntryModel FindItem(string imagesetId)
        {
            if (string.IsNullOrEmpty(imagesetId))
            {
                return null;
            }

            return m_items.FirstOrDefault(x =>
            {
                if (x.ImagesetId != imagesetId) return false;
                return true;
            });
        }

        #endregion

        #region editor dialog name

        public static string DefaultEditorDialogName { get => "Well Plate Editor"; }

        /// <summary>
        /// Gets or sets the window title.
        /// </summary>
        public string EditorDialogName
        {
            get { return m_editorDialogName; }
            set
            {
                // Null is ignored, so the title can never be cleared.
                if (value == null) return;
                if (value.Equals(m_editorDialogName)) return;
                m_editorDialogName = value;
                OnPropertyChanged(nameof(EditorDialogName));
            }
        }

        #endregion

        #region sorting

        // Maps labels to attribute paths
        private static readonly Dictionary<string, string> m_sortOrderItems = new Dictionary<string, string>()
        {
            { "Image Set", "Imageset" },
            { "Well", "WellDescriptor" },
            { "Field", "FieldNumber" },
            { "Name", "Name" },
        };

        /// <summary>
        /// Get the items for the sort order dropdown.
        /// </summary>
        public string[] SortOrderItems
        {
            get { return m_sortOrderItems.Keys.ToArray(); }
        }

        /// <summary>
        /// Get or set the current sort order.
        /// </summary>
        public string CurrentSortOrder
        {
            get { return m_currentSortOrder; }
            set
            {
                m_currentSortOrder = value;
                UpdateSortDescriptions(m_currentSortOrder);
                OnPropertyChanged(nameof(CurrentSortOrder));
            }
        }

        /// <summary>
        /// Get the full property object path used to sort.
        /// </summary>
        private string CurrentSortProperty
        {
            get
            {
                string item;
                // An unknown or null label yields null, which clears the sort without adding a
                // description. A null key would throw in TryGetValue.
                m_sortOrderItems.TryGetValue(CurrentSortOrder, out item);
                return item;
            }
        }

        /// <summary>
        /// Updates the sort descriptions based on the label and value.
        /// </summary>
        private void UpdateSortDescriptions(string sortOrder)
        {
            if (m_filteredItems == null) return;

            m_filteredItems.SortDescriptions.Clear();

            string property = this.CurrentSortProperty;
            
            if (property != null)
            {
                // The value is a property path on the entry, so each mapped name must exist on
                // WellEntryModel or the sort compares nothing.
                m_filteredItems.SortDescriptions.Add(new SortDescription(property, ListSortDirection.Ascending));

                if (m_filteredItems is System.Windows.Data.ListCollectionView view)
                {
                    // Automatically re-sorts after modification. 
                    view.IsLiveSorting = true;
                    // Live sorting is rebuilt for the single current property so that an edit,
                    // such as changing the well, moves the row without a manual refresh.
                    view.LiveSortingProperties.Clear();
                    view.LiveSortingProperties.Add(property);
                }
            }
        }
        
        #endregion

        #region filtering

        /// <summary>
        /// Gets or sets the filter text.
        /// </summary>
        public string FilterText
        {
            get
            {
                return m_filterText;
            }
            set
            {
                // If the new filter text is different, set the new filter text and update the filter.
                if (m_filterText != value)
                {
                    m_filterText = value;
                    UpdateFilter(m_filterText);
                    OnPropertyChanged(nameof(FilterText));
                }
            }
        }

        /// <summary>
        /// Updates the filter for the filtered series items.
        /// </summary>
        private void UpdateFilter(string filterText)
        {
            if (m_filteredItems == null)
                return;

            // The stored field is read rather than the parameter; both hold the same value at
            // every call.
            if (string.IsNullOrEmpty(m_filterText))
            {
                FilteredItems.Filter = null;
            }
            else
            {
                // Matching ignores case and succeeds on a substring of either the label or the
                // image set, e.g. "a1" matches a label "A1 field 2". A null Label or Imageset
                // throws here.
                FilteredItems.Filter = (object w) => ((WellEntryModel)w).Label.IndexOf(m_filterText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                     ((WellEntryModel)w).Imageset.IndexOf(m_filterText, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        #endregion

        #region wellplate type

        public static string WellplateTypeAuto = "Auto";

        /// <summary>
        /// The "Auto" entry always comes first, followed by the plate sizes in the order of the
        /// standard definition keys, e.g. "Auto", "96", "384".
        /// </summary>
        private static readonly string[] m_wellplateTypeItems = new string[] { WellplateTypeAuto }
                                                                .Concat(WellSize.StandardPlateDefinitions.Keys
                                                                .Select((int size) => size.ToString())).ToArray();

        /// <summary>
        /// Get the items for the platetype dropdown.
        /// </summary>
        public string[] WellplateTypeItems
        {
            get { return m_wellplateTypeItems; }
        }

        /// <summary>
        /// Get or set the selected platetype.
        /// </summary>
        public string CurrentWellplateType
        {
            get { return m_currentWellplateType; }
            set
            {
                if (m_currentWellplateType != value)
                {
                    m_currentWellplateType = value;
                    OnPropertyChanged(nameof(CurrentWellplateType));
                }
            }
        }

        /// <summary>
        /// Get a flag indicating if the selected plate type is 'Auto'.
        /// </summary>
        public bool IsWellplateTypeAuto
        {
            get { return WellplateTypeAuto.Equals(CurrentWellplateType); }
        }

        /// <summary>
        /// Get the well plate count of the currently selected well plate type item.
        /// </summary>
        public int CurrentWellplateTypeCount
        {
            get
            {
                if (IsWellplateTypeAuto)
                {
                    // Zero stands for no fixed plate size; an unparsable value also yields zero.
                    return 0;
                }

                int count;
                if (Int32.TryParse(CurrentWellplateType, out count))
                {
                    return count;
                }

                return 0;
            }
        }

        #endregion

        #region items

        /// <summary>
        /// Get or set the topology items.
        /// </summary>
        public ObservableCollection<WellEntryModel> Items
        {
            get { return m_items; }
            set
            {
                if (m_items != value)
                {
                    if (m_items != null)
                    {
                        m_items.CollectionChanged -= Items_CollectionChanged;
                    }

                    m_items = value;
                    // The default view is shared per source collection, so every binding to
                    // FilteredItems sees the same filter and sort.
                    m_filteredItems = CollectionViewSource.GetDefaultView(m_items);

                    // The filter and sort are applied again because the new collection has a new
                    // default view that does not carry the old settings.
                    this.UpdateFilter(this.m_filterText);
                    this.UpdateSortDescriptions(this.CurrentSortOrder);

                    if (m_items != null)
                    {
                        m_items.CollectionChanged += Items_CollectionChanged;
                    }

                    OnPropertyChanged(nameof(Items));
                    OnPropertyChanged(nameof(FilteredItems));

                    UpdateWarningOrError();
                }
            }
        }

        /// <summary>
        /// Notifies of collection change
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateWarningOrError();
        }

        /// <summary>
        /// Get the in-memory, filtered items collection.
        /// </summary>
        public ICollectionView FilteredItems
        {
            get { return m_filteredItems; }
        }

        /// <summary>
        /// Get or set the last modified well entry.
        /// </summary>
        public WellEntryModel LastModifiedItem
        {
            get { return m_lastModifiedItem; }
            set
            {
                // A null value throws on the HasError check below; both callers pass a non-null
                // entry.
                m_lastModifiedItem = value;

                // Other entries are revalidated only when the modified entry is itself free of
                // errors, so a conflict that has just appeared is not undone by rechecking entries
                // first. The modified entry is validated last, after the entries it may have
                // conflicted with.
                if (!m_lastModifiedItem.HasError)
                {
                    // Revalidate all entries with an error (other than the last modified item).
                    foreach (WellEntryModel i in Items.Where(i => (i.HasError && i != m_lastModifiedItem)))
                    {
                        // An entry that was flagged only because it collided with the modified
                        // entry loses its error once that entry moves to another well.
                        Validate(i);
                    }
                    // Validating the modified entry itself flags it when its new well is already
                    // taken by another entry.
                    Validate(m_lastModifiedItem);
                }

                UpdateWarningOrError();

                OnPropertyChanged(nameof(LastModifiedItem));
            }
        }

        /// <summary>
        /// Validate the well plate entry for duplicate well and field combinations.
        /// </summary>
        /// <param name="wellEntry">The entry to check for duplicates.</param>
        private void Validate(WellEntryModel wellEntry)
        {
            if (wellEntry == null || wellEntry.WellDescriptor == null)
                return;

            // An entry is a duplicate when any other entry with a descriptor shares its Position;
            // entries without a descriptor are never compared, so clearing a well removes it from
            // the check.
            if (Items
               .Where(w => w != wellEntry && w.WellDescriptor != null && w.WellDescriptor.Position == wellEntry.WellDescriptor.Position)
               .Any())
            {
                wellEntry.SetError(ErrorCode.WellEntryAlreadyExists);
            }
            else
            {
                // Only the duplicate error is cleared here, so an error set for any other reason
                // survives revalidation.
                if (wellEntry.ErrorCode == ErrorCode.WellEntryAlreadyExists)
                {
                    wellEntry.SetError(ErrorCode.NoError);
                }
            }
        }

        /// <summary>
        /// Validate all items in the collection, updating warning and/or error flags.
        /// </summary>
        private void ValidateAll()
        {
            foreach (WellEntryModel i in Items)
            {
                Validate(i);
            }
        }

        #endregion

        #region warning/ error

        public bool HasError => m_hasError;

        public bool HasWarning => m_hasWarning;

        /// <summary>
        /// Update the warning and/or error flags if any item has a warning and/or error.
        /// </summary>
        private void UpdateWarningOrError()
        {
            bool hasWarning = false;
            bool hasError = false;

            // Once an error is found the loop stops, so a warning on a later entry is not
            // recorded; the warning flag is only meaningful while there is no error.
            foreach (var i in m_items)
            {
                if (i.HasError)
                {
                    hasError = true;
                    break;
                }

                if (i.HasWarning)
                {
                    hasWarning = true;
                }
            }

            // Change events are raised only when a flag actually changes, to avoid redundant
            // updates to the bindings.
            if (m_hasWarning != hasWarning)
            {
                m_hasWarning = hasWarning;
                OnPropertyChanged(nameof(HasWarning));
            }

            if (m_hasError != hasError)
            {
                m_hasError = hasError;
                OnPropertyChanged(nameof(HasError));
            }
        }

        #endregion

        #region reset entry command methods

        /// <summary>
        /// Determine if the current well entry can be reset.
        /// </summary>
        /// <param name="parameter">Same well entry item or instance that was passed to <see cref="ResetEntry_Execute(object)"/>.</param>
        private bool ResetEntry_CanExecute(object parameter)
        {
            // The command is enabled only for entries that report modifications; any other
            // parameter disables it.
            if (parameter is WellEntryModel item && item.IsModified)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reset the current item model to its original properties. The item IDs will remain but the well descriptor, name and label will be removed.
        /// </summary>
        /// <param name="parameter">Same well entry item or instance that was passed to <see cref="ResetEntry_CanExecute(object)"/>.</param>
        private void ResetEntry_Execute(object parameter)
        {
            if (parameter is WellEntryModel item)
            {
                item.Reset();
                // Assigning the reset entry runs duplicate validation again, since reset removes
                // the well descriptor and may resolve a conflict with another entry.
                LastModifiedItem = item;
            }
        }

        #endregion

    }
}
