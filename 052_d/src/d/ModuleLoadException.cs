using System;
using System.Runtime.Serialization;

namespace d
{
    /// <summary>
    /// An exception that occurred during the loading of a C++/CLI module.
    /// </summary>
    /// <seealso cref="System.Exception" />
    [Serializable]
    public class ModuleLoadException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleLoadException"/> class.
        /// </summary>
        /// <param name="errorMessage">A message that describes the error.</param>
        public ModuleLoadException(string errorMessage)
            : base(errorMessage)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleLoadException"/> class.
        /// </summary>
        /// <param name="errorMessage">A message that describes the error.</param>
        /// <param name="innerException">The inner exception.</param>
        public ModuleLoadException(string errorMessage, Exception innerException)
            : base(errorMessage, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleLoadException"/> class.
        /// </summary>
        /// <param name="info">The serialization information.</param>
        /// <param name="context">The serialization context.</param>
        protected ModuleLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
