using System;

namespace TeltaTec.Scripting
{
    /// <summary>
    /// Used to map between dot net and python types. 
    /// For example a .Net <see cref="System.Drawing.Rectangle"/> maps
    /// to the tuple (x1, y1, width, height)
    /// </summary>
    public class MappedDotNetTypeToPythonDataClass
    {
        /// <summary>
        /// Created a mapping between a dot net type and a python type.
        /// </summary>
        /// <param name="dotNetType">The .Net type</param>
        /// <param name="pythonTypeNameWithModule">Name of Python type including module</param>
        /// <param name="propertyMapFromDotNetToPython">Assignment of properties from .Net Type (Item1) to corresponding names in Python type (Item2)</param>
        public MappedDotNetTypeToPythonDataClass(Type dotNetType, string pythonTypeNameWithModule,
            params Tuple<string, string>[] propertyMapFromDotNetToPython)
        {
            // The property map array is stored by reference, not copied. When no pairs are passed,
            // params makes it an empty array rather than null.
            this.DotNetType = dotNetType;
            this.PythonTypeNameWithModule = pythonTypeNameWithModule;
            this.PropertyMapFromDotNetToPython = propertyMapFromDotNetToPython;
        }

        /// <summary>
        /// The type name of the type to map, including namespace
        /// </summary>
        public Type DotNetType { get; }

        /// <summary>
        /// The full name in python of corresponding python type, including module name, but no default module if that is unset.
        /// </summary>
        public string PythonTypeNameWithModule { get; }

        /// <summary>
        /// Mapping between the properties of the dot net type and corresponding python names.
        /// The tuple is (.Net Property Name, Python Property Name)
        /// </summary>
        public Tuple<string, string>[] PropertyMapFromDotNetToPython { get; }

    }
}
