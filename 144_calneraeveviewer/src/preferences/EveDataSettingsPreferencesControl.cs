namespace calnera.eveviewer.preferences
{
    using System;
    using System.Windows.Forms;
    using calnera.eve.data;

    /// <summary>
    /// 4D Viewer data settings preferences page: data quality, custom quality, voxel cache size and
    /// 16-bit caching. Values are stored on Apply only.
    /// </summary>
    internal class EveDataSettingsPreferencesControl : UserControl
    {
        private readonly ComboBox m_dataQuality = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        private readonly NumericUpDown m_customQuality = new NumericUpDown { Dock = DockStyle.Fill };
        private readonly SliderLabelControl m_cacheSize = new SliderLabelControl { Dock = DockStyle.Fill };
        private readonly CheckBox m_cache16Bit = new CheckBox { Text = "Cache data with 16 bit", AutoSize = true };

        public EveDataSettingsPreferencesControl()
        {
            var layout = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
            layout.Controls.Add(new Label { Text = "Data quality:", AutoSize = true }, 0, 0);
            layout.Controls.Add(m_dataQuality, 1, 0);
            layout.Controls.Add(new Label { Text = "Custom quality (MB):", AutoSize = true }, 0, 1);
            layout.Controls.Add(m_customQuality, 1, 1);
            layout.Controls.Add(new Label { Text = "Cache size:", AutoSize = true }, 0, 2);
            layout.Controls.Add(m_cacheSize, 1, 2);
            layout.Controls.Add(m_cache16Bit, 1, 3);
            Controls.Add(layout);

            m_dataQuality.Items.AddRange(DataQualityEntry.GetAll());
            m_dataQuality.SelectedIndexChanged += (s, e) => m_customQuality.Enabled = IsCustomSelected;
            var quality = EvePreferences.DataQuality;
            foreach (DataQualityEntry entry in m_dataQuality.Items)
            {
                if (entry.DataQuality == quality)
                    m_dataQuality.SelectedItem = entry;
            }
            m_customQuality.Enabled = IsCustomSelected;

            m_customQuality.Minimum = EvePreferences.MinCustomDataQuality;
            m_customQuality.Maximum = EvePreferences.MaxCustomDataQuality;
            m_customQuality.Value = EvePreferences.CustomDataQuality;

            m_cacheSize.Minimum = 0;
            m_cacheSize.Maximum = 100;
            m_cacheSize.ValueToLabelConversion = new CacheSizeLabelConverter();
            m_cacheSize.LabelLeftText = CacheSizeLabelConverter.FormatMemeoryValue(EvePreferences.MinCacheSize);
            m_cacheSize.LabelRightText = CacheSizeLabelConverter.FormatMemeoryValue(GlobalVoxelCache.DefaultMaxCacheSize);
            m_cacheSize.Value = EvePreferences.CacheSizeRatio;

            m_cache16Bit.Checked = EvePreferences.Cache16Bit;
        }

        private bool IsCustomSelected
        {
            get { return (m_dataQuality.SelectedItem as DataQualityEntry)?.DataQuality == calnera.eve.DataQualitySetting.CUSTOM; }
        }

        /// <summary>
        /// Stores the page's values, resizes the voxel cache and tells listeners such as an open 4D
        /// Viewer.
        /// </summary>
        internal void OnApply()
        {
            if (m_dataQuality.SelectedItem is DataQualityEntry entry)
                EvePreferences.DataQuality = entry.DataQuality;
            EvePreferences.CustomDataQuality = (Int32)m_customQuality.Value;
            EvePreferences.CacheSizeRatio = m_cacheSize.Value;
            EvePreferences.Cache16Bit = m_cache16Bit.Checked;

            EvePreferences.InitGlobalVoxelCache();
            EvePreferences.RaisePreferencesChanged();
        }
    }
}
