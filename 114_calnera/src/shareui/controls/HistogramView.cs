/*
 * Draws a histogram by passing its dependency property values to HistogramRenderer. OnRender first
 * fills the background and grid over the element's actual size, then draws the display data,
 * limited to the optional intensity range. Every property is registered with AffectsRender, so
 * changing any of them schedules a redraw. HistogramHitTest builds the same rectangle as OnRender,
 * so a point in element coordinates maps to the bins drawn under it.
 */
namespace calnera.shareui.controls
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Visually displays histogram data.
    /// </summary>
    public class HistogramView : FrameworkElement
    {
        /// <summary>
        /// Assigned in the static constructor, which runs before any instance uses them.
        /// </summary>
        public static readonly DependencyProperty HistogramDataProperty;
        public static readonly DependencyProperty HistogramRangeProperty;
        public static readonly DependencyProperty BackgroundProperty;
        public static readonly DependencyProperty GridProperty;
        public static readonly DependencyProperty UseLogarithmicScalingProperty;
        public static readonly DependencyProperty UseLineStyleProperty;

        static HistogramView()
        {
            // Both default to null; the renderer draws nothing for null data, and a null range
            // shows the full raw data range.
            HistogramDataProperty = DependencyProperty.Register("HistogramData", typeof(HistogramDisplayData), typeof(HistogramView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
            HistogramRangeProperty = DependencyProperty.Register("HistogramRange", typeof(HistogramIntensityRange), typeof(HistogramView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
            // Reuses Panel.BackgroundProperty through AddOwner; the default black brush is created
            // once and shared by every instance that keeps the default.
            BackgroundProperty = Panel.BackgroundProperty.AddOwner(typeof(HistogramView), new FrameworkPropertyMetadata(HistogramRenderer.GetDefaultBackground(), FrameworkPropertyMetadataOptions.AffectsRender));
            // The default is a dotted white pen at 25% opacity; setting Grid to null skips the
            // grid lines.
            GridProperty = DependencyProperty.Register("Grid", typeof(Pen), typeof(HistogramView), new FrameworkPropertyMetadata(HistogramRenderer.GetDefaultGrid(), FrameworkPropertyMetadataOptions.AffectsRender));
            // Logarithmic scaling and line style both default to true.
            UseLogarithmicScalingProperty = DependencyProperty.Register("UseLogarithmicScaling", typeof(bool), typeof(HistogramView), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
            UseLineStyleProperty = DependencyProperty.Register("UseLineStyle", typeof(bool), typeof(HistogramView), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
            // Lets a theme style keyed by the HistogramView type apply to this element.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HistogramView), new FrameworkPropertyMetadata(typeof(HistogramView)));
        }

        /// <summary>
        /// Gets or sets the <see cref="HistogramData"/> instance to render.
        /// </summary>
        public HistogramDisplayData HistogramData
        {
            get { return (HistogramDisplayData)GetValue(HistogramDataProperty); }
            set { SetValue(HistogramDataProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="HistogramIntensityRange"/> instance to render.
        /// </summary>
        public HistogramIntensityRange HistogramRange
        {
            get { return (HistogramIntensityRange)GetValue(HistogramRangeProperty); }
            set { SetValue(HistogramRangeProperty, value); }
        }
        
        /// <summary>
        /// Gets or sets a brush that fills the background of the histogram.
        /// </summary>
        [Bindable(true)]
        [Category("Appearance")]
        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        /// <summary>
        /// Pen for the quarter grid lines; null draws only the background.
        /// </summary>
        public Pen Grid
        {
            get { return (Pen)GetValue(GridProperty); }
            set { SetValue(GridProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to histogram should be rendered in logarithmic scaling.
        /// </summary>
        public bool UseLogarithmicScaling
        {
            get { return (bool)GetValue(UseLogarithmicScalingProperty); }
            set { SetValue(UseLogarithmicScalingProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to histogram should be rendered in line style.
        /// </summary>
        public bool UseLineStyle
        {
            get { return (bool)GetValue(UseLineStyleProperty); }
            set { SetValue(UseLineStyleProperty, value); }
        }

        /// <summary>
        /// Returns null when there is no data or the point lies outside the element; otherwise the
        /// result has one entry per row with a bin under the point, giving its count and intensity
        /// bounds.
        /// </summary>
        public HistogramHitTestResult HistogramHitTest(Point p)
        {
            var rect = new Rect(0, 0, ActualWidth, ActualHeight);

            return HistogramRenderer.GetHitTest(rect, HistogramData, HistogramRange, p);
        }

        /// <summary>
        /// The background is painted first so the histogram lies on top; RenderHistogram resizes
        /// the display data to this rectangle on every render.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            var rect = new Rect(0, 0, ActualWidth, ActualHeight);

            HistogramRenderer.RenderBackground(drawingContext, Background, Grid, rect);
            HistogramRenderer.RenderHistogram(drawingContext, rect, HistogramData, HistogramRange, UseLogarithmicScaling, UseLineStyle);
        }
    }
}
