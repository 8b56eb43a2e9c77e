namespace calnera.objectstoreui.tools
{
    /// <summary>
    /// States of a modal tool
    /// </summary>
    /// <remarks>
    /// ToolState defines the state of the tool.
    /// Setup is required in the state SetupNeeded, the setup function may check the 
    /// plausibility of the current ViewerContext.
    /// In the state Init the Initializing function gets called, usualy get data from the
    /// data layer (sometimes with help of background workers).
    /// Custom tools should prepare all things in Initializing.
    /// </remarks>
    public enum ToolState
    {
        /// <summary>
        /// Setup is required, call Setup to do all preparations
        /// </summary>
        SetupNeeded,

        /// <summary>
        /// Initialization is in progress, wait
        /// </summary>
        Initializing,

        /// <summary>
        /// Calculation is in progress, wait
        /// </summary>
        Calculating,

        /// <summary>
        /// Tool is ready, proceed to handle functionality
        /// </summary>
        Ready,

        /// <summary>
        /// Tool is in error state, typically cancel is the best option
        /// </summary>
        Error,
        // The SAM draw mode's name for "setup needed again" (set up first, reset, or after a failed encoder run).
        ErrorUnset = SetupNeeded
    }
}
