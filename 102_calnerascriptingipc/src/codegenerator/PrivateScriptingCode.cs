/*
 * Declares this assembly for the scripting host in both the full and the operation API scopes,
 * pointing it at embedded Python files under the given resource prefix and supplying no type
 * mappings, whitelist entries or abstract types.
 */
namespace calnera.scripting.ipc.codegenerator
{
    [TeltaTec.Scripting.ScriptingTypeScope(TeltaTec.Scripting.ScriptingTypeScope.FullAPI)]
    [TeltaTec.Scripting.ScriptingTypeScope(TeltaTec.Scripting.ScriptingTypeScope.OperationAPI)]
    class PrivateScriptingCode : TeltaTec.Scripting.IScriptingAssemblyDescriptor
    {
        public string LocationOfEmbeddedPyFiles => "calnera.scripting.ipc.codegenerator";

        public TeltaTec.Scripting.MappedDotNetTypeToPythonDataClass[] Mappings => null;

        public TeltaTec.Scripting.ScriptingTypeWhiteListEntry[] ObjectWhiteList => null;

        public System.Type[] KnownAbstractTypes => null;
    }
}
