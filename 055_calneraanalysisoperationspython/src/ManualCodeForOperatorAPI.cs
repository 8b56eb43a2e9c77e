/*
 * Tells the scripting layer what this assembly exposes to Python in the operation API scope. It
 * gives the location of the embedded Python sources, maps PixelSize to a Python data class with
 * lowercase fields, and lists IPyStorage as an abstract type.
 */
using System;
using calnera.ImageAbstraction;
using TeltaTec.Scripting;

namespace calnera.analysis.operations.python 
{
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    internal class ManualCodeForOperatorAPI : IScriptingAssemblyDescriptor
    {
        public string LocationOfEmbeddedPyFiles
        {
            get
            {
                // The location is built from the runtime namespace, so moving the class to another
                // namespace changes where the embedded files are looked up.
                return GetType().Namespace + "." + "_pyOperations.api";
            }
        }

        #region IScriptingAssemblyDescriptor implementation

        public ScriptingTypeWhiteListEntry[] ObjectWhiteList => null;

        /// <summary>
        /// A new mapping array is built on every read; each tuple pairs a .NET member with its
        /// Python field name.
        /// </summary>
        public MappedDotNetTypeToPythonDataClass[] Mappings => new MappedDotNetTypeToPythonDataClass[]
        {
            new MappedDotNetTypeToPythonDataClass
            (
                typeof(PixelSize),
                "calnera_core.PixelSize",
                new Tuple<string, string>("X", "x"),
                new Tuple<string, string>("Y", "y"),
                new Tuple<string, string>("Z", "z")
            )
        };
        #endregion


        public Type[] KnownAbstractTypes => new Type[]
        {
            typeof(IPyStorage)
        };
    }
}
