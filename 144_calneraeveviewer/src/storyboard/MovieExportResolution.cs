/*
 * Describes selectable export resolutions, each with a size, a bitrate in megabits, a display name
 * and a 360 flag. The constructor builds the display name from name, size and ratio, such as "Full
 * HD, 1080p: 1920x1080 (16:9)", and ToString returns it. Two fixed tables hold the choices.
 */
namespace calnera.eveviewer.storyboard
{
    class MovieExportResolution
    {
        /// <summary>
        /// Index of the Full HD entry, which sits at position 4 in both All and PNG.
        /// </summary>
        public const int FullHDIndex = 4;

        public MovieExportResolution(int width, int height, int mbits, string name, string ratio, bool is360 = false)
        {
            this.Width = width;
            this.Height = height;
            this.MBits = mbits;
            this.Is360 = is360;
            this.Name = $"{name}: {width}x{height} ({ratio})";
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int MBits { get; private set; }
        public string Name { get; private set; }
        public bool Is360 { get; private set; }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// The shorter list leaves out Quad HD, Ultra HD and the 4K and 6K 360 sizes.
        /// </summary>
        public static readonly MovieExportResolution[] All = new MovieExportResolution[]
        {
            new MovieExportResolution(640, 480, 10, "SD, VGA", "4:3"),
            new MovieExportResolution(800, 600, 15, "SVGA", "4:3"),
            new MovieExportResolution(1024, 768, 20, "XGA", "4:3"),
            new MovieExportResolution(1280, 720, 20, "HD, 720p", "16:9"),
            new MovieExportResolution(1920, 1080, 20, "Full HD, 1080p", "16:9"),
            new MovieExportResolution(2160, 1080, 20, "360° Video, 1080p", "2:1", true),
        };

        /// <summary>
        /// Extends the All entries with the larger 16:9 sizes and the 4K and 6K 360 sizes, whose
        /// bitrate is 40 instead of 20.
        /// </summary>
        public static readonly MovieExportResolution[] PNG = new MovieExportResolution[]
        {
            new MovieExportResolution(640, 480, 10, "SD, VGA", "4:3"),
            new MovieExportResolution(800, 600, 15, "SVGA", "4:3"),
            new MovieExportResolution(1024, 768, 20, "XGA", "4:3"),
            new MovieExportResolution(1280, 720, 20, "HD, 720p", "16:9"),
            new MovieExportResolution(1920, 1080, 20, "Full HD, 1080p", "16:9"),
            new MovieExportResolution(2560, 1440, 20, "Quad HD, 1440p", "16:9"),
            new MovieExportResolution(3840, 2160, 20, "Ultra HD, 4K", "16:9"),
            new MovieExportResolution(2160, 1080, 20, "360° Video, 1080p", "2:1", true),
            new MovieExportResolution(4320, 2160, 40, "360° Video, 4K", "2:1", true),
            new MovieExportResolution(6480, 3240, 40, "360° Video, 6K", "2:1", true),
        };
    }
}
