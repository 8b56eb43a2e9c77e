namespace calnera.objectstore.commands.jobs
{
    /// <summary>
    /// No member is 0, so default(ObjectImportExportMode) is not a named direction. Check the value
    /// before using it.
    /// </summary>
    public enum ObjectImportExportMode
    {
        DocumentToFile = 1,
        FileToDocument = 2,
        Export = DocumentToFile, Import = FileToDocument // the names of the object import/export actions (109)
    }
}
