/*
 * Keeps the aggregation window's size, position, pin, maximize, splitter and column state, and
 * moves it to and from one JSON string in the AnalysisUI preferences node. Load reads and
 * deserializes that string. It falls back to a default instance when the value is missing, empty
 * or cannot be parsed. Store writes the current instance back under the same key. The property
 * setters filter out NaN and infinite numbers, both on a fresh instance and on one built from
 * JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace calnera.analysisui.preferences
{
    // the window state information we want to save
    internal class AggregationWindowSettings
    {
        public bool IsPinned
        {
            get;
            set;
        }

        private double m_width = 1000;
        public double Width
        {
            get { return m_width; }
            // A NaN or infinite width is ignored and the previous value is kept, so an instance
            // built from JSON with such a value keeps the 1000 default.
            set { if (!double.IsInfinity(value) && !double.IsNaN(value)) { m_width = value; } }
        }
        private double m_height = 700;
        public double Height
        {
            get { return m_height; }
            set { if (!double.IsInfinity(value) && !double.IsNaN(value)) { m_height = value; } }
        }
        private double? m_left = null;
        public double?  Left
        {
            get { return m_left; }
            set {
                if (value.HasValue)
                {
                    // Unlike Width and Height, a NaN or infinite position is turned into null
                    // rather than ignored, which leaves the position unset.
                    if (double.IsInfinity(value.Value) || double.IsNaN(value.Value))
                    {
                        m_left = null;
                    }
                    else
                    {
                        m_left = value;
                    }
                }
                else
                {
                    m_left = null;
                }
            }
        }
        private double? m_top = null;
        public double? Top
        {
            get { return m_top; }
            set {
                if (value.HasValue)
                {
                    if (double.IsInfinity(value.Value) || double.IsNaN(value.Value))
                    {
                        m_top = null;
                    }
                    else
                    {
                        m_top = value;
                    }
                }
                else
                {
                    m_top = null;
                }
            }
        }
        public bool IsMaximized { get; set; }
        public double SplitterPosition { get; set; } = 0.5;
        /// <summary>
        /// Stays null unless it is set or present in the stored JSON.
        /// </summary>
        public List<aggregation.AggregationColumnProps> ColumnStates { get; set; }

        public static AggregationWindowSettings Load()
        {
            AggregationWindowSettings settings = null;

            try
            {
                const string prefValueName = "AggregationWindowSettings";
                var prefs = Browser.PreferencesService.getPreferencesRootNode("com.calnera.browser.module.AnalysisUI")
                    .getString(prefValueName, null);
                // An absent or empty preference skips deserialization. An exception from reading
                // or parsing is swallowed below. Either way the caller gets a default instance.
                if (!string.IsNullOrEmpty(prefs))
                    settings = JsonConvert.DeserializeObject<AggregationWindowSettings>(prefs);
            }
            catch {}

            return settings ?? new AggregationWindowSettings();
        }

        // persist these settings
        public void Store()
        {
            const string prefValueName = "AggregationWindowSettings";
            // Serializes every public property, including the filtered position values, under the
            // same key that Load reads.
            var json = JsonConvert.SerializeObject(this);

            Browser.PreferencesService.getPreferencesRootNode("com.calnera.browser.module.AnalysisUI")
                .setString(prefValueName, json);
        }
    }
}
