/*
 * Defines a headered items control, styled by a default style keyed to its type, whose items are
 * all shown inside PreferenceEntry containers.
 */
using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Controls;

public class PreferenceSubSection : HeaderedItemsControl
{
    public static readonly DependencyProperty SubSectionStyleProperty = DependencyProperty.Register(
        "SubSectionStyle", typeof(PreferencesSubSectionStyles), typeof(PreferenceSubSection),
        new PropertyMetadata(PreferencesSubSectionStyles.Default));

    static PreferenceSubSection()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(PreferenceSubSection),
            new FrameworkPropertyMetadata(typeof(PreferenceSubSection)));
    }

    public PreferencesSubSectionStyles SubSectionStyle
    {
        get => (PreferencesSubSectionStyles)GetValue(SubSectionStyleProperty);
        set => SetValue(SubSectionStyleProperty, value);
    }

    /// <summary>
    /// An item that already is a PreferenceEntry serves as its own container, and any other item is
    /// wrapped in a new one from the override below.
    /// </summary>
    protected override bool IsItemItsOwnContainerOverride(object item)
    {
        return item is PreferenceEntry;
    }

    protected override DependencyObject GetContainerForItemOverride()
    {
        return new PreferenceEntry();
    }
}
