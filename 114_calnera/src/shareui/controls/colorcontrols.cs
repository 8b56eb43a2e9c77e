using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using calnera.browser;
using calnera.browser.gradients;
using calnera.browser.util;
using calnera.ImageAbstraction;

namespace calnera.shareui.controls
{
    public class ColorPicker : ButtonBase
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(nameof(SelectedColor), typeof(Color), typeof(ColorPicker),
                                        new FrameworkPropertyMetadata(Colors.White,
                                                                      FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty CustomColorPresetProperty =
            DependencyProperty.Register(nameof(CustomColorPreset), typeof(string), typeof(ColorPicker),
                                        new FrameworkPropertyMetadata(""));

        static ColorPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker),
                                                     new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        public Color SelectedColor
        {
            get
            {
                return (Color)GetValue(SelectedColorProperty);
            }

            set
            {
                SetValue(SelectedColorProperty, value);
            }
        }

        public string CustomColorPreset
        {
            get
            {
                return (string)GetValue(CustomColorPresetProperty);
            }

            set
            {
                SetValue(CustomColorPresetProperty, value);
            }
        }

        protected override void OnClick()
        {
            base.OnClick();

            System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog();

            Color selectedColor = SelectedColor;
            dialog.Color = System.Drawing.Color.FromArgb(selectedColor.A, selectedColor.R, selectedColor.G, selectedColor.B);

            RecentColorSetup recentColorSetup = null;

            if (!string.IsNullOrEmpty(CustomColorPreset))
            {
                recentColorSetup = new RecentColorSetup(CustomColorPreset, 16);
                dialog.CustomColors = recentColorSetup.RecentColors.Select(c => System.Drawing.ColorTranslator.ToWin32(c)).ToArray();
            }

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                selectedColor.R = dialog.Color.R;
                selectedColor.G = dialog.Color.G;
                selectedColor.B = dialog.Color.B;
                selectedColor.A = dialog.Color.A;

                SelectedColor = selectedColor;

                if (recentColorSetup != null)
                {
                    recentColorSetup.RecentColors = dialog.CustomColors.Select(c => System.Drawing.ColorTranslator.FromWin32(c));
                }
            }
        }
    }

#if !NET35
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    public class GradientBrushConverter : MarkupExtension, IValueConverter
    {
        public static readonly GradientBrushConverter Instance = new GradientBrushConverter();
        
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ColorGradient gradient = null;

            GradientDescriptor descriptor = value as GradientDescriptor;
            if (descriptor != null)
            {
                gradient = descriptor.Gradient;
            }

            ColorGradient tempGradient = value as ColorGradient;
            if (tempGradient != null)
            {
                gradient = tempGradient;
            }

            if (gradient != null)
            {
                return gradient.CreateBrush(false, 101);
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return GradientBrushConverter.Instance;
        }
    }
#endif
}
