/*
 * Holds a named list of categories for binding and raises change notifications when its name or
 * list is replaced. The constructor also decides whether each category's heading is shown.
 */
using System.Collections.Generic;

namespace metadataviewer.model
{
    internal class CategoryListViewModel : PropertyChangedSource
    {
        #region Constructors

        public CategoryListViewModel()
        {
            Name = string.Empty;
            Categories = new List<ViewCategory>();
        }

        public CategoryListViewModel(string name, ICollection<ViewCategory> categories)
        {
            // Null arguments become an empty name and an empty list, so Name and Categories are
            // never null.
            Name = name ?? string.Empty;
            Categories = categories ?? new List<ViewCategory>();

            // Headings are shown only when there is more than one category: one category gives
            // ShowName false, three give true for all three. This overwrites ShowName on the
            // caller's ViewCategory objects.
            bool showName = Categories.Count > 1;
            foreach (var category in Categories)
            {
                category.ShowName = showName;
            }
        }
        #endregion Constructors

        #region Properties

        public string Name { get => m_name; private set { if (m_name != value) { m_name = value; OnPropertyChanged(nameof(Name)); } } }

        public ICollection<ViewCategory> Categories
        {
            get => m_categories; private set
            {
                // Reference comparison: assigning a different collection with equal contents still
                // raises the notification.
                if (m_categories != value)
                {
                    m_categories = value;
                    OnPropertyChanged(nameof(Categories));
                }
            }
        }

        #endregion Properties

        #region Fields

        private string m_name;
        private ICollection<ViewCategory> m_categories;

        #endregion Fields
    }
}
