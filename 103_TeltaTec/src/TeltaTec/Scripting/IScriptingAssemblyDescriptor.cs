using System;

namespace TeltaTec.Scripting
{
    /// <summary>
    /// This interface is implemented by an assembly that supports scripting.
    /// In Sharpdevelop it is the ImageAbstraction, whereas in local units tests it is
    /// the test assembly for the parser.
    /// This interface is a hook implemented by an assembly for the python wrapper code parser.
    /// Since this interface is needed to parse other assemblies it must be implemented within
    /// a differnt assembly, that is in ImageAbstraction and the test assembly.
    /// </summary>
    public interface IScriptingAssemblyDescriptor
    {
        /// <summary>
        /// Descriptor for types that need manually written python wrapper code.
        /// </summary>
        MappedDotNetTypeToPythonDataClass[] Mappings { get; }

        /// <summary>
        /// The entries for list or array properties whose element type is named indirectly. See
        /// ScriptingTypeWhiteListEntry.
        /// </summary>
        ScriptingTypeWhiteListEntry[] ObjectWhiteList { get; }
        
        /// <summary>
        /// Non static classes that have no generated python object wrapper class because 
        /// these classes do not have an explicit instantiation, e.g. because the objects
        /// are returned from some non scriptable method.
        /// <para>
        /// The description of a sparse image cell is such an example that is returned completely
        /// python side in the method SparseImageCell.Description. If this type is implemented
        /// than this interface must have exactly one instance.
        /// </para>
        /// </summary>
        Type[] KnownAbstractTypes { get; }
        
        /// <summary>
        /// Assemblies that contain embedded .py-File resources are handled especially when
        /// creating a wheel. In this case an output folder is given where the generated sources are either
        /// written to. If the assembly contains embedded resources that must be included in this output
        /// folder then this property gives the location within the assembly.
        /// 
        /// This is needed for example for the scripted/scripting operation environment where parts of the
        /// python code can run within Sharepy itself.
        /// 
        /// </summary>
        string LocationOfEmbeddedPyFiles { get; }
    }
}
