/*
 * Draws a histogram taken from a bound model object and redraws whenever that model raises
 * PropertyChanged. The dependency property is registered with AffectsRender and a change callback
 * that moves the PropertyChanged subscription from the old model to the new one, so the view
 * listens only to the model currently set. OnRender stops when there is no histogram data;
 * otherwise it passes the bins and the element's width to HistogramRenderer.ResampleHistogram and
 * hands the resulting bins to HistogramRenderer.RenderHistogram.
 */
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace calnera.analysis.ui.wpf
{
    public class HistogramView : FrameworkElement
    {
        public static readonly DependencyProperty IntensityPropertyModelProperty;

        static HistogramView()
        {
            IntensityPropertyModelProperty = DependencyProperty.Register("IntensityPropertyModel", typeof(IntensityPropertyModelBase), typeof(HistogramView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnIntensityPropertyModelChanged));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HistogramView), new FrameworkPropertyMetadata(typeof(HistogramView)));
        }

        public IntensityPropertyModelBase IntensityPropertyModel
        {
            set
            {
                SetValue(IntensityPropertyModelProperty, value);
            }

            get
            {
                return (IntensityPropertyModelBase)GetValue(IntensityPropertyModelProperty);
            }
        }

        /// <summary>
        /// Detaching from the old model matters: its event would otherwise keep a reference to this
        /// view and keep calling InvalidateVisual for data no longer shown.
        /// </summary>
        private static void OnIntensityPropertyModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (HistogramView)d;

            if(e.OldValue is System.ComponentModel.INotifyPropertyChanged oldModel)
                oldModel.PropertyChanged -= view.OnModelPropertyChanged;

            if(e.NewValue is System.ComponentModel.INotifyPropertyChanged newModel)
                newModel.PropertyChanged += view.OnModelPropertyChanged;
        }

        private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            var rect = new Rect(0, 0, ActualWidth, ActualHeight);

            // A null model, a null histogram or zero bins all return here, so only the base
            // rendering is drawn.
            if(IntensityPropertyModel?.Histogram == null || IntensityPropertyModel.Histogram.Length == 0)
                return;

            // ActualWidth is truncated to an int, so a width of 300.7 asks for 300 bins.
            ulong[] histogram = HistogramRenderer.ResampleHistogram(IntensityPropertyModel.Histogram, (int)ActualWidth);

            HistogramRenderer.RenderHistogram(drawingContext, rect, histogram, IntensityPropertyModel);
        }
    }
}
