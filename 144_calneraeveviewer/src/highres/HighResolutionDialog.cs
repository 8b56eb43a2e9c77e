/*
 * Builds the high resolution export dialog from five parts: image size presets, a custom width and
 * height editor, the data resolution slider, UI scaling presets and a custom scaling percentage.
 * The two selection handlers copy each preset into its custom part. GetSettings therefore reads
 * the image size and scaling only from the custom parts and the data slider. SetFixedImageSize
 * locks the image size. SetDateSize fills the data slider from the volume size and the memory
 * limits.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using calnera.eve.data;
using calnera.eveviewer.preferences;
using BrowserControls;
using BrowserControls.Dialogs;


namespace calnera.eveviewer.highres
{
    internal class HighResolutionDialog : StatusDialog
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HighResolutionDialog(bool allowAdvancedResolution)
        {
            // The combo lists the basic sizes, then the advanced ones when allowed, then the
            // custom entries last; the index-based selections below depend on this order.
            m_imageSizes = new List<HighResImageSize>();
            m_imageSizes.AddRange(HighResImageSize.Basic);
            if (allowAdvancedResolution)
            {
                m_imageSizes.AddRange(HighResImageSize.Advanced);
            }
            m_imageSizes.AddRange(HighResImageSize.Custom);

            m_resolutionPart = new ComboBoxDialogPart();
            m_resolutionPart.Name = "Image Resolution:";
            m_resolutionPart.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_resolutionPart.ComboBox.Items.AddRange(m_imageSizes.ToArray());
            m_resolutionPart.ComboBox.SelectedIndex = 4;

            m_customResolutionPart = new CustomResolutionDialogPart();
            // Width ranges over 128..1920 and height over 128..1080, or up to 3840 and 2160 with
            // advanced resolution, starting at 1920x1080.
            m_customResolutionPart.SetX(128, allowAdvancedResolution ? 3840 : 1920, 1920);
            m_customResolutionPart.SetY(128, allowAdvancedResolution ? 2160 : 1080, 1080);
            m_customResolutionPart.Enabled = false;

            m_dataResolutionPart = new DataResolutionDialogPart();
            m_dataResolutionPart.Name = "Max. Data Resolution:";

            m_uiScalingPart = new ComboBoxDialogPart();
            m_uiScalingPart.Name = "UI and Font Scaling:";
            m_uiScalingPart.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_uiScalingPart.ComboBox.Items.AddRange(new string[] { "Regular", "Large", "Very Large", "Custom" });
            m_uiScalingPart.ComboBox.SelectedIndex = 0;

            m_customUIScalingPart = new CustomUIScalingDialogPart();
            m_customUIScalingPart.SetValue(50, 1000, 100);

            this.AddPart(m_resolutionPart);
            this.AddPart(m_customResolutionPart);
            this.AddPart(m_dataResolutionPart);
            this.AddPart(m_uiScalingPart);
            this.AddPart(m_customUIScalingPart);
            this.CreatePartControls();

            // The handlers are wired only after CreatePartControls and are then called once by
            // hand, so the custom parts match the initial combo choices.
            m_resolutionPart.ComboBox.SelectedIndexChanged += this.OnImageResolutionSelected;
            m_uiScalingPart.ComboBox.SelectedIndexChanged += this.OnUIScalingSelected;
            this.OnImageResolutionSelected(m_resolutionPart.ComboBox, EventArgs.Empty);
            this.OnUIScalingSelected(m_uiScalingPart.ComboBox, EventArgs.Empty);

            this.InfoPanel.Visible = false;
            this.ClientSize = this.ApplyAutoScaleDimensions(new System.Drawing.Size(420, 260), new System.Drawing.SizeF(6f, 13f));
            this.MinimumSize = this.Size;
            this.Text = "High Resolution Rendering";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        }


        #region Implementation

        public HighResExportSettings GetSettings()
        {
            // The scaling percentage becomes a factor (150 gives 1.5). ImageSize holds either a
            // preset or a custom size, because presets are copied into the custom part.
            // DataResolution may be null when the slider has no items.
            return new HighResExportSettings()
            {
                UiScaling = m_customUIScalingPart.GetValue() / 100f,
                ImageSize = m_customResolutionPart.GetXY(),
                DataResolution = m_dataResolutionPart.SelectedItem,
                Is360 = m_is360,
            };
        }

        public void SetFixedImageSize(int width, int height)
        {
            // Selecting the last entry fires OnImageResolutionSelected first, and the Enabled =
            // false lines after it override what the handler set.
            m_resolutionPart.ComboBox.SelectedIndex = m_imageSizes.Count - 1;
            m_resolutionPart.Enabled = false;
            m_customResolutionPart.Enabled = false;
            // Minimum, maximum and value all equal the requested size, so the size cannot be
            // edited.
            m_customResolutionPart.SetX(width, width, width);
            m_customResolutionPart.SetY(height, height, height);
        }

        public void SetDateSize(int[] roiSize, int channelCount, int border, long videoMemoryLimit)
        {
            HighResDataSize[] items = HighResDataSize.GetItems(roiSize[0], roiSize[1], roiSize[2], channelCount, border);
            m_dataResolutionPart.SetItems(items);

            long cacheMemoryLimit = GlobalVoxelCache.Instance.GetMaxCacheSize();

            // Video memory limit is only used to configure bar width along the slider
            long memoryLimitGreen = (long)Math.Min(videoMemoryLimit * EvePreferences.VideoMemoryAdjustmentFactor, cacheMemoryLimit);
            long memoryLimitYellow = cacheMemoryLimit;
            m_dataResolutionPart.SetLimit(memoryLimitGreen, memoryLimitYellow);

            // By default select largest item
            m_dataResolutionPart.SelectItem(null, memoryLimitYellow, false);
        }


        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(2004);
            hevent.Handled = true;
        }

        private void OnImageResolutionSelected(object sender, EventArgs e)
        {
            HighResImageSize item = m_resolutionPart.ComboBox.SelectedItem as HighResImageSize;
            // Entries with width and height of -1 open the custom editor. Any other entry fixes
            // the size and brings its own 360 flag.
            if (item.Width != -1 & item.Height != -1)
            {
                m_customResolutionPart.NumericX.Value = item.Width;
                m_customResolutionPart.NumericY.Value = item.Height;
                m_customResolutionPart.Enabled = false;
                m_is360 = item.Is360;
            }
            else
            {
                m_customResolutionPart.Enabled = true;
                m_is360 = false;
            }
        }

        private void OnUIScalingSelected(object sender, EventArgs e)
        {
            int i = m_uiScalingPart.ComboBox.SelectedIndex;
            switch (i)
            {
                case 0:
                    // SetValue(int) widens the 50..1000 range if a preset falls outside it. The
                    // custom entry at index 3 keeps the current value for the user to edit.
                    m_customUIScalingPart.SetValue(100);
                    break;
                case 1:
                    m_customUIScalingPart.SetValue(150);
                    break;
                case 2:
                    m_customUIScalingPart.SetValue(450);
                    break;
            }
            m_customUIScalingPart.Enabled = (i == 3);
        }

        #endregion Implementation
        #region Members

        private List<HighResImageSize> m_imageSizes;

        private bool m_is360;

        private ComboBoxDialogPart m_resolutionPart;
        private CustomResolutionDialogPart m_customResolutionPart;
        private DataResolutionDialogPart m_dataResolutionPart;

        private ComboBoxDialogPart m_uiScalingPart;
        private CustomUIScalingDialogPart m_customUIScalingPart;

        #endregion Members
    }
}
