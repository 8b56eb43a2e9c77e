using System;

namespace TeltaTec.Scripting
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ScriptingTypeAttribute : Attribute
    {
        private readonly string m_moduleName;
        private readonly string m_typeName;

        /// <summary>
        /// The name is split at the last dot. For example "a.b.C" gives module "a.b" and type "C".
        /// A name without a dot gets an empty module. A null name throws on LastIndexOf.
        /// </summary>
        public ScriptingTypeAttribute(string qualifiedName)
        {
            int lastPointIndex = qualifiedName.LastIndexOf('.');
            if (lastPointIndex >= 0)
            {
                m_moduleName = qualifiedName.Substring(0, lastPointIndex);
                m_typeName = qualifiedName.Substring(lastPointIndex + 1);
            }
            else
            {
                m_moduleName = string.Empty;
                m_typeName = qualifiedName;
            }
        }

        /// <summary>
        /// The type name
        /// </summary>
        public string TypeName
        {
            get { return m_typeName; }
        }

        /// <summary>
        /// Gets or sets the base type.
        /// </summary>
        public string BaseType { get; set; }

        /// <summary>
        /// The module name
        /// </summary>
        public string ModuleName
        {
            get { return m_moduleName; }
        }

        /// <summary>
        /// The fully qualified name of the type, including the module name if available.
        /// </summary>
        public string QualifiedName
        {
            get 
            {
                // An empty module gives the bare type name without a leading dot, so "C"
                // round-trips to "C" and "a.b.C" to "a.b.C".
                if (!string.IsNullOrEmpty(m_moduleName))
                {
                    return m_moduleName + "." + m_typeName;
                }
                else
                {
                    return m_typeName;
                }
            }
        }

    }
}
