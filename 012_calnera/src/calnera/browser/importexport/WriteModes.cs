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
        Update
    };
}
