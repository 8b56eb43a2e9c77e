namespace calnera.browser.runtime
{
    /// <summary>
    /// A plug-in of the browser. The host creates one instance of every plug-in class it finds and
    /// asks it for the object it contributes to an extension point.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// Returns the object this plug-in contributes to the extension point, or null.
        /// </summary>
        object getExtensionObject(string extensionPointId);
    }
}
