/*
 * Property model for a list of tag entries edited as ItemModel rows; rows this model creates or
 * receives through SelectedTags use it as their validator. The model watches the current
 * collection for added or removed rows and for property changes inside rows. Each such event
 * reruns ValidateValue and re-announces the collection and its text form, and added or removed
 * rows also re-announce whether a row may be removed. ValidateValue puts one error on SelectedTags
 * when there are fewer rows than MinimumNumberOfInputs or any row has errors. Rows come from the
 * add and remove commands, from replacing the collection, or from parsing a semicolon-separated
 * string.
 */
using System.Windows.Controls;
using System.Windows.Input;
using calnera.analysis.ui.wpf.collections;
using calnera.analysisoperations.util;
using Vision.Wpf.Controls;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Describes an input property model that allows several tag inputs.
    /// </summary>
    public class TagsPropertyModel : PropertyModelBase, IItemModelValidator
    {
        /// <summary>
        /// A literal entry that IsValid rejects together with other patterns when wildcards are
        /// off.
        /// </summary>
        public const string ALLTAGS = @"[all tags]";

        /// <summary>
        /// Null only until the constructor assigns a collection through SelectedTags, which is the
        /// step that attaches the handlers.
        /// </summary>
        private ObservablePropertyChangeCollection<ItemModel> m_selectedTags = null!;
        private string[] m_availableTags = [];
        private string m_tagType = "tag";
        private bool m_supportsWildcards = true;
        private int m_minimumNumberOfTags = 1;

        public TagsPropertyModel()
        {
            AddItemCommand = RelayCommand.Create(AddItem_Execute);
            RemoveItemCommand = RelayCommand.Create<ItemModel>(RemoveItem_Execute);
            SelectedTags = new ObservablePropertyChangeCollection<ItemModel>();

            ValidateValue();
        }

        public ObservablePropertyChangeCollection<ItemModel> SelectedTags
        {
            get
            {
                return m_selectedTags;
            }
            set
            {
                if (ReferenceEquals(value, SelectedTags))
                {
                    return;
                }

                // Handlers are detached before the old collection is cleared, so clearing it
                // raises nothing on this model.
                if (m_selectedTags != null)
                {
                    m_selectedTags.CollectionChanged -= OnSelectedTagsChanged;
                    m_selectedTags.ItemPropertyChanged -= OnSelectedTagsItemChanged;
                    m_selectedTags.Clear();
                }

                // A null value is replaced by a new empty collection, so SelectedTags is never
                // null after construction.
                m_selectedTags = value ?? new();

                // Only rows already in the collection get this model as validator here;
                // AddItem_Execute sets it on each row it creates.
                foreach (var item in m_selectedTags)
                {
                    item.Validator = this;
                }

                m_selectedTags.CollectionChanged += OnSelectedTagsChanged;
                m_selectedTags.ItemPropertyChanged += OnSelectedTagsItemChanged;

                ValidateValue();
                OnPropertyChanged(nameof(SelectedTags));
                OnPropertyChanged(nameof(ValueAsString));
                OnPropertyChanged(nameof(TagSelectionCanBeRemoved));
            }
        }

        public bool TagSelectionCanBeRemoved
        {
            get
            {
                // True only while there are more rows than the minimum: with a minimum of 1, two
                // rows allow removal and one does not.
                return MinimumNumberOfInputs < SelectedTags.Count;
            }
        }

        public string[] AvailableTags
        {
            get
            {
                return m_availableTags;
            }
            set
            {
                SetProperty(ref m_availableTags, value);
            }
        }

        public string TagType
        {
            get
            {
                return m_tagType;
            }
            set
            {
                SetProperty(ref m_tagType, value);
            }
        }

        public bool SupportsWildcards
        {
            get
            {
                return m_supportsWildcards;
            }
            set
            {
                if (value == m_supportsWildcards)
                {
                    return;
                }

                m_supportsWildcards = value;

                // IsValid depends on this flag, so every row is revalidated first, and the model
                // check then sees their updated errors.
                foreach (var item in m_selectedTags)
                {
                    item.Validate();
                }

                ValidateValue();

                OnPropertyChanged(nameof(SupportsWildcards));
            }
        }

        public int MinimumNumberOfInputs
        {
            get
            {
                return m_minimumNumberOfTags;
            }
            set
            {
                if (value == m_minimumNumberOfTags)
                {
                    return;
                }

                m_minimumNumberOfTags = value;
                ValidateValue();
                OnPropertyChanged(nameof(MinimumNumberOfInputs));
                OnPropertyChanged(nameof(TagSelectionCanBeRemoved));
            }
        }

        /// <inheritdoc />
        public override string ValueAsString
        {
            get
            {
                // The row texts are joined with "; ", so rows a and b give "a; b".
                return string.Join("; ", SelectedTags.Select(t => t.Text));
            }
            set
            {
                ObservablePropertyChangeCollection<ItemModel> selectedTags = [];
                if (!string.IsNullOrEmpty(value))
                {
                    // Entries are split on ';', trimmed, and empty ones dropped: "a; ;b " yields
                    // rows a and b. An empty or null string gives an empty collection.
                    var splits = value.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
                    foreach (var split in splits)
                    {
                        selectedTags.Add(new ItemModel() { Text = split });
                    }
                }
                // The rows are assigned as a new collection, so the setter attaches the handlers,
                // sets this model as their validator and revalidates.
                SelectedTags = selectedTags;
            }
        }

        /// <summary>
        /// Gets the command for adding new items to <see cref="SelectedTags"/>.
        /// </summary>
        public ICommand AddItemCommand { get; }

        /// <summary>
        /// Gets the command for removing items from <see cref="SelectedTags"/>.
        /// </summary>
        public ICommand RemoveItemCommand { get; }

        private void OnSelectedTagsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ValidateValue();
            OnPropertyChanged(nameof(SelectedTags));
            OnPropertyChanged(nameof(ValueAsString));
            OnPropertyChanged(nameof(TagSelectionCanBeRemoved));
        }

        private void OnSelectedTagsItemChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ValidateValue();
            OnPropertyChanged(nameof(SelectedTags));
            OnPropertyChanged(nameof(ValueAsString));
        }

        public ValidationResult IsValid(ItemModel value)
        {
            // With wildcards allowed every entry is valid, empty text included; without them,
            // empty text and any pattern are rejected.
            if (!SupportsWildcards)
            {
                if (string.IsNullOrEmpty(value.Text))
                {
                    return new ValidationResult(false, $"Empty tag is not supported.");
                }

                if (value.Text == ALLTAGS || ObjectStoreRegexHelper.IsAllTagsPattern(value.Text) || ObjectStoreRegexHelper.ContainsPattern(value.Text))
                {
                    return new ValidationResult(false, $"Patterns are not supported.");
                }
            }

            return ValidationResult.ValidResult;
        }

        private void ValidateValue()
        {
            // The count check runs first, so too few rows report that message even when some rows
            // are also invalid.
            if (SelectedTags.Count < MinimumNumberOfInputs)
            {
                SetError(nameof(SelectedTags), $"At least {MinimumNumberOfInputs} {TagType}(s) must be selected.");
            }
            else if (SelectedTags.Any(t => t.HasErrors))
            {
                SetError(nameof(SelectedTags), $"One or more {TagType}s are invalid.");
            }
            else
            {
                ClearErrors(nameof(SelectedTags));
            }
        }

        private void AddItem_Execute()
        {
            if (AvailableTags != null)
            {
                // Offers the first available tag not yet used: with x and y available and x
                // selected, this adds y.
                string? notYetSelected = AvailableTags.FirstOrDefault(tag => SelectedTags.All(selected => selected.Text != tag));
                if (notYetSelected != null)
                {
                    SelectedTags.Add(new ItemModel() { Text = notYetSelected, Validator = this });
                    return;
                }
            }

            // When every available tag is taken or none exist, the new row is "*" with wildcards
            // and empty text otherwise; IsValid rejects the empty text until it is edited.
            if (SupportsWildcards)
            {
                SelectedTags.Add(new ItemModel() { Text = @"*", Validator = this });
            }
            else
            {
                SelectedTags.Add(new ItemModel() { Text = string.Empty, Validator = this });
            }
        }

        private void RemoveItem_Execute(ItemModel? itemModel)
        {
            if (itemModel != null)
            {
                SelectedTags.Remove(itemModel);
            }
        }
    }
}
