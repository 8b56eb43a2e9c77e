using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using calnera.browser.preferences;

namespace calnera.browser.util
{
    /// <summary>
    /// The custom colours a colour dialog offers for one purpose (a preset name), kept in the
    /// browser preferences (node "recentcolors/&lt;name&gt;"), at most <see cref="Capacity"/> of them.
    /// </summary>
    public class RecentColorSetup
    {
        private readonly string m_name;

        public RecentColorSetup(string name, int capacity = 16)
        {
            m_name = name;
            Capacity = capacity;
        }

        public int Capacity { get; }

        private IPreferencesNode Node => Browser.PreferencesService?.getBrowserPreferences().getPreferencesNode("recentcolors");

        public IEnumerable<Color> RecentColors
        {
            get
            {
                string[] stored = Node?.getStringArray(m_name, null) ?? new string[0];
                return stored
                    .Select(text => int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int argb) ? (Color?)Color.FromArgb(argb) : null)
                    .Where(color => color.HasValue)
                    .Select(color => color.Value)
                    .Take(Capacity)
                    .ToList();
            }
            set
            {
                string[] colors = (value ?? Enumerable.Empty<Color>())
                    .Take(Capacity)
                    .Select(color => color.ToArgb().ToString("X8", CultureInfo.InvariantCulture))
                    .ToArray();
                Node?.setStringArray(m_name, colors);
            }
        }
    }
}
