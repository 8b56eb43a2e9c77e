namespace TeltaTec.Scripting
{
    /// <summary>
    /// This type exists to preserve zero copy arrays.
    /// Using this type for member of return value ypte it means that the member
    /// within the value returned is really a zero copy array little bit more efficient to python world.
    /// </summary>
    public class ScriptingRawOutputData
    {
        /// <summary>
        /// Plain field rather than a property, so the array is handed out without an extra wrapper.
        /// </summary>
        public byte[] Data;
    }
}
