/*
 * Describes this assembly to the scripting layer. It gives the resource location of the embedded
 * Python files. It also supplies a single mapping that turns PyTrainingInfo into the Python data
 * class _TrainingInfo. No object white list or abstract types are supplied, since both properties
 * return null.
 */
namespace DeepLearningTrainer.scripting
{
    using System;

    using TeltaTec.Scripting;

    /// <summary>
    /// Scripting support for the DeepLearningTrainer assembly.
    /// </summary>
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    internal class AssemblyDescriptorForScripting_calnera_deep_learning : IScriptingAssemblyDescriptor
    {
        /// <inheritdoc />
        public string LocationOfEmbeddedPyFiles => "DeepLearningTrainer.scripting";

        /// <inheritdoc />
        public MappedDotNetTypeToPythonDataClass[] Mappings
        {
            get
            {
                // A new array is built on every read. In each tuple the first item is the .NET
                // property name and the second is the Python field name, so Name becomes name and
                // MetadataId becomes metadata_id.
                return
                    new[]
                    {
                        new MappedDotNetTypeToPythonDataClass(
                            typeof(PyTrainingInfo),
                            "calnera_deep_learning._TrainingInfo",
                            Tuple.Create("Name", "name"),
                            Tuple.Create("MetadataId", "metadata_id")),
                    };
            }
        }

        /// <inheritdoc />
        public ScriptingTypeWhiteListEntry[] ObjectWhiteList => null;

        /// <inheritdoc />
        public Type[] KnownAbstractTypes => null;
    }
}
