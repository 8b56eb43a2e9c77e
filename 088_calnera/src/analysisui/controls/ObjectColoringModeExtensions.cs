using System.Drawing;
using calnera.objectstore.styles;

namespace calnera.analysisui.controls
{
    /// <summary>
    /// The swatch and the name the preview settings show for an object colouring mode.
    /// </summary>
    internal static class ObjectColoringModeExtensions
    {
        private static readonly Color[] RandomColors = { Color.Red, Color.Lime, Color.Blue, Color.Yellow };

        /// <summary>
        /// A 16x16 swatch: the fixed colour for a fixed mode, four colours for random colours,
        /// and a grey for the channel based modes; with the mode's name.
        /// </summary>
        public static (Image image, string name) GetObjectColorAndLabel(this ObjectColoringMode mode, int fixedColor)
        {
            var image = new Bitmap(16, 16);
            using (var g = Graphics.FromImage(image))
            {
                switch (mode)
                {
                    case ObjectColoringMode.Random:
                        for (int i = 0; i < 4; i++)
                        {
                            using (var brush = new SolidBrush(RandomColors[i]))
                                g.FillRectangle(brush, (i % 2) * 8, (i / 2) * 8, 8, 8);
                        }
                        break;
                    case ObjectColoringMode.Fixed:
                        using (var brush = new SolidBrush(Color.FromArgb(fixedColor)))
                            g.FillRectangle(brush, 0, 0, 16, 16);
                        break;
                    default:
                        g.FillRectangle(Brushes.Gray, 0, 0, 16, 16);
                        break;
                }
                g.DrawRectangle(Pens.Black, 0, 0, 15, 15);
            }
            return (image, GetLabel(mode));
        }

        private static string GetLabel(ObjectColoringMode mode)
        {
            switch (mode)
            {
                case ObjectColoringMode.Fixed: return "Fixed color";
                case ObjectColoringMode.Random: return "Random colors";
                case ObjectColoringMode.Channel: return "Channel color";
                case ObjectColoringMode.OperationChannelOnly: return "Operation channel color";
                case ObjectColoringMode.Soma: return "Nuclei color";
                default: return mode.ToString();
            }
        }
    }
}
