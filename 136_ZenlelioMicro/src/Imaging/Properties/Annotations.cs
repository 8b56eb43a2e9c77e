namespace Zenlelio.Micro.Imaging.Properties
{
    /// <summary>
    /// Marks a symbol that is used only through reflection (such as a codec created by its type
    /// name), so that code analysis does not report it as unused.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    internal sealed class UsedImplicitlyAttribute : Attribute
    {
    }
}
