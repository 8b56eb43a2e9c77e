/*
 * Draws a measuring scale along the baseline of a profile line, with labelled major ticks and
 * shorter minor ticks between them. On each render, RenderCore takes the length in units from
 * ProfileLength, or the on-screen baseline length when that is 0. CalculateScaleData turns that
 * length into a label format, a major step and a minor step, and stores them in fields.
 * GetPixelValue then uses those fields to map each scale value to an offset from the baseline
 * start, so the scale fields only hold valid values after CalculateScaleData has run during the
 * current render. Pen width, tick heights and label size are divided by the render scale, so they
 * keep a constant size on screen.
 */
namespace Zenlelio.Micro.Graphics
{
    #region --------- using -----------

    using System;
    using Zenlelio.Micro.Reflection;
    using System.Windows;
    using System.Windows.Media;
    using Zenlelio.Micro.Utilities;
    using System.Globalization;
    #endregion

    /// <summary>
    /// Defines a profile graphic with scale values
    /// </summary>
    [GraphicElement("ScaledProfileGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayLine")]
    public class ScaledProfileGraphics : ProfileGraphics
    {
        #region --------- members ---------

        private const bool ShowLabels = true;

        private const bool ShowMinorTicks = true;

        /// <summary>Category for this instance.</summary>
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "ScaledProfileGraphics";

        private double profileLength = 0;
        private string labelCastString = "0.0";

        private double minScaleValue = 0;
        private double maxScaleValue = 0;
        private double majorTickStep = 0;
        private double minorTickStep = 0;
        private double minorTickHeight = 3;
        private double majorTickHeight = 10;

        #endregion

        #region --------- construction -----

        /// <summary>Default .ctor</summary>
        public ScaledProfileGraphics() 
        {
            this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines |
                                                                    GraphicElementMetadata.GraphicElementFeatures.HasLineBegin |
                                                                    GraphicElementMetadata.GraphicElementFeatures.HasLineEnd |
                                                                    GraphicElementMetadata.GraphicElementFeatures.HasMeasure));

            this.Category = TheCategory;
            this.CreateLocalizedName();

            IsMeasurementVisible = true;
        }

        #endregion

        #region --------- methods -------
        /// <summary>
        /// Length of the profile in scale units; 0 means no length is set, and RenderCore then
        /// labels the scale in screen pixels of the baseline.
        /// </summary>
        public double ProfileLength
        {
            get
            {
                return profileLength;
            }
            set
            {
                if (this.profileLength != value)
                {
                    this.profileLength = value;
                }
            }
        }

        protected override void RenderCore(DrawingContext drawingContext,
                                           RenderContext renderContext)
        {
            #region check parameters

            // The base drawing runs first, so a hidden or invalid profile still gets whatever the
            // base class draws; only the scale is skipped by the checks below.
            base.RenderCore(drawingContext, renderContext);

            if (!ShowProfile)
                return;

            if (!IsProfileValid)
            {
                return;
            }

            if (HandleVisibility != Visibility.Visible)
                return;


            #endregion
            // Screen length of the baseline; it is used both as the fallback unit length and to
            // decide how many labels fit.
            double screenProfileLength = Math.Abs(this.Baseline.X2 - this.Baseline.X1) * renderContext.Scale;
            double theProfileLength = profileLength;
            if (theProfileLength == 0)
            {
                theProfileLength = screenProfileLength;
            }

            CalculateScaleData(theProfileLength, screenProfileLength);

            // Dividing by the render scale keeps the stroke at ProfileStrokeThickness on screen at
            // any zoom; freezing lets the one pen be shared by every tick in the loop.
            double penThick = ProfileStrokeThickness / renderContext.Scale;
            var tickOrProfilePen = new Pen(this.Stroke, penThick);
            tickOrProfilePen.Freeze();

            var scaleValueIterator = this.minScaleValue;
            // Major ticks stop strictly below the length, so a length of 1000 with a step of 50
            // gets ticks at 0, 50, …, 950 and none at 1000.
            while (scaleValueIterator < maxScaleValue)
            {
                double pixelValue = this.GetPixelValue(scaleValueIterator);
                Point currentPoint = new Point(Baseline.X1 + pixelValue, Baseline.Y1);
                drawingContext.DrawLine(tickOrProfilePen, currentPoint, new Point(currentPoint.X, currentPoint.Y + majorTickHeight / renderContext.Scale));
                #region draw minor ticks
                // Walks from one minor step after the major tick up to one minor step before the
                // next one, giving the four minor ticks of a fifth-step subdivision.
                for (double minorTickIterator = scaleValueIterator + minorTickStep; minorTickIterator <= (scaleValueIterator + majorTickStep) - minorTickStep; minorTickIterator += minorTickStep)
                {
                    // Minor ticks past the end of the profile are cut off, because the last major
                    // interval can run beyond the length.
                    if (minorTickIterator > theProfileLength)
                        break;
                    double minorTickPixelOffset = this.GetPixelValue(minorTickIterator);
                    Point minorTickStartPoint = new Point(Baseline.X1 + minorTickPixelOffset, Baseline.Y1);
                    drawingContext.DrawLine(tickOrProfilePen, minorTickStartPoint, new Point(minorTickStartPoint.X, minorTickStartPoint.Y + minorTickHeight / renderContext.Scale));
                }
                #endregion
                #region draw scale label
                ISimpleOptionsService simpleOptionsService = ApplicationServiceProvider.Instance.GetService<ISimpleOptionsService>();
                FormattedText scaleLabel = new FormattedText(
                   scaleValueIterator.ToString(this.labelCastString),
                   CultureInfo.CurrentCulture,
                   FlowDirection.LeftToRight,
                   new Typeface(simpleOptionsService.GetValue<string>("FontFamily", "Calibri")),
                   10 / renderContext.Scale,
                   this.Stroke,
                   renderContext.PixelsPerDip);
                double yOffset = 0;

                // Text doesnt look nice if it hast a border -> just offset the text position to compensate
                yOffset = minorTickHeight - 1;

                drawingContext.DrawText(scaleLabel, new Point(currentPoint.X + 1 / renderContext.Scale, currentPoint.Y + (1 + yOffset) / renderContext.Scale));


                #endregion
                scaleValueIterator += majorTickStep;
            }
        }

        /// <summary>
        /// Picks a label format, a major step rounded to a 1-2-5-10 value, the scale range 0 to the
        /// length, and a minor step of a fifth of the major step.
        /// </summary>
        private void CalculateScaleData(double scaleLengthInUnits, double scaleLengthInPixels)
        {
            // Default label format: whole numbers.
            string startUnit = "0.";
            double base10logX = Math.Log10(scaleLengthInUnits);

            // Lengths above 10^4 switch to exponent labels, so 50000 is written as 5.0e04 instead
            // of a long digit string.
            if (base10logX > 4)
            {
                startUnit += "0e00";
            }

            this.labelCastString = startUnit;

            // The full length, formatted in the label format, serves as the widest label expected;
            // it is measured to estimate how many labels fit.
            string labelMeasureText = scaleLengthInUnits.ToString(startUnit);

            var simpleOptionsService = ApplicationServiceProvider.Instance.GetService<ISimpleOptionsService>();
            FastDrawText labelMeasure = new FastDrawText(new Typeface(simpleOptionsService.GetValue<string>("FontFamily", "Calibri")), 10);

            // Check how many fields we can display, add 0.5 char width to both sides, increase  single char by 10%, we want some free white space
            int numberOfFields = (int)((double)scaleLengthInPixels / ((labelMeasureText.Length + 0.5) * labelMeasure.GetWidth("A") * 1.05));

            // Clamped to 2..50, so the division by numberOfFields - 1 below is never by zero.
            if (numberOfFields > 50)
                numberOfFields = 50;

            if (numberOfFields < 2)
                numberOfFields = 2;

            // Continuing the example: 1000 units / 20 intervals = 50, which is already a 1-2-5
            // value, so the major step is 50.
            double majorTickStep = CalculateClosestNumber_1_2_5_10(scaleLengthInUnits / (numberOfFields - 1), true);
            // Rounding to whole units keeps the step at 1 or more, so the major tick loop in
            // RenderCore always advances.
            majorTickStep = Math.Max(1, Math.Round(majorTickStep, 0));
            this.majorTickStep = majorTickStep;

            var rounding = Math.Pow(10.0, 0);
            double minScaleValue = Math.Floor(0 * rounding) / rounding;
            // The range always starts at 0 and ends at the length itself; a length of 12.3
            // gives 0..12.3.
            double maxScaleValue = scaleLengthInUnits;

            this.minScaleValue = minScaleValue;
            this.maxScaleValue = maxScaleValue;

            int numberOfMajorTics = 4;
            // Dividing by 4 + 1 = 5 gives a minor step of 10 for a major step of 50.
            double minorTickStep = majorTickStep / (numberOfMajorTics + 1);

            this.minorTickStep = minorTickStep;
        }

        /// <summary>
        /// Splits x into mantissa y (1 ≤ y &lt; 10) and power of ten. With doRoundDown it picks the
        /// nearest of 1, 2, 5 or 10 (230 → 200); otherwise it picks the next one at or above (230 →
        /// 500).
        /// </summary>
        private double CalculateClosestNumber_1_2_5_10(double x, bool doRoundDown)
        {
            double roundX = 1;
            double log = Math.Floor(Math.Log10(x));
            double y = x / Math.Pow(10, log);

            if (doRoundDown)
            {
                if (y < 1.5)
                    roundX = 1;
                else if (y < 3.0)
                    roundX = 2;
                else if (y < 7.5)
                    roundX = 5;
                else
                    roundX = 10;
            }
            else
            {
                if (y <= 1)
                    roundX = 1;
                else if (y <= 2)
                    roundX = 2;
                else if (y <= 5)
                    roundX = 5;
                else
                    roundX = 10;
            }

            double xx = roundX * Math.Pow(10, log);
            return xx;
        }


        /// <summary>
        /// Linear map from scale value to baseline offset: a value of 50 on a 0..1000 scale over a
        /// 600-unit baseline gives 30.
        /// </summary>
        private double GetPixelValue(double value)
        {
            double screenLength = Math.Abs(Baseline.X2 - this.Baseline.X1);
            double length = Math.Abs(this.maxScaleValue - this.minScaleValue);
            double ratio = screenLength / length;
            return value * ratio;
        }     
        #endregion
    }
}
