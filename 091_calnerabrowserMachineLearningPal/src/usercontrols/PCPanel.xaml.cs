/*
 * Code-behind for a panel that keeps its class list from being left without a selection while the
 * list still holds items.
 */
namespace calnera.browser.MachineLearningPalette.usercontrols {
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PCPanel.xaml
    /// </summary>
    public partial class PCPanel : UserControl {
        public PCPanel() {
            this.InitializeComponent();
        }

        /// <summary>
        /// When the selection clears, the item just deselected is restored if still listed,
        /// otherwise the first item is selected; removing the selected class selects item 0.
        /// </summary>
        private void classList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (classList.SelectedItem == null) {
                if (classList.Items != null && classList.Items.Count > 0) {
                    if (e.RemovedItems.Count > 0 && classList.Items.Contains(e.RemovedItems[0]))
                        classList.SelectedItem = e.RemovedItems[0];
                    else
                        classList.SelectedItem = classList.Items[0];
                }
            }
        }
    }
}
