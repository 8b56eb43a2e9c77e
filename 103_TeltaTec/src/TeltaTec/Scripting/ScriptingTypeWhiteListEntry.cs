namespace TeltaTec.Scripting
{
    /// <summary>
    /// A list or array property that holds an instance of this class does not declare
    /// its type directly but instead lists this type here which defines the actual type that
    /// wants to be wrapped. The <see cref="Membername"/> refers to the corresponding property at that
    /// type that holds the docuemntation about the purpose of that property/list, which may be different.
    /// <para>
    /// See XmlProcessor.WriteListsAndArrays for details.
    /// </para>
    /// </summary>
    public class ScriptingTypeWhiteListEntry
    {
        /// <summary>
        /// Both names are stored as given. The type is identified by its full name string rather
        /// than a Type, so a renamed type is not caught at compile time.
        /// </summary>
        public ScriptingTypeWhiteListEntry(string dotNetFullTypeName, string membername)
        {
            this.DotNetFullTypeName = dotNetFullTypeName;
            this.Membername = membername;
        }
        public string DotNetFullTypeName { get; }
        public string Membername { get; }
    }
}
