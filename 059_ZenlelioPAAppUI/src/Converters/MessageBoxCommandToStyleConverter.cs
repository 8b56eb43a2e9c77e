/*
 * Picks a button style for a MessageBoxCommand from its Primary and Destructive flags and reads
 * that style from application resources. EnsureAllStylesExist checks ahead of time that all four
 * style keys resolve. A missing style is then reported by that check rather than when a dialog
 * first renders.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Zenlelio.PA.App.UI.ViewModels.Shared;

namespace Zenlelio.PA.App.UI.Converters
{
    public class MessageBoxCommandToStyleConverter : IValueConverter
    {
        private const string StyleButtonPrimary = "Style.Button.Primary";
        private const string StyleButtonPrimaryDestructive = "Style.Button.Primary.Destructive";
        private const string StyleButtonDefault = "Style.Button.Default";
        private const string StyleButtonDefaultDestructive = "Style.Button.Default.Destructive";

        internal static void EnsureAllStylesExist()
        {
            FindResourceOrThrow(StyleButtonPrimary);
            FindResourceOrThrow(StyleButtonPrimaryDestructive);
            FindResourceOrThrow(StyleButtonDefault);
            FindResourceOrThrow(StyleButtonDefaultDestructive);
        }

        /// <summary>
        /// FindResource throws when the key is not found, and the null check covers a resource
        /// stored as null. Both paths, and any other failure, end in the same exception naming the
        /// key, which replaces the original exception.
        /// </summary>
        private static void FindResourceOrThrow(string resourceName)
        {
            try
            {
                if (Application.Current.FindResource(resourceName) == null)
                {
                    throw new Exception($"Style for {resourceName} is missing.");
                }
            }
            catch
            {
                throw new Exception($"Style for {resourceName} is missing.");
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // The two flags give four cases. Primary without Destructive gets
            // Style.Button.Primary, and Primary with Destructive gets
            // Style.Button.Primary.Destructive. The non-primary pair maps the same way onto the
            // two Default styles.
            if (value is MessageBoxCommand mbc)
            {
                if (mbc.Primary)
                {
                    if (!mbc.Destructive)
                    {
                        return Application.Current.FindResource(StyleButtonPrimary);
                    }

                    return Application.Current.FindResource(StyleButtonPrimaryDestructive);
                }
                else
                {
                    if (!mbc.Destructive)
                    {
                        return Application.Current.FindResource(StyleButtonDefault);
                    }

                    return Application.Current.FindResource(StyleButtonDefaultDestructive);
                }
            }

            // Any value that is not a MessageBoxCommand, null included, throws.
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
