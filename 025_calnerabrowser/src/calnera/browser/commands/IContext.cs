namespace calnera.browser
{
    /// <summary>
    /// Where a command works: a document, or a viewer showing one.
    /// </summary>
    public interface IContext
    {
        Document getDocument();
    }
}
