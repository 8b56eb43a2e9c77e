/*
 * A projection save dialog that adds an optional plane-range slider above the save-as options,
 * which here come without the new-channels choice. The constructor adds the parts, then creates
 * their controls, then sizes the window. RangeValues copies the state between the slider and a
 * plain struct.
 */
using System.Drawing;

using BrowserControls;
using BrowserControls.Dialogs;

namespace projection
{
    /// <summary>
    /// This dialog specifies how and where to save the results of a projection.
    /// It shows a slider control to select the planes to be projected and parts
    /// for specifying the save options.
    /// </summary>
    internal class SaveProjectionDialog : SaveAsScopeDialog
    {
        SliderRangeDialogPart m_rangePart;

        /// <summary>
        /// Adds no parts, so a subclass can add its own parts in its own order before creating the
        /// controls.
        /// </summary>
        protected SaveProjectionDialog()
        { }

        public SaveProjectionDialog(bool withRange)
            : base()
        {
            try
            {
                // The range part is always created, so RangeName and RangeValues work even when it
                // is not shown. It is added before the save parts, so it appears above them.
                AddRangeParts(withRange);
                AddDialogParts(false);

                ActivePanel.Header = "Specify the range and destination for the projection.";
                FinishButtonText = "OK";
                CreatePartControls();

                // The size is given in units for a 6 by 13 font and then scaled. The window is 25
                // units taller when the slider is shown: 290 against 265.
                SizeF size = new SizeF(6, 13);
                Size ssize = new Size(600, withRange ? 290 : 265);
                ClientSize = ApplyAutoScaleDimensions(ssize, size);
            }
            catch
            {
                // Releases the half-built form before the original exception goes on to the
                // caller.
                Dispose(disposing: true);
                throw;
            }
        }

        public string RangeName
        {
            get { return m_rangePart.Name; }
            set { m_rangePart.Name = value; }
        }

        /// <summary>
        /// The current values of the range control (these are passed to the ProjectionImage.Min/Max properties)
        /// </summary>
        public RangeControlGroupValues RangeValues
        {
            get
            {
                SliderControl s = m_rangePart.Slider;
                RangeControlGroupValues values = new RangeControlGroupValues();
                values.Minimum = s.Minimum;
                values.Maximum = s.Maximum;
                values.Value = s.Value;
                values.LeftValue = s.LeftValue;
                values.RightValue = s.RightValue;
                return values;
            }
            set
            {
                SliderControl s = m_rangePart.Slider;
                s.Minimum = value.Minimum;
                s.Maximum = value.Maximum;
                // Only the left and right values are applied, to the slider and to both text
                // boxes. Value is not set.
                int leftValue = value.LeftValue,
                    rightValue = value.RightValue;
                s.LeftValue = leftValue;
                s.RightValue = rightValue;
                m_rangePart.TextBox.Text = leftValue.ToString();
                m_rangePart.TextBox2.Text = rightValue.ToString();

                int range = s.Maximum - s.Minimum;
                // Under 20 steps there is one tick per step. Otherwise there are about ten ticks:
                // for example 0 to 50 gives a range of 50 and a tick every 5.
                if (range < 20)
                    s.TickFrequency = 1;
                else
                    s.TickFrequency = range / 10;
            }
        }

        public void AddRangeParts(bool withRange)
        {
            m_rangePart = new SliderRangeDialogPart();
            if (withRange)
                AddPart(m_rangePart);
        }

    }
}
