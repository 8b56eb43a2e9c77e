/*
 * User control that exposes a bindable Tools sequence of tool models for its XAML to show; the
 * constructor only loads that XAML.
 */
using calnera.analysis.ui.wpf.tools;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Interaction logic for ToolsControl.xaml
    /// </summary>
    public partial class ToolsControl : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Registered without metadata, so the default is null and no change callback runs; WPF
        /// bindings set the dependency property directly, not through the wrapper below.
        /// </summary>
        public static readonly DependencyProperty ToolsProperty =
            DependencyProperty.Register("Tools", typeof(IEnumerable<IToolModel>), typeof(ToolsControl));

        #endregion // Dependency Properties

        #region Public Properties

        public IEnumerable<IToolModel> Tools
        {
            get { return (IEnumerable<IToolModel>)GetValue(ToolsProperty); }
            set { SetValue(ToolsProperty, value); }
        }

        #endregion // Public Properties

        public ToolsControl()
        {
            InitializeComponent();
        }
    }
}
