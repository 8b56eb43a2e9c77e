/*
 * Gathers the attribute name strings of the import/export definition XML as constants.
 */
namespace importcore.xml
{
    static class AttributeNames
    {
        /// <summary>
        /// Names the attribute that refers to an image locator element.
        /// </summary>
        public const string ImagelocatorRef = "imagelocator_ref";

        public const string X = "x";
        public const string Y = "y";
        public const string Z = "z";
        public const string T = "t";
        public const string Channel = "channel";
        public const string Width = "width";
        public const string Height = "height";
        public const string Scope = "scope";
        public const string Transform = "transform";
        public const string ApplyChannelSettings = "applychannelsettings";

        public const string Id = "id";
        public const string Filename = "filename";
        public const string Writemode = "writemode";
        public const string Mediahandler = "mediahandler";
        public const string Index = "index";
        public const string Identifier = "identifier";

        /// <summary>
        /// XML names are case-sensitive, so these mixed-case names must be matched exactly as
        /// written, unlike the all-lowercase ones above.
        /// </summary>
        public const string PixelSizeX = "pixelSizeX";
        public const string PixelSizeY = "pixelSizeY";
        public const string PixelSizeZ = "pixelSizeZ";
        public const string FrameDistance = "frameDistance";
        public const string Pixeltype = "pixeltype";

        public const string Name = "name";
        public const string Value = "value";
    }
}
