namespace calnera.browser.importexport
{
    /// <summary>
    /// WriteModeConverter gives each member its text form. A new member needs a case there, or
    /// conversion throws.
    /// </summary>
    public enum WriteModes
    {
        Overwrite,
        Append,
        Update,

        // The import dialogs' names for the same modes: a new file, image sets added to the
        // document, channels written into an image set.
        NEW = Overwrite,
        File = Overwrite,
        SingeFile = Overwrite,
        WriteMode_Stack = Append,
        MERGE = Update,
        WriteMode_Channels = Update,
        // Read by the grid import dialog only; nothing sets it.
        ImportReference
    };
}
