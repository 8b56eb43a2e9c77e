/*
 * Holds the color sets for the progress overlays: a dark and a bright theme, each giving the bar
 * fill for priority and regular entries, the bar background and the title text color.
 */
using System.Drawing;

namespace calnera.eveviewer.Model;

internal record ProgressColorSet(Color PriorityProgressColor, Color RegularProgressColor, Color BackgroundColor, Color FontColor);

internal class ProgressColorSets
{
    public static ProgressColorSet DarkTheme { get; } = new ProgressColorSet(Color.FromArgb(255, 25, 136, 255), Color.FromArgb(255, 209, 217, 225), Color.FromArgb(255, 96, 106, 118), Color.FromArgb(255, 164, 176, 188));

    public static ProgressColorSet BrightTheme { get; } = new ProgressColorSet(Color.FromArgb(255, 0, 114, 239), Color.FromArgb(255, 50, 55, 62), Color.FromArgb(255, 194, 205, 214), Color.FromArgb(255, 96, 106, 118));
}
