/*
 * Holds a 256-entry RGB color table for coloring images and turns it into a WPF color strip
 * bitmap, a BitmapPalette or one averaged solid color. A new palette starts as a gray ramp on
 * first use, because Items, GetBitmapSource, GetBitmapPalette and Rotate call InitLinear while
 * isInitialized is false. Entries are changed in place by the presets, or replaced from a text
 * palette file or from XML storage, where each channel is kept as one Base64 byte array. The
 * cached ColorStrip bitmap is dropped whenever entries are preset or replaced. Only the Items
 * setter raises change notifications, for both Items and ColorStrip.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Zenlelio.Micro.Imaging
{
    public class ImagePalette : BindableBase, IXPersistable
    {
        /// <summary>
        /// False until InitLinear, PresetLinear, a load or the Items setter fills the entries;
        /// readers that find it false fill the gray ramp first.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// The Items setter stores whatever array it is given, so after LoadFromXml the length
        /// follows the stored Base64 data.
        /// </summary>
        private PaletteEntry[] items = new PaletteEntry[256];
        /// <summary>
        /// Cached bitmap for ColorStrip; null means the next read rebuilds it.
        /// </summary>
        private BitmapSource colorStrip;
        private string name;
        private const string NameXmlElementName = "Name";

        public string Name
        {
            get => this.name;
            set => this.name = value;
        }

        /// <summary>
        /// One color of the table, one byte per channel; being a struct it is copied on assignment,
        /// so Clone and Rotate copy values rather than share them.
        /// </summary>
        public struct PaletteEntry
        {
            public byte Red;
            public byte Green;
            public byte Blue;

            internal PaletteEntry(byte red, byte green, byte blue)
            {
                this.Red = red;
                this.Green = green;
                this.Blue = blue;
            }

            /// <summary>
            /// Example: the entry (255, 128, 0) gives "255 128 0".
            /// </summary>
            public override string ToString()
            {
                return this.Red.ToString() + " " + this.Green.ToString() + " " + this.Blue.ToString();
            }
        }

        /// <summary>
        /// A fresh palette reads as the gray ramp rather than as all-zero black entries.
        /// </summary>
        public PaletteEntry[] Items
        {
            get
            {
                if (!this.isInitialized)
                {
                    this.InitLinear();
                }

                return this.items;
            }

            // Keeps the given array itself, drops the cached strip and notifies listeners of both
            // Items and ColorStrip.
            internal set
            {
                this.items = value;
                this.colorStrip = null;
                this.isInitialized = true;
                this.OnPropertyChanged(nameof(Items));
                this.OnPropertyChanged(nameof(ColorStrip));
            }
        }

        public BitmapSource ColorStrip
        {
            get
            {
                // Built on first read after the entries change, as a horizontal strip 256 pixels
                // wide and 10 pixels high.
                if (this.colorStrip == null)
                {
                    this.colorStrip = this.GetBitmapSource(10, false);
                }

                return this.colorStrip;
            }
        }

        /// <summary>
        /// Entry i gets i in all three channels, from 0 black to 255 white; entries change in place
        /// and no notification is raised.
        /// </summary>
        public void InitLinear()
        {
            for (int i = 0; i < 256; i++)
            {
                this.items[i].Red = (byte)i;
                this.items[i].Green = (byte)i;
                this.items[i].Blue = (byte)i;
            }

            this.colorStrip = null;
            this.isInitialized = true;
        }

        public void PresetLinear(Color color)
        {
            this.PresetLinear(color.R, color.G, color.B);
        }

        /// <summary>
        /// Scales the ramp toward the given color with integer division by 256: for red 255, entry
        /// 255 gets 255*255/256 = 254 and entry 128 gets 127.
        /// </summary>
        public void PresetLinear(byte red, byte green, byte blue)
        {
            for (int i = 0; i < 256; i++)
            {
                this.items[i].Red = (byte)((i * red) / 256);
                this.items[i].Green = (byte)((i * green) / 256);
                this.items[i].Blue = (byte)((i * blue) / 256);
            }

            this.colorStrip = null;
            this.isInitialized = true;
        }

        /// <summary>
        /// Draws the table as a Bgr24 bitmap at 96 dpi; size is the thickness across the strip, and
        /// the length along it is 256 pixels, one per entry.
        /// </summary>
        public BitmapSource GetBitmapSource(int size, bool vertical)
        {
            if (!this.isInitialized)
            {
                this.InitLinear();
            }

            int width = size;
            int height = size;

            byte[] data = null;

            int stride = 0;

            // 24 bits round up to 3 bytes per pixel.
            int bytesPerPixel = (PixelFormats.Bgr24.BitsPerPixel + 7) / 8;

            if (vertical)
            {
                height = 256;
                stride = width * bytesPerPixel;

                data = new byte[height * stride];

                for (int index = 0; index < height; index++)
                {
                    // Rows run top to bottom, so row 0 shows entry 255 and the bottom row shows
                    // entry 0.
                    int cIndex = height - 1 - index;
                    int dataIndex = index * stride;

                    // Steps three bytes per pixel across the row, writing blue, green, red in the
                    // order Bgr24 expects.
                    for (int i = 0; i < stride; i += 3)
                    {
                        data[dataIndex++] = this.items[cIndex].Blue;
                        data[dataIndex++] = this.items[cIndex].Green;
                        data[dataIndex++] = this.items[cIndex].Red;
                    }
                }
            }
            else
            {
                width = 256;
                stride = width * bytesPerPixel;

                data = new byte[height * stride];

                for (int i = 0; i < 256; i++)
                {
                    for (int cIndex = 0; cIndex < height; cIndex++)
                    {
                        // Column i of every row gets entry i; e.g. with width 256 the stride is
                        // 768, so entry 2 in row 1 starts at byte 768 + 6 = 774.
                        int dataIndex = cIndex * stride + bytesPerPixel * i;

                        data[dataIndex++] = this.items[i].Blue;
                        data[dataIndex++] = this.items[i].Green;
                        data[dataIndex] = this.items[i].Red;
                    }
                }
            }

            // Bgr24 needs no bitmap palette, hence null.
            return BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgr24, null, data, stride);
        }

        /// <summary>
        /// Converts the entries to fully opaque WPF colors in table order.
        /// </summary>
        public BitmapPalette GetBitmapPalette()
        {
            if (!this.isInitialized)
            {
                this.InitLinear();
            }

            Color[] colors = new Color[256];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = Color.FromArgb(255, this.items[i].Red, this.items[i].Green, this.items[i].Blue);
            }

            return new BitmapPalette(colors);
        }

        /// <summary>
        /// Entry i takes the old entry i + delta, wrapping at 256; the double modulo keeps negative
        /// deltas in range, e.g. delta -1 at i 0 gives ((-1 % 256) + 256) % 256 = 255.
        /// </summary>
        public void Rotate(int delta)
        {
            if (!this.isInitialized)
            {
                this.InitLinear();
            }

            PaletteEntry[] newItems = new PaletteEntry[256];

            for (int i = 0; i < 256; i++)
            {
                int index = (((i + delta) % 256) + 256) % 256;
                newItems[i] = this.items[index];
            }

            // Going through the setter clears the cached strip and raises notifications.
            this.Items = newItems;
        }

        /// <summary>
        /// Any failure to open or parse the file, a missing file included, leaves the gray ramp
        /// instead of throwing.
        /// </summary>
        public void Load(string fileName)
        {
            try
            {
                using (StreamReader sr = new StreamReader(fileName))
                {
                    this.Load(sr);
                }
            }
            catch
            {
                this.InitLinear();
            }
        }

        /// <summary>
        /// Disposing the reader also closes the passed stream; exceptions are not caught here.
        /// </summary>
        public void Load(Stream stream)
        {
            using (var sr = new StreamReader(stream))
            {
                this.Load(sr);
            }
        }

        /// <summary>
        /// Lines that are empty or start with '#' or ';' are skipped, a line starting with 'B' may
        /// set how many bytes to read, and only lines after a line starting with '$' supply
        /// numbers.
        /// </summary>
        public void Load(StreamReader sr)
        {
            PaletteEntry[] palette = new PaletteEntry[256];

            // Byte count used when no header line sets one: 768 is three channel blocks of 256.
            int bufferSize = 768;
            var sb = new StringBuilder();
            bool isDataPart = false;

            string line;
            while ((line = sr.ReadLine()) != null)
            {
                if (!string.IsNullOrEmpty(line) && line[0] != '#' && line[0] != ';')
                {
                    if (line[0] == 'B')
                    {
                        int index = line.IndexOf('d');
                        if (index > 1)
                        {
                            // Reads the integer after the first 'd'; text that does not parse sets
                            // bufferSize to 0, which later falls back to the gray ramp.
                            _ = int.TryParse(line.AsSpan(index + 1), out bufferSize);
                        }
                    }
                    else if (line[0] == '$')
                    {
                        isDataPart = true;
                    }
                    else if (isDataPart)
                    {
                        // Lines are joined with a space so numbers at line ends stay apart.
                        _ = sb.Append(line);
                        _ = sb.Append(' ');
                    }
                }
            }

            // Repeated separators give empty words, which the loop below skips.
            string[] words = sb.ToString().Split(';', '\n', '\t', '\r', ' ');

            if (bufferSize < 0)
            {
                bufferSize = 0;
            }

            // Bytes the data does not supply stay 0.
            byte[] rawData = new byte[bufferSize];

            int entryCount = 0;
            for (int i = 0; i < words.Length && entryCount < rawData.Length; i++)
            {
                int number = 0;
                if (!string.IsNullOrEmpty(words[i]))
                {
                    // A word that is not a number counts as 0, and numbers keep only their low
                    // byte, e.g. 300 becomes 44.
                    _ = int.TryParse(words[i], out number);
                    rawData[entryCount++] = (byte)number;
                }
            }

            // The bytes form a green block, then a blue block, then a red block, each of this
            // length; any remainder of the division is ignored.
            int sectionDataLength = bufferSize / 3;

            int[] icPtr = new int[256];

            if (sectionDataLength <= 0)
            {
                this.InitLinear();
            }
            else
            {
                // Resamples each block to 256 entries by rounding the index down: with 384 bytes
                // each block holds 128 values, fac is 0.5 and each value serves two entries; with
                // 768, fac is 1 and entries map one to one.
                float fac = sectionDataLength / 256f;

                for (int i = 0; i < 256; i++)
                {
                    icPtr[i] = (int)(i * fac);
                }

                for (int i = 0; i < 256; i++)
                {
                    palette[i].Green = rawData[icPtr[i]];
                    palette[i].Blue = rawData[icPtr[i] + sectionDataLength];
                    palette[i].Red = rawData[icPtr[i] + (2 * sectionDataLength)];
                }

                for (int i = 0; i < 256; i++)
                {
                    // Fills the current array first, so holders of the old array also see the
                    // loaded colors, and then the setter swaps in the new array.
                    this.items[i] = palette[i];
                }

                this.Items = palette;
            }

            this.isInitialized = true;
        }

        /// <summary>
        /// Copies the entries into a new palette whose Name stays null; reading clone.Items first
        /// fills its gray ramp, which the loop then overwrites.
        /// </summary>
        public ImagePalette Clone()
        {
            ImagePalette clone = new ImagePalette();
            for (int index = 0; index < 256; index++)
            {
                clone.Items[index] = this.items[index];
            }

            return clone;
        }

        /// <summary>
        /// Averages each channel over all entries, then scales so the strongest channel reaches
        /// 255; e.g. averages 64, 32 and 0 give factor 255/64 and the color (255, 127, 0).
        /// </summary>
        public Color CalculateSolidColor()
        {
            int rSum = 0;
            int gSum = 0;
            int bSum = 0;

            foreach (PaletteEntry p in this.Items)
            {
                rSum += p.Red;
                gSum += p.Green;
                bSum += p.Blue;
            }

            int count = this.Items.Length;
            rSum /= count;
            gSum /= count;
            bSum /= count;

            int max = Math.Max(Math.Max(rSum, gSum), bSum);
            double factor = 255d / max;

            return Color.FromRgb((byte)(rSum * factor), (byte)(gSum * factor), (byte)(bSum * factor));
        }

        /// <summary>
        /// Keeps the current name when the storage has none; colors change only when all three
        /// channels are present and decode to arrays of equal length, giving one entry per byte.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            if (st is null)
            {
                throw new ArgumentNullException(nameof(st));
            }

            this.Name = LoadNameFromXml(st) ?? this.Name;

            string blueString = st.GetElementValue("Blue", null);
            string redString = st.GetElementValue("Red", null);
            string greenString = st.GetElementValue("Green", null);

            string[] colorsBase64 = new[] { redString, greenString, blueString };
            if (colorsBase64.All(x => x != null))
            {
                var rgb = new byte[colorsBase64.Length][];
                for (int i = 0; i < colorsBase64.Length; i++)
                {
                    // Base64 text that is not valid makes Convert.FromBase64String throw a
                    // FormatException, which reaches the caller.
                    rgb[i] = Convert.FromBase64String(colorsBase64[i]);
                }

                int[] differentLengths = rgb.Select(x => x.Length).Distinct().ToArray();
                if (differentLengths.Length == 1)
                {
                    int length = differentLengths[0];

                    IEnumerable<PaletteEntry> entries = Enumerable.Range(0, length)
                        .Select(i => new PaletteEntry(rgb[0][i], rgb[1][i], rgb[2][i]));

                    this.Items = entries.ToArray();
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            this.SaveToXml(st, true);
        }

        /// <summary>
        /// Each channel is written as one Base64 array in entry order; LoadFromXml reads them back
        /// by element name, so the order here does not matter.
        /// </summary>
        public void SaveToXml(IXStorage st, bool includeName)
        {
            if (st is null)
            {
                throw new ArgumentNullException(nameof(st));
            }

            if (includeName)
            {
                _ = st.AddElementValue(NameXmlElementName, this.Name);
            }

            byte[] blue = this.Items.Select(item => item.Blue).ToArray();
            byte[] green = this.Items.Select(item => item.Green).ToArray();
            byte[] red = this.Items.Select(item => item.Red).ToArray();

            _ = st.AddElementValue("Blue", Convert.ToBase64String(blue));
            _ = st.AddElementValue("Green", Convert.ToBase64String(green));
            _ = st.AddElementValue("Red", Convert.ToBase64String(red));
        }

#pragma warning disable CA1062 // Validate arguments of public methods
        /// <summary>
        /// Passes null as the default, which LoadFromXml treats as no name and keeps the current
        /// one.
        /// </summary>
        internal static string? LoadNameFromXml([DisallowNull] IXStorage storage)
        {
            if (storage is null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            return storage.GetElementValue(NameXmlElementName, null);
        }
#pragma warning restore CA1062 // Validate arguments of public methods
    }
}
