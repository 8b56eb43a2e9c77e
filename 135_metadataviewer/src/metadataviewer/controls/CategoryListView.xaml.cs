/*
 * Code-behind for a user control that loads its XAML layout in the constructor and exposes a Model
 * property that only the class itself can assign.
 */
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using metadataviewer.model;
using System.Windows;
using System.Windows.Controls;
using calnera.browser;

namespace metadataviewer.controls
{
    /// <summary>
    /// Interaction logic for CategoryListView.xaml
    /// </summary>
    internal partial class CategoryListView : UserControl
    {
        public CategoryListViewModel Model { get; private set; }

        public CategoryListView()
        {
            InitializeComponent();
        }
    }
}
