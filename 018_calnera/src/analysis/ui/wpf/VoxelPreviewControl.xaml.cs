/*
 * Code-behind for a user control that only loads its markup-defined content.
 */
using System.Windows.Controls;

namespace calnera.analysis.ui.wpf
{
    public partial class VoxelPreviewControl : UserControl
    {
        public VoxelPreviewControl()
        {
            InitializeComponent();
        }
    }
}
