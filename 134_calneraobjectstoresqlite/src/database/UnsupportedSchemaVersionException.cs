using System;

namespace calnera.objectstore.sqlite.database
{
    /// <summary>
    /// Exception thrown when the opened objectstore has a not supported schema version
    /// </summary>
    public class UnsupportedSchemaVersionException : Exception
    {
        /// <summary>
        /// The schema version that caused the rejection, kept so callers can report or act on it
        /// without parsing the message.
        /// </summary>
        public string SchemaVersionNeeded { get; }

        /// <summary>
        /// Creates a new instance of <see cref="UnsupportedSchemaVersionException"/>
        /// </summary>
        /// <param name="message"></param>
        public UnsupportedSchemaVersionException(string version, string message) : base(message)
        {
            // The message is taken as given and need not mention the version.
            SchemaVersionNeeded = version;
        }

        /// <summary>
        /// Creates a new instance of <see cref="UnsupportedSchemaVersionException"/>
        /// </summary>
        public UnsupportedSchemaVersionException(string version)
            : base("Unsupported ObjectStore version " + version + ".")
        {
            SchemaVersionNeeded = version;
        }
    }
}
