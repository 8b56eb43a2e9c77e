/*
 * Exception the segmentation runners throw when the service reports an error or ends without a
 * usable result; each constructor only forwards to Exception.
 */
using System;

namespace ContainerApps.AiModels.Execution
{
    [Serializable]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    class ExecutionException : Exception
    {
        public ExecutionException()
            : base()
        { }

        public ExecutionException(string message)
            : base(message)
        { }

        public ExecutionException(string message, Exception inner)
            : base(message, inner)
        { }
    }
}
