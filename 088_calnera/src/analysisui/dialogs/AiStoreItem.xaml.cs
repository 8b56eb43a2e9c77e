/*
 * Code-behind for one AI store item view; it only loads its markup.
 */
using System.Windows.Controls;

namespace calnera.analysisui.dialogs
{
    public partial class AiStoreItem : UserControl
    {
        public AiStoreItem()
        {
            this.InitializeComponent();
        }
    }
}
