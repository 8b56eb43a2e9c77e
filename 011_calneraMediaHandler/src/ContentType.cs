using System.Text.Json.Serialization;


namespace calnera.MediaHandler {
    /// <summary>
    /// Representation of a file type suitable for serialization.
    /// </summary>
    /// <remarks>
    /// The C++ version of this class is an enumeration.
    /// </remarks>
    public record ContentType {
        /// <summary>
        /// Backing fields let the required properties be set through init only, so a ContentType
        /// cannot change once constructed.
        /// </summary>
        private readonly string id;
        private readonly bool hasReader;
        private readonly string name;
        private readonly string extensions;

        /// <summary>
        /// A unique id.
        /// </summary>
        public required string Id {
            get { return id; }
            init { id = value; }
        }

        /// <summary>
        /// `true`, if an <see cref="IImageReader"/> can read this type, `false` if it is only usable for writing.
        /// </summary>
        public bool HasReader {
            // Defaults to false when not set in an initializer, which marks the type as
            // write-only.
            get { return hasReader; }
            init { hasReader = value; }
        }

        /// <summary>
        /// The name of the file type.
        /// </summary>
        public required string Name {
            get { return name; }
            init { name = value; }
        }

        /// <summary>
        /// The possible extensions of that type in a semicolon separated list. For example: "*.tif; *.tiff".<br />
        /// In Tiff the separation is done with spaces.<br />
        /// In IMS semicolon is used as replacement for space "*.tiff;*.tif;" would result in "*.tiff *.tif ".
        /// </summary>
        public required string Extensions {
            // Stored exactly as given; no separator is normalised here, so callers must split on
            // whichever separator the format uses.
            get { return extensions; }
            init { extensions = value; }
        }

    }
}
