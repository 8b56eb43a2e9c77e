using System;

namespace TeltaTec.Scripting
{
    /// <summary>
    /// Marks a method exluded from the scripting API but that is wrapped
    /// nonetheless, e.g. because it is explicitly requested by an abstract base class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ScriptingHiddenAPIAttribute : Attribute
    {
        /// <summary>
        /// Marker only. It carries no data, so only its presence matters.
        /// </summary>
        public ScriptingHiddenAPIAttribute() { }
    }
}
