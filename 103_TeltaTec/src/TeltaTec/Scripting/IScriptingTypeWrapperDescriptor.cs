namespace TeltaTec.Scripting
{
    /// <summary>
    /// A type that implements a wrapper for a specific type must implement this interface that describes
    /// various details on the wrapper. This is used in the PythonParser for the generated code.
    /// </summary>
    public interface IScriptingTypeWrapperDescriptor
    {
        /// <summary>
        /// A special value that is used in method arguments to check for methods that are to be considered.
        /// </summary>
        object SpecialNullValue { get; }
    }
}
