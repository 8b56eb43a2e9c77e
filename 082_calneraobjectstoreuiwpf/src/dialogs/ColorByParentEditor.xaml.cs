using System.Windows.Controls;

namespace calnera.objectstoreui.wpf.dialogs;

/// <summary>
/// UserControl to edit ColorByParent styles
/// </summary>
public partial class ColorByParentEditor : UserControl
{
    /// <summary>
    /// Editor with no code-behind logic beyond loading its XAML.
    /// </summary>
    public ColorByParentEditor()
    {
        InitializeComponent();
    }
}
