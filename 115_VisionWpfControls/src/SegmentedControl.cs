using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Vision.Wpf.Controls.Automation;

namespace Vision.Wpf.Controls
{
    /// <summary>
    /// Row of segments of which one is selected; a click on a segment selects its item.
    /// </summary>
    public class SegmentedControl : Selector
    {
        static SegmentedControl()
        {
            var factory = new FrameworkElementFactory(typeof(StackPanel));
            factory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var panel = new ItemsPanelTemplate(factory);
            panel.Seal();
            ItemsPanelProperty.OverrideMetadata(typeof(SegmentedControl), new FrameworkPropertyMetadata(panel));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new SegmentItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is SegmentItem;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SegmentedControlAutomationPeer(this);
        }

        internal void SelectContainer(SegmentItem container)
        {
            object item = ItemContainerGenerator.ItemFromContainer(container);
            if (item == DependencyProperty.UnsetValue)
                item = container;
            SelectedItem = item;
        }
    }

    /// <summary>
    /// One segment of a SegmentedControl; IsSelected follows the control's selection.
    /// </summary>
    public class SegmentItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty =
            Selector.IsSelectedProperty.AddOwner(typeof(SegmentItem));

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (ItemsControl.ItemsControlFromItemContainer(this) is SegmentedControl owner)
            {
                owner.SelectContainer(this);
                e.Handled = true;
            }
        }
    }
}
