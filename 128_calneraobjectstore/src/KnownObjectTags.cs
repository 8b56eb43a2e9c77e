/*
 * Holds tag names as public static string fields; because they are fields and not constants, any
 * code can reassign them at runtime.
 */
namespace calnera.objectstore
{
    public static class KnownObjectTags
    {
        public static string Copy = "Copy";
        public static string Manual = "Manual";
        public static string TrackedSegments = "Tracked Segments";
        public static string Edited = "Edited";
        public static string Split = "Split";
        public static string Converted = "Converted";
    }
}
