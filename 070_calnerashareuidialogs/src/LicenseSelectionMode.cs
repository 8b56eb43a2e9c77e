namespace calnera.shareui.dialogs
{
    /// <summary>
    /// Explicit numbers keep each mode's integer if members are reordered; 0 makes NormalStart the
    /// value of an unset field.
    /// </summary>
    public enum LicenseSelectionMode
    {
        /// <summary>
        /// Standard start - Selecting a valid licence, without any further checks
        /// </summary>
        NormalStart = 0,
        /// <summary>
        /// The Key set up has been detected, this is a first start for this installation - ask whether to request a trial
        /// </summary>
        FirstStart = 1,
        /// <summary>
        /// Lets the user switch the Licensing used 
        /// </summary>
        SwitchLicense =2
    }
}
