/*
 * Chooses a template for an item by walking up the visual tree from its container. Inside a combo
 * box item it uses the dropdown template; otherwise it uses the selection template.
 */
using calnera.analysis.core;

using System.Windows;
using calnera.analysis.utils;
using System.Windows.Controls;
using System.Windows.Media;
using calnera.ImageAbstraction;
using calnera.browser;
// using calnera.analysis.portable; (not in this code base; nothing of it is used here)

namespace calnera.analysis.ui.wpf
{
    public sealed class AnalysisOptionItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DropdownTemplate { get; set; }
        public DataTemplate SelectionTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return HasAncestor<ComboBoxItem, ComboBox>(container)
                ? DropdownTemplate
                : SelectionTemplate;
        }

        /// <summary>
        /// Checks the element itself first and then each parent. Reaching a TEarlyStop before any
        /// TTarget ends the walk with false, so content under a ComboBox that is not in one of its
        /// items gets SelectionTemplate. Reaching the root also gives false.
        /// </summary>
        private static bool HasAncestor<TTarget, TEarlyStop>(DependencyObject element)
            where TTarget : DependencyObject
            where TEarlyStop : DependencyObject
        {
            while (element != null)
            {
                if (element is TTarget)
                {
                    return true;
                }

                if (element is TEarlyStop)
                {
                    break;
                }

                element = VisualTreeHelper.GetParent(element);
            }

            return false;
        }
    }
}
