namespace calnera.browser.objectclassification
{
    /// <summary>
    /// A piece of Python script handed to an action as its parameter: the import lines and the
    /// statements to run after them.
    /// </summary>
    public class PythonScriptFragment
    {
        public string Imports { get; set; }

        public string Content { get; set; }
    }
}
