/*
 * Shows a content control with a second slot, LabelContent, next to its usual Content; both are
 * laid out by the default style registered for this control type.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

// ReSharper disable once CheckNamespace
namespace Zenlelio.PA.App.UI.Views.Controls
{
    [ExcludeFromCodeCoverage]
    public class MetroLabelControl : ContentControl
    {
        #region Constants and Fields

        /// <summary>
        /// The label content property.
        /// </summary>
        public static readonly DependencyProperty LabelContentProperty =
            DependencyProperty.Register(nameof(LabelContent),
                                        typeof(object),
                                        typeof(MetroLabelControl),
                                        new PropertyMetadata(default(object)));
        #endregion

        #region Construcors and Destructors

        /// <summary>
        /// Overriding the default style key makes WPF look up the theme style keyed by this type;
        /// without it the control would take ContentControl's style, and LabelContent would never
        /// appear.
        /// </summary>
        static MetroLabelControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroLabelControl),
                                                     new FrameworkPropertyMetadata(typeof(MetroLabelControl)));
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the label content.
        /// </summary>
        public object LabelContent
        {
            // Typed as object, so no cast is needed; it holds null until set.
            get => this.GetValue(LabelContentProperty);
            set => this.SetValue(LabelContentProperty, value);
        }
        #endregion
    }
}
