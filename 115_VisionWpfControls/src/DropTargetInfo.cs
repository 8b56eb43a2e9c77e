using System.Windows;

namespace Vision.Wpf.Controls
{
    /// <summary>
    /// Provides information about a drag-and-drop operation target.
    /// </summary>
    public class DropTargetInfo
    {
        /// <summary>
        /// Attached flag that marks an element as a drop target. It defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached(
                "IsDropTarget",
                typeof(bool),
                typeof(DropTargetInfo),
                new PropertyMetadata(false));

        public static bool GetIsDropTarget(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDropTargetProperty, value);
        }

        /// <summary>
        /// Gets or sets the item being dragged.
        /// </summary>
        public object SourceItem { get; set; }

        /// <summary>
        /// Gets or sets the item which is a potential target for the dragged item.
        /// </summary>
        public object TargetItem { get; set; }
    }
}
