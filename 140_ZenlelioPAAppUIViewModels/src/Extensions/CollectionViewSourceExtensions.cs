using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace Zenlelio.PA.App.UI.ViewModels.Extensions
{
    /// <summary>
    /// This class provides a way to retrieve an <see cref="ICollectionView"/> based on an <see cref="ObservableCollection{T}"/>.
    /// </summary>
    public static class CollectionViewSourceExtensions
    {
        /// <summary>
        /// Returns WPF's shared default view for this collection. Sorting or filtering applied to
        /// it affects every other binding that uses the default view.
        /// </summary>
        public static ICollectionView AsCollectionView<T>(this ObservableCollection<T> source)
        {
            return CollectionViewSource.GetDefaultView(source);
        }
    }
}
