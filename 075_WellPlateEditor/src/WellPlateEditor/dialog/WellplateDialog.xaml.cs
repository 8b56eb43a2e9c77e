/*
 * Sets up a resizable two-column dialog window with fixed minimum sizes and a minimum width for
 * the left column. The left column's maximum follows the grid width so the right column keeps
 * room. The dialog closes on request and opens context help.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Vision.Wpf.Controls;
using BrowserControls;

namespace WellPlateEditor.dialog
{
    /// <summary>
    /// Interaction logic for WellplateDialog.xaml
    /// </summary>
    public partial class WellplateDialog : VisionWindow
    {
        private const double MinWidth_LeftColum = 250.0;
        private const double MinWidth_RightColumn = 140.0;
        private const double MinWidth_Window = 400.0;
        
        public WellplateDialog()
        {
            InitializeComponent();
            
            // set dialog properties
            MinWidth = MinWidth_Window;
            MinHeight = MinWidth_Window;
            SupressWmHelp = true;
            
            m_leftColum.MinWidth = MinWidth_LeftColum;
        }
        
        private void OnGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Caps the left column so that at least 140 units remain on the right: a 600-wide grid
            // allows up to 460, and Math.Max keeps the cap at 0 for grids narrower than 140.
            m_leftColum.MaxWidth = Math.Max(0, e.NewSize.Width - MinWidth_RightColumn);
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ContextHelpProvider.ShowHelp(8022);
        }
        
    }
}
