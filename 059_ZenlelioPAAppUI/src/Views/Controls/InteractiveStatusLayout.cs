using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

// ReSharper disable once CheckNamespace
namespace Zenlelio.PA.App.UI.Views.Controls
{
    /// <summary>
    /// A templated control with no code behaviour; its look comes from the default style that the
    /// static constructor links to.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class InteractiveStatusLayout : Control
    {
        #region Constants and Fields

        /// <summary>
        /// The settings command property.
        /// </summary>
        public static readonly DependencyProperty SettingsCommandProperty =
            DependencyProperty.Register(nameof(SettingsCommand),
                                        typeof(ICommand),
                                        typeof(InteractiveStatusLayout),
                                        new PropertyMetadata(default(object)));

        /// <summary>
        /// The close command property.
        /// </summary>
        public static readonly DependencyProperty CloseCommandProperty =
            DependencyProperty.Register(nameof(CloseCommand),
                                        typeof(ICommand),
                                        typeof(InteractiveStatusLayout),
                                        new PropertyMetadata(default(object)));

        /// <summary>
        /// The icon source property.
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty =
            DependencyProperty.Register(nameof(IconSource),
                                        typeof(ImageSource),
                                        typeof(InteractiveStatusLayout),
                                        new PropertyMetadata(default(object)));

        /// <summary>
        /// The header template property.
        /// </summary>
        public static readonly DependencyProperty HeaderTemplateProperty =
            DependencyProperty.Register(nameof(HeaderTemplate),
                                        typeof(DataTemplate),
                                        typeof(InteractiveStatusLayout),
                                        new PropertyMetadata(default(object)));

        /// <summary>
        /// The body template property.
        /// </summary>
        public static readonly DependencyProperty BodyTemplateProperty =
            DependencyProperty.Register(nameof(BodyTemplate),
                                        typeof(DataTemplate),
                                        typeof(InteractiveStatusLayout),
                                        new PropertyMetadata(default(object)));

        /// <summary>
        /// The footer template property.
        /// </summary>
        public static readonly DependencyProperty FooterTemplateProperty =
            DependencyProperty.Register(nameof(FooterTemplate),
                                        typeof(DataTemplate),
                                        typeof(InteractiveStatusLayout),
                                        new PropertyMetadata(default(object)));

        /// <summary>
        /// The header text property.
        /// </summary>
        public static readonly DependencyProperty HeaderTextProperty =
            DependencyProperty.Register(nameof(HeaderText),
                                        typeof(string),
                                        typeof(InteractiveStatusLayout),
                                        new PropertyMetadata(default(object)));

        /// <summary>
        /// The body text property.
        /// </summary>
        public static readonly DependencyProperty BodyTextProperty =
            DependencyProperty.Register(nameof(BodyText),
                                        typeof(string),
                                        typeof(InteractiveStatusLayout),
                                        new PropertyMetadata(default(object)));

        /// <summary>
        /// The footer text property.
        /// </summary>
        public static readonly DependencyProperty FooterTextProperty =
            DependencyProperty.Register(nameof(FooterText),
                                        typeof(string),
                                        typeof(InteractiveStatusLayout),
                                        new PropertyMetadata(default(object)));

        /// <summary>
        /// The is settings visible property.
        /// </summary>
        public static readonly DependencyProperty IsSettingsVisibleProperty =
            DependencyProperty.Register(nameof(IsSettingsVisible),
                                        typeof(bool),
                                        typeof(InteractiveStatusLayout),
                                        new PropertyMetadata(false));

        /// <summary>
        /// The is close visible property.
        /// </summary>
        public static readonly DependencyProperty IsCloseVisibleProperty =
            DependencyProperty.Register(nameof(IsCloseVisible),
                                        typeof(bool),
                                        typeof(InteractiveStatusLayout),
                                        new PropertyMetadata(false));

        /// <summary>
        /// The body text style property.
        /// </summary>
        public static readonly DependencyProperty BodyTextStyleProperty =
            DependencyProperty.Register(nameof(BodyTextStyle),
                                        typeof(Style),
                                        typeof(InteractiveStatusLayout),
                                        new PropertyMetadata(default(object)));
        #endregion

        #region Construcors and Destructors

        /// <summary>
        /// Pointing DefaultStyleKey at this type makes WPF look up the style keyed by
        /// InteractiveStatusLayout in the theme resources; without such a style the control renders
        /// nothing.
        /// </summary>
        static InteractiveStatusLayout()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InteractiveStatusLayout),
                                                     new FrameworkPropertyMetadata(typeof(InteractiveStatusLayout)));
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the settings command.
        /// </summary>
        public ICommand SettingsCommand
        {
            // The settings and close commands are only bound here; the template decides when they
            // fire, and the IsSettingsVisible and IsCloseVisible flags, both false by default,
            // control whether their buttons show.
            get => (ICommand)this.GetValue(SettingsCommandProperty);
            set => this.SetValue(SettingsCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets the close command.
        /// </summary>
        public ICommand CloseCommand
        {
            get => (ICommand)this.GetValue(CloseCommandProperty);
            set => this.SetValue(CloseCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets the icon source.
        /// </summary>
        public ImageSource IconSource
        {
            get => (ImageSource)this.GetValue(IconSourceProperty);
            set => this.SetValue(IconSourceProperty, value);
        }

        /// <summary>
        /// Gets or sets the header template.
        /// </summary>
        public DataTemplate HeaderTemplate
        {
            // A template and a plain text exist for header, body and footer alike; the shown code
            // does not say which one wins when both are set, so the control template decides that.
            get => (DataTemplate)this.GetValue(HeaderTemplateProperty);
            set => this.SetValue(HeaderTemplateProperty, value);
        }

        /// <summary>
        /// Gets or sets the body template.
        /// </summary>
        public DataTemplate BodyTemplate
        {
            get => (DataTemplate)this.GetValue(BodyTemplateProperty);
            set => this.SetValue(BodyTemplateProperty, value);
        }

        /// <summary>
        /// Gets or sets the footer template.
        /// </summary>
        public DataTemplate FooterTemplate
        {
            get => (DataTemplate)this.GetValue(FooterTemplateProperty);
            set => this.SetValue(FooterTemplateProperty, value);
        }

        /// <summary>
        /// Gets or sets the header text.
        /// </summary>
        public string HeaderText
        {
            get => (string)this.GetValue(HeaderTextProperty);
            set => this.SetValue(HeaderTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the body text.
        /// </summary>
        public string BodyText
        {
            get => (string)this.GetValue(BodyTextProperty);
            set => this.SetValue(BodyTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the footer text.
        /// </summary>
        public string FooterText
        {
            get => (string)this.GetValue(FooterTextProperty);
            set => this.SetValue(FooterTextProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether is settings visible.
        /// </summary>
        public bool IsSettingsVisible
        {
            // Defaults to false, so the settings button stays hidden unless a caller sets this.
            get => (bool)this.GetValue(IsSettingsVisibleProperty);
            set => this.SetValue(IsSettingsVisibleProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether is close visible.
        /// </summary>
        public bool IsCloseVisible
        {
            // Defaults to false, so the close button stays hidden unless a caller sets this.
            get => (bool)this.GetValue(IsCloseVisibleProperty);
            set => this.SetValue(IsCloseVisibleProperty, value);
        }

        /// <summary>
        /// Gets or sets the body text style.
        /// </summary>
        public Style BodyTextStyle
        {
            // Null by default, in which case the template's own body text style applies.
            get => (Style)this.GetValue(BodyTextStyleProperty);
            set => this.SetValue(BodyTextStyleProperty, value);
        }

        #endregion
    }
}
