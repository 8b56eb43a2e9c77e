/*
 * Extends ComboBox with a SelectionItemTemplate dependency property, null by default, and gives
 * the control its own default style key. Its theme template can then read a DataTemplate separate
 * from the item template.
 */
using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Controls
{
    public class CustomSelectionComboBox : ComboBox
    {

		public static readonly DependencyProperty SelectionItemTemplateProperty = DependencyProperty.Register(
		  "SelectionItemTemplate", typeof(DataTemplate), typeof(CustomSelectionComboBox), new FrameworkPropertyMetadata(null));

		static CustomSelectionComboBox()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomSelectionComboBox), new FrameworkPropertyMetadata(typeof(CustomSelectionComboBox)));
		}

		public DataTemplate SelectionItemTemplate
		{
			get => (DataTemplate)GetValue(SelectionItemTemplateProperty);
			set => SetValue(SelectionItemTemplateProperty, value);
		}
	}
}
