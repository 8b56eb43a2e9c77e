/*
 * Dialog with two sliders, each from 0 to 255, that set the background thresholds of the X and Y
 * channels on a ColocalizationData model. Each slider movement, both while dragging and on
 * release, pushes both values into the model, so the model follows changes live. Finish applies
 * the final values, and Cancel restores the thresholds read when the dialog opened.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using calnera;
using calnera.ImageAbstraction;

using BrowserControls;
using BrowserControls.Dialogs;

using Colocalization.data;

namespace Colocalization.palette
{
    /// <summary>
    /// An empty designer category keeps the Visual Studio forms designer from opening this class.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    class SetThresholdDialog : StatusDialog
    {
        public SetThresholdDialog(ColocalizationData model)
        {
            StartPosition = FormStartPosition.CenterParent;
            Text = "Colocalization Threshold";

            ActivePanel.Header = "Specify a background threshold for the input channels.";
            ActivePanel.DefaultMessage = "Intensity values smaller than the specified value will be considered background with intensity 0";

            Size minSize = new System.Drawing.Size(500, 250);
            minSize = ApplyAutoScaleDimensions(minSize);

            MinimumSize = minSize;
            Size = minSize;

            m_ch1Threshold = new SliderDialogPart();
            m_ch1Threshold.Name = "Channel X:";
            m_ch1Threshold.Slider.TickStyle = TickStyle.None;

            m_ch2Threshold = new SliderDialogPart();
            m_ch2Threshold.Name = "Channel Y:";
            m_ch2Threshold.Slider.TickStyle = TickStyle.None;

            AddPart(m_ch1Threshold);
            AddPart(m_ch2Threshold);

            CreatePartControls();

            m_model = model;
            // These are read before any slider handler is attached, so they hold the model's
            // thresholds from before the dialog changed anything.
            m_initialCh1 = model.ThresholdCh1;
            m_initialCh2 = model.ThresholdCh2;

            m_ch1Threshold.SetSliderValue(0, 255, m_initialCh1);
            m_ch2Threshold.SetSliderValue(0, 255, m_initialCh2);

            // One handler serves both sliders and both events; it always sends the current pair of
            // values, not only the value of the slider that moved.
            EventHandler handler = new EventHandler(handleSliderValueChanged);
            m_ch1Threshold.Slider.ValueChanging += handler;
            m_ch1Threshold.Slider.ValueChanged  += handler;

            m_ch2Threshold.Slider.ValueChanging += handler;
            m_ch2Threshold.Slider.ValueChanged  += handler;
        }

        protected override void OnHelpRequested(HelpEventArgs e)
        {
            e.Handled = true;
            ContextHelpProvider.ShowHelp(6004);
        }

        protected override void OnCancelClicked(object sender, EventArgs e)
        {
            m_model.SetThresholds(m_initialCh1, m_initialCh2);
        }

        protected override void OnFinishClicked(object sender, EventArgs e)
        {
            m_model.SetThresholds(m_ch1Threshold.Slider.Value, m_ch2Threshold.Slider.Value);
        }

        private void handleSliderValueChanged(object sender, EventArgs e)
        {
            m_model.SetThresholds(m_ch1Threshold.Slider.Value, m_ch2Threshold.Slider.Value);
        }

        private SliderDialogPart m_ch1Threshold;
        private SliderDialogPart m_ch2Threshold;

        private ColocalizationData m_model;

        private int m_initialCh1;
        private int m_initialCh2;
    }
}
