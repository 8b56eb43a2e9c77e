/*
 * Defines a content control whose default style is looked up by its own type and which is not
 * focusable unless a style or caller sets it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Controls;

public class PreferenceEntry : ContentControl
{
    static PreferenceEntry()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(PreferenceEntry),
            new FrameworkPropertyMetadata(typeof(PreferenceEntry)));

        FocusableProperty.OverrideMetadata(typeof(PreferenceEntry), new FrameworkPropertyMetadata(false));
    }
}
