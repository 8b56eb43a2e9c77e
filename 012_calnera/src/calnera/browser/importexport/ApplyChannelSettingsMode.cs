namespace calnera.browser.importexport
{
    /// <summary>
    /// How channel settings are applied. It is used as the applychannelsettings attribute names it.
    /// </summary>
    public enum ApplyChannelSettingsMode 
    {
        None,
        Local,
        Global,
        // The mode a mapping has unless its definition names one.
        Default = None
    };

}
