/*
 * Displays an image Source through its template and keeps a read-only HasDisabledSource flag in
 * step with DisabledSource, so a template can switch to the disabled image only when one has been
 * supplied.
 */
using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Controls;

//https://docs.microsoft.com/en-us/windows/win32/uxguide/vis-icons
public class Icon : Control
{

    #region Dependency Properties

    /// <summary>
    /// The key is internal so only this assembly can set HasDisabledSource; outside code sees the
    /// read-only HasDisabledSourceProperty.
    /// </summary>
    internal static readonly DependencyPropertyKey HasDisabledSourcePropertyKey =
        DependencyProperty.RegisterReadOnly("HasDisabledSource", typeof(bool), typeof(Icon), new FrameworkPropertyMetadata(false));

    /// <summary>
    /// Source has no change callback; only DisabledSource feeds the flag.
    /// </summary>
    public static readonly DependencyProperty SourceProperty =
        DependencyProperty.Register("Source", typeof(System.Windows.Media.ImageSource), typeof(Icon), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty DisabledSourceProperty =
        DependencyProperty.Register("DisabledSource", typeof(System.Windows.Media.ImageSource), typeof(Icon), new FrameworkPropertyMetadata(null, OnDisabledSourceChanged));

    public static readonly DependencyProperty HasDisabledSourceProperty =
        HasDisabledSourcePropertyKey.DependencyProperty;

    public System.Windows.Media.ImageSource Source
    {
        get { return (System.Windows.Media.ImageSource)GetValue(SourceProperty); }
        set { SetValue(SourceProperty, value); }
    }

    public System.Windows.Media.ImageSource DisabledSource
    {
        get { return (System.Windows.Media.ImageSource)GetValue(DisabledSourceProperty); }
        set { SetValue(DisabledSourceProperty, value); }
    }

    public bool HasDisabledSource
    {
        get { return (bool)GetValue(HasDisabledSourceProperty); }
    }

    #endregion

    static Icon()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Icon), new FrameworkPropertyMetadata(typeof(Icon)));
    }

    /// <summary>
    /// Runs on every DisabledSource change: setting an image makes HasDisabledSource true, and
    /// clearing it back to null makes it false.
    /// </summary>
    private static void OnDisabledSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        d.SetValue(HasDisabledSourcePropertyKey, (e.NewValue is not null));
    }

}
