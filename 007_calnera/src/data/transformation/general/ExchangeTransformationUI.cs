/*
 * Shows one radio button per exchange mode and keeps it in step with the shared configuration
 * properties. A user click writes the chosen mode into the properties. A properties-changed event
 * calls Refresh, which reads the mode back and checks the matching button. Refresh also shows the
 * components button only while its feature toggle is enabled.
 */
using System;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.runtime;
using calnera.data.transformation.control.interaction;

namespace calnera.data.transformation.general
{
	public class ExchangeTransformationUI: UserControl
	{
		#region FIELDS
		private DataTransformationConfigurationProperties m_properties;
		private System.ComponentModel.IContainer components = null;
		private RadioButton m_channelsFramesRadioButton;
		private RadioButton m_channelsPlanesRadioButton;
        private RadioButton m_framesPlanesRadioButton;
        private RadioButton m_channelsComponentsRadioButton;
        private ToolTip toolTip1;
        #endregion

        #region PUBLIC METHODS
        public ExchangeTransformationUI(DataTransformationConfigurationProperties properties)
		{
			InitializeComponent();
			m_properties = properties;
			// Subscribes before the first Refresh, so changes made elsewhere are reflected in the
			// buttons.
			m_properties.OnPropertiesChanged += handlePropertiesChanged;

            Refresh();
		}
        #endregion


        #region PRIVATE METHODS
        private void handlePropertiesChanged(Object sender, EventArgs args)
		{
			Refresh();
		}

		private void exchangeModeButtonClicked(Object sender, EventArgs e)
		{
			// Without available properties a click changes nothing.
			if (!m_properties.PropertiesAvailable) { return; }

            // Frames and planes is the fallback when none of the other three buttons is checked.
            var exchangeMode = ExchangeMode.FRAMESPLANES;
            if (this.m_channelsFramesRadioButton.Checked)
            {
                exchangeMode = ExchangeMode.CHANNELSFRAMES;
            }
            else if (this.m_channelsPlanesRadioButton.Checked)
            {
                exchangeMode = ExchangeMode.CHANNELSPLANES;
            }
            else if (this.m_channelsComponentsRadioButton.Checked)
            {
                exchangeMode = ExchangeMode.CHANNELSCOMPONENTS;
            }

            // Storing the value raises the properties-changed event, which leads back to Refresh.
            m_properties.setValue(ExchangeTransformationDescriptor.PROPERTY_EXCHANGE_MODE, exchangeMode);
        }

        public override void Refresh()
        {
            base.Refresh();

            // Visibility is set before the availability check, so it applies even when there are
            // no properties.
            this.m_channelsComponentsRadioButton.Visible = FeatureToggleServiceExtensions.IsEnabled<CziPixelTypeFeatureToggleDefinition>(Browser.GetApplicationService<IFeatureToggleService>() );

            if (!m_properties.PropertiesAvailable) { return; }

            var exchangeMode = m_properties.getValue<calnera.data.transformation.general.ExchangeMode>(ExchangeTransformationDescriptor.PROPERTY_EXCHANGE_MODE);
            // Setting Checked from code does not raise Click, so this sync does not write the
            // value back.
            switch (exchangeMode)
            {
                case ExchangeMode.CHANNELSFRAMES:
                    this.m_channelsFramesRadioButton.Checked = true;
                    break;
                case ExchangeMode.CHANNELSPLANES:
                    this.m_channelsPlanesRadioButton.Checked = true;
                    break;
                case ExchangeMode.FRAMESPLANES:
                    this.m_framesPlanesRadioButton.Checked = true;
                    break;
                case ExchangeMode.CHANNELSCOMPONENTS:
                    this.m_channelsComponentsRadioButton.Checked = true;
                    break;
            }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
		    if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
		    base.Dispose(disposing);
		}
		#endregion

		#region COMPONENTS DESIGNER
		/// <summary>
		/// Designer layout: four stacked radio buttons sharing one click handler, with channels and
		/// frames checked initially.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.m_framesPlanesRadioButton = new System.Windows.Forms.RadioButton();
            this.m_channelsPlanesRadioButton = new System.Windows.Forms.RadioButton();
            this.m_channelsFramesRadioButton = new System.Windows.Forms.RadioButton();
            this.m_channelsComponentsRadioButton = new System.Windows.Forms.RadioButton();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // m_channelsComponentsRadioButton
            // 
            this.m_channelsComponentsRadioButton.AutoSize = true;
            this.m_channelsComponentsRadioButton.Location = new System.Drawing.Point(2, 72);
            this.m_channelsComponentsRadioButton.Name = "m_channelsComponentsRadioButton";
            this.m_channelsComponentsRadioButton.Size = new System.Drawing.Size(145, 17);
            this.m_channelsComponentsRadioButton.TabIndex = 3;
            this.m_channelsComponentsRadioButton.TabStop = true;
            this.m_channelsComponentsRadioButton.Text = "Swap Channels and Components (experimental)";
            this.toolTip1.SetToolTip(this.m_channelsComponentsRadioButton, "Checking this control will swap the channels and components.\r\nNote that channels" +
        " names will be lost.\r\n");
            this.m_channelsComponentsRadioButton.UseVisualStyleBackColor = true;
            this.m_channelsComponentsRadioButton.Click += new System.EventHandler(this.exchangeModeButtonClicked);
            // 
            // m_framesPlanesRadioButton
            // 
            this.m_framesPlanesRadioButton.AutoSize = true;
            this.m_framesPlanesRadioButton.Location = new System.Drawing.Point(2, 49);
            this.m_framesPlanesRadioButton.Name = "m_framesPlanesRadioButton";
            this.m_framesPlanesRadioButton.Size = new System.Drawing.Size(145, 17);
            this.m_framesPlanesRadioButton.TabIndex = 2;
            this.m_framesPlanesRadioButton.TabStop = true;
            this.m_framesPlanesRadioButton.Text = "Swap Time Points and Planes";
            this.toolTip1.SetToolTip(this.m_framesPlanesRadioButton, "Checking this control will swap the time points and planes.\r\nNote that plane nam" +
        "es may be lost if they are inconsistent accross time points.\r\n");
            this.m_framesPlanesRadioButton.UseVisualStyleBackColor = true;
            this.m_framesPlanesRadioButton.Click += new System.EventHandler(this.exchangeModeButtonClicked);
            // 
            // m_channelsPlanesRadioButton
            // 
            this.m_channelsPlanesRadioButton.AutoSize = true;
            this.m_channelsPlanesRadioButton.Location = new System.Drawing.Point(2, 26);
            this.m_channelsPlanesRadioButton.Name = "m_channelsPlanesRadioButton";
            this.m_channelsPlanesRadioButton.Size = new System.Drawing.Size(155, 17);
            this.m_channelsPlanesRadioButton.TabIndex = 1;
            this.m_channelsPlanesRadioButton.TabStop = true;
            this.m_channelsPlanesRadioButton.Text = "Swap Channels and Planes";
            this.toolTip1.SetToolTip(this.m_channelsPlanesRadioButton, "Checking this control will swap the channels and planes.\r\nNote that plane names " +
        "may be lost if they are inconsistent accross time points.");
            this.m_channelsPlanesRadioButton.UseVisualStyleBackColor = true;
            this.m_channelsPlanesRadioButton.Click += new System.EventHandler(this.exchangeModeButtonClicked);
            // 
            // m_channelsFramesRadioButton
            // 
            this.m_channelsFramesRadioButton.AutoSize = true;
            this.m_channelsFramesRadioButton.Checked = true;
            this.m_channelsFramesRadioButton.Location = new System.Drawing.Point(2, 3);
            this.m_channelsFramesRadioButton.Name = "m_channelsFramesRadioButton";
            this.m_channelsFramesRadioButton.Size = new System.Drawing.Size(157, 17);
            this.m_channelsFramesRadioButton.TabIndex = 0;
            this.m_channelsFramesRadioButton.TabStop = true;
            this.m_channelsFramesRadioButton.Text = "Swap Channels and Time Points";
            this.toolTip1.SetToolTip(this.m_channelsFramesRadioButton, "Checking this control will swap the channels and time points.\r\nNote that plane na" +
        "mes may be lost if they are inconsistent accross time points.");
            this.m_channelsFramesRadioButton.UseVisualStyleBackColor = true;
            this.m_channelsFramesRadioButton.Click += new System.EventHandler(this.exchangeModeButtonClicked);
            // 
            // ExchangeTransformationUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_channelsComponentsRadioButton);
            this.Controls.Add(this.m_framesPlanesRadioButton);
            this.Controls.Add(this.m_channelsPlanesRadioButton);
            this.Controls.Add(this.m_channelsFramesRadioButton);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ExchangeTransformationUI";
            this.Size = new System.Drawing.Size(162, 82);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
