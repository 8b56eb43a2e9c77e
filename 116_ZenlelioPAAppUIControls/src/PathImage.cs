/*
 * Control that carries the values a template needs to draw a vector shape: a Geometry, fill and
 * stroke brushes with hover variants, a stroke thickness, a scale, and a command with its
 * parameter. Only ScaleX and ScaleY have behavior here: a change to either rebuilds the
 * LayoutTransform from both current values. The other properties are plain bindable values;
 * nothing in this class reads them or invokes Command.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenlelio.PA.App.UI.Controls
{
    [ExcludeFromCodeCoverage]
    public class PathImage : Control
    {
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(PathImage), new PropertyMetadata(null));

        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(Geometry), typeof(PathImage), new PropertyMetadata(null));

        public Geometry Data
        {
            get => (Geometry)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(PathImage), new PropertyMetadata(null));

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        /// <summary>
        /// Defaults to 0.0, like ScaleY; the transform is built only when a scale value changes, so
        /// an untouched pair leaves LayoutTransform unset.
        /// </summary>
        public static readonly DependencyProperty ScaleXProperty =
            DependencyProperty.Register("ScaleX", typeof(double), typeof(PathImage), new PropertyMetadata(0.0, ScaleXChanged));

        private static void ScaleXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpdateScaleTransform(d as PathImage);
        }

        public double ScaleX
        {
            get => (double)GetValue(ScaleXProperty);
            set => SetValue(ScaleXProperty, value);
        }

        public static readonly DependencyProperty ScaleYProperty =
            DependencyProperty.Register("ScaleY", typeof(double), typeof(PathImage), new PropertyMetadata(0.0, ScaleYChanged));

        private static void ScaleYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpdateScaleTransform(d as PathImage);
        }

        /// <summary>
        /// Shared by both scale callbacks and reads both properties, so setting ScaleX = 2 while
        /// ScaleY is still 0 yields ScaleTransform(2, 0), which collapses the height to zero until
        /// ScaleY is also set.
        /// </summary>
        private static void UpdateScaleTransform(PathImage? pathImage)
        {
            // The cast in the callbacks gives null for any other DependencyObject, which is
            // ignored here.
            if (pathImage is null) return;

            // LayoutTransform, unlike RenderTransform, is applied before layout, so the scaled
            // size takes part in measuring and arranging.
            pathImage.LayoutTransform = new ScaleTransform(pathImage.ScaleX, pathImage.ScaleY);

            // Forces a synchronous layout pass so the new size takes effect at once rather than on
            // the next pass.
            pathImage.UpdateLayout();
        }

        public double ScaleY
        {
            get => (double)GetValue(ScaleYProperty);
            set => SetValue(ScaleYProperty, value);
        }

        public static readonly DependencyProperty HoverFillProperty =
            DependencyProperty.Register("HoverFill", typeof(Brush), typeof(PathImage), new PropertyMetadata(null));

        public Brush HoverFill
        {
            get => (Brush)GetValue(HoverFillProperty);
            set => SetValue(HoverFillProperty, value);
        }

        public static readonly DependencyProperty HoverStrokeProperty =
            DependencyProperty.Register("HoverStroke", typeof(Brush), typeof(PathImage), new PropertyMetadata(null));

        public Brush HoverStroke
        {
            get => (Brush)GetValue(HoverStrokeProperty);
            set => SetValue(HoverStrokeProperty, value);
        }

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(PathImage), new PropertyMetadata(0.0));

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(PathImage), new PropertyMetadata(null));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(PathImage), new PropertyMetadata(null));

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        static PathImage()
        {
            // Points the default style key at this type so WPF applies the style declared for
            // PathImage in the theme resources instead of the one for its base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PathImage), new FrameworkPropertyMetadata(typeof(PathImage)));
        }
    }
}
