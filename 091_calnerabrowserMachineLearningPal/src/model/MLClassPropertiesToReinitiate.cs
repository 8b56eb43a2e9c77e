/*
 * Plain data holder with three settable view flags and an init-only integer color and name.
 */
using System.Windows.Media;

namespace calnera.browser.MachineLearningPalette.model;

public class MLClassPropertiesToReinitiate
{
    public bool IsVisible { get; set; }

    public bool IsExpanded { get; set; }

    public bool IsSelected { get; set; }

    public int Color { get; init; }

    public string Name { get; init; }
}
