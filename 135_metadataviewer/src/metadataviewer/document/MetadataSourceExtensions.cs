/*
 * Factory helpers that build plain, dialog-edited and inline-edited view items whose Category is
 * the owning source's Name, plus a formatter for lengths. The overloads that take no value
 * delegate to the full overloads with a null value.
 */
using metadataviewer.model;
using System;

namespace metadataviewer.document
{
    static class MetadataSourceExtensions
    {
        public static ViewItem NewItem(this IMetadataSource source, string name, string value=null)
        {
            return new ViewItem
            {
                Category = source.Name,
                Name = name,
                Content = value
            };
        }
        /// <summary>
        /// Content stays null here; the edit action later receives the viewer context and the item
        /// itself.
        /// </summary>
        public static EditViewItem NewEditItem(this IMetadataSource source, string name, Action<calnera.browser.ViewerContext, ViewItem> action, calnera.ImageAbstraction.Modifications requiredModifications = 0)
        {
            return source.NewEditItem(name, null, action, requiredModifications);
        }
        public static EditViewItem NewEditItem(this IMetadataSource source, string name, string value, Action<calnera.browser.ViewerContext, ViewItem> onEdit,  calnera.ImageAbstraction.Modifications requiredModifications = 0)
        {
            return new EditViewItem(onEdit)
            {
                Category = source.Name,
                Name = name,
                Content = value,
                RequiredModifications = requiredModifications
            };
        }
        public static InlineEditViewItem NewInlineEditItem(this IMetadataSource source, string name, Action<calnera.browser.ViewerContext, ViewItem> onApply, calnera.ImageAbstraction.Modifications requiredModifications = 0)
        {
            return source.NewInlineEditItem(name, null, onApply, requiredModifications);
        }
        public static InlineEditViewItem NewInlineEditItem(this IMetadataSource source, string name, string value, Action<calnera.browser.ViewerContext, ViewItem> onApply, calnera.ImageAbstraction.Modifications requiredModifications = 0)
        {
            var newItem = new InlineEditViewItem(onApply)
            {
                Category = source.Name,
                Name = name,
                RequiredModifications = requiredModifications
            };

            // A null value skips SetAllContent, so the item keeps whatever content its constructor
            // gave it.
            if (value != null)
                newItem.SetAllContent(value);

            return newItem;
        }

        public static string Formated(this calnera.units.Length length)
        {
            // findBestUnitItem picks a unit and returns the length rescaled to it through value.
            // The format keeps up to fifteen decimals and drops trailing zeros, so 2.5 prints as
            // "2.5" and 512 as "512", followed by a space and the unit symbol.
            var unit = calnera.units.text.UnitConverter.findBestUnitItem(length.Value, calnera.units.KnownMeasureInfos.Length, out double value);
            return value.ToString("0.###############") + " " + unit.Symbol;
        }
    }
}
