/*
 * Chooses a WPF data template for a metadata item by its runtime type. When the matching template
 * property is not set, or the type is not recognized, it falls back to DefaultTemplate.
 */
using System.Windows;
using System.Windows.Controls;

using metadataviewer.model;

namespace metadataviewer.controls
{
    class MetadataItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate EditTemplate { get; set; }
        public DataTemplate ChannelTemplate { get; set; }
        public DataTemplate InlineEditTemplate { get; set; }
        public DataTemplate XmlTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The checks run in order, so an item that matches more than one of these types gets
            // the template of the earliest match.
            if (item is ChannelViewItem)
                return ChannelTemplate ?? DefaultTemplate;

            if (item is InlineEditViewItem)
                return InlineEditTemplate ?? DefaultTemplate;

            if (item is EditViewItem)
                return EditTemplate ?? DefaultTemplate;

            if (item is XmlViewItem)
                return XmlTemplate ?? DefaultTemplate;

            return DefaultTemplate;
        }
    }
}
