using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using calnera.ImageAbstraction;
using calnera.units;

namespace calnera.browser.legends
{
    /// <summary>The colours of a legend: dark text for light backgrounds, light text for dark ones.</summary>
    public enum LegendTheme { DarkTheme, MultiTheme }

    /// <summary>What the values of a gradient legend are.</summary>
    public enum LegendValueType { Time }

    /// <summary>
    /// A legend showing a colour gradient as a bar from its minimum to its maximum value, with a mark at the
    /// current value.
    /// </summary>
    public abstract class GradientLegend : LegendDescriptor
    {
        private int m_barWidth = 256;

        public LegendValueType CurrentValueType { get; set; }

        public UnitValue MinValue { get; set; }

        public UnitValue MaxValue { get; set; }

        /// <summary>The value marked on the bar; null: no mark.</summary>
        public UnitValue CurrentValue { get; set; }

        /// <summary>The gradient the bar shows (low values left).</summary>
        protected abstract ColorGradient Colors { get; }

        /// <summary>The bar takes a third of the width it is shown in, at least 100 pixels.</summary>
        public void SetSizeViaWidth(int width)
        {
            m_barWidth = Math.Max(100, width / 3);
        }

        public override Bitmap CreateBitmap()
        {
            float scale = Scale > 0 ? Scale : 1f;
            int barWidth = (int)(m_barWidth * scale);
            int barHeight = (int)(12 * scale);
            int margin = (int)(4 * scale);
            using (var font = new Font(FontFamily.GenericSansSerif, 9f * scale, GraphicsUnit.Pixel))
            {
                int textHeight = font.Height;
                var bitmap = new Bitmap(barWidth + 2 * margin, barHeight + textHeight + 3 * margin);
                using (Graphics g = Graphics.FromImage(bitmap))
                using (var text = new SolidBrush(Theme == LegendTheme.DarkTheme ? Color.Black : Color.White))
                using (var pen = new Pen(text.Color))
                {
                    g.Clear(Color.Transparent);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    ColorGradient colors = Colors;
                    for (int x = 0; x < barWidth; x++)
                    {
                        Color c = colors != null ? colors.GetRgbValue(barWidth > 1 ? x / (float)(barWidth - 1) : 0f) : Color.Gray;
                        using (var line = new Pen(c))
                            g.DrawLine(line, margin + x, margin, margin + x, margin + barHeight);
                    }
                    g.DrawRectangle(pen, margin, margin, barWidth - 1, barHeight);

                    float textTop = 2 * margin + barHeight;
                    if (MinValue != null)
                        g.DrawString(MinValue.StringValue, font, text, margin, textTop);
                    if (MaxValue != null)
                    {
                        string max = MaxValue.StringValue;
                        g.DrawString(max, font, text, margin + barWidth - g.MeasureString(max, font).Width, textTop);
                    }
                    if (CurrentValue != null && MinValue != null && MaxValue != null)
                    {
                        double range = MaxValue.NumericBaseValue - MinValue.NumericBaseValue;
                        double t = range > 0 ? (CurrentValue.NumericBaseValue - MinValue.NumericBaseValue) / range : 0;
                        float x = margin + (float)(Math.Max(0, Math.Min(1, t)) * (barWidth - 1));
                        using (var mark = new Pen(text.Color, 2 * scale))
                            g.DrawLine(mark, x, margin - 2 * scale, x, margin + barHeight + 2 * scale);
                    }
                }
                return bitmap;
            }
        }
    }
}
