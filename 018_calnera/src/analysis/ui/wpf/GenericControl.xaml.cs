/*
 * Code-behind for a user control whose Items element gets data templates added at run time. A
 * template is added either by merging a resource dictionary loaded from a URI or by registering
 * one template under its key.
 */
using System.Windows;
using System.Windows.Controls;

using calnera.analysis.core;

using calnera.analysis.utils;
using calnera.analysis.ui.wpf;
// using calnera.analysis.portable; (no such namespace; nothing of it is used here)

namespace calnera.analysis.ui.wpf
{
    public partial class GenericControl : UserControl
    {
        public GenericControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each call adds another merged dictionary; on duplicate keys, dictionaries added later
        /// take precedence.
        /// </summary>
        public void AddDataTemplate(System.Uri resourceDictionaryUri)
        {
            Items.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = resourceDictionaryUri });
        }

        public void AddDataTemplate(DataTemplateKey key, DataTemplate template)
        {
            // Add throws if the key is already present in these resources.
            Items.Resources.Add (key, template);
        }
    }
}
