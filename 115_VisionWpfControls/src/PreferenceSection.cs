/*
 * Defines a headered items control whose look comes from a default style keyed to its type, with
 * one extra styling choice a template can read.
 */
using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Controls;

public class PreferenceSection : HeaderedItemsControl
{
    /// <summary>
    /// SectionStyle defaults to the Default member, and the class itself never reads it.
    /// </summary>
    public static readonly DependencyProperty SectionStyleProperty = DependencyProperty.Register(
        "SectionStyle", typeof(PreferenceSectionStyles), typeof(PreferenceSection),
        new PropertyMetadata(PreferenceSectionStyles.Default));

    static PreferenceSection()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(PreferenceSection),
            new FrameworkPropertyMetadata(typeof(PreferenceSection)));
    }

    public PreferenceSectionStyles SectionStyle
    {
        get => (PreferenceSectionStyles)GetValue(SectionStyleProperty);
        set => SetValue(SectionStyleProperty, value);
    }
}
