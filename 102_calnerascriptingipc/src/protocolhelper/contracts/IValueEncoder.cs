using System;

#nullable enable
namespace calnera.scripting.ipc.protocolhelper.contracts {
    /// <summary>
    /// Contract for packing/unpacking .net objects to/from byte[] slices,
    /// Allows to hide and customize actual used format (like ISerializer)
    /// </summary>
    public interface IValueEncoder {
        /// <summary>
        /// Null input is allowed, and Decode may return null.
        /// </summary>
        public byte[] Encode<T>(T? t);
        /// <summary>
        /// Type hints, when given, tell the decoder which types to expect for the parameters.
        /// </summary>
        public T? Decode<T>(ArraySegment<byte> data, Type[]? parameterTypeHints = null);
    }
}
