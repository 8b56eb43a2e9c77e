/*
 * Code-behind for a WPF user control whose constructor only loads its markup-defined layout
 * through InitializeComponent.
 */
using calnera.browser.objectclassification.model;
using System.Windows.Controls;

namespace calnera.browser.objectclassification.ui
{
    /// <summary>
    /// Interaction logic for ObjectItem.xaml
    /// </summary>
    public partial class ObjectItem : UserControl
    {
        public ObjectItem()
        {
            InitializeComponent();
        }
    }
}
