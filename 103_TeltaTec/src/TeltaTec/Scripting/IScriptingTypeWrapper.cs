using System;

namespace TeltaTec.Scripting
{
    /// <summary>
    /// Assume that an attribute has a wrapper type object that affects the python side.
    /// e.g. the wrapper type has an event that triggers a callback but the Python API has not event system,
    /// just methods to overwrite.
    /// This interface must be implemented by the wrapper types.
    /// This interface is used in the generated code in the runtime C# wrapping code.
    /// </summary>
    public interface IScriptingTypeWrapper
    {
        /// <summary>
        /// Return the object thaht is wrapped within this wrapper.
        /// </summary>
        object Unwrap();
        
        /// <summary>
        /// Event that is triggered whenever the wrapper must be invalidated.
        /// </summary>
        event Action<IScriptingTypeWrapper> InvalidateWrapper;
    }
}
