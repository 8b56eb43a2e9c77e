using System;

namespace TeltaTec.Scripting
{
    /// <summary>
    /// This type exists to preserve zero copy arrays.
    /// Using this type for input arguments the byte[] array must not be null.
    /// Also in this cae this optional member must be null.
    /// It can be used to get a segment from within that array.
    /// </summary>
    public class ScriptingRawInputData
    {
        /// <summary>
        /// Nullable so that "no segment" can be told apart from an empty segment.
        /// </summary>
        public ArraySegment<byte>? Data;
    }
}
