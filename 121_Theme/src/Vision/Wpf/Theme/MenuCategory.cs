/*
 * Marks elements as menu categories through two attached properties: setting Text runs a change
 * callback that raises the read-only IsCategory flag, and setting Text back to null removes it
 * again. Styles can read IsCategory, but only this class can write it.
 */
using System;
using System.Windows;

namespace Vision.Wpf.Theme;

public static class MenuCategory
{
    public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached(
        "Text", typeof (string), typeof (MenuCategory), new FrameworkPropertyMetadata(null, OnMenuCategoryChanged));

    private static void OnMenuCategoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only null clears the flag; an empty string still counts as a category.
        if (e.NewValue is null)
        {
            // ClearValue restores the registered default of false rather than storing a local
            // false.
            d.ClearValue(IsCategoryPropertyKey);
        }
        else
        {
            d.SetValue(IsCategoryPropertyKey, true);
        }
    }

    private static readonly DependencyPropertyKey IsCategoryPropertyKey = DependencyProperty.RegisterAttachedReadOnly(
        "IsCategory", typeof (bool), typeof (MenuCategory), new FrameworkPropertyMetadata(false));

    public static readonly DependencyProperty IsCategoryProperty = IsCategoryPropertyKey.DependencyProperty;

    public static void SetText(DependencyObject element, string? value)
    {
        _ = element ?? throw new ArgumentNullException(nameof(element));
        element.SetValue(TextProperty, value);
    }

    public static string? GetText(DependencyObject d)
    {
        _ = d ?? throw new ArgumentNullException("element");
        return (string?) d.GetValue(TextProperty);
    }

    public static bool GetIsCategory(DependencyObject d)
    {
        return (bool) d.GetValue(IsCategoryProperty);
    }
}
