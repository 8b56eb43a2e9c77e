/*
 * Maps write modes to and from lowercase text for stored definitions; both directions throw
 * ArgumentException for anything outside append, overwrite and update.
 */
using System;

namespace calnera.browser.importexport
{
    public class WriteModeConverter
    {
        private const string APPEND = "append";
        private const string OVERWRITE = "overwrite";
        private const string UPDATE = "update";

        public static string ToInvariantString(WriteModes writeMode)
        {
            // Alias members share the three base values, so they map to the same text;
            // ImportReference, the next value after Update, throws.
            switch (writeMode)
            {
                case WriteModes.Append:
                    return APPEND;
                case WriteModes.Overwrite:
                    return OVERWRITE;
                case WriteModes.Update:
                    return UPDATE;
                default: throw new ArgumentException("writeMode");
            }
        }

        public static WriteModes FromInvariantString(string writeMode)
        {
            // Matching is case-sensitive: null or "Append" throws.
            switch (writeMode)
            {
                case APPEND:
                    return WriteModes.Append;
                case OVERWRITE:
                    return WriteModes.Overwrite;
                case UPDATE:
                    return WriteModes.Update;
                default: throw new ArgumentException("writeMode");
            }
        }
    }
}
