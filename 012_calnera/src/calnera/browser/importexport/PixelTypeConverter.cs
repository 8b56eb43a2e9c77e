/*
 * Converts between the two pixel type enumerations and their text forms: display names, lowercase
 * invariant strings for stored definitions, and a mapping to and from the native type. Every
 * lookup is by exact value, and anything not listed falls to a fixed fallback instead of throwing.
 */
namespace calnera.browser.importexport
{
    public static class PixelTypeConverter
    {
        /// <summary>
        /// Covers the four numeric types; any other value gets the unknown text.
        /// </summary>
        public static string GetPixelTypeName(ImageAbstraction.PixelType pixelType)
        {
            switch (pixelType)
            {
                case ImageAbstraction.PixelType.UInt8:
                    return "8-Bit integer";
                case ImageAbstraction.PixelType.UInt16:
                    return "16-Bit integer";
                case ImageAbstraction.PixelType.UInt32:
                    return "32-Bit integer";
                case ImageAbstraction.PixelType.Float:
                    return "32-Bit float";
                default:
                    return "Unknown pixel type.";
            }
        }

        /// <summary>
        /// Same names as the native overload, plus a Keep entry.
        /// </summary>
        public static string GetPixelTypeName(MediaHandler.PixelType pixelType)
        {
            switch (pixelType)
            {
                case MediaHandler.PixelType.UInt8:
                    return "8-Bit integer";
                case MediaHandler.PixelType.UInt16:
                    return "16-Bit integer";
                case MediaHandler.PixelType.UInt32:
                    return "32-Bit integer";
                case MediaHandler.PixelType.Float:
                    return "32-Bit float";
                case MediaHandler.PixelType.Keep:
                    return "Keep";
                default:
                    return "Unknown pixel type.";
            }
        }

        public static string ToInvariantString(MediaHandler.PixelType pixelType)
        {
            // Unknown and unlisted values become "unknown", which FromInvariantString reads back
            // as Unknown, so Unknown round-trips.
            switch (pixelType)
            {
                case MediaHandler.PixelType.UInt8:
                    return "uint8";
                case MediaHandler.PixelType.UInt16:
                    return "uint16";
                case MediaHandler.PixelType.UInt32:
                    return "uint32";
                case MediaHandler.PixelType.Float:
                    return "float";
                case MediaHandler.PixelType.Keep:
                    return "keep";
                default:
                    return "unknown";
            }
        }

        public static MediaHandler.PixelType FromInvariantString(string pixelType)
        {
            // Null and empty text give Unknown, the same as any unmatched text.
            if (string.IsNullOrEmpty(pixelType))
            {
                return MediaHandler.PixelType.Unknown;
            }

            // Matching is exact and case-sensitive: "UInt8" or " uint8" gives Unknown.
            switch (pixelType)
            {
                case "uint8":
                    return MediaHandler.PixelType.UInt8;
                case "uint16":
                    return MediaHandler.PixelType.UInt16;
                case "uint32":
                    return MediaHandler.PixelType.UInt32;
                case "float":
                    return MediaHandler.PixelType.Float;
                case "keep":
                    return MediaHandler.PixelType.Keep;
                default:
                    return MediaHandler.PixelType.Unknown;
            }
        }

        public static ImageAbstraction.PixelType ToNative(MediaHandler.PixelType pixelType)
        {
            // Keep, Unknown and any other unlisted value become UInt8, so Keep converted to native
            // and back yields UInt8, not Keep.
            switch (pixelType)
            {
                case MediaHandler.PixelType.UInt8:
                    return ImageAbstraction.PixelType.UInt8;
                case MediaHandler.PixelType.UInt16:
                    return ImageAbstraction.PixelType.UInt16;
                case MediaHandler.PixelType.UInt32:
                    return ImageAbstraction.PixelType.UInt32;
                case MediaHandler.PixelType.Float:
                    return ImageAbstraction.PixelType.Float;
                default:
                    return ImageAbstraction.PixelType.UInt8;
            }
        }

        public static MediaHandler.PixelType FromNative(ImageAbstraction.PixelType nativePixelType)
        {
            // Any native value outside the four numeric types becomes Unknown rather than a
            // guessed type.
            switch (nativePixelType)
            {
                case ImageAbstraction.PixelType.UInt8:
                    return MediaHandler.PixelType.UInt8;
                case ImageAbstraction.PixelType.UInt16:
                    return MediaHandler.PixelType.UInt16;
                case ImageAbstraction.PixelType.UInt32:
                    return MediaHandler.PixelType.UInt32;
                case ImageAbstraction.PixelType.Float:
                    return MediaHandler.PixelType.Float;
                default:
                    return MediaHandler.PixelType.Unknown;
            }
        }
    }
}
