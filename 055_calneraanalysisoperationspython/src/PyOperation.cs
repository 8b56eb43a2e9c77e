/*
 * Gives Python a static entry point that fetches the context the script runner registered for the
 * running script. It returns that context only if it is a PyOperationContext. The private
 * constructor prevents instances.
 */
using calnera.analysis.core;
using TeltaTec.Scripting;
using Microsoft.Extensions.Logging;

namespace calnera.analysis.operations.python
{
    /// <summary>
    /// This class represents a scripting operation. It provides access to the current operation context.
    /// </summary>
    [ScriptingTypeAttribute("calnera_operation.Operation")]
    [ScriptingDoc("This class represents a scripting operation. It provides access to the current operation context.")]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    public class PyOperation
    {

        /// <summary>
        /// A logger is created from the core factory on each access.
        /// </summary>
        private static ILogger Log => AnalysisCore.LoggerFactory.CreateLogger<PyOperation>();        

        [ScriptingIgnore]
        private PyOperation()
        {

        }

        [ScriptingDoc(@"Returns the operation context which contains information about inputs and outputs.

:return: Operation context for the current operation")]
        public static PyOperationContext get_context()
        {
            var result = ScriptingSupport.Instance.ScriptRunner.GetScriptCurrentContext();
            // No registered context means the script is running outside an operation; this fails
            // with InvalidOperationException.
            if (result == null)
            {
                throw new System.InvalidOperationException("No operation context registered");
            }
            var context = result as PyOperationContext;
            // A context of another type is logged with its value before the exception is thrown.
            if (context == null)
            {
                Log.ErrorFormat("PyOperation: Invalid operation context type {0}", result);
                throw new System.InvalidOperationException("Invalid operation context registered");
            }

            return context;
        }
        
    }
}
